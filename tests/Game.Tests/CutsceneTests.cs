using UnityEngine;
using Xunit;

// The cutscenes the start builds, played over time, the quality level chosen for the device at start, the run's replay.
public class CutsceneTests : SceneTest
{
	[Fact]
	public void TheGameIntroPlaysOverScaledTimeWithItsCameraAndHoldsWhenPaused()
	{
		CutsceneManager cutscenes = CutsceneManager.Instance;
		WellFired.USSequencer intro = cutscenes.m_CutsceneList[0].m_Cutscene;
		Wait(1.5f);
		MainMenuScreen.Instance.HideMenu();
		Assert.False(cutscenes.IsPlaying);
		Assert.False(cutscenes.CutsceneCameraGameObject);
		cutscenes.PlayCutscene("GameIntro");
		Wait(1f);
		Assert.True(cutscenes.IsPlaying);
		Assert.True(cutscenes.CutsceneCameraGameObject);
		cutscenes.PauseCutscene();
		Wait(10f);
		cutscenes.ResumeCutscene();
		Time.timeScale = 0.5f;
		Wait(2f);
		Assert.Equal(2f, intro.RunningTime, 0.05f);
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
		Wait(1.5f);
		// What the intro's end does as the run starts (UI.IntroCutsceneEndCallback).
		MiderelVideoRecorder.Instance.StartRecording();
		Wait(3f);
		UI.Instance.Pause();
		Wait(5f);
		UI.Instance.Unpause(false);
		Wait(1f);
		EngineLoop.Execute("tap UI.EveryplayStopAndShare");
		Assert.False(MiderelVideoRecorder.Instance.IsRecording);
		EngineLoop.Execute("tap MainMenuScreen.WatchReplaysFrontend");
		Wait(3.9f);
		Assert.True(Everyplay.IsPlaying());
		Wait(0.2f);
		Assert.False(Everyplay.IsPlaying());
	}

	[Fact]
	public void TheQualityLevelIsChosenFromTheSettingsForTheDeviceAndApplied()
	{
		Start(1, 4096, 0);
		Assert.Equal(PerformanceDetector.PerformanceLevel.LOW, PerformanceDetector.Instance.performanceLevel);
		Assert.Equal(1, QualitySettings.GetQualityLevel());
		Assert.False(Effect(PerformanceDetector.PerformanceLevel.MEDIUM).activeSelf);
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
		effect.SetActive(false);
		PerformanceThreshold threshold = effect.AddComponent<PerformanceThreshold>();
		threshold._minimumLevel = minimum;
		threshold._mode = PerformanceThreshold.Mode.DisableOnStart;
		effect.SetActive(true);
		EngineLoop.Frame();
		return effect;
	}
}
