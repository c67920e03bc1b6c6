using System;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.FriendChallenge;
using EvneDor.MiderelTrollRace2.Leaderboard;
using UnityEngine;

//! Challenges: the friend challenges of the game's server (a friend proposes to beat their result, the player attempts
//! it in a run and completes it with the run's result; the proposer acknowledges the outcome), the run's totals counted
//! towards challenge goals (per goal and character, "Coins_Jalrania"), and the number of challenge news on the menu.
public class ChallengeManager : SingletonMonoBehaviour<ChallengeManager>
{
	public enum ChallengeGoalType { Coins, Distance, Grind, Score }

	public class ChallengeStats
	{
		public readonly Dictionary<string, int> Totals = new Dictionary<string, int>();

		public void AddToStats(string lKey, int lValue)
		{
			int total;
			Totals.TryGetValue(lKey, out total);
			Totals[lKey] = total + lValue;
		}

		//! The total of a goal over every character
		public int Total(ChallengeGoalType lGoal)
		{
			int total = 0;
			foreach (KeyValuePair<string, int> entry in Totals)
			{
				if (entry.Key == lGoal.ToString() || entry.Key.StartsWith(lGoal + "_", StringComparison.Ordinal))
				{
					total += entry.Value;
				}
			}
			return total;
		}
	}

	[System.NonSerialized] public bool m_CanShowRewards;

	public FriendChallenge ActiveFriendChallenge { get; private set; }
	public ChallengeStats Stats { get; private set; }
	public int AlertValue { get; private set; }

	public override void Awake()
	{
		base.Awake();
		Stats = new ChallengeStats();
	}

	private void Start()
	{
		GameController.Instance.OnDidBeginState += (lOld, lNew) =>
		{
			if (lNew == GameController.State.MainMenu)
			{
				RequestFriendChallenges();
			}
		};
	}

	public void UpdateAlertValue(int lAlerts)
	{
		AlertValue = lAlerts;
	}

	//! A run starts: the challenge taken up is attempted
	public void ResetSingleRunStats()
	{
		Stats = new ChallengeStats();
		m_CanShowRewards = false;
		if (ActiveFriendChallenge != null && ActiveFriendChallenge.State == "Proposed")
		{
			ActiveFriendChallenge.State = "Attempted";
			GameController.Instance.selnoRelter.Send(new AttemptFriendChallenge(ActiveFriendChallenge.ChallengeId));
		}
	}

	//! The run's totals, kept as lifetime totals; the challenge attempted is completed with the run's result of its kind
	public void CheckStatsForRewards()
	{
		foreach (KeyValuePair<string, int> total in Stats.Totals)
		{
			User.Instance.IncrementSetting("Challenge_" + total.Key, total.Value);
		}
		if (ActiveFriendChallenge != null && ActiveFriendChallenge.State == "Attempted")
		{
			LeaderboardType type = (LeaderboardType)Enum.Parse(typeof(LeaderboardType), ActiveFriendChallenge.LeaderboardType);
			int result = Stats.Total(type == LeaderboardType.BestCoins ? ChallengeGoalType.Coins : type == LeaderboardType.BestDistance ? ChallengeGoalType.Distance : ChallengeGoalType.Score);
			GameController.Instance.selnoRelter.Send(new CompleteFriendChallenge(ActiveFriendChallenge.ChallengeId, result));
			User.Instance.IncrementSetting(result > ActiveFriendChallenge.Result ? "FriendChallenges_Won" : "FriendChallenges_Lost", 1);
			ActiveFriendChallenge = null;
		}
	}

	//! Challenges a friend to beat the player's best of that kind
	public void ProposeFriendChallenge(LeaderboardType lType, string lFriendIdentifier, string lFriendName)
	{
		int best;
		User.Instance.GetSetting(lType.ToString(), out best);
		ProposeFriendChallenge request = new ProposeFriendChallenge(lType, best, lFriendIdentifier);
		request.selnorelRequestCompleteCallback = answer =>
		{
			string text = answer.selnorelError == null ? string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Challenge_FriendScore), lFriendName, best) : LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity);
			Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Challenge_Friend), text);
		};
		GameController.Instance.selnoRelter.Send(request);
	}

	//! The player's challenges: the first one proposed to them is taken up; the outcomes of theirs are shown and acknowledged
	public void RequestFriendChallenges()
	{
		GetFriendChallenges request = new GetFriendChallenges();
		request.selnorelRequestCompleteCallback = answer =>
		{
			GetFriendChallengesResponse response = answer.selnorelResponse as GetFriendChallengesResponse;
			if (response == null)
			{
				return;
			}
			string me;
			User.Instance.GetSetting("SelnoRelIdentifier", out me);
			ActiveFriendChallenge = Array.Find(response.FriendChallenges, c => c.Challengee.Identifier == me && (c.State == "Proposed" || c.State == "Attempted"));
			int alerts = ActiveFriendChallenge != null ? 1 : 0;
			foreach (FriendChallenge challenge in response.FriendChallenges)
			{
				if (challenge.Challenger.Identifier == me && (challenge.State == "Beaten" || challenge.State == "Failed"))
				{
					alerts++;
					Acknowledge(challenge);
				}
			}
			UpdateAlertValue(alerts);
		};
		GameController.Instance.selnoRelter.Send(request);
	}

	private void Acknowledge(FriendChallenge lChallenge)
	{
		LocalisationEnum outcome = lChallenge.State == "Beaten" ? LocalisationEnum.GenericBeatYou : LocalisationEnum.Challenge_FriendVictoryGloat;
		string text = string.Format(LocalisationManager.Instance.GetLocalisation(outcome), lChallenge.Challengee.DisplayName, lChallenge.Result);
		Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Challenge_Friend), text);
		GameController.Instance.selnoRelter.Send(new AcknowledgeCompletedFriendChallenge(lChallenge.ChallengeId));
	}

	//! Friend challenges need Facebook
	public void RespondToFacebookLogout()
	{
		ActiveFriendChallenge = null;
	}
}
