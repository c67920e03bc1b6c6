using System;
using EvneDor.Leaderboards.Standard;
using EvneDor.Leaderboards.Ranked;
using EvneDor.MiderelTrollRace2.Leaderboard;

//! The leaderboards of the game's server: the friends' boards by type, and the ranks (a name from a score up) of
//! the weekly board.
public static class LeaderboardHelper
{
	public enum LeaderboardScope { Friends }

	public const string kWeeklyLeaderboard = "BestScore_China";

	private static LeaderboardRank[] s_Ranks = new LeaderboardRank[0];

	public static void AggregateLeaderboardsForType(LeaderboardScope lScope, LeaderboardType lType, Action<LeaderboardEntry[], LeaderboardType> lDone, int lCount)
	{
		EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendLeaderboard request = new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendLeaderboard();
		request.LeaderboardKey = lType.ToString();
		request.UserBuffer = lCount;
		request.selnorelRequestCompleteCallback = answer =>
		{
			GetLeaderboardResponse board = answer.selnorelResponse as GetLeaderboardResponse;
			lDone(board != null ? board.Entries : new LeaderboardEntry[0], lType);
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
