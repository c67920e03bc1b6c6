using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;

//! The store: the catalogue the server sent (fronts of items, each with its costs and rewards), purchases paid with
//! the coins, gems or tokens kept in User's settings or with real money through InAppPurchaseManager, and the
//! rewards an item gives.
public class StoreManager : SingletonMonoBehaviour<StoreManager>
{
	public enum StoreLocation { Unknown, Menu_Store, Popup }

	public delegate void PurchaseCompleteHandler(object sender, StoreItem item);

	//! A purchase that completed (its rewards given); an in-app purchase that failed
	public event PurchaseCompleteHandler PurchaseComplete;
	public event Action PurchaseFailed;

	public StoreFront[] StoreFrontList { get; private set; }
	public StoreLocation ActiveStoreLocation { get; set; }

	public void InitStore(StoreFront[] lStoreFronts)
	{
		StoreFrontList = lStoreFronts;
		CharacterManager.Instance.SetDefaultOutfits();
		UI.Instance.m_DoubleCoinIAP = FindItem(i => User.Instance.CheckPurchase(i.ItemId) && Array.Exists(i.Rewards, IsDoubleCoins)) != null;
	}

	public StoreFront FindStoreFront(string lName)
	{
		return StoreFrontList == null ? null : Array.Find(StoreFrontList, f => f.Name == lName);
	}

	//! The front that holds the item
	public StoreFront FindStoreFront(int lItemId)
	{
		return StoreFrontList == null ? null : Array.Find(StoreFrontList, f => Array.Exists(f.Items, i => i.ItemId == lItemId));
	}

	public StoreItem FindItemName(string lFront, string lName)
	{
		StoreFront front = FindStoreFront(lFront);
		return front == null ? null : Array.Find(front.Items, i => i.Name == lName);
	}

	public StoreItem FindItemName(string lName)
	{
		return FindItem(i => i.Name == lName);
	}

	public StoreItem FindItemID(string lFront, int lItemId)
	{
		StoreFront front = FindStoreFront(lFront);
		return front == null ? null : Array.Find(front.Items, i => i.ItemId == lItemId);
	}

	public StoreItem FindItemID(int lItemId)
	{
		return FindItem(i => i.ItemId == lItemId);
	}

	public StoreItem FindItemFromReference(ItemReferenceReward lReference)
	{
		return lReference == null ? null : FindItemName(lReference.StoreRef, lReference.ItemRef);
	}

	private StoreItem FindItem(Predicate<StoreItem> lMatch)
	{
		if (StoreFrontList != null)
		{
			foreach (StoreFront front in StoreFrontList)
			{
				StoreItem item = Array.Find(front.Items, lMatch);
				if (item != null)
				{
					return item;
				}
			}
		}
		return null;
	}

	//! Pays for the item. True when it is paid now; false when the player is short (the need-more popup offers a
	//! currency pack, then lRetry) or when the platform's billing answers later (PurchaseComplete or PurchaseFailed).
	public bool Purchase(StoreItem lItem, Action lRetry = null)
	{
		StoreCostPackage cost = lItem.Costs.Length > 0 ? lItem.Costs[0] : null;
		MetricsManager.LogEventWithParameters("Purchase", new Dictionary<string, string> { { "Item", lItem.Name }, { "Location", ActiveStoreLocation.ToString() } });
		if (cost == null || UISingletonScreen<PurchaseTutorial>.Instance.IsPurchaseFree())
		{
			return Paid(lItem);
		}
		if (cost is CoinPackage)
		{
			return Pay(lItem, "Currency_Coins", ((CoinPackage)cost).Coins, NeedMorePopup.ECurrencyType.Coins, lRetry);
		}
		if (cost is GemPackage)
		{
			return Pay(lItem, "Currency_Gems", ((GemPackage)cost).Gems, NeedMorePopup.ECurrencyType.Gems, lRetry);
		}
		if (cost is TokenPackage)
		{
			return PayTokens(lItem, ((TokenPackage)cost).Tokens);
		}
		if (cost is FacebookPackage)
		{
			if (FacebookLoginManager.Singleton.IsLoggedIn())
			{
				return Paid(lItem);
			}
			UI.Instance.MainMenuFacebookCallback();
			return false;
		}
		UI.Instance.DisplayWaitPanelWithCancelButton(true);
		InAppPurchaseManager.Instance.Purchase(lItem, (cost as InAppPurchaseCost).ProductIdentifier, OnInAppPurchase);
		return false;
	}

	private bool Pay(StoreItem lItem, string lCurrency, int lPrice, NeedMorePopup.ECurrencyType lType, Action lRetry)
	{
		int balance;
		User.Instance.GetSetting(lCurrency, out balance);
		if (balance < lPrice)
		{
			NeedMorePopup.Instance.DisplayPanel(lType, lPrice, lRetry);
			return false;
		}
		User.Instance.DecrementSetting(lCurrency, lPrice);
		if (lType == NeedMorePopup.ECurrencyType.Coins)
		{
			MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_spendCoins, lPrice);
		}
		return Paid(lItem);
	}

	//! Tokens are collected towards a total (the character's "x/100"): an item priced in tokens unlocks once the
	//! character has collected that many, and none are spent
	private bool PayTokens(StoreItem lItem, int lPrice)
	{
		int tokens = CharacterManager.Instance.GetCharacterTokens(null);
		if (tokens < lPrice)
		{
			LocalisationManager text = LocalisationManager.Instance;
			Message.Instance.DisplaySimpleMessage(string.Format(text.GetLocalisation("Need_More_Title"), text.GetLocalisation("MysteryBox_Tokens")),
				string.Format(text.GetLocalisation("Need_More_Msg"), text.GetLocalisation("MysteryBox_Tokens"), lPrice - tokens));
			return false;
		}
		return Paid(lItem);
	}

	private bool Paid(StoreItem lItem)
	{
		MarkAsPurchased(lItem);
		return true;
	}

	private void OnInAppPurchase(StoreItem lItem, bool lPaid)
	{
		UI.Instance.DisplayWaitPanelWithCancelButton(false);
		if (!lPaid)
		{
			if (PurchaseFailed != null)
			{
				PurchaseFailed();
			}
			return;
		}
		MarkAsPurchased(lItem);
		ProcessItemRewards(lItem);
		Completed(lItem);
	}

	private void Completed(StoreItem lItem)
	{
		if (PurchaseComplete != null)
		{
			PurchaseComplete(this, lItem);
		}
	}

	//! The buy button of a store tile: pays, gives the item's rewards and tells the listeners.
	public void ShopBuyCallback(StoreItem lItem, string lFront)
	{
		if (Purchase(lItem, () => ShopBuyCallback(lItem, lFront)))
		{
			RewardDispatch(lFront, lItem);
			Completed(lItem);
		}
	}

	public void RewardDispatch(string lFront, StoreItem lItem)
	{
		Debug.Log("[Store] Rewards of " + lFront + "/" + lItem.Name);
		ProcessItemRewards(lItem);
		if (lItem.Name.StartsWith("MysteryBox_", StringComparison.Ordinal))
		{
			// A mystery box bought opens at once, over the screen it was bought from
			bool super = lItem.Name.EndsWith("Super", StringComparison.Ordinal);
			MiderelController.Instance.MysteryBoxesCollected++;
			MiderelController.Instance.SuperMysteryBoxesCollected += super ? 1 : 0;
			MysteryBoxRewardsPage.SetType(super ? MysteryBoxManager.EMysteryBoxType.Super : MysteryBoxManager.EMysteryBoxType.Standard);
			MysteryBoxRewardsPage.Instance.m_Popup = true;
			MysteryBoxRewardsPage.Instance.ShowMenu();
		}
	}

	//! The reward tag of the item that doubles a run's coins (UI.AddCoins) while it is owned
	private static bool IsDoubleCoins(StoreRewardPackage lReward)
	{
		return lReward is ObjectTagRewardPackage && ((ObjectTagRewardPackage)lReward).Tag == "DoubleCoins";
	}

	public void MarkAsPurchased(StoreItem lItem)
	{
		User.Instance.Purchase(lItem.ItemId);
	}

	//! Gives what the item holds: currency, boosts and boards, upgrade levels, the items it names.
	public void ProcessItemRewards(StoreItem lItem)
	{
		foreach (StoreRewardPackage reward in lItem.Rewards)
		{
			if (reward is CoinRewardPackage)
			{
				User.Instance.IncrementSetting("Currency_Coins", ((CoinRewardPackage)reward).Coins);
			}
			else if (reward is GemRewardPackage)
			{
				User.Instance.IncrementSetting("Currency_Gems", ((GemRewardPackage)reward).Gems);
			}
			else if (reward is SkateboardRewardPackage)
			{
				User.Instance.IncrementSetting("Boost_Skateboard", ((SkateboardRewardPackage)reward).Count);
			}
			else if (reward is BoostStartRewardPackage)
			{
				User.Instance.IncrementSetting("Boost_BoostStart", ((BoostStartRewardPackage)reward).Count);
			}
			else if (reward is ScoreMultiplierBooster)
			{
				User.Instance.IncrementSetting("Boost_ScoreBoost", ((ScoreMultiplierBooster)reward).Count);
			}
			else if (reward is GenericUpgrade && reward.GetType() != typeof(GenericUpgrade))
			{
				string key = "Upgrade_" + reward.GetType().Name.Replace("Upgrade", "");
				int level;
				User.Instance.GetSetting(key, out level);
				User.Instance.SetSetting(key, Mathf.Max(level, ((GenericUpgrade)reward).Level));
			}
			else if (IsDoubleCoins(reward))
			{
				UI.Instance.m_DoubleCoinIAP = true;
			}
			else if (reward is ItemReferenceReward)
			{
				StoreItem referenced = FindItemFromReference((ItemReferenceReward)reward);
				if (referenced != null)
				{
					MarkAsPurchased(referenced);
				}
			}
		}
		MarkAsPurchased(lItem);
		UI.Instance.UpdateValues();
	}
}
