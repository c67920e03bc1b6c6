using System;
using EvneDor.MiderelTrollRace2.DailyChallenge;
using UnityEngine;

//! The daily challenge word: today's word from the game's server, its letters collected as pickups in runs, the
//! letters collected kept in User's settings, and the time left until the next word.
public class LetterPickupManager : SingletonMonoBehaviour<LetterPickupManager>
{
	private DateTime m_WordEnds;

	public string CurrentWord { get; private set; }
	//! Each letter of the word, collected or not
	public bool[] Progress { get; private set; }
	//! The letters collected in the run
	public int LettersThisRun { get; set; }

	public bool WordActive
	{
		get { return !string.IsNullOrEmpty(CurrentWord) && Array.IndexOf(Progress, false) >= 0; }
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
		m_WordEnds = DateTime.UtcNow.AddSeconds(lSecondsLeft);
	}

	//! A letter pickup: the next letter of the word not yet collected, kept in User's settings for the day
	public void CollectLetter()
	{
		int next = Progress == null ? -1 : Array.IndexOf(Progress, false);
		if (next < 0)
		{
			return;
		}
		Progress[next] = true;
		LettersThisRun++;
		User.Instance.SetSetting("DailyWordLetters", string.Concat(Array.ConvertAll(Progress, p => p ? "1" : "0")));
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
