using UnityEngine;

// The game's debug switch and error log.
public static class DebugUtil
{
	public static bool enabled = Debug.isDebugBuild;

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}

	public static void LogError(string message, Object context)
	{
		Debug.LogError(message, context);
	}
}
