using System;
using EvneDor.MiderelTrollRace2.DailyChallenge;
using UnityEngine;

//! The daily challenge word: today's word from the game's server, its letters collected as pickups in runs, the
//! letters collected kept in User's settings, and the time left until the next word. Completing the word on
//! consecutive days moves the five-day streak on, each day giving its coins (GameController.dailyRewards).
public class LetterPickupManager : SingletonMonoBehaviour<LetterPickupManager>
{
	private DateTime m_WordEnds;
	private int m_Day;

	public string CurrentWord { get; private set; }
	//! Each letter of the word, collected or not
	public bool[] Progress { get; private set; }
	//! The letters collected in the run
	public int LettersThisRun { get; set; }

	public bool WordActive
	{
		get { return !string.IsNullOrEmpty(CurrentWord) && Array.IndexOf(Progress, false) >= 0; }
	}

	//! Today's word was completed and its coins given
	public bool HasRewardBeenGiven
	{
		get { return Setting("DailyWordRewardDay") == m_Day && m_Day > 0; }
	}

	//! Today's place (0 to 4) in the streak: the days in a row before it whose word was completed. Yesterday is the day
	//! before today's date on the server's clock, so 31 December (the day of the year saved) comes before 1 January.
	public int DailyChallengeIndexSafe
	{
		get
		{
			int last = Setting("DailyStreakDay"), streak = Setting("DailyStreak");
			int yesterday = SelnoRelTime.UtcNow.ToLocalTime().Date.AddDays(-1).DayOfYear;
			int before = last == m_Day ? streak - 1 : last == yesterday ? streak : 0;
			return Mathf.Max(0, before) % 5;
		}
	}

	private static int Setting(string lKey)
	{
		int value;
		User.Instance.GetSetting(lKey, out value);
		return value;
	}

	private void Start()
	{
		GetWordFromServer();
	}

	public void GetWordFromServer()
	{
		DailyChallengeRequest request = new DailyChallengeRequest();
		request.TimeZoneOffset = (long)(DateTime.Now - DateTime.UtcNow).TotalMilliseconds;
		request.selnorelRequestCompleteCallback = answer =>
		{
			DailyChallengeResponse word = answer.selnorelResponse as DailyChallengeResponse;
			if (word != null)
			{
				SetWord(word.DailyWord, word.DayOfYear, word.SecondsRemaining);
			}
		};
		GameController.Instance.selnoRelter.Send(request);
	}

	private void SetWord(string lWord, int lDay, int lSecondsLeft)
	{
		int day;
		string letters;
		User.Instance.GetSetting("DailyWordDay", out day);
		User.Instance.GetSetting("DailyWordLetters", out letters);
		CurrentWord = lWord;
		Progress = new bool[lWord.Length];
		for (int i = 0; day == lDay && i < letters.Length && i < Progress.Length; i++)
		{
			Progress[i] = letters[i] == '1';
		}
		User.Instance.SetSetting("DailyWordDay", lDay);
		m_Day = lDay;
		m_WordEnds = DateTime.UtcNow.AddSeconds(lSecondsLeft);
	}

	//! A letter pickup of a run: the next letter of the word not yet collected
	public void CollectLetter()
	{
		int next = WordActive ? Array.IndexOf(Progress, false) : -1;
		if (next >= 0)
		{
			Progress[next] = true;
			LettersThisRun++;
			User.Instance.SetSetting("DailyWordLetters", string.Concat(Array.ConvertAll(Progress, p => p ? "1" : "0")));
		}
	}

	//! The word is complete: today's coins of the streak, once, and the streak moves on
	public void GiveReward()
	{
		if (WordActive || HasRewardBeenGiven || string.IsNullOrEmpty(CurrentWord))
		{
			return;
		}
		User.Instance.IncrementSetting("Currency_Coins", GameController.Instance.dailyRewards[DailyChallengeIndexSafe].quantity);
		User.Instance.SetSetting("DailyStreak", DailyChallengeIndexSafe + 1);
		User.Instance.SetSetting("DailyStreakDay", m_Day);
		User.Instance.SetSetting("DailyWordRewardDay", m_Day);
	}

	public void ResetPerRunValues()
	{
		LettersThisRun = 0;
	}

	public string GetDailyChallengeTimeRemain()
	{
		return (m_WordEnds - DateTime.UtcNow).ToReadableString();
	}
}
