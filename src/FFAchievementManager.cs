using System;
using UnityEngine;

//! Achievements and leaderboards of the platform's games service (Google Play Games, Game Center). Progress is kept
//! in User's settings and sent while signed in; this device has no games service, so sign-in fails.
public class FFAchievementManager : SingletonMonoBehaviour<FFAchievementManager>
{
	public bool LoggedIn { get; private set; }

	public void SignIn(Action<bool> lDone)
	{
		LoggedIn = false;
		Debug.Log("[Achievements] No games service on this device");
		lDone(LoggedIn);
	}

	public void SignOut()
	{
		LoggedIn = false;
	}

	//! Progress towards an achievement (its best value is kept)
	public void CompleteChallenge(string lName, int lProgress = 1)
	{
		Keep("Achievement_" + lName, lProgress);
	}

	public void UpdateLeaderboard(string lName, int lScore)
	{
		Keep("Leaderboard_" + lName, lScore);
	}

	private void Keep(string lKey, int lValue)
	{
		int best;
		User.Instance.GetSetting(lKey, out best);
		if (lValue > best)
		{
			User.Instance.SetSetting(lKey, lValue);
			Debug.Log("[Achievements] " + lKey + " " + lValue + (LoggedIn ? " sent" : ""));
		}
	}
}
