using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.FriendChallenge;
using UnityEngine;

//! Challenges: the friend challenge being played, the run's totals counted towards challenge goals (per goal and
//! character, "Coins_Jalrania"), and the number of challenge news shown on the menu.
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

	public void UpdateAlertValue(int lAlerts)
	{
		AlertValue = lAlerts;
	}

	public void ResetSingleRunStats()
	{
		Stats = new ChallengeStats();
		m_CanShowRewards = false;
	}

	//! The run's totals, kept as lifetime totals
	public void CheckStatsForRewards()
	{
		foreach (KeyValuePair<string, int> total in Stats.Totals)
		{
			User.Instance.IncrementSetting("Challenge_" + total.Key, total.Value);
		}
	}

	//! Friend challenges need Facebook
	public void RespondToFacebookLogout()
	{
		ActiveFriendChallenge = null;
	}
}
