using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Missions and goals, the daily event, the daily word, badges and the new-content popup, as the start joins them.
public class MissionTests : SceneTest
{
	private static string Shown()
	{
		StringWriter shown = new StringWriter();
		EngineLoop.Out = shown;
		EngineLoop.Execute("show");
		EngineLoop.Out = Console.Out;
		return shown.ToString();
	}

	// A returning player (the tutorial done, the new content seen) with these settings, up to the main menu with its
	// popups closed.
	private static void Boot(params object[] settings)
	{
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		User.Instance.SetSetting("LastAppVersion", "1.03.00.4639");
		for (int i = 0; i < settings.Length; i += 2)
		{
			User.Instance.SetSetting((string)settings[i], settings[i + 1].ToString());
		}
		Wait(1.5f);
		for (int i = 0; i < 8 && UIScreen.TopScreen != MainMenuScreen.Instance; i++)
		{
			EngineLoop.Execute("key Escape");
			Wait(0.1f);
		}
		Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
	}

	private static void Restart()
	{
		EngineLoop.Reset();
		Program.BuildScene();
	}

	private static int Setting(string key)
	{
		int value;
		User.Instance.GetSetting(key, out value);
		return value;
	}

	// The saved mission groups: each group's missions, its top one first (as MissionManager saves them)
	private static void SavedMissions(params string[] groups)
	{
		for (int i = 0; i < groups.Length; i++)
		{
			string missions = string.Join(",", groups[i].Split(' ').Select(m => "{\"m_Name\":\"" + m + "\",\"m_MissionType\":0,\"m_Counter\":0,\"m_Complete\":0}"));
			User.Instance.SetSetting("MissionGroup_" + i, "{\"kVersion\":1,\"m_debugName\":\"\",\"m_missions\":[" + missions + "]}");
		}
	}

	// The active mission groups (MissionManager.GetActiveMissions is internal)
	private static MissionGroup[] Groups()
	{
		return (MissionGroup[])typeof(MissionManager).GetMethod("GetActiveMissions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(MissionManager.Instance, null);
	}

	private static Mission Top(int group)
	{
		return Groups()[group].TopMission;
	}

	private static void OpenGoals(string page)
	{
		EngineLoop.Execute("click Goals");
		Wait(0.2f);
		EngineLoop.Execute("click Grid/" + page);
		Wait(0.7f);
	}

	[Fact]
	public void TheGoalsMenuShowsTheThreeActiveMissions()
	{
		Boot();
		OpenGoals("Missions");
		string shown = Shown();
		for (int i = 0; i < 3; i++)
		{
			Assert.Contains("Missions/Mission" + i + "/Text: " + Top(i).GetMissionText(), shown);
			Assert.Contains("Missions/Mission" + i + "/Progress: 0/", shown);
		}
		Assert.Contains("Missions/Level: Multiplier x1", shown);
		Assert.Contains("Mission0/Skip/Label: Skip: 1600 coins", shown);
	}

	[Fact]
	public void ARunsCoinsScoreAndPickupsMoveTheirMissions()
	{
		SavedMissions("Coins100 Lane15 Grind3", "Points5000 Spend2000 Revive1", "Magnet2 BoostStart2 Coins500");
		Boot();
		GameController.Instance.GameIntro();
		GameController.Instance.StartEndless();
		UI.Instance.AddCoins(30);
		UI.Instance.AddScore(1000);
		MissionManager.Instance.UsedPickup(ePickups.Magnet, 1);
		MissionManager.Instance.UsedPickup(ePickups.Rocket, 1);
		Assert.Equal(30f, Top(0).CurrentCounter);
		Assert.Equal(1030f, Top(1).CurrentCounter);
		Assert.Equal(1f, Top(2).CurrentCounter);
		GameController.Instance.ExitGame(() => { });
		OpenGoals("Missions");
		Assert.Contains("Mission0/Text: Collect 100 coins in one run", Shown());
		Assert.Contains("Mission0/Progress: 30/100", Shown());
		Assert.Contains("Mission2/Text: Pick up 2 magnet power-ups in one run", Shown());
	}

	[Fact]
	public void ACompletedMissionGivesItsRewardAndTheNextTakesItsPlaceSavedAcrossARestart()
	{
		SavedMissions("Coins100 Lane15 Grind3", "Points5000 Spend2000 Revive1", "Magnet2 BoostStart2 Coins500");
		Boot();
		Top(0).m_MissionType = Mission.EMissionType.Rare;
		GameController.Instance.StartEndless();
		UI.Instance.AddCoins(100);
		Assert.Equal("Lane15", Top(0).m_Name);
		Assert.DoesNotContain(Groups().SelectMany(g => g.Missions), m => m.m_Name == "Coins100");
		GameController.Instance.ExitGame(() => { });
		UI.Instance.SetupEndGameFlow();
		Wait(0.1f);
		Assert.Contains("GoalsEndScreen/Missions: Collect 100 coins in one run Bonus: 250 coins", Shown());
		Assert.Contains("GoalsEndScreen/Level: Multiplier x2", Shown());
		Assert.Equal(250, Setting("Currency_Coins"));
		EngineLoop.Execute("click GoalsEndScreen/Next");
		Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);

		Restart();
		Boot();
		Assert.Equal("Lane15", Top(0).m_Name);
		Assert.Equal("Grind3", Groups()[0].Missions[1].m_Name);
		Assert.Equal(2, MissionManager.Instance.CurrentLevel);
		Assert.Equal(1, MissionManager.Instance.GetTotalCompleteMissions());
		Assert.Equal(250, Setting("Currency_Coins"));
	}

	[Fact]
	public void SkippingAMissionCostsCoinsAndWithTooFewTheNeedMorePopupOpens()
	{
		Boot("Currency_Coins", 2000);
		OpenGoals("Missions");
		string next = Groups()[0].Missions[1].m_Name;
		EngineLoop.Execute("click Mission0/Skip");
		Assert.Equal(400, Setting("Currency_Coins"));
		Assert.Equal(next, Top(0).m_Name);
		Wait(0.1f);
		Assert.Contains("Mission0/Text: " + Top(0).GetMissionText(), Shown());
		EngineLoop.Execute("click Mission0/Skip");
		Wait(0.1f);
		Assert.True(NeedMorePopup.Instance.IsScreenActive);
		Assert.Contains("NeedMorePopup/Text: You need 1200 more coins.", Shown());
		Assert.Equal(next, Top(0).m_Name);
		Assert.Equal(400, Setting("Currency_Coins"));
	}
}
