using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.Store.Core;
using UnityEngine;

//! The double-coins offer: once the main menu has been seen, a timer runs for a while, with a tile on the menu;
//! the offer is shown once, until the double coins are bought.
public class DoubleCoinsPromoPopup : UISingletonScreen<DoubleCoinsPromoPopup>, IMessage
{
	private const double k_OfferHours = 24;

	public UILabel m_TimerLabel;

	protected override string m_ScreenName { get { return "DoubleCoinsPromo"; } }

	private void Update()
	{
		if (IsScreenActive)
		{
			m_TimerLabel.text = GetTimeRemainingAsString();
		}
	}

	//! The offer itself: its price and its purchase
	public void OpenOffer()
	{
		HideMenu();
		DoubleCoinPopup.Instance.ShowMenu();
	}

	private static DateTime? OfferStart
	{
		get
		{
			long start;
			return User.Instance.GetSetting("DoubleCoinsPromoStart", out start) ? new DateTime(start, DateTimeKind.Utc) : (DateTime?)null;
		}
	}

	public static void InitialMainMenuTrigger()
	{
		if (OfferStart == null)
		{
			User.Instance.SetSetting("DoubleCoinsPromoStart", DateTime.UtcNow.Ticks);
		}
		MainMenuScreen.Instance.SetDoubleCoinPromoVisible(IsTimerValid() && !ItemsPurchased());
	}

	public static bool IsTimerValid()
	{
		return OfferStart != null && DateTime.UtcNow < OfferStart.Value.AddHours(k_OfferHours);
	}

	public static bool ItemsPurchased()
	{
		StoreItem item = StoreManager.Instance.FindItemName("BoostIAP", "DoubleCoins");
		return item == null || User.Instance.CheckPurchase(item.ItemId);
	}

	public static string GetTimeRemainingAsString()
	{
		return OfferStart == null ? string.Empty : (OfferStart.Value.AddHours(k_OfferHours) - DateTime.UtcNow).ToReadableString();
	}

	public static void CreateMessage()
	{
		if (IsTimerValid() && !ItemsPurchased())
		{
			MessageManager.Instance.CreateMessage("DoubleCoinsPromo");
		}
	}

	bool IMessage.IsScreenActive { get { return IsScreenActive; } }
	public void MessageSetup(MessageManager.MessageData pMsg) { }
	public bool ReadyToDisplayMessage() { return IsTimerValid() && !ItemsPurchased(); }
	public void OnMessageManagerWillShow() { }
	public void OnTestMessage(out object pMessageData) { pMessageData = null; }
}

//! A flash sale from a bulletin: the item on sale, its old and new price and the time left
public class FlashSalePopup : UISingletonScreen<FlashSalePopup>, IMessage
{
	public UILabel m_TitleLabel;
	public UILabel m_TimerLabel;
	public PriceRewardLabel m_OldPrice;
	public PriceRewardLabel m_Price;

	protected override string m_ScreenName { get { return "FlashSale"; } }

	//! The sale is the one FlashSaleMgr holds, whether or not its message was shown
	private SalesBulletin m_Sale
	{
		get { return FlashSaleMgr.Instance.activeSale; }
	}

	//! The item on sale as the catalogue sells it
	private StoreItem Item
	{
		get { return StoreManager.Instance.FindItemID(m_Sale.RewardItem.ItemId); }
	}

	public void SetupFromBulletin(SalesBulletin lSale)
	{
		m_TitleLabel.text = LocalisationManager.Instance.GetLocalisation("Store_" + lSale.RewardItem.Name);
		m_OldPrice.gameObject.SetActive(lSale.OldCosts != null && lSale.OldCosts.Length > 0);
		if (m_OldPrice.gameObject.activeSelf)
		{
			m_OldPrice.SetFromItem(new StoreItem { Costs = lSale.OldCosts });
		}
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		if (m_Sale != null && Item != null)
		{
			SetupFromBulletin(m_Sale);
			m_Price.SetFromItem(Item);
		}
	}

	public void BuyPressed()
	{
		StoreManager.Instance.PurchaseComplete -= OnPurchaseComplete;
		StoreManager.Instance.PurchaseComplete += OnPurchaseComplete;
		StoreManager.Instance.ShopBuyCallback(Item, StoreManager.Instance.FindStoreFront(Item.ItemId).Name);
	}

	private void OnPurchaseComplete(object lSender, StoreItem lItem)
	{
		StoreManager.Instance.PurchaseComplete -= OnPurchaseComplete;
		HideMenu();
	}

	public bool IsReadyToDisplay()
	{
		return m_Sale != null && SelnoRelTime.EpochToDateTime(m_Sale.EndTimestamp) > SelnoRelTime.UtcNow;
	}

	public string GetTimeRemainString()
	{
		return m_Sale == null ? string.Empty : (SelnoRelTime.EpochToDateTime(m_Sale.EndTimestamp) - SelnoRelTime.UtcNow).ToReadableString();
	}

	private void Update()
	{
		if (IsScreenActive)
		{
			m_TimerLabel.text = GetTimeRemainString();
		}
	}

	bool IMessage.IsScreenActive { get { return IsScreenActive; } }

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
		if (pMsg.messageData is SalesBulletin)
		{
			SetupFromBulletin((SalesBulletin)pMsg.messageData);
		}
	}

	public bool ReadyToDisplayMessage() { return IsReadyToDisplay(); }
	public void OnMessageManagerWillShow() { }
	public void OnTestMessage(out object pMessageData) { pMessageData = m_Sale; }
}

//! Meet a character: shown once for each character the player has not played yet, when it is unlocked
public class MeetCharacterPopup : UISingletonScreen<MeetCharacterPopup>, IMessage
{
	public UILabel m_NameLabel;

	protected override string m_ScreenName { get { return "MeetCharacter"; } }

	private int m_Character = -1;

	//! The player takes the new character for the next run
	public void PlayAs()
	{
		HideMenu();
		MainMenuScreen.Instance.Character_Force(m_Character);
	}

	public void CreateMessage()
	{
		for (int i = 0; i < CharacterManager.Instance.CharacterNames.Length; i++)
		{
			bool met;
			User.Instance.GetSetting("MetCharacter_" + i, out met);
			if (!met && i != CharacterManager.Instance.CharacterIndex && CharacterManager.Instance.IsCharacterUnlocked(i))
			{
				m_Character = i;
				MessageManager.Instance.CreateMessage("MeetCharacter");
				return;
			}
		}
	}

	bool IMessage.IsScreenActive { get { return IsScreenActive; } }
	public void MessageSetup(MessageManager.MessageData pMsg) { }
	public bool ReadyToDisplayMessage() { return m_Character >= 0; }
	public void OnMessageManagerWillShow()
	{
		User.Instance.SetSetting("MetCharacter_" + m_Character, true);
		m_NameLabel.text = LocalisationManager.Instance.GetLocalisation("CharacterName" + m_Character);
	}
	public void OnTestMessage(out object pMessageData) { pMessageData = m_Character; }
}

//! A push sale: a flash sale that the phone also announces as a notification, once for each sale
public class PushSaleMgr : SingletonMonoBehaviour<PushSaleMgr>
{
	public PushSalesBulletin activeSale { get; private set; }

	public void OnBulletin(PushSalesBulletin lSale)
	{
		if (activeSale != null && activeSale.Identifier == lSale.Identifier)
		{
			return;
		}
		activeSale = lSale;
		Debug.Log("[Push] Sale notification: " + LocalisationManager.Instance.GetLocalisation("Store_" + lSale.RewardItem.Name));
		FlashSaleMgr.Instance.OnBulletin(lSale);
	}
}

//! The prizes a mystery box may hold, over the box opened: a panel for each rarity, listing the prizes of the
//! server's list that are that rare
public class MysteryBoxPrizePopup : UISingletonScreen<MysteryBoxPrizePopup>
{
	public MysteryBoxPrizeDistribution.Rarities[] m_Categories = new MysteryBoxPrizeDistribution.Rarities[0];
	public UIGrid m_Grid;
	public MysteryBoxPanel m_PanelPrefab;

	protected override string m_ScreenName { get { return "MysteryBoxPrize"; } }

	public override void ShowMenu()
	{
		base.ShowMenu();
		Generic.DestroyChildren(m_Grid.transform);
		List<EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize> prizes = new List<EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize>(MysteryBoxManager.Instance.PrizeList);
		foreach (MysteryBoxPrizeDistribution.Rarities category in m_Categories)
		{
			MysteryBoxPanel panel = NGUITools.AddChild(m_Grid.gameObject, m_PanelPrefab.gameObject).GetComponent<MysteryBoxPanel>();
			panel.name = category.m_Id;
			panel.InitWithCategory(category, m_Grid.cellHeight);
			foreach (var prize in prizes.FindAll(p => p.probability >= category.m_MinProbability))
			{
				NGUITools.AddChild(panel.commonGrid.gameObject, panel.categoryItemPrefab).GetComponent<UILabel>().text = LocalisationManager.Instance.GetLocalisationPlural(prize.prizeName, 2);
				prizes.Remove(prize);
			}
		}
		m_Grid.repositionNow = true;
	}
}

//! Asks the player to rate the game
public class RateMeScreen : UISingletonScreen<RateMeScreen>
{
	protected override string m_ScreenName { get { return "RateMe"; } }
}

//! A newer version of the game is available
public class UpdateAvailablePopup : UISingletonScreen<UpdateAvailablePopup>
{
	protected override string m_ScreenName { get { return "UpdateAvailable"; } }
}

//! Save me with gems: how many gems it costs this time
public class SaveMeGemsPopup : UISingletonScreen<SaveMeGemsPopup>
{
	public UILabel m_CostLabel;

	private int m_Gems;

	protected override string m_ScreenName { get { return "SaveMeGems"; } }

	public void ShowMenu(int lGems)
	{
		m_Gems = lGems;
		ShowMenu();
		m_CostLabel.text = lGems.ToString();
	}

	//! The gems the save-me lacks from the need-more popup, then the save-me is paid
	public void GetGems()
	{
		HideMenu();
		NeedMorePopup.Instance.DisplayPanel(NeedMorePopup.ECurrencyType.Gems, m_Gems, SaveMeScreen.Instance.SaveMeWithGems);
	}

	public void Cancel()
	{
		HideMenu();
		SaveMeScreen.Instance.ResumeTimer();
	}
}
