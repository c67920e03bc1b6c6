using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.SignIn.Request;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the program afresh: an empty data folder, a new scene built by Program, the clock at zero.
public abstract class SceneTest
{
	/// <summary>
	/// The scene's root object, as built by Program.BuildScene.
	/// </summary>
	protected readonly GameObject game;

	protected SceneTest()
	{
		// The folder is named per process, so test processes running side by side do not share
		// data.
		string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		PlayerPrefs.DeleteAll();
		Server.Reset();
		game = Start();
	}

	// A new start of the program on the same data: the game's static lists start empty, as in a new process.
	protected static GameObject Start()
	{
		EngineLoop.Reset();
		const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
		((IList)typeof(BadgeManager.ScreenButtonReferenceWithCallback.ScreenButtonReference).GetField("m_activeReferences", statics).GetValue(null)).Clear();
		// Restored to -1, its value at a fresh start.
		typeof(GiftBoxGive).GetField("_friendCount", statics).SetValue(null, -1);
		typeof(MainMenuScreen).GetField("_createdBadges", statics).SetValue(null, false);
		return Program.BuildScene();
	}

	// A returning player (the tutorial done) with these settings, up to the main menu with its popups closed.
	protected static void Boot(params object[] settings)
	{
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		// Settings come in key/value pairs. An odd count throws on settings[i + 1].
		for (int i = 0; i < settings.Length; i += 2)
		{
			User.Instance.SetSetting((string)settings[i], settings[i + 1].ToString());
		}
		Wait(1.5f);
		// Up to eight Escapes close the startup popups. The assert below fails if the menu is
		// still not on top.
		for (int i = 0; i < 8 && UIScreen.TopScreen != MainMenuScreen.Instance; i++)
		{
			EngineLoop.Execute("key Escape");
			Wait(0.1f);
		}
		Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
	}

	protected static void Wait(float seconds) { EngineLoop.RunSeconds(seconds); }

	// Frames until done, ten seconds at the most.
	protected static void Until(Func<bool> done, float seconds = 10f)
	{
		// Runs at most seconds × FramesPerSecond frames. done is checked again after the loop, so
		// the last frame counts.
		for (int i = 0; i < seconds * EngineLoop.FramesPerSecond && !done(); i++)
		{
			EngineLoop.Frame();
		}
		Assert.True(done());
	}

	// Another player, signed in on the server stand-in, sends this player a gift of 250 coins.
	protected static void SendCoinsGift(string target)
	{
		var relter = new AuthenticatedSelnoRelter { endPointUrls = new List<string> { "local://server" } };
		var signIn = new AnonymousSignIn();
		relter.Send(signIn);
		EngineLoop.RunFrames(1);
		// The session becomes available only after the frame that answers the sign-in.
		relter.Session = ((AnonymousSignInResponse)signIn.selnorelResponse).Session;
		relter.Send(new SendGift { GiftType = "MysteryBox_Coin", Quantity = 250, TargetIdentifier = target });
		EngineLoop.RunFrames(1);
	}

	// What `show` (or another command) prints.
	protected static string Shown(string command = "show")
	{
		StringWriter shown = new StringWriter();
		EngineLoop.Out = shown;
		EngineLoop.Execute(command);
		// Printing is restored to the console so later commands are not captured.
		EngineLoop.Out = Console.Out;
		return shown.ToString();
	}
}
