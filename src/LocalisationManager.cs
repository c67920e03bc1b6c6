using System;
using System.Collections.Generic;
using UnityEngine;

// The game's text in the player's language. Resources/Localisation.txt holds a key per line and its text in each
// language (a column per language code; an empty cell falls back to English). The language is the one saved in
// PlayerPrefs "GameLanguage" when the game starts (English when none), so a new choice shows after a restart.
public class LocalisationManager : SingletonMonoBehaviour<LocalisationManager>
{
	private const string k_DefaultLanguage = "en";

	private readonly Dictionary<string, string> m_Text = new Dictionary<string, string>();

	public override void Awake()
	{
		base.Awake();
		Load(PlayerPrefs.GetString("GameLanguage", k_DefaultLanguage));
	}

	private void Load(string lLanguage)
	{
		string[] lines = Resources.Load<TextAsset>("Localisation").text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
		string[] header = lines[0].Split('\t');
		int english = Array.IndexOf(header, k_DefaultLanguage);
		int column = Array.IndexOf(header, lLanguage);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] cells = lines[i].Split('\t');
			string text = column > 0 && column < cells.Length && cells[column].Length > 0 ? cells[column] : cells[english];
			m_Text[cells[0]] = text.Replace("\\n", "\n");
		}
	}

	// The text of the key, or the key itself when the table has none.
	public string GetLocalisation(string lKey)
	{
		string text;
		return lKey != null && m_Text.TryGetValue(lKey, out text) ? text : lKey;
	}

	public string GetLocalisation(LocalisationEnum lKey)
	{
		return GetLocalisation(lKey.ToString());
	}

	// The singular for one, else the plural kept under the key with "_Plural" or "s" added.
	public string GetLocalisationPlural(string lKey, int lCount)
	{
		if (lCount != 1)
		{
			foreach (string plural in new[] { lKey + "_Plural", lKey + "s" })
			{
				if (m_Text.ContainsKey(plural))
				{
					return m_Text[plural];
				}
			}
		}
		return GetLocalisation(lKey);
	}

	public string GetLocalisationPlural(LocalisationEnum lKey, int lCount)
	{
		return GetLocalisationPlural(lKey.ToString(), lCount);
	}

	// Puts the letters of the language into the font's texture at that size, so text appears without a hitch.
	public void PrepareDynamicFont(Font lFont, int lSize)
	{
		if (lFont != null)
		{
			lFont.RequestCharactersInTexture(string.Concat(m_Text.Values), lSize);
		}
	}
}
