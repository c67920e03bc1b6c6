using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The player's profile: settings kept through PlayerPrefs under their own keys, and the items bought.
public class User : SingletonMonoBehaviour<User>
{
	private const string k_PurchasesKey = "Purchases";

	public int BestScore
	{
		get
		{
			int best;
			GetSetting("BestScore", out best);
			return best;
		}
	}

	public bool GetSetting(string key, out string value)
	{
		value = PlayerPrefs.GetString(key, "");
		return PlayerPrefs.HasKey(key);
	}

	public bool GetSetting(string key, out int value)
	{
		string text;
		bool found = GetSetting(key, out text);
		int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return found;
	}

	public bool GetSetting(string key, out long value)
	{
		string text;
		bool found = GetSetting(key, out text);
		long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return found;
	}

	public bool GetSetting(string key, out bool value)
	{
		string text;
		bool found = GetSetting(key, out text);
		value = text == "1" || text == bool.TrueString;
		return found;
	}

	public void SetSetting(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public void SetSetting(string key, int value)
	{
		SetSetting(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public void SetSetting(string key, long value)
	{
		SetSetting(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public void SetSetting(string key, bool value)
	{
		SetSetting(key, value ? "1" : "0");
	}

	public int IncrementSetting(string key, int amount)
	{
		int value;
		GetSetting(key, out value);
		SetSetting(key, value + amount);
		return value + amount;
	}

	//! Takes the amount off, unless the setting holds less: then nothing is taken and the result is below zero
	public int DecrementSetting(string key, int amount)
	{
		int value;
		GetSetting(key, out value);
		return value < amount ? value - amount : IncrementSetting(key, -amount);
	}

	public void ClearSetting(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}

	public void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}

	public bool CheckPurchase(int itemId)
	{
		return Purchases().Contains(itemId.ToString(CultureInfo.InvariantCulture));
	}

	public void Purchase(int itemId)
	{
		List<string> purchases = Purchases();
		if (!purchases.Contains(itemId.ToString(CultureInfo.InvariantCulture)))
		{
			purchases.Add(itemId.ToString(CultureInfo.InvariantCulture));
			SetSetting(k_PurchasesKey, string.Join(",", purchases.ToArray()));
		}
	}

	private List<string> Purchases()
	{
		string list;
		GetSetting(k_PurchasesKey, out list);
		return new List<string>(list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
	}
}
