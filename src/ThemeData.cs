/*
 * Serializable per-theme settings that map each ThemeEnum to one of four resource contexts, plus
 * an intro model asset path and an effect prefix. Lookups go through GetThemeContext, and the two
 * list helpers walk kAllThemes in order and collapse repeats, keeping the first occurrence.
 * RunValidation requires the day and night contexts to have entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using System;
using ResourceMan;

[Serializable]
public class ThemeData : ValidationUtility.IValidatable
{
	/// <summary>
	/// None is left out, so helpers that walk this array never look it up.
	/// </summary>
	public static ThemeEnum[] kAllThemes = new ThemeEnum[]
	{
		ThemeEnum.Day,
		ThemeEnum.DayBridge,
		ThemeEnum.Night,
		ThemeEnum.NightBridge
	};
	
	public string identifier;
	
	[SerializeField]
	[Tooltip("This should match the prefix of the theme's effect names in EffectsManager that match the theme. eg Tokyo or Vegas ")]
	public string transitionEffectsPrefix;
	
	[Header("~ Theme Contexts~")]
	[FormerlySerializedAs("dayThemeContext")]
	public ResourceMan.Context	day;
	[FormerlySerializedAs("dayBridgeThemeContext")]
	public ResourceMan.Context 	dayBridge;
	[FormerlySerializedAs("nightThemeContext")]
	public ResourceMan.Context	night;
	[FormerlySerializedAs("nightBridgeThemeContext")]
	public ResourceMan.Context	nightBridge;

	[ResManAsset(extension=".model.prefab")] public string introModel;

	public ResourceMan.Context GetThemeContext(ThemeEnum pTheme)
	{
		switch (pTheme)
		{
			case ThemeEnum.Day:
				return day; 
			case ThemeEnum.Night:
				return night;
			case ThemeEnum.DayBridge:
				return dayBridge;
			case ThemeEnum.NightBridge:
				return nightBridge;
			case ThemeEnum.None:
				return null;
			default:
				return null;
		}
	}

	/// <summary>
	/// Contains compares with Equals, so themes sharing one Context give a single entry: with
	/// dayBridge set to the same object as day, the result holds day, night and nightBridge.
	/// </summary>
	public List<ResourceMan.Context> GetUniqueContexts()
	{
		List<ResourceMan.Context> list = new List<ResourceMan.Context>();
		
		for (int i = 0; i < kAllThemes.Length; i++)
		{
			ResourceMan.Context context = GetThemeContext(kAllThemes[i]);
			if (!list.Contains(context))
			{
				list.Add(context);
			}
		}

		return list;
	}

	public List<string> GetUniqueThemeNames()
	{
		List<string> list = new List<string>();
		for (int i = 0; i < kAllThemes.Length; i++)
		{
			ResourceMan.Context context = GetThemeContext(kAllThemes[i]);
			for (int j = 0; j < context.count; j++)
			{
				if (!list.Contains(context[j]))
				{
					list.Add(context[j]);
				}
			}
		}

		return list;
	}



	/// <summary>
	/// Bridge contexts are not checked, and the first empty context found throws.
	/// </summary>
	public void RunValidation()
	{
		if (day.count == 0)
		{
			throw new ValidationException("Day Theme Context hasn't been set.");
		}
		if (night.count == 0)
		{
			throw new ValidationException("Night Theme Context hasn't been set.");
		}
	}
}
