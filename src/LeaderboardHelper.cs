using System;
using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;
using EvneDor.Leaderboards.Ranked;
using EvneDor.MiderelTrollRace2.Leaderboard;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;

//! The leaderboards of the game's server: the friends' boards by type and the weekly ranked board, best first, and the
//! ranks (a name from a score up) of the weekly board. The game sends its scores to the weekly board (ScoreEndFlow).
public static class LeaderboardHelper
{
	public enum LeaderboardScope { Friends, Weekly }

	public const string kWeeklyLeaderboard = "BestScore_China";

	private static LeaderboardRank[] s_Ranks = new LeaderboardRank[0];

	//! The best score is the one the game sends; the other types are the friends' own boards
	public static void AggregateLeaderboardsForType(LeaderboardScope lScope, LeaderboardType lType, Action<LeaderboardEntry[], LeaderboardType> lDone, int lCount)
	{
		GetLeaderboard request = lScope == LeaderboardScope.Weekly ? (GetLeaderboard)new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetRankedLeaderboard() : new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendLeaderboard();
		request.LeaderboardKey = lType == LeaderboardType.BestScore ? kWeeklyLeaderboard : lType.ToString();
		request.UserBuffer = lCount;
		request.selnorelRequestCompleteCallback = answer =>
		{
			GetLeaderboardResponse board = answer.selnorelResponse as GetLeaderboardResponse;
			lDone(board != null ? board.Entries : null, lType);
		};
		GameController.Instance.selnoRelter.Send(request);
	}

	//! How many runs each friend made this week since the player last looked; looking collects them
	public static void CollectFriendRaceCounts(Action<FriendRunCounter[]> lDone)
	{
		GetFriendRaceCounts request = new GetFriendRaceCounts();
		request.selnorelRequestCompleteCallback = answer =>
		{
			GetFriendRaceCountsResponse counts = answer.selnorelResponse as GetFriendRaceCountsResponse;
			if (counts == null)
			{
				return;
			}
			lDone(counts.FriendCounters);
			List<string> seen = new List<string>();
			foreach (FriendRunCounter counter in counts.FriendCounters)
			{
				if (counter.Count > 0)
				{
					seen.Add(counter.User.Identifier);
				}
			}
			if (seen.Count > 0)
			{
				GameController.Instance.selnoRelter.Send(new CollectFriendRaceCount { Identifiers = seen.ToArray() });
			}
		};
		GameController.Instance.selnoRelter.Send(request);
	}

	public static void RequestServerRanksList()
	{
		EvneDor.MiderelTrollRace2.LeaderboardOverride.GetRanksList request = new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetRanksList();
		request.LeaderboardKey = kWeeklyLeaderboard;
		request.selnorelRequestCompleteCallback = answer =>
		{
			GetRankedLeaderboardResponse ranks = answer.selnorelResponse as GetRankedLeaderboardResponse;
			if (ranks != null)
			{
				s_Ranks = ranks.Ranks;
				Array.Sort(s_Ranks, (a, b) => a.MinimumScore.CompareTo(b.MinimumScore));
			}
		};
		GameController.Instance.selnoRelter.Send(request);
	}

	//! The rank a score reaches (-1 below them all)
	private static int RankIndex(int lScore)
	{
		int rank = -1;
		for (int i = 0; i < s_Ranks.Length && s_Ranks[i].MinimumScore <= lScore; i++)
		{
			rank = i;
		}
		return rank;
	}

	public static string GetRankName(int lScore)
	{
		int rank = RankIndex(lScore);
		return rank < 0 ? string.Empty : s_Ranks[rank].Name;
	}

	//! A score that reaches a rank above the one of the player's best
	public static bool IsNewRank(int lScore)
	{
		return RankIndex(lScore) > RankIndex(User.Instance.BestScore);
	}

	public static int GetScoreToNextRank(int lScore)
	{
		int next = RankIndex(lScore) + 1;
		return next < s_Ranks.Length ? s_Ranks[next].MinimumScore - lScore : 0;
	}
}
