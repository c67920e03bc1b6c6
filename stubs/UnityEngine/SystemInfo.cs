// Stand-in for UnityEngine.SystemInfo and QualitySettings: the device is this machine (no graphics card), which a
// start or a test may set to another device; the quality level chosen is kept, within Unity's default levels.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static int processorCount { get; set; } = Environment.ProcessorCount;
		public static string processorType { get; set; } = RuntimeInformation.ProcessArchitecture.ToString();
		public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
		public static int graphicsMemorySize { get; set; }
		public static string graphicsDeviceName { get; set; } = "Null Device";
	}

	public static class QualitySettings
	{
		private static int s_Level = names.Length - 1;

		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static float lodBias { get; set; } = 1f;

		public static int GetQualityLevel() { return s_Level; }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			s_Level = Mathf.Clamp(index, 0, names.Length - 1);
		}
	}
}
