/*
 * A request that names one completed friend challenge by its long ChallengeId and converts that id
 * to and from the dictionary form.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.FriendChallenge
{
    public class AcknowledgeCompletedFriendChallenge : SelnoRelRequest
    {
        public long ChallengeId;
		
		/// <summary>
		/// Only this constructor, which takes the id, is declared, so the compiler provides no
		/// parameterless one.
		/// </summary>
		public AcknowledgeCompletedFriendChallenge(long challengeId )
		{
            ChallengeId = challengeId;
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.AcknowledgeCompletedFriendChallenge";
			json["ChallengeId"] = ChallengeId;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			// The id is kept as long, so no narrowing is needed here.
			ChallengeId = SafeDeserialisation.GetValueOrDefault<long>(json, "ChallengeId");
			base.Deserialise( json );
		}
    }
}
