using System.Collections.Generic;
using UnityEngine;

// The game's debug log and console: messages go to the engine's log and are kept, Show prints the latest.
public static class MoonBug
{
	private const int k_MaxEntries = 50;

	private static readonly List<string> s_Entries = new List<string>();
	private static readonly SortedDictionary<int, string> s_ApplicationData = new SortedDictionary<int, string>();

	public static void Log(string message)
	{
		Keep(message);
		Debug.Log(message);
	}

	// A verbose entry: kept, and written to the engine's log only when toEngineLog is set.
	public static void Log(string message, bool toEngineLog)
	{
		Keep(message);
		if (toEngineLog)
		{
			Debug.Log(message);
		}
	}

	public static void LogWarning(string message)
	{
		Keep("Warning: " + message);
		Debug.LogWarning(message);
	}

	public static void LogError(string message)
	{
		Keep("Error: " + message);
		Debug.LogError(message);
	}

	// A line of the console's header about the application, kept by its slot.
	public static void ApplicationData(int slot, string text)
	{
		s_ApplicationData[slot] = text;
	}

	public static void Show()
	{
		EngineLoop.Out.WriteLine("MoonBug:");
		foreach (string text in s_ApplicationData.Values)
		{
			EngineLoop.Out.WriteLine("  " + text);
		}
		foreach (string entry in s_Entries)
		{
			EngineLoop.Out.WriteLine("  " + entry);
		}
	}

	private static void Keep(string message)
	{
		s_Entries.Add(message);
		if (s_Entries.Count > k_MaxEntries)
		{
			s_Entries.RemoveAt(0);
		}
	}
}
