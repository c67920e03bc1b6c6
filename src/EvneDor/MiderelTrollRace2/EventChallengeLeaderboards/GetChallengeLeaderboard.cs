/*
 * Requests a challenge-specific leaderboard. It extends GetLeaderboard with a ChallengeId and
 * writes that id after the base entries, together with the inherited LeaderboardKey, UserBuffer
 * and Ascending values.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.Leaderboard;

namespace EvneDor.MiderelTrollRace2.EventChallengeLeaderboards
{
    public class GetChallengeLeaderboard : GetLeaderboard
    {
        /// <summary>
        /// Held as int, so it is narrowed from the long that the reader returns.
        /// </summary>
        public int ChallengeId;
		
		public GetChallengeLeaderboard() : base()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboard";
			json["ChallengeId"] = ChallengeId;
			json["LeaderboardKey"] = LeaderboardKey;
			json["UserBuffer"] = UserBuffer;
			json["Ascending"] = Ascending;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
            // Every inherited field is read here as well, before base.Deserialise runs on the same
            // dictionary.
            ChallengeId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "ChallengeId");
			LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardKey");
			UserBuffer = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "UserBuffer");
			Ascending = SafeDeserialisation.GetValueOrDefault<bool>(json, "Ascending");
			base.Deserialise( json );
		}
    }
}
