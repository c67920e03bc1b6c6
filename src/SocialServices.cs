using System;
using EvneDor.Leaderboards.Standard;
using UnityEngine;

//! A friend in the list of the gift page: name, place and colours, and the button that sends the gift
public class GiftFriendRow : MonoBehaviour
{
	public UIButton button;
	public UILabel m_NameLabel;
	public UILabel m_RankLabel;
	public UISprite m_Background;

	public LeaderboardEntry Entry { get; private set; }

	public void Init(LeaderboardEntry lEntry, string lRank, Color lBackground, Color lText, GiftBoxGive lOwner)
	{
		Entry = lEntry;
		m_NameLabel.text = lEntry.User.DisplayName;
		m_RankLabel.text = lRank;
		m_NameLabel.color = m_RankLabel.color = lText;
		m_Background.color = lBackground;
	}
}

//! The player's identifier on the game's server: a social network login may join the player to an account that
//! already exists, whose identifier then replaces the anonymous one.
public static class AnonymousIdentifierManager
{
	public static void OnSocialNetworkLogin(string lExistingIdentifier, Action lDone)
	{
		if (!string.IsNullOrEmpty(lExistingIdentifier))
		{
			User.Instance.SetSetting("SelnoRelIdentifier", lExistingIdentifier);
		}
		lDone();
	}
}
