using System;
using System.Buffers.Binary;
using System.IO;
using UnityEngine;
using Xunit;

// The cutscenes the start builds, played over time, the quality level chosen for the device at start; a run's replay
// and the score screen's screenshot, shared.
public class CutsceneTests : SceneTest
{
	[Fact]
	public void TheGameIntroPlaysOverScaledTimeWithItsCameraAndHoldsWhenPaused()
	{
		CutsceneManager cutscenes = CutsceneManager.Instance;
		WellFired.USSequencer intro = cutscenes.m_CutsceneList[0].m_Cutscene;
		// By 1.5 s the start has put up the main menu; StartRun and the new-content test wait the
		// same time before using it.
		Wait(1.5f);
		MainMenuScreen.Instance.HideMenu();
		Assert.False(cutscenes.IsPlaying);
		Assert.False(cutscenes.CutsceneCameraGameObject);
		cutscenes.PlayCutscene("GameIntro");
		Wait(1f);
		Assert.True(cutscenes.IsPlaying);
		Assert.True(cutscenes.CutsceneCameraGameObject);
		// The worked timing for the check below: 1 s played before the pause, 10 s paused adding
		// nothing, then 2 s at half speed adding 1 s, gives 2 s of running time. Wait therefore
		// counts unscaled time.
		cutscenes.PauseCutscene();
		Wait(10f);
		cutscenes.ResumeCutscene();
		Time.timeScale = 0.5f;
		Wait(2f);
		Assert.Equal(2f, intro.RunningTime, 0.05f);
		// At half speed these 10 s carry the intro 5 s further, to 7 s, which is past its end.
		Wait(10f);
		// At its end the intro's last event has the UI stop it (UI.GameIntroEndCallback).
		Assert.False(cutscenes.IsPlaying);
		Assert.False(cutscenes.CutsceneCameraGameObject);
		Assert.False(intro.gameObject.activeSelf);
	}

	[Fact]
	public void TheIntroFlashesTheScreenAtItsSting()
	{
		Wait(1.5f);
		MainMenuScreen.Instance.HideMenu();
		CutsceneManager.Instance.PlayCutscene("GameIntro");
		UIPanel flash = UI.Instance.GetPanel("CutsceneFlash");
		// The sting falls between 0.4 s and 0.6 s into the intro. The flash is still partly up at
		// 0.9 s and is gone again by 1.2 s.
		Wait(0.4f);
		Assert.False(flash.gameObject.activeSelf);
		Wait(0.2f);
		Assert.True(flash.gameObject.activeSelf);
		Assert.True(flash.alpha > 0.5f);
		Assert.Equal(Color.white, UI.Instance.GetSprite("ManagedSprite CutsceneFlash").color);
		Wait(0.3f);
		Assert.InRange(flash.alpha, 0.01f, 0.6f);
		Wait(0.3f);
		Assert.False(flash.gameObject.activeSelf);
	}

	[Fact]
	public void TheRunIsRecordedWithoutItsPauseSharedAndWatchedFromTheMenu()
	{
		StartRun();
		Wait(2f);
		// Two seconds are played before the pause and one after it, so the replay lasts about 3 s.
		// That is why it still plays at 2.9 s and has stopped by 3.1 s; had the 3 s paused been
		// recorded, it would run on.
		EngineLoop.Execute("tap HUDEndlessPage.ButtonPause");
		Wait(3f);
		EngineLoop.Execute("click Resume");
		Wait(1f);
		// The HUD's Everyplay button: the recording stops and is offered to share over the pause menu
		EngineLoop.Execute("tap UI.EveryplayStopAndShare");
		Assert.True(PauseMenu.Instance.IsScreenActive);
		EngineLoop.Execute("click Quit");
		EngineLoop.Execute("click Yes");
		Wait(1f);
		EngineLoop.Execute("tap MainMenuScreen.WatchReplaysFrontend");
		Wait(2.9f);
		Assert.True(Everyplay.IsPlaying());
		Wait(0.2f);
		Assert.False(Everyplay.IsPlaying());
	}

	[Fact]
	public void TheScoreScreenCapturesTheScreenToAFileAndSharesIt()
	{
		StartRun();
		EngineLoop.Execute("tap GameController.Death");
		Until(() => SaveMeScreen.Instance.IsScreenActive);
		// Both loops stop after five tries, so a screen that doesn't give way ends the loop and
		// fails the checks below instead of tapping forever.
		for (int i = 0; i < 5 && SaveMeScreen.Instance.IsScreenActive; i++)
		{
			EngineLoop.Execute("tap SaveMeScreen.SaveMeSkip");
		}
		for (int i = 0; i < 5 && UIScreen.TopScreen != ScoreEndFlow.Instance; i++)
		{
			EngineLoop.Execute("click Next");
		}
		Wait(5f);
		string path = Path.Combine(Application.persistentDataPath, "SuperStarsShare.png");
		byte[] png = File.ReadAllBytes(path);
		// A PNG starts with an 8-byte signature and then the IHDR chunk's length and type. Its
		// big-endian width and height follow at bytes 16 and 20.
		Assert.Equal(Screen.width, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
		Assert.Equal(Screen.height, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
		// The share is reported on standard error. It is redirected only around the click and put
		// back before the check.
		TextWriter log = Console.Error;
		var shared = new StringWriter();
		Console.SetError(shared);
		EngineLoop.Execute("click Share");
		Console.SetError(log);
		Assert.Contains("[Features] Share \"Superstars description\" with " + path, shared.ToString());
	}

	[Fact]
	public void TheQualityLevelIsChosenFromTheSettingsForTheDeviceAndApplied()
	{
		// One core and no graphics memory rate the device LOW, at quality level 1, and turn off an
		// effect meant for MEDIUM and up.
		Start(1, 4096, 0);
		Assert.Equal(PerformanceDetector.PerformanceLevel.LOW, PerformanceDetector.Instance.performanceLevel);
		Assert.Equal(1, QualitySettings.GetQualityLevel());
		Assert.False(Effect(PerformanceDetector.PerformanceLevel.MEDIUM).activeSelf);
		// Eight cores and 2048 MB of graphics memory rate it HIGH: quality 3, LOD bias 2 and 60
		// frames a second.
		Start(8, 4096, 2048);
		Assert.Equal(PerformanceDetector.PerformanceLevel.HIGH, PerformanceDetector.Instance.performanceLevel);
		Assert.Equal(3, QualitySettings.GetQualityLevel());
		Assert.Equal(2f, QualitySettings.lodBias);
		Assert.Equal(60, Application.targetFrameRate);
		Assert.True(Effect(PerformanceDetector.PerformanceLevel.HIGH).activeSelf);
	}

	// A new start of the game on a device with those cores and megabytes of memory and of graphics memory.
	private static void Start(int cores, int memory, int graphicsMemory)
	{
		// The device values are set before the scene is built, since the level is chosen at the
		// start. The prefs are cleared so nothing saved by the earlier start carries over.
		SystemInfo.processorCount = cores;
		SystemInfo.systemMemorySize = memory;
		SystemInfo.graphicsMemorySize = graphicsMemory;
		EngineLoop.Reset();
		PlayerPrefs.DeleteAll();
		Program.BuildScene();
	}

	// An effect shown only from that level up, a frame after it wakes.
	private static GameObject Effect(PerformanceDetector.PerformanceLevel minimum)
	{
		GameObject effect = new GameObject("Effect");
		// The object is inactive while the component is added, so the component wakes only after
		// its level and mode are set. The frame after that runs its Start.
		effect.SetActive(false);
		PerformanceThreshold threshold = effect.AddComponent<PerformanceThreshold>();
		threshold._minimumLevel = minimum;
		threshold._mode = PerformanceThreshold.Mode.DisableOnStart;
		effect.SetActive(true);
		EngineLoop.Frame();
		return effect;
	}

	// A returning player's Play from the main menu: the run starts after the intro
	private static void StartRun()
	{
		// Marks the tilt tutorial as seen, as for a returning player.
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		Wait(1.5f);
		// Escape closes whatever popups the start has put over the main menu, eight at most.
		for (int i = 0; i < 8 && UIScreen.TopScreen != MainMenuScreen.Instance; i++)
		{
			EngineLoop.Execute("key Escape");
			Wait(0.1f);
		}
		EngineLoop.Execute("tap MainMenuScreen.Callback_StartGame");
		Until(() => GameController.Instance.state == GameController.State.Endless);
	}
}
