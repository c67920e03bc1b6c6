using System;
using EvneDor.Leaderboards.Standard;
using EvneDor.SignIn.Request;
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
//! already exists, whose identifier then replaces the anonymous one, signed in before the login goes on.
public static class AnonymousIdentifierManager
{
	public static void OnSocialNetworkLogin(string lExistingIdentifier, Action lDone)
	{
		string current;
		User.Instance.GetSetting("SelnoRelIdentifier", out current);
		if (string.IsNullOrEmpty(lExistingIdentifier) || lExistingIdentifier == current)
		{
			lDone();
			return;
		}
		User.Instance.SetSetting("SelnoRelIdentifier", lExistingIdentifier);
		AnonymousSignIn signIn = new AnonymousSignIn { Identifier = lExistingIdentifier };
		signIn.selnorelRequestCompleteCallback = answer =>
		{
			AnonymousSignInResponse response = answer.selnorelResponse as AnonymousSignInResponse;
			if (response != null)
			{
				GameController.Instance.selnoRelter.Session = response.Session;
			}
			lDone();
		};
		GameController.Instance.selnoRelter.Send(signIn);
	}
}
