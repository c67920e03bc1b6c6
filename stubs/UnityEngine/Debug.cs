// Stand-in for UnityEngine.Debug: the log goes to the console's error stream, so that what `show` prints stays apart.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Unity gives false in release builds; this stub always gives true.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
		public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
		public static void Break() { }

		static void Write(string prefix, object message)
		{
			Console.Error.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
		}
	}
}
