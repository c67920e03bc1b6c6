/*
 * Picks a store item the player can now afford and shows it in a popup with a character preview
 * and a buy button. CreateMessage runs CheckForAffordableItem, which sorts affordable, unowned
 * Gear and Skateboard items into coin, gem and token lists. It then picks one item from the first
 * non-empty list in m_CurrencyPriority and passes it to the MessageManager. The message data comes
 * back through MessageSetup into m_Item, which ReadyToDisplayMessage, RefreshDisplay and
 * BuyButtonPressed all read. Throughout, only the first entry of an item's Costs decides its
 * currency.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using System;

public class CanAffordPopup : UISingletonScreen<CanAffordPopup>, IMessage
{
    #region Public Members
	/// <summary>
	/// How SelectItem chooses among the items in the winning currency list: a uniform random pick,
	/// the highest price, or the lowest price.
	/// </summary>
	public enum eSelectionMode
	{
		Random,
		Priciest,
		Cheapest
	}
	/// <summary>
	/// Currency kinds that m_CurrencyPriority puts in order; GetItemList maps each one to its
	/// candidate list.
	/// </summary>
	public enum CostPriorityType
	{
		Coins,
		Gems,
		Tokens
	}
	/// <summary>
	/// Pairs an avatar with the window layout used for its preview; GetDisplayData looks entries up
	/// by Character.
	/// </summary>
	[System.Serializable]
	public class CharacterInfo
	{
		#region Member Variables
		[SerializeField] private eAvatar m_Character;
		[SerializeField] private CharacterManager.WindowDisplayData displayData;
		#endregion
		
		#region Properties
		public eAvatar Character
		{
			get{ return m_Character; }
		}
		
		public CharacterManager.WindowDisplayData Display
		{
			get{ return displayData; }
		}
		#endregion
	}
	#endregion
	
	#region Member Variables
	[Header("-= Item Selection Mode =-")]
	[SerializeField] private eSelectionMode m_Mode;
	/// <summary>
	/// Checked in array order, and the first currency whose list has any candidate wins. A currency
	/// left out of this array is never chosen, and if no list has items, m_Item stays null.
	/// </summary>
	[SerializeField] private CostPriorityType[] m_CurrencyPriority;
	
	[Header("-= Textures =-")]
	[SerializeField] private UITexture m_IconTexture;
	
	[Header("-= Audio =-")]
	[SerializeField] private UIPlaySound m_BuySound;
	[SerializeField] private AudioClip m_CoinPurchase;
	[SerializeField] private AudioClip m_GemPurchase;
	[SerializeField] private AudioClip m_TokenPurchase;
	
	[Header("-= Other =-")]
	[SerializeField] private PriceRewardLabel m_PriceLabel;
	[SerializeField] private UILabel m_DescriptionLabel;
	[SerializeField] private UILabel m_BuyLabel;
	[SerializeField] private CharacterInfo[] m_DisplayData;
	
	/// <summary>
	/// The item being offered. CheckForAffordableItem sets it, and MessageSetup can then replace
	/// it. When it is null, RefreshDisplay returns early and ReadyToDisplayMessage reports false.
	/// </summary>
	private StoreItem m_Item;
	private PopupCharacterHandler m_CharacterHandler = new PopupCharacterHandler();
	
	/// <summary>
	/// Candidate lists are rebuilt on every CheckForAffordableItem call; each holds items whose
	/// first cost is in that currency, with no duplicates.
	/// </summary>
	private List<StoreItem> m_CoinItems = new List<StoreItem>();
	private List<StoreItem> m_GemItems = new List<StoreItem>();
	private List<StoreItem> m_TokenItems = new List<StoreItem>();
	#endregion
	
	#region Properties
	public StoreItem CurrentItem
	{
		get{ return m_Item; }
	}

    protected override string m_ScreenName
    {
        get
        {
            return "CanAffordPopup";
        }
    }
    #endregion
	
	#region Base Class Overrides
	/// <summary>
	/// The base show runs first, so the screen is up before the labels, icon and preview are filled
	/// from m_Item.
	/// </summary>
	public override void ShowMenu()
	{
		base.ShowMenu();
		RefreshDisplay();
	}
	#endregion
	
	#region Display Methods
	public void RefreshDisplay()
	{
		if(m_Item == null)
		{
			return;
		}
		
		SetButtonSound();
		// Update the price label
		m_PriceLabel.SetFromItem(m_Item);
		
		// Update the icon
		m_IconTexture.mainTexture = Resources.Load<Texture2D>(m_Item.GetClothingItemTexturePath(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex));
		
		
		// Localised word for the kind of wearable: any item whose name contains Skateboard counts
		// as a board, and everything else counts as an outfit.
		string lWearable = string.Empty;
		
		if(m_Item.Name.Contains ("Skateboard") == true)
		{
			lWearable = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Skateboard);
		}
		else
		{
			lWearable = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.OutfitGeneric);
		}
		
		// Get the currency
		string lCurrency = GetCurrencyString(m_Item);
		
		// Update the description label
		m_DescriptionLabel.text= string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.YouCanNowAfford_Item_Body),
			GetCurrencyString(m_Item), 
			SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_Item.Name),
			lWearable);
		
		// Update the buy label
		m_BuyLabel.text = GetBuyString(m_Item);
		
		// Find the relevant details
		string lOutfit = string.Empty;
		string lBoard = string.Empty;
		
		// The same name test sends the item to either the board slot or the outfit slot of the
		// preview; the other slot is passed empty.
		if(m_Item.Name.Contains("Skateboard"))
		{
			lBoard = m_Item.Name;
		}
		else
		{
			lOutfit = m_Item.Name;
		}
		
		eAvatar lChar = (eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex;
		
		// The display data is null when m_DisplayData has no entry for this character.
		m_CharacterHandler.SetupCharacterForPopup(GetDisplayData(lChar), lChar, lOutfit, string.Empty, lBoard);
	}
	
	/// <summary>
	/// The preview character is reset before the base hide runs.
	/// </summary>
	public override void HideMenu()
	{
		m_CharacterHandler.ResetCharacter();
		base.HideMenu();
	}
    #endregion
	
	#region Misc Methods
	/// <summary>
	/// Does nothing when no MessageManager exists. Otherwise the item is chosen now and passed as
	/// message data, even when it is null.
	/// </summary>
	public static void CreateMessage()
	{
		if(SingletonMonoBehaviour<MessageManager>.Instance != null)
		{
			Instance.CheckForAffordableItem();
			SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("CanAffordPopup", Instance.m_Item);
		}
	}
	
	/// <summary>
	/// Token items are unlocked through the user's Purchase by id, while coin and gem items go
	/// through the store's Purchase. m_Item must be set, because Costs[0] is read straight away.
	/// </summary>
	public void BuyButtonPressed()
	{
		if(m_Item.Costs[0] is TokenPackage)
		{
			SingletonMonoBehaviour<User>.Instance.Purchase(m_Item.ItemId);
		}
		else
		{
			SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_Item, null);
		}

		eAvatar lChar = (eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex;
        // Stores the item name under a key built from the character's name and the name of the
        // storefront that holds the item, for example Outfit_<name>_Skateboard for a board.
        SingletonMonoBehaviour<User>.Instance.SetSetting("Outfit_" + SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames[(int)lChar] + "_" + SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(m_Item.ItemId).Name, m_Item.Name);
		
		HideMenu();
	}
	
	/// <summary>
	/// A linear scan that returns the first matching entry's display data, or null when the
	/// character has no entry.
	/// </summary>
	public CharacterManager.WindowDisplayData GetDisplayData(eAvatar lCharacter)
	{
		for(int i=0; i<m_DisplayData.Length; i++)
		{
			if(m_DisplayData[i].Character == lCharacter)
			{
				return m_DisplayData[i].Display;
			}
		}
		
		return null;
	}
	
	public void CheckForAffordableItem()
	{
		// The lists and m_Item are reset first, so results from an earlier call never carry into
		// this one.
		m_CoinItems.Clear();
		m_GemItems.Clear();
		m_TokenItems.Clear();
		
		StoreFront lFront = null;
		
		eAvatar lChar = (eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex;

		m_Item = null;
		
		// Check the gear for outfits
		lFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Gear");
		
		if(lFront != null)
		{			
			for(int i=0; i<lFront.Items.Length; i++)
			{
				// A Gear item counts only when it is not yet owned and its character list includes
				// the current character.
				if(SingletonMonoBehaviour<User>.Instance.CheckPurchase(lFront.Items[i].ItemId) == false)
				{
					List<eAvatar> lChars = new List<eAvatar>(lFront.Items[i].GetCharacters());
					
					if(lChars.Contains(lChar) == true)
					{	
						// Int check to make sure it isn't a coin only item
						if(CanAfford(lFront.Items[i]) == true && GetCurrencyInt(lFront.Items[i]) > 0)
						{
							StorePotentialItem(lFront.Items[i]);
						}
					}
				}
			}
		}
		
		// Check the gear for skateboards
		lFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Skateboard");
		
		if(lFront != null)
		{			
			for(int i=0; i<lFront.Items.Length; i++)
			{
				// Skateboard sets are named xxx_Board or xxx_Lit, so we can ignore them here
				if(lFront.Items[i].Name.Contains("_") == false)
				{
					if(SingletonMonoBehaviour<User>.Instance.CheckPurchase(lFront.Items[i].ItemId) == false)
					{
						if(CanAfford(lFront.Items[i]) == true && GetCurrencyInt(lFront.Items[i]) > 0)
						{
							//No checks performed for characters becasue the boards dont have character restrictions
							StorePotentialItem(lFront.Items[i]);
						}
					}
				}
			}
		}
		
		List<StoreItem> lList = null;
		
		// Example: with priority [Gems, Coins], one affordable coin item and two gem items, the
		// pick comes from the gem list by m_Mode and the coin item is never considered.
		for(int i=0; i<m_CurrencyPriority.Length; i++)
		{
			lList = GetItemList(i);
				
			if(lList != null && lList.Count > 0)
			{
				// Found a top priority item - stop checking lower priorities
				m_Item = SelectItem(lList, m_Mode);
				break;
			}
		}
	}
    #endregion
	
	#region Private Methods
	private List<StoreItem> GetItemList(int lPriority)
	{
		// A slot index outside the array returns null, as does a value that the switch does not
		// cover.
		if(lPriority >= 0 && lPriority < m_CurrencyPriority.Length)
		{
			switch(m_CurrencyPriority[lPriority])
			{
			case CostPriorityType.Coins:
				return m_CoinItems;
			case CostPriorityType.Gems:
				return m_GemItems;
			case CostPriorityType.Tokens:
				return m_TokenItems;
			}
		}
		
		return null;
	}
	
	private void StorePotentialItem(StoreItem lItem)
	{
		// Items whose first cost is none of the three package types are dropped.
		if(lItem.Costs[0] is CoinPackage && m_CoinItems.Contains(lItem) == false)
		{
			m_CoinItems.Add(lItem);
		}
		else if(lItem.Costs[0] is GemPackage && m_GemItems.Contains(lItem) == false)
		{
			m_GemItems.Add(lItem);
		}
		else if(lItem.Costs[0] is TokenPackage && m_TokenItems.Contains(lItem) == false)
		{
			m_TokenItems.Add(lItem);
		}
	}
	
	private StoreItem SelectItem(List<StoreItem> lFromList, eSelectionMode lMode)
	{
		StoreItem lItemToReturn = null;
		
		if(lFromList.Count > 0)
		{
			switch(lMode)
			{
			case eSelectionMode.Random:
				// Range with int arguments excludes the upper bound, so the index stays between 0
				// and Count-1.
				lItemToReturn = lFromList[UnityEngine.Random.Range(0, lFromList.Count)];
				break;
			case eSelectionMode.Priciest:
				lItemToReturn = lFromList[0];
				int lBestPrice = GetCurrencyInt(lItemToReturn);
				
				for(int i=1; i<lFromList.Count; i++)
				{
					int lPrice = GetCurrencyInt(lFromList[i]);

					// The strict comparison keeps the earliest item on ties: prices 50, 80, 80, 20
					// return the item at index 1.
					if(lPrice > lBestPrice)
					{
						lBestPrice = lPrice;
						lItemToReturn = lFromList[i];
					}
				}
				break;
			case eSelectionMode.Cheapest:
				lItemToReturn = lFromList[0];
				int lCheapestPrice = GetCurrencyInt(lItemToReturn);
				
				for(int i=1; i<lFromList.Count; i++)
				{
					int lPrice = GetCurrencyInt(lFromList[i]);

					// Prices 50, 80, 20, 20 return the item at index 2, again the earliest of the
					// equal prices.
					if(lPrice < lCheapestPrice)
					{
						lCheapestPrice = lPrice;
						lItemToReturn = lFromList[i];
					}
				}
				break;
			}
		}
		
		return lItemToReturn;
	}
	
	private void SetButtonSound()
	{
		if(m_Item != null)
		{
			if(m_Item.Costs[0] is CoinPackage)
			{
				m_BuySound.audioClip = m_CoinPurchase;
			}
			else if(m_Item.Costs[0] is GemPackage)
			{
				m_BuySound.audioClip = m_GemPurchase;
			}
			else
			{
				// Any first cost that is not coins or gems gets the token clip.
				m_BuySound.audioClip = m_TokenPurchase;
			}
		}
	}
	
	private bool CanAfford(StoreItem lItem)
	{
		// Null or empty Costs counts as not affordable.
		if(lItem.Costs != null && lItem.Costs.Length > 0)
		{
			if(lItem.Costs[0] is CoinPackage)
			{
				int lCoins=0;
				// Coin and gem balances are read from user settings, while token balances are kept
				// per character.
				SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Coins", out lCoins);
				
				return lCoins >= (lItem.Costs[0] as CoinPackage).Coins;
			}
			else if(lItem.Costs[0] is GemPackage)
			{
				int lGems=0;
				SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Gems", out lGems);
				
				return lGems >= (lItem.Costs[0] as GemPackage).Gems;
			}
			else if(lItem.Costs[0] is TokenPackage)
			{
				// The token balance is read for the item's first listed character, using its enum
				// name.
				eAvatar[] lChars = lItem.GetCharacters();
				int lTokens = SingletonMonoBehaviour<CharacterManager>.Instance.GetCharacterTokens(lChars[0].ToString());
				
				return  lTokens >= (lItem.Costs[0] as TokenPackage).Tokens;
			}
		}
		
		return false;
	}
	
	private string GetCurrencyString(StoreItem lItem)
	{
		if(lItem.Costs[0] is CoinPackage)
		{
			return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Coins);
		}
		else if(lItem.Costs[0] is GemPackage)
		{
			return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Gems);
		}
		else if(lItem.Costs[0] is TokenPackage)
		{
			return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.MysteryBox_Tokens);
		}
		
		// Fallback text for a cost type that none of the branches recognise.
		return "ERROR";
	}
	
	private string GetBuyString(StoreItem lItem)
	{
		// Token items read as an unlock rather than a purchase, matching the split in
		// BuyButtonPressed.
		if(lItem.Costs[0] is TokenPackage)
		{
			return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Unlock);
		}
		
		return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy);
	}
	
	private int GetCurrencyInt(StoreItem lItem)
	{
		if(lItem.Costs[0] is CoinPackage)
		{
			return (lItem.Costs[0] as CoinPackage).Coins;
		}
		else if(lItem.Costs[0] is GemPackage)
		{
			return (lItem.Costs[0] as GemPackage).Gems;
		}
		else if(lItem.Costs[0] is TokenPackage)
		{
			return (lItem.Costs[0] as TokenPackage).Tokens;
		}
		
		// Returns zero for an unknown cost type, and the > 0 test in CheckForAffordableItem uses
		// this to keep such items out of the candidates.
		return 0;
	}
	#endregion

	#region Messaging
	public void MessageSetup(MessageManager.MessageData pMsg)
	{
		if(pMsg.messageData != null)
		{
			// A non-null payload that is not a StoreItem sets m_Item to null; a null payload
			// leaves the item chosen by CheckForAffordableItem in place.
			m_Item = pMsg.messageData as StoreItem;
		}
	}

	/// <summary>
	/// Forwards the interface member to the screen's own IsScreenActive.
	/// </summary>
	bool IMessage.IsScreenActive 
	{
		get { return IsScreenActive; }
	}
	
	public bool ReadyToDisplayMessage()
	{
		// The message waits until an item has been set.
		return (m_Item != null);
	}
	
	public void OnMessageManagerWillShow()
	{
		
	}
	
	public void OnTestMessage(out object pMessageData)
	{
		// Supplies a fixed Gear item for each listed character in test messages, with a default
		// for any other character.
		eAvatar lChar = (eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex;
		
		switch(lChar)
		{
		case eAvatar.Ronaldo:
			pMessageData = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Gear", "RonCharacter_Agent");
			break;
		case eAvatar.MonkeyKing:
			pMessageData = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Gear", "MonkeyCharacter_Football");
			break;
		default:
			pMessageData = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Gear", "MiderelCharacter_Cool");
			break;
		}
	}
    #endregion

}
