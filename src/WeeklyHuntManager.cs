using System;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;

//! The weekly token hunt (the celebrity scoop): tokens collected this week towards the week's target, and the weeks
//! towards the grand prize, a store item that the hunt unlocks once its tokens are collected or that can be bought
//! before. Weeks end on Monday, 00:00 UTC.
public class WeeklyHuntManager : SingletonMonoBehaviour<WeeklyHuntManager>
{
	public int m_WeeklyTarget = 30;
	public int m_Weeks = 4;
	public int WeeklyHuntGrandPrizeTokenQuantity = 100;
	public ScoopPrizeData m_GrandPrize = new ScoopPrizeData();

	//! A setting of the hunt, read once a new week has started
	private static int Setting(string lKey)
	{
		CheckForNewWeek();
		int value;
		User.Instance.GetSetting(lKey, out value);
		return value;
	}

	//! A new week (by the server's clock; DateTime's first day is a Monday) starts the week's count again, the weeks gone counted
	private static void CheckForNewWeek()
	{
		int week = (int)(SelnoRelTime.UtcNow.Ticks / (TimeSpan.TicksPerDay * 7)), last;
		bool kept = User.Instance.GetSetting("HuntWeek", out last);
		if (kept && last >= week)
		{
			return;
		}
		if (kept)
		{
			User.Instance.IncrementSetting("HuntWeeksDone", week - last);
			User.Instance.SetSetting("HuntWeekTokens", 0);
		}
		User.Instance.SetSetting("HuntWeek", week);
	}

	//! The end of a run: its tokens count toward this week's target and the grand prize
	public void AddRunTokens()
	{
		CheckForNewWeek();
		User.Instance.IncrementSetting("HuntWeekTokens", UI.Instance.m_Tokens);
		User.Instance.IncrementSetting("HuntOverall", UI.Instance.m_Tokens);
	}

	public bool IsComplete()
	{
		return Setting("HuntWeekTokens") >= m_WeeklyTarget;
	}

	public bool AreAllWeeksDone()
	{
		return Setting("HuntWeeksDone") >= m_Weeks;
	}

	public bool IsOverallComplete()
	{
		return Setting("HuntOverall") >= WeeklyHuntGrandPrizeTokenQuantity;
	}

	//! The grand prize can still be offered: the hunt goes on and the prize is not the player's yet
	public bool CanUpsellReward()
	{
		StoreItem reward = RewardProduct;
		return reward != null && !User.Instance.CheckPurchase(reward.ItemId) && !AreAllWeeksDone();
	}

	public string CelebrityScoopRewardProductCategory
	{
		get { return m_GrandPrize.ProductCategory; }
	}

	public string GetCurrentRewardProductName()
	{
		return m_GrandPrize.ItemName;
	}

	public StoreItem RewardProduct
	{
		get { return StoreManager.Instance.FindItemName(CelebrityScoopRewardProductCategory, GetCurrentRewardProductName()); }
	}

	public string PrizeOfferString
	{
		get { return IsOverallComplete() ? m_GrandPrize.UnlockedString : m_GrandPrize.AvailableString; }
	}

	//! The time left until the end of this week and lWeeks more (-1: every week the hunt has left)
	public string GetTimeLeftAsString(int lWeeks)
	{
		if (lWeeks < 0)
		{
			lWeeks = Mathf.Max(0, m_Weeks - Setting("HuntWeeksDone") - 1);
		}
		DateTime now = SelnoRelTime.UtcNow;
		int days = ((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7;
		DateTime end = now.Date.AddDays((days == 0 ? 7 : days) + 7 * lWeeks);
		return (end - now).ToReadableStringWithDays();
	}

	//! The prize is the player's: it and the items it holds are owned, and Jalrania wears them
	public void EquipReward(StoreItem lReward)
	{
		if (!User.Instance.CheckPurchase(lReward.ItemId))
		{
			StoreManager.Instance.ProcessItemRewards(lReward);
		}
		foreach (StoreRewardPackage reward in lReward.Rewards)
		{
			ItemReferenceReward item = reward as ItemReferenceReward;
			if (item != null)
			{
				User.Instance.SetSetting(string.Format("Outfit_{0}_{1}", CharacterManager.Instance.CharacterNames[(int)eAvatar.Ronaldo], item.StoreRef), item.ItemRef);
			}
		}
		CharacterManager.Instance.RefreshCharacter();
	}
}
