/*
 * A request that reports a finished friend challenge. It pairs the long ChallengeId with an int
 * Result; the constructor sets both, and both are written and read by key.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.FriendChallenge
{
    public class CompleteFriendChallenge : SelnoRelRequest
    {
        public long ChallengeId;
        public int Result;
		
		public CompleteFriendChallenge(long challengeId, int result )
		{
            ChallengeId = challengeId;
            // The "this." prefix is not required here. Result and result differ in case, so the
            // field and the parameter are already distinct.
            this.Result = result;
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.CompleteFriendChallenge";
			json["ChallengeId"] = ChallengeId;
			json["Result"] = Result;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			ChallengeId = SafeDeserialisation.GetValueOrDefault<long>(json, "ChallengeId");
			Result = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Result");
			base.Deserialise( json );
		}
    }
}
