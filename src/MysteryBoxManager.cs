using System;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.MysteryBox;
using UnityEngine;

//! The prizes a mystery box can hold and how likely each is, as the game's server sets them
public class MysteryBoxPrizeDistribution
{
	[Serializable]
	public class MysteryBoxPrize
	{
		public string m_Id;
		public int quantityAwarded;
		public GameObject m_rewardModel;
	}

	[Serializable]
	public class Rarities
	{
		public string m_Id;
		public Color m_CategoryColour;
		//! The least probability of the prizes this rare
		public float m_MinProbability;
	}
}

//! Mystery boxes: a prize drawn by its probability from the server's list, given to the player; and the daily video
//! on the main menu, whose first watch of the day gives gems and the later ones a lucky dice (a mini box).
public class MysteryBoxManager : SingletonMonoBehaviour<MysteryBoxManager>
{
	public enum EMysteryBoxType { Standard, Mini, Super }

	public int m_DailyVideoGems = 5;
	public GameObject m_PrizeModel;

	private MysteryBoxResponse m_Prizes;

	public MysteryBoxPrize[] PrizeList
	{
		get { return m_Prizes == null ? new MysteryBoxPrize[0] : m_Prizes.PrizeList; }
	}

	private void Start()
	{
		MysteryBoxRequest request = new MysteryBoxRequest();
		request.selnorelRequestCompleteCallback = answer => m_Prizes = answer.selnorelResponse as MysteryBoxResponse;
		GameController.Instance.selnoRelter.Send(request);
	}

	private static int Today
	{
		get { return DateTime.UtcNow.Year + (DateTime.UtcNow.Month * 10000 + (DateTime.UtcNow.Day * 1000000)); }
	}

	//! While the server offers boxes and today's videos are not all watched
	public bool CanDisplayMysteryBoxReward()
	{
		int watched, day;
		User.Instance.GetSetting("LastGemVideoCount", out watched);
		User.Instance.GetSetting("LastGemVideo", out day);
		return m_Prizes != null && m_Prizes.IsEnabled && (day != Today || watched < m_Prizes.MaxAdViews);
	}

	public void RewardDailyVideoAd()
	{
		int day, watched;
		User.Instance.GetSetting("LastGemVideo", out day);
		User.Instance.GetSetting("LastGemVideoCount", out watched);
		User.Instance.SetSetting("LastGemVideoCount", day == Today ? watched + 1 : 1);
		if (day != Today)
		{
			User.Instance.SetSetting("LastGemVideo", Today);
			User.Instance.IncrementSetting("Currency_Gems", m_DailyVideoGems);
		}
		else
		{
			RewardPlayerForPrize(GenerateRandomPrize(EMysteryBoxType.Mini));
		}
	}

	//! A prize drawn by probability; a super box gives the most of it (so does any box on the jackpot day), a mini box the least
	public MysteryBoxPrizeDistribution.MysteryBoxPrize GenerateRandomPrize(EMysteryBoxType lType)
	{
		if (m_Prizes == null || m_Prizes.PrizeList.Length == 0)
		{
			return null;
		}
		double total = 0;
		foreach (MysteryBoxPrize p in m_Prizes.PrizeList)
		{
			total += p.probability;
		}
		double draw = UnityEngine.Random.Range(0f, 1f) * total;
		MysteryBoxPrize prize = m_Prizes.PrizeList[m_Prizes.PrizeList.Length - 1];
		foreach (MysteryBoxPrize p in m_Prizes.PrizeList)
		{
			if ((draw -= p.probability) < 0)
			{
				prize = p;
				break;
			}
		}
		DailyEvent today = DailyEventManager.Instance.currentEvent;
		int quantity = lType == EMysteryBoxType.Super || (today != null && today.type == eDailyEventType.MysteryBoxBonus) ? prize.quantityMax : lType == EMysteryBoxType.Mini ? prize.quantityMin : UnityEngine.Random.Range(prize.quantityMin, prize.quantityMax + 1);
		return new MysteryBoxPrizeDistribution.MysteryBoxPrize { m_Id = prize.prizeName, quantityAwarded = quantity, m_rewardModel = m_PrizeModel };
	}

	public void RewardPlayerForPrize(MysteryBoxPrizeDistribution.MysteryBoxPrize lPrize)
	{
		if (lPrize == null)
		{
			return;
		}
		Dictionary<string, string> keys = new Dictionary<string, string>
		{
			{ "MysteryBox_Coin", "Currency_Coins" }, { "MysteryBox_Gem", "Currency_Gems" }, { "MysteryBox_Board", "Boost_Skateboard" },
			{ "MysteryBox_ScoreBoost", "Boost_ScoreBoost" }, { "MysteryBox_StartBoost", "Boost_BoostStart" },
			{ "MysteryBox_Token", "Tokens_" + CharacterManager.Instance.CharacterName },
		};
		string key;
		if (keys.TryGetValue(lPrize.m_Id, out key))
		{
			User.Instance.IncrementSetting(key, lPrize.quantityAwarded);
			UI.Instance.UpdateValues();
		}
	}
}
