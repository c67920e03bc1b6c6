using System;
using EvneDor;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.Store.Core;
using UnityEngine;

//! The double-coins offer: once the main menu has been seen, a timer runs for a while, with a tile on the menu;
//! the offer is shown once, until the double coins are bought.
public class DoubleCoinsPromoPopup : UISingletonScreen<DoubleCoinsPromoPopup>, IMessage
{
	private const double k_OfferHours = 24;

	protected override string m_ScreenName { get { return "DoubleCoinsPromo"; } }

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

	private SalesBulletin m_Sale;

	protected override string m_ScreenName { get { return "FlashSale"; } }

	public void SetupFromBulletin(SalesBulletin lSale)
	{
		m_Sale = lSale;
		m_TitleLabel.text = LocalisationManager.Instance.GetLocalisation("Store_" + lSale.RewardItem.Name);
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
	protected override string m_ScreenName { get { return "MeetCharacter"; } }

	private int m_Character = -1;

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
	public void OnMessageManagerWillShow() { User.Instance.SetSetting("MetCharacter_" + m_Character, true); }
	public void OnTestMessage(out object pMessageData) { pMessageData = m_Character; }
}

//! A push sale: a sale the phone announces as a notification while it lasts
public class PushSaleMgr : SingletonMonoBehaviour<PushSaleMgr>
{
	public PushSalesBulletin activeSale { get; private set; }

	public void OnBulletin(PushSalesBulletin lSale)
	{
		activeSale = lSale;
		Debug.Log("[Push] Sale notification scheduled: " + lSale.Identifier);
	}
}

//! The prize of a mystery box, shown over the box opened
public class MysteryBoxPrizePopup : UISingletonScreen<MysteryBoxPrizePopup>
{
	protected override string m_ScreenName { get { return "MysteryBoxPrize"; } }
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

	protected override string m_ScreenName { get { return "SaveMeGems"; } }

	public void ShowMenu(int lGems)
	{
		ShowMenu();
		m_CostLabel.text = lGems.ToString();
	}
}
