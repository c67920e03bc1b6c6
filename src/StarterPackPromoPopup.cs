/*
 * Runs the starter-pack promo popup, which the message system shows once per player until the pack
 * is bought or a one-hour window runs out. ReadyToDisplayMessage decides whether the popup may
 * show, using two user settings: the day of year it was last shown and the tick of its first
 * reveal. ShowMenu records the reveal, fills the price and reward labels, starts a once-a-second
 * countdown and, one second later, sets up the character. Buying subscribes to store and
 * wait-panel events, and HideMenu or the handlers remove those subscriptions.
 */
using System;
using System.Collections;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;

public class StarterPackPromoPopup : UISingletonScreen<StarterPackPromoPopup>, IMessage
{
	private const string FIRST_REVEAL_TICK = "StarterPromoRevealTick";

	private const string LAST_MENU_DAY = "StarterPromoLastMenuDay";

	private const string TIME_FORMAT = "hh\\:mm\\:ss";

	private const string MESSAGE_TYPE = "StarterPackPromo";

	private const string m_PromoStoreFront = "BoostIAP";

	private const string m_PromoItemID = "StarterPack";

	[SerializeField]
	[Header("-= Popup Specific =-")]
	private UILabel m_PriceLabel;

	[SerializeField]
	private UILabel m_ABLabel;

	[SerializeField]
	private UILabel m_TimerLabel;

	[SerializeField]
	private UILabel m_GemsCount;

	[SerializeField]
	private UILabel m_BoardsCount;

	[SerializeField]
	private UILabel m_CoinsCount;

	[Header("-= Character Anchors =-")]
	public bool m_TestCharacterPositions;

	public CharacterManager.WindowDisplayData[] m_CharacterData;

	[Header("-= Other =-")]
	[SerializeField]
	private GameObject m_BuyButton;

	private bool m_IsValidPrice;

	private bool m_IsGroupA;

	private string m_TimePrefix;

	private StoreItem m_PromoItem;

	/// <summary>
	/// Only created by the delayed SetupCharacterForPopup, so null also means that setup has not
	/// run yet.
	/// </summary>
	private PopupCharacterHandler m_CharacterHandler;

	/// <summary>
	/// Set by OnTestMessage and cleared at the end of ShowMenu, so a test bypasses the display
	/// conditions only once.
	/// </summary>
	private bool m_SkipConditions;

	bool IMessage.IsScreenActive => IsScreenActive;

	protected override string m_ScreenName => "StarterPackPromo";

	public override void Start()
	{
		base.Start();
		// SetupCharacterForPopup indexes m_CharacterData by the current character index, so the
		// array needs one entry per character.
		if (m_CharacterData.Length != SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames.Length)
		{
			Debug.LogError((object)"[StartPackPromo] Not setup for all available characters");
		}
	}

	private IEnumerator _Tick()
	{
		// Runs until HideMenu stops it by name; ShowMenu must set m_TimePrefix before starting it.
		while (true)
		{
			m_TimerLabel.text = m_TimePrefix + GetTimeRemainingAsString();
			yield return new WaitForSeconds(1f);
		}
	}

	private void Update()
	{
		if (IsScreenActive && m_TestCharacterPositions && m_CharacterHandler != null)
		{
			m_CharacterHandler.UpdateCharacterPosition();
		}
	}

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
	}

	public void OnTestMessage(out object pMessageData)
	{
		m_SkipConditions = true;
		pMessageData = null;
	}

	/// <summary>
	/// Returns true when the pack is not bought and either it has never been revealed or time is
	/// left. For example, a reveal 40 minutes ago leaves 20 minutes and shows the popup; one 70
	/// minutes ago clamps to zero and does not.
	/// </summary>
	public bool ReadyToDisplayMessage()
	{
		if (m_SkipConditions)
		{
			return true;
		}
		DebugLog("Processing conditions.");
		bool result = false;
		int lSetting = -1;
		int dayOfYear = DateTime.Now.DayOfYear;
		SingletonMonoBehaviour<User>.Instance.GetSetting("StarterPromoLastMenuDay", out lSetting);
		// On the first check of a new day, the reveal tick is cleared, so the next ShowMenu starts
		// a fresh one-hour window.
		if (lSetting == -1 || lSetting != dayOfYear)
		{
			SingletonMonoBehaviour<User>.Instance.SetSetting("StarterPromoLastMenuDay", dayOfYear);
			SingletonMonoBehaviour<User>.Instance.ClearSetting("StarterPromoRevealTick");
		}
		GetItemIfNull();
		if (!SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_PromoItem.ItemId))
		{
			result = true;
			TimeSpan? timeRemaining = GetTimeRemaining();
			if (!timeRemaining.HasValue)
			{
				DebugLog("Initial reveal not occurred, we can use the dispaly lag as is.");
			}
			else
			{
				DebugLog("First reveal has occured, are we within the time limit? seconds: " + timeRemaining.Value.TotalSeconds);
				if (timeRemaining.Value.TotalSeconds <= 0.0)
				{
					DebugLog("No more time left, cancel the display flag.");
					result = false;
				}
			}
		}
		return result;
	}

	[ContextMenu("Reset PlayerPrefs to show again")]
	private void DebugResetPlayerPrefs()
	{
		SingletonMonoBehaviour<User>.Instance.ClearSetting("StarterPromoRevealTick");
		SingletonMonoBehaviour<User>.Instance.ClearSetting("StarterPromoLastMenuDay");
	}

	/// <summary>
	/// Only true while a countdown is running with time left and the found item is not bought;
	/// before any reveal there is no time span, so it returns false.
	/// </summary>
	public bool ShouldShowNotification()
	{
		GetItemIfNull();
		return GetTimeRemaining().HasValue && GetTimeRemaining().Value.TotalMilliseconds > 0.0 && m_PromoItem != null && !SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_PromoItem.ItemId);
	}

	public void OnMessageManagerWillShow()
	{
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		long lSetting = 0L;
		// The reveal tick is written only when none exists, so reopening the popup does not extend
		// the current window.
		if (!SingletonMonoBehaviour<User>.Instance.GetSetting("StarterPromoRevealTick", out lSetting))
		{
			SingletonMonoBehaviour<User>.Instance.SetSetting("StarterPromoRevealTick", DateTime.Now.Ticks);
		}
		SingletonMonoBehaviour<User>.Instance.SetSetting("StarterPromoLastMenuDay", DateTime.Now.DayOfYear);
		GetItemIfNull();
		if (m_PromoItem != null)
		{
			string text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Store_StarterPack.ToString()) + "!";
			// Only the first cost is used for the price. The callback also sets m_IsValidPrice,
			// which OnPurchasePressed checks before buying.
			InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)m_PromoItem.Costs[0], delegate(string lCostString)
			{
				m_BuyButton.SetActive(value: true);
				// An empty string or "ERROR" means no usable price, so the button shows the
				// localised Buy text and a press will only show the connectivity error.
				if (string.IsNullOrEmpty(lCostString) || lCostString.Equals("ERROR"))
				{
					m_PriceLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
					m_IsValidPrice = false;
				}
				else
				{
					m_PriceLabel.text = lCostString;
					m_IsValidPrice = true;
				}
			});
			// Each label is set from the first reward of its type found. Other reward types are
			// ignored, and a label with no matching reward keeps its current text.
			for (int i = 0; i < m_PromoItem.Rewards.Length; i++)
			{
				if (m_PromoItem.Rewards[i] is SkateboardRewardPackage)
				{
					m_BoardsCount.text = "x" + (m_PromoItem.Rewards[i] as SkateboardRewardPackage).Count;
				}
				else if (m_PromoItem.Rewards[i] is GemRewardPackage)
				{
					m_GemsCount.text = "x" + (m_PromoItem.Rewards[i] as GemRewardPackage).Gems;
				}
				else if (m_PromoItem.Rewards[i] is CoinRewardPackage)
				{
					m_CoinsCount.text = "x" + (m_PromoItem.Rewards[i] as CoinRewardPackage).Coins;
				}
			}
			if ((UnityEngine.Object)m_ABLabel != (UnityEngine.Object)null)
			{
				int num = 80;
				num = 20;
				// Newlines in the localised save text become spaces, and the text is formatted
				// with 20.
				m_ABLabel.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.SavePercent.ToString()).Replace('\n', ' '), num);
			}
			// Delayed by one second; HideMenu cancels this Invoke if the popup closes before it
			// runs.
			Invoke("SetupCharacterForPopup", 1f);
		}
		else
		{
			DebugLog("Unable to locate item: BoostIAP - StarterPack");
		}
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
		m_TimePrefix = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " ";
		// Started by name so that StopCoroutine("_Tick") in HideMenu can stop it.
		StartCoroutine("_Tick");
		if (ShouldShowNotification())
		{
			UISingletonScreen<MainMenuScreen>.Instance.SetStarterPackPromoVisible(lEnabled: true);
		}
		m_SkipConditions = false;
	}

	public override void HideMenu()
	{
		// The character cleanup runs even when the screen is already inactive. A null handler
		// means the delayed setup is still pending, so it is cancelled instead.
		if (m_CharacterHandler != null)
		{
			m_CharacterHandler.ResetCharacter();
			m_CharacterHandler = null;
		}
		else
		{
			CancelInvoke("SetupCharacterForPopup");
		}
		if (!IsScreenActive)
		{
			return;
		}
		base.HideMenu();
		SingletonMonoBehaviour<UI>.Instance.FrontendCharacterUpdate();
		StopCoroutine("_Tick");
		// Removes the handlers added in PurchaseProduct; in C#, removing a handler that is not
		// subscribed does nothing.
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
		SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= CancelButtonCallback;
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
	}

	private TimeSpan? GetTimeRemaining()
	{
		long lSetting = 0L;
		if (SingletonMonoBehaviour<User>.Instance.GetSetting("StarterPromoRevealTick", out lSetting))
		{
			// 36,000,000,000 ticks of 100 ns is one hour. A reveal 15 minutes ago (9,000,000,000
			// ticks) leaves 27,000,000,000 ticks, or 45 minutes; a negative result is clamped to
			// zero.
			long num = 36000000000L - (DateTime.Now.Ticks - lSetting);
			if (num < 0)
			{
				num = 0L;
			}
			return new TimeSpan(num);
		}
		return null;
	}

	public string GetTimeRemainingAsString()
	{
		// Before any reveal, the text shows a zero span.
		return (GetTimeRemaining() ?? new TimeSpan(0, 0, 0)).ToReadableStringWithDays();
	}

	private void GetItemIfNull()
	{
		// The item is cached once found; if the store lookup returns null, it is tried again on
		// the next call.
		if (m_PromoItem == null)
		{
			m_PromoItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("BoostIAP", "StarterPack");
		}
	}

	private void SetupCharacterForPopup()
	{
		m_CharacterHandler = new PopupCharacterHandler();
		m_CharacterHandler.SetupCharacterForPopup(m_CharacterData[SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex], (eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex, string.Empty, string.Empty, string.Empty);
	}

	public static void CreateMessage()
	{
		if ((UnityEngine.Object)SingletonMonoBehaviour<MessageManager>.Instance != (UnityEngine.Object)null)
		{
			SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("StarterPackPromo");
		}
	}

	public void OnPurchasePressed()
	{
		if (!SingletonMonoBehaviour<GameController>.Instance.HasInternet || !m_IsValidPrice)
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()), null, null);
        }
        else
        {
            PurchaseProduct();
		}
	}

	public void PurchaseProduct()
	{
		SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += CancelButtonCallback;
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += OnPurchaseComplete;
		// PurchaseProduct passes itself as the second argument, and each call adds the two
		// handlers again before the purchase starts.
		SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_PromoItem, PurchaseProduct);
		UISingletonScreen<MainMenuScreen>.Instance.SetStarterPackPromoVisible(lEnabled: false);
	}

	private void OnPurchaseComplete(object sender, StoreItem item)
	{
		DebugLog("OnPurchaseComplete");
		// Unsubscribes first so a later purchase event does not hide this screen again; HideMenu
		// also removes the back-button handler.
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
		MetricsManager.LogGoogleEvent("StarterPackPromo", "Purchased", 1L);
		HideMenu();
	}

	public void CancelButtonCallback()
	{
		DebugLog("CancelButtonCallback");
		// Closes the wait panel before HideMenu removes the purchase and back-button handlers.
		SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(lShow: false);
		HideMenu();
	}

	private void DebugLog(string lMessage)
	{
	}
}
