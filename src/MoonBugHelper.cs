/*
 * Gives names to integer identifiers in two separate numbering spaces, one for functions and one
 * for toggles. The same value, such as 0, names a different item in each set, so a value is only
 * meaningful together with the set it belongs to. The class holds nothing but constants.
 */
using UnityEngine;
using System.Security.Cryptography;


public class MoonBugHelper
{
	/// <summary>
	/// Function identifiers run from 0 to 24 without gaps, and each value is used once.
	/// </summary>
	public const int FuncId_Optimisation = 0;
	public const int FuncId_Toggle1390Build = 1;
	public const int FuncId_EndlessOverview = 2;
	public const int FuncId_DifficultyInfo = 3;
	public const int FuncId_CameraFXDebug = 4;
	public const int FuncId_InstantiateTester = 5;
	public const int FuncId_AdMobVideo = 6;
	public const int FuncId_AdMobInterstitial = 7;
	public const int FuncId_Pickup_CoinJump = 8;
	public const int FuncId_Pickup_DoubleJump = 9;
	public const int FuncId_Pickup_RocketBoost = 10;
	public const int FuncId_Pickup_Magnet = 11;
	public const int FuncId_Pickup_MysteryBox = 12;
	public const int FuncId_Pickup_Letter = 13;
	public const int FuncId_ToggleDebugStart = 14;
	public const int FuncId_ToggleGameOverview = 15;
	public const int FuncId_KnockerLeft = 16;
	public const int FuncId_KnockerRight = 17;
	public const int FuncId_DailyEventDebugWindow = 18;
	public const int FuncId_ShowRateMe = 19;
	public const int FuncId_AddTokens = 20;
	public const int FuncId_CompleteWeeklyHunt = 21;
	public const int FuncId_ToggleMessagemanagerMenu = 22;
	public const int FuncId_Pickup_GiftBox = 23;
	public const int FuncId_UnlockMiderel = 24;

	
	/// <summary>
	/// Toggle identifiers run from 0 to 17 but leave 6, 7 and 9 unassigned, so counting from 0 to
	/// the highest id reaches values with no name here.
	/// </summary>
	public const int ToggleId_Invincibility = 0;
	public const int ToggleId_Advance = 1;
	public const int ToggleId_TopSpeed = 2;
	public const int ToggleId_DebugControls = 3;
	public const int ToggleId_SlideRunning = 4;
	public const int ToggleId_Lod = 5;
	public const int ToggleId_Everyplay = 8;
	public const int ToggleId_SFX = 10;
	public const int ToggleId_UI = 11;
	public const int ToggleId_FaceChanges = 12;
	public const int ToggleId_LaneItems = 13;
	public const int ToggleId_Decorations = 14;
	public const int ToggleId_BaseMesh = 15;
	public const int ToggleId_EndlessHUD = 16;
	public const int ToggleId_LocalNotificationTest = 17;
}
