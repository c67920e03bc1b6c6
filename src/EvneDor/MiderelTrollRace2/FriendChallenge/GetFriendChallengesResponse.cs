/*
 * A response holding an array of FriendChallenge objects, written after the base entries and read
 * back under the "FriendChallenges" key.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.FriendChallenge
{
    public class GetFriendChallengesResponse : SelnoRelResponse
    {
        public FriendChallenge[] FriendChallenges;
		
		public GetFriendChallengesResponse() : base()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.GetFriendChallengesResponse";
			json["FriendChallenges"] = FriendChallenges;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
            // The stored list becomes an array first, and ConvertArray then turns it into
            // FriendChallenge elements.
            FriendChallenges = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "FriendChallenges")).ConvertArray<FriendChallenge>();
            base.Deserialise(json);
		}
    }
}
