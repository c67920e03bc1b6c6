/*
 * A request that proposes a friend challenge to a target named by a string, with a leaderboard
 * type and an int result. The constructor takes the type as the LeaderboardType enum but stores it
 * as a string, and only that string is serialised.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.Leaderboard;

namespace EvneDor.MiderelTrollRace2.FriendChallenge
{
    public class ProposeFriendChallenge : SelnoRelRequest
    {
        public string LeaderboardType;
        public int Result;
        public string TargetIdentifier;
		
		public ProposeFriendChallenge(LeaderboardType leaderboardType, int result, string targetIdentifier )
		{
            // Enum.ToString gives the member's name for a named value, or its number as text when
            // the value has no named member. That text is what goes into the "LeaderboardType"
            // key.
            LeaderboardType = leaderboardType.ToString();
            this.Result = result;
            TargetIdentifier = targetIdentifier;
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.ProposeFriendChallenge";
			json["LeaderboardType"] = LeaderboardType;
			json["Result"] = Result;
			json["TargetIdentifier"] = TargetIdentifier;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			// On reading, the type stays a string and is not parsed back into the enum.
			LeaderboardType = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardType");
			Result = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Result");
			TargetIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "TargetIdentifier");
			base.Deserialise( json );
		}
    }
}
