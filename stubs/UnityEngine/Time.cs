// Stand-in for UnityEngine.Time: the player loop's clock, 30 frames a second; timeScale slows the game time only.
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;
		static readonly System.Diagnostics.Stopwatch s_InFrame = System.Diagnostics.Stopwatch.StartNew();
		static float s_Realtime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		// The frames' clock, also running in real time within a frame, so that a loop waiting on it inside one frame ends.
		public static float realtimeSinceStartup { get { return s_Realtime = Mathf.Max(s_Realtime, unscaledTime + (float)s_InFrame.Elapsed.TotalSeconds); } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = Mathf.Max(0f, value); }
		}

		internal static void Advance()
		{
			frameCount++;
			s_InFrame.Restart();
			unscaledDeltaTime = 1f / EngineLoop.FramesPerSecond;
			unscaledTime += unscaledDeltaTime;
			deltaTime = unscaledDeltaTime * s_TimeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = s_Realtime = 0f;
			s_InFrame.Restart();
			frameCount = 0;
			s_TimeScale = 1f;
		}
	}
}
