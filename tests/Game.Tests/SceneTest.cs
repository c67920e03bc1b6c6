using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the program afresh: an empty data folder, a new scene built by Program, the clock at zero.
public abstract class SceneTest
{
	protected readonly GameObject game;

	protected SceneTest()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		EngineLoop.Reset();
		PlayerPrefs.DeleteAll();
		Server.Reset();
		game = Program.BuildScene();
	}

	protected static void Wait(float seconds) { EngineLoop.RunSeconds(seconds); }
}
