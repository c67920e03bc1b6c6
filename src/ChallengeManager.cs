using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.Challenge;
using EvneDor.MiderelTrollRace2.EventChallengeLeaderboards;
using EvneDor.MiderelTrollRace2.FriendChallenge;
using EvneDor.MiderelTrollRace2.Leaderboard;
using UnityEngine;

//! Challenges: the friend challenges of the game's server (a friend proposes to beat their result, the player attempts
//! it in a run and completes it with the run's result; the proposer acknowledges the outcome), the run's totals counted
//! towards challenge goals (per goal and character, "Coins_Jalrania"), the server's daily challenges (a reward each a
//! day, in a run or over the day's runs) and event challenges (bronze, silver and gold rewards each event, progress over
//! its runs sent to their leaderboards), and the number of challenge news on the menu.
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

		//! The total of a goal over every character, or of a goal and character
		public int Total(string lGoal)
		{
			int total = 0;
			foreach (KeyValuePair<string, int> entry in Totals)
			{
				if (entry.Key == lGoal || entry.Key.StartsWith(lGoal + "_", StringComparison.Ordinal))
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

	private readonly List<SelnorelChallengeBasic> m_Challenges = new List<SelnorelChallengeBasic>();
	private static long s_OfferDay;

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
				RequestChallenges();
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

	//! The run's totals, kept as lifetime totals (per goal and character, and per goal); the server's challenges they
	//! reach give their rewards; the challenge attempted is completed with the run's result of its kind
	public void CheckStatsForRewards()
	{
		foreach (KeyValuePair<string, int> total in Stats.Totals)
		{
			User.Instance.IncrementSetting("Challenge_" + total.Key, total.Value);
			string goal = total.Key.Split('_')[0];
			if (goal != total.Key)
			{
				User.Instance.IncrementSetting("Challenge_" + goal, total.Value);
			}
		}
		foreach (SelnorelChallengeBasic challenge in m_Challenges)
		{
			int progress = _Progress(challenge);
			string offer = _Offer(challenge);
			SelnorelChallengeDaily daily = challenge as SelnorelChallengeDaily;
			SelnorelEventChallenge running = challenge as SelnorelEventChallenge;
			if (daily != null)
			{
				_Reward(challenge.m_ChallengeID + offer, progress >= challenge.m_TargetValue, daily.m_Reward);
			}
			else if (running != null)
			{
				GameController.Instance.selnoRelter.Send(new SubmitChallengeLeaderboardEntry { ChallengeId = challenge.m_ChallengeID, LeaderboardKey = "Challenge" + challenge.m_ChallengeID, Score = progress });
				_Reward(challenge.m_ChallengeID + "Bronze" + offer, progress >= running.m_TargetValueBronze, running.m_BronzeReward);
				_Reward(challenge.m_ChallengeID + "Silver" + offer, progress >= running.m_TargetValueSilver, running.m_SilverReward);
				_Reward(challenge.m_ChallengeID + "Gold" + offer, progress >= challenge.m_TargetValue, running.m_GoldReward);
			}
		}
		if (ActiveFriendChallenge != null && ActiveFriendChallenge.State == "Attempted")
		{
			LeaderboardType type = (LeaderboardType)Enum.Parse(typeof(LeaderboardType), ActiveFriendChallenge.LeaderboardType);
			int result = Stats.Total((type == LeaderboardType.BestCoins ? ChallengeGoalType.Coins : type == LeaderboardType.BestDistance ? ChallengeGoalType.Distance : ChallengeGoalType.Score).ToString());
			GameController.Instance.selnoRelter.Send(new CompleteFriendChallenge(ActiveFriendChallenge.ChallengeId, result));
			User.Instance.IncrementSetting(result > ActiveFriendChallenge.Result ? "FriendChallenges_Won" : "FriendChallenges_Lost", 1);
			ActiveFriendChallenge = null;
		}
	}

	//! The offer a challenge belongs to: a daily one's day on the server's clock when it was fetched, an event's start as the server sends it
	private static string _Offer(SelnorelChallengeBasic lChallenge)
	{
		SelnorelEventChallenge running = lChallenge as SelnorelEventChallenge;
		return "@" + (running != null ? running.m_StartDate : s_OfferDay.ToString());
	}

	//! A challenge's goal (of one character when it names one) in this run, or since its offer was first seen
	private int _Progress(SelnorelChallengeBasic lChallenge)
	{
		string goal = string.IsNullOrEmpty(lChallenge.m_Character) ? lChallenge.m_GoalType : lChallenge.m_GoalType + "_" + lChallenge.m_Character;
		if (lChallenge.m_InSingleRun)
		{
			return Stats.Total(goal);
		}
		int lifetime, start;
		User.Instance.GetSetting("Challenge_" + goal, out lifetime);
		User.Instance.GetSetting("ChallengeStart_" + lChallenge.m_ChallengeID + _Offer(lChallenge), out start);
		return lifetime - start;
	}

	private static void _Reward(string lKey, bool lReached, SelnorelChallengeReward lReward)
	{
		bool done;
		User.Instance.GetSetting("ChallengeDone_" + lKey, out done);
		if (!lReached || done || lReward == null)
		{
			return;
		}
		User.Instance.SetSetting("ChallengeDone_" + lKey, true);
		string currency = lReward.m_RewardType == "Gems" ? "Currency_Gems" : lReward.m_RewardType == "Skateboards" ? "Boost_Skateboard" : "Currency_Coins";
		User.Instance.IncrementSetting(currency, lReward.m_RewardValue);
		UI.Instance.UpdateValues();
	}

	//! The day's challenges and the event challenges running; progress over runs counts from when the day's offer, or
	//! the event, is first seen
	private void RequestChallenges()
	{
		DailyChallengeRequest daily = new DailyChallengeRequest();
		EventChallengeRequest events = new EventChallengeRequest();
		events.selnorelRequestCompleteCallback = answer =>
		{
			foreach (SelnorelChallengeBasic dropped in m_Challenges)
			{
				SelnorelEventChallenge running = dropped as SelnorelEventChallenge;
				if (running != null && running.m_CachedThumbnail != null)
				{
					Destroy(running.m_CachedThumbnail);
					running.m_CachedThumbnail = null;
				}
			}
			m_Challenges.Clear();
			s_OfferDay = (long)(SelnoRelTime.UtcNow - DateTime.UnixEpoch).TotalDays;
			foreach (SelnoRelRequest request in new SelnoRelRequest[] { daily, events })
			{
				ChallengeResponse response = request.selnorelResponse as ChallengeResponse;
				if (response != null)
				{
					m_Challenges.AddRange(response.m_Challenges);
				}
			}
			foreach (SelnorelChallengeBasic challenge in m_Challenges)
			{
				int start;
				if (!challenge.m_InSingleRun && !User.Instance.GetSetting("ChallengeStart_" + challenge.m_ChallengeID + _Offer(challenge), out start))
				{
					string goal = string.IsNullOrEmpty(challenge.m_Character) ? challenge.m_GoalType : challenge.m_GoalType + "_" + challenge.m_Character;
					User.Instance.GetSetting("Challenge_" + goal, out start);
					User.Instance.SetSetting("ChallengeStart_" + challenge.m_ChallengeID + _Offer(challenge), start);
				}
			}
		};
		GameController.Instance.selnoRelter.Send(new SelnoRelRequest[] { daily, events });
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
