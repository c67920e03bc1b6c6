using System;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;

namespace EvneDor.Store.Core
{
	//! What the game knows of a store item beyond the catalogue: a discount for a while (a daily event), its
	//! costs then lowered and the full ones kept.
	public partial class StoreItem
	{
		private StoreCostPackage[] m_FullCosts;

		public bool IsDiscounted { get { return m_FullCosts != null; } }
		//! The part taken off the coin and gem prices (0.25 = a quarter off), each kept only on an item priced in it
		public float coinDiscount { get; private set; }
		public float gemDiscount { get; private set; }

		public void SetDiscountedCosts(float pCoinDiscount, float pGemDiscount)
		{
			RemoveDiscount();
			coinDiscount = Array.Exists(Costs, cost => cost is CoinPackage) ? pCoinDiscount : 0f;
			gemDiscount = Array.Exists(Costs, cost => cost is GemPackage) ? pGemDiscount : 0f;
			m_FullCosts = Costs;
			Costs = Array.ConvertAll(Costs, cost =>
			{
				if (cost is CoinPackage)
				{
					return new CoinPackage { Coins = Mathf.RoundToInt(((CoinPackage)cost).Coins * (1f - pCoinDiscount)) };
				}
				if (cost is GemPackage)
				{
					return new GemPackage { Gems = Mathf.RoundToInt(((GemPackage)cost).Gems * (1f - pGemDiscount)) };
				}
				return cost;
			});
		}

		public void RemoveDiscount()
		{
			if (m_FullCosts != null)
			{
				Costs = m_FullCosts;
				m_FullCosts = null;
			}
			coinDiscount = gemDiscount = 0f;
		}
	}
}

//! The store items as the game shows them: whose they are (the item names start with the character's asset name,
//! "RonCharacter_Agent"; the characters themselves are "Character00"...), their text and pictures.
public static class StoreItemExtensions
{
	//! The characters the item is for: by its name, or (a pack) by the names of the items it gives
	public static eAvatar[] GetCharacters(this EvneDor.Store.Core.StoreItem lItem)
	{
		List<eAvatar> characters = new List<eAvatar>();
		AddCharacters(lItem.Name, characters);
		foreach (EvneDor.Store.Core.StoreRewardPackage reward in lItem.Rewards)
		{
			if (characters.Count == 0 && reward is ItemReferenceReward)
			{
				AddCharacters(((ItemReferenceReward)reward).ItemRef, characters);
			}
		}
		return characters.ToArray();
	}

	private static void AddCharacters(string lName, List<eAvatar> lCharacters)
	{
		string[] assets = CharacterManager.Instance.CharacterAssetNames;
		int index;
		if (lName.StartsWith("Character", StringComparison.Ordinal) && int.TryParse(lName.Substring(9), out index))
		{
			lCharacters.Add((eAvatar)index);
		}
		for (int i = 0; i < assets.Length; i++)
		{
			if (lName.StartsWith(assets[i] + "Character_", StringComparison.Ordinal) && !lCharacters.Contains((eAvatar)i))
			{
				lCharacters.Add((eAvatar)i);
			}
		}
	}

	//! True when the item is for a character this game knows
	public static bool HasKnownCharacters(this EvneDor.Store.Core.StoreItem lItem)
	{
		return lItem.GetCharacters().Length > 0;
	}

	//! True when the item is for that character (by name), or for any
	public static bool CheckCharacter(this EvneDor.Store.Core.StoreItem lItem, string lCharacterName)
	{
		eAvatar[] characters = lItem.GetCharacters();
		int index = Array.IndexOf(CharacterManager.Instance.CharacterNames, lCharacterName);
		return string.IsNullOrEmpty(lCharacterName) || characters.Length == 0 || Array.IndexOf(characters, (eAvatar)index) >= 0;
	}

	//! True when this device can show the item (every item here: nothing is drawn)
	public static bool CheckPerformance(this EvneDor.Store.Core.StoreItem lItem)
	{
		return true;
	}

	public static string GetClothingItemTexturePath(this EvneDor.Store.Core.StoreItem lItem, int lCharacterIndex)
	{
		string[] names = CharacterManager.Instance.CharacterNames;
		return string.Format("Characters/{0}/Thumbnails/{1}", names[Mathf.Clamp(lCharacterIndex, 0, names.Length - 1)], lItem.Name);
	}

	public static string GetLocaleId(this EvneDor.Store.Core.StoreItem lItem)
	{
		return lItem.Name;
	}

	public static string GetSpriteName(this EvneDor.Store.Core.StoreItem lItem)
	{
		return "Icon_" + lItem.Name;
	}
}
