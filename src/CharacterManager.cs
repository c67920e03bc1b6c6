using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;

//! The playable characters as the store sells them ("Character00"...), eAvatar in the order of CharacterNames
public enum eAvatar
{
	None = -1,
	Ronaldo,
	MonkeyKing,
	Miderel,
	Universe,
}

//! The player's character and what it wears (the outfit saved per character in User's settings, "Outfit_{name}_{front}"),
//! which characters are unlocked, their tokens, and the character model shown in the menus and popups.
public class CharacterManager : SingletonMonoBehaviour<CharacterManager>
{
	[Serializable]
	public class WindowDisplayData
	{
		public Vector2 FocalPoint;
		public float Scale = 1f;
		public float Rotation;
	}

	public enum TCharacter { Jalrania, Monkey, Miderel, Universe }

	private static readonly string[] k_Fronts = { "Gear", "Headgear", "Skateboard" };

	public string[] CharacterNames = { "Jalrania", "Monkey", "Miderel", "Universe" };
	//! The prefix of each character's items in the store ("RonCharacter_Agent")
	public string[] CharacterAssetNames = { "Ron", "Monkey", "Miderel", "Universe" };
	public int MaxTokens = 100;
	public string TokenGraphicName = "Icon_Graphic_Token";

	//! The model as shown: whose it is and what it wears, front by front
	private int m_ModelIndex;
	private readonly Dictionary<string, string> m_ModelItems = new Dictionary<string, string>();
	private ParticleSystem m_SkateboardTrail;

	public int CharacterIndex { get; private set; }
	public bool IsCamraWindowActive { get; private set; }
	public WindowDisplayData DisplayedWindow { get; private set; }

	public string CharacterName
	{
		get { return CharacterNames[CharacterIndex]; }
	}

	public override void Awake()
	{
		base.Awake();
		int index;
		User.Instance.GetSetting("Outfit_Character", out index);
		CharacterIndex = Mathf.Clamp(index, 0, CharacterNames.Length - 1);
		RefreshCharacter();
	}

	//! Makes that character the player's; lShowModel also dresses the model shown.
	public void InitCharacter(int lIndex, bool lShowModel)
	{
		CharacterIndex = Mathf.Clamp(lIndex, 0, CharacterNames.Length - 1);
		if (lShowModel)
		{
			RefreshCharacter();
		}
	}

	public StoreItem GetCharacterItem(int lIndex)
	{
		return StoreManager.Instance.FindItemName("Character", string.Format("Character{0:00}", lIndex));
	}

	public bool IsCharacterEnabled(int lIndex)
	{
		StoreItem item = lIndex >= 0 && lIndex < CharacterNames.Length ? GetCharacterItem(lIndex) : null;
		return item != null && item.ItemEnabled;
	}

	//! Bought, or free
	public bool IsCharacterUnlocked(int lIndex)
	{
		StoreItem item = lIndex >= 0 && lIndex < CharacterNames.Length ? GetCharacterItem(lIndex) : null;
		return item != null && (User.Instance.CheckPurchase(item.ItemId) || IsFree(item));
	}

	//! Miderel, the bonus character, opens the bulletins' sales and events
	public bool IsBonusCharacterUnlocked()
	{
		return IsCharacterUnlocked((int)TCharacter.Miderel);
	}

	//! The bonus character's items stay hidden until it is unlocked
	public static bool CheckHidden(StoreItem lItem)
	{
		string bonus = Instance.CharacterAssetNames[(int)TCharacter.Miderel] + "Character_";
		return lItem.Name.StartsWith(bonus, StringComparison.Ordinal) && !Instance.IsBonusCharacterUnlocked();
	}

	//! A free gift to collect
	public bool CheckGift(StoreItem lItem)
	{
		return !User.Instance.CheckPurchase(lItem.ItemId) && Array.Exists(lItem.Rewards, r => r is ObjectTagRewardPackage && ((ObjectTagRewardPackage)r).Tag == "Gift");
	}

	//! The tokens a character has collected (by its name or its eAvatar name; null for the player's character)
	public int GetCharacterTokens(string lCharacter)
	{
		int index = lCharacter == null ? CharacterIndex : Array.IndexOf(CharacterNames, lCharacter);
		eAvatar avatar;
		if (index < 0 && Enum.TryParse(lCharacter, out avatar))
		{
			index = (int)avatar;
		}
		int tokens;
		User.Instance.GetSetting("Tokens_" + CharacterNames[Mathf.Max(index, 0)], out tokens);
		return tokens;
	}

	//! The character's outfits (Gear) that are owned, the free ones too when asked
	public StoreItem[] FindFullOwnedOutfits(eAvatar lCharacter, int lParts, bool lIncludeFree)
	{
		StoreFront gear = StoreManager.Instance.FindStoreFront(k_Fronts[0]);
		if (gear == null)
		{
			return new StoreItem[0];
		}
		string prefix = CharacterAssetNames[(int)lCharacter] + "Character_";
		return Array.FindAll(gear.Items, i => i.Name.StartsWith(prefix, StringComparison.Ordinal) && (User.Instance.CheckPurchase(i.ItemId) || (lIncludeFree && IsFree(i))));
	}

	//! A character with nothing on yet wears the first free item of each front that is made for it
	public void SetDefaultOutfits()
	{
		for (int i = 0; i < CharacterNames.Length; i++)
		{
			foreach (string front in k_Fronts)
			{
				string key = string.Format("Outfit_{0}_{1}", CharacterNames[i], front), worn;
				StoreFront items = StoreManager.Instance.FindStoreFront(front);
				StoreItem free = items == null ? null : Array.Find(items.Items, item => item.ItemEnabled && IsFree(item) && item.CheckCharacter(CharacterNames[i]));
				if (free != null && !User.Instance.GetSetting(key, out worn))
				{
					User.Instance.SetSetting(key, free.Name);
				}
			}
		}
		RefreshCharacter();
	}

	private static bool IsFree(StoreItem lItem)
	{
		return lItem.Costs.Length == 0 || (lItem.Costs[0] is CoinPackage && ((CoinPackage)lItem.Costs[0]).Coins == 0);
	}

	// ---- The model shown ----

	//! Dresses the model as the player's character, in what it wears
	public void RefreshCharacter()
	{
		m_ModelIndex = CharacterIndex;
		foreach (string front in k_Fronts)
		{
			string item;
			User.Instance.GetSetting(string.Format("Outfit_{0}_{1}", CharacterName, front), out item);
			m_ModelItems[front] = item;
		}
	}

	public void RefreshSkateboard()
	{
		string board;
		User.Instance.GetSetting(string.Format("Outfit_{0}_Skateboard", CharacterName), out board);
		m_ModelItems["Skateboard"] = board;
	}

	//! Puts that item on the model (a preview until it is saved)
	public void ChangeItem(string lFront, string lItem)
	{
		m_ModelItems[lFront] = lItem;
	}

	public void ChangeSkateboardUpgrade(string lBoard, bool lUpgraded)
	{
		m_ModelItems["Skateboard"] = lBoard;
	}

	//! A character dressed for a popup
	public void LoadCharacter(eAvatar lCharacter, string lGear, string lHeadgear, string lSkateboard)
	{
		m_ModelIndex = (int)lCharacter;
		m_ModelItems["Gear"] = lGear;
		m_ModelItems["Headgear"] = lHeadgear;
		m_ModelItems["Skateboard"] = lSkateboard;
	}

	public void ResetCharacter()
	{
		RefreshCharacter();
	}

	public void AttachSkateboardTrail(ParticleSystem lTrail)
	{
		RemoveSkateboardTrail();
		m_SkateboardTrail = lTrail;
		if (lTrail != null)
		{
			lTrail.Play();
		}
	}

	public void RemoveSkateboardTrail()
	{
		if (m_SkateboardTrail != null)
		{
			m_SkateboardTrail.Stop();
		}
		m_SkateboardTrail = null;
	}

	//! The model in a window of a screen, at that place, size and turn
	public void DisplayCharacterWindow(WindowDisplayData lData)
	{
		DisplayedWindow = lData;
		IsCamraWindowActive = true;
	}

	public void DisplayCharacterWindow(Vector2 lFocalPoint, float lScale, float lRotation)
	{
		DisplayCharacterWindow(new WindowDisplayData { FocalPoint = lFocalPoint, Scale = lScale, Rotation = lRotation });
	}

	public void DisplayCharacterPosition(WindowDisplayData lData)
	{
		DisplayedWindow = lData;
	}

	public void DisplayCharacterPosition(Vector2 lFocalPoint, float lScale, float lRotation)
	{
		DisplayCharacterPosition(new WindowDisplayData { FocalPoint = lFocalPoint, Scale = lScale, Rotation = lRotation });
	}

	public void StopDisplayCharacterWindow()
	{
		IsCamraWindowActive = false;
		DisplayedWindow = null;
	}

	// No renderer here: the avatar image and the blob shadow need no redraw.
	public void RenderAvatar() { }
	public void ResetShadow() { }
}
