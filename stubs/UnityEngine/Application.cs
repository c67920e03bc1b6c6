// Stand-in for UnityEngine.Application, Screen and the player's platform: a console player that can quit,
// with its data folder in PERSISTENT_DATA_PATH (or ~/.config/unity3d/MiderelTrollRace2).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static int targetFrameRate { get; set; } = EngineLoop.FramesPerSecond;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "MiderelTrollRace2");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineLoop.QuitRequested = true;
		}

		// Nothing is drawn, so the screen captured is blank: a black PNG of the screen's size.
		public static void CaptureScreenshot(string filename)
		{
			var shot = new Texture2D(Screen.width, Screen.height);
			shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), shot.EncodeToPNG());
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
	}

	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
	}
}
