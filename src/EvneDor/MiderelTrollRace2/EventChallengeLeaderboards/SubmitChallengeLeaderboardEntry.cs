/*
 * Submits a score to a challenge leaderboard. SubmitScore supplies Score, LeaderboardKey and
 * Ascending, and this class adds ChallengeId, writing and reading all four by key around the base
 * calls.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.Leaderboard;

namespace EvneDor.MiderelTrollRace2.EventChallengeLeaderboards
{
    public class SubmitChallengeLeaderboardEntry : SubmitScore
    {
        public int ChallengeId;
		
		public SubmitChallengeLeaderboardEntry() : base()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.SubmitChallengeLeaderboardEntry";
			json["ChallengeId"] = ChallengeId;
			json["Score"] = Score;
			json["LeaderboardKey"] = LeaderboardKey;
			json["Ascending"] = Ascending;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
            ChallengeId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "ChallengeId");
			// Score is held as int, so it is read as long and narrowed. A stored value beyond the
			// int range would not pass through the cast intact.
			Score = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Score");
			LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardKey");
			Ascending = SafeDeserialisation.GetValueOrDefault<bool>(json, "Ascending");
			base.Deserialise( json );
		}
    }
}
