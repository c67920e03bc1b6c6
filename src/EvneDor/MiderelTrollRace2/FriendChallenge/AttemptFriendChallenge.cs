/*
 * A request that carries the long ChallengeId of a friend challenge. The id is set in the
 * constructor and converted under the "ChallengeId" key.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.Leaderboard;

namespace EvneDor.MiderelTrollRace2.FriendChallenge
{
    public class AttemptFriendChallenge : SelnoRelRequest
    {
        public long ChallengeId;
		
		/// <summary>
		/// Because this is the only constructor, code that creates an instance must pass a
		/// challenge id.
		/// </summary>
		public AttemptFriendChallenge(long challengeId )
		{
            ChallengeId = challengeId;
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.AttemptFriendChallenge";
			json["ChallengeId"] = ChallengeId;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			ChallengeId = SafeDeserialisation.GetValueOrDefault<long>(json, "ChallengeId");
			base.Deserialise( json );
		}
    }
}
