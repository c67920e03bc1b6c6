using System;
using System.Collections.Generic;
using UnityEngine;

// The game's debug log and console: messages go to the engine's log and are kept, Show prints the latest and the
// console's functions (buttons by id, MoonBugHelper's FuncId_*), which CallFunction presses.
public static class MoonBug
{
	private const int k_MaxEntries = 50;

	private static readonly List<string> s_Entries = new List<string>();
	private static readonly SortedDictionary<int, string> s_ApplicationData = new SortedDictionary<int, string>();
	private static readonly SortedDictionary<int, KeyValuePair<string, Action>> s_Functions = new SortedDictionary<int, KeyValuePair<string, Action>>();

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

	public static void AddFunction(int id, string label, Action function)
	{
		s_Functions[id] = new KeyValuePair<string, Action>(label, function);
	}

	public static void RemoveFunction(int id)
	{
		s_Functions.Remove(id);
	}

	// Presses the console's button of that function; false when there is none.
	public static bool CallFunction(int id)
	{
		KeyValuePair<string, Action> function;
		if (!s_Functions.TryGetValue(id, out function))
		{
			return false;
		}
		function.Value();
		return true;
	}

	public static void Show()
	{
		EngineLoop.Out.WriteLine("MoonBug:");
		foreach (string text in s_ApplicationData.Values)
		{
			EngineLoop.Out.WriteLine("  " + text);
		}
		foreach (KeyValuePair<int, KeyValuePair<string, Action>> function in s_Functions)
		{
			EngineLoop.Out.WriteLine("  [" + function.Key + "] " + function.Value.Key);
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
