/*
 * Friend chaser that puts a single challenger's score ahead of the usual friend targets. Until the
 * player's current score reaches the challenger's result, each fetch pushes the challenger as the
 * next chase entry; after that, fetching falls through to the base FriendChaser with its normal
 * trail limit.
 */
using System;
using UnityEngine;
using EvneDor;
using EvneDor.MiderelTrollRace2.FriendChase;
using EvneDor.MiderelTrollRace2.Leaderboard;


public class FriendChallengeChaser : FriendChaser
{
    private int m_FriendChallengeScore;
    private string m_FriendChallengeDisplayName;
    private string m_FriendChallengeImageUrl;

    /// <summary>
    /// Enum.Parse throws if the challenge's leaderboard name is not a LeaderboardType member. The
    /// trail limit starts unbounded so the challenger can be shown however far ahead they are.
    /// </summary>
    public FriendChallengeChaser(EvneDor.MiderelTrollRace2.FriendChallenge.FriendChallenge lChallenge) :base()
    {
        m_FriendChallengeDisplayName = lChallenge.Challenger.DisplayName;
        m_FriendChallengeImageUrl = lChallenge.Challenger.ImageUrl;
        m_FriendChallengeScore = lChallenge.Result;
        m_LeaderboardType = (LeaderboardType)Enum.Parse(typeof(LeaderboardType), lChallenge.LeaderboardType);
        m_ScoreMaximumTrail = int.MaxValue;
    }

    protected override void _FetchNextFriends(int lCurrentScore)
    {
        if (m_FriendChaserDisabled)
        {
            return;
        }

        // An equal score counts as reaching the challenger: with a result of 500 and a current
        // score of 500, fetching switches to the base targets and restores SCORE_MAXIMUM_TRAIL.
        if (lCurrentScore >= m_FriendChallengeScore)
        {
            base._FetchNextFriends(lCurrentScore);
            m_ScoreMaximumTrail = SCORE_MAXIMUM_TRAIL;
        }
        else
        {
            //Push in friend challenge person.
            FriendChaseScore lScore = new FriendChaseScore();
            lScore.DisplayName = m_FriendChallengeDisplayName;
            lScore.ImageUrl = m_FriendChallengeImageUrl;
            lScore.Score = m_FriendChallengeScore;
            m_FriendChaseScores.Push(lScore);
        }
    }
}
