using System;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.FriendChase;
using EvneDor.MiderelTrollRace2.Leaderboard;

//! The next friend to beat during a run: friends' best scores just above the player's come from the game's server;
//! the nearest is shown once the player is within reach of it, and hidden when beaten.
public class FriendChaser
{
	protected const int SCORE_MAXIMUM_TRAIL = 5000;

	public event Action OnShouldHideFriendChase;
	public event Action<FriendChaseScore> OnShouldShowFriendChase;

	protected bool m_FriendChaserDisabled;
	protected Stack<FriendChaseScore> m_FriendChaseScores = new Stack<FriendChaseScore>();
	protected LeaderboardType m_LeaderboardType = LeaderboardType.BestScore;
	protected int m_ScoreMaximumTrail = SCORE_MAXIMUM_TRAIL;

	private FriendChaseScore m_Shown;
	private bool m_Fetching;

	public int DisplayableScoreDifference { get; private set; }

	public void UpdateProgress(int lScore, int lCoins, int lDistance)
	{
		int value = m_LeaderboardType == LeaderboardType.BestCoins ? lCoins : m_LeaderboardType == LeaderboardType.BestDistance ? lDistance : lScore;
		while (m_FriendChaseScores.Count > 0 && m_FriendChaseScores.Peek().Score <= value)
		{
			m_FriendChaseScores.Pop();
		}
		FriendChaseScore next = m_FriendChaseScores.Count > 0 ? m_FriendChaseScores.Peek() : null;
		if (m_Shown != null && m_Shown != next)
		{
			m_Shown = null;
			if (OnShouldHideFriendChase != null)
			{
				OnShouldHideFriendChase();
			}
		}
		if (next == null)
		{
			if (!m_Fetching)
			{
				_FetchNextFriends(value);
			}
			return;
		}
		DisplayableScoreDifference = next.Score - value;
		if (m_Shown == null && DisplayableScoreDifference <= m_ScoreMaximumTrail)
		{
			m_Shown = next;
			if (OnShouldShowFriendChase != null)
			{
				OnShouldShowFriendChase(next);
			}
		}
	}

	protected virtual void _FetchNextFriends(int lCurrentScore)
	{
		if (m_FriendChaserDisabled || !GameController.Instance.HasInternet)
		{
			return;
		}
		m_Fetching = true;
		GetFriendChaseStream request = new GetFriendChaseStream(lCurrentScore);
		request.selnorelRequestCompleteCallback = answer =>
		{
			GetFriendChaseStreamResponse stream = answer.selnorelResponse as GetFriendChaseStreamResponse;
			m_FriendChaserDisabled = stream == null || stream.FriendChaseScores.Length == 0;
			if (stream != null)
			{
				List<FriendChaseScore> scores = new List<FriendChaseScore>(stream.FriendChaseScores);
				scores.Sort((a, b) => b.Score.CompareTo(a.Score));
				scores.ForEach(m_FriendChaseScores.Push);
			}
			m_Fetching = false;
		};
		GameController.Instance.selnoRelter.Send(request);
	}
}
