/*
 * A response holding an array of FriendChaseScore entries under the "FriendChaseScores" key. The
 * array is written after the base entries and rebuilt from a list when read.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.FriendChase
{
    public class GetFriendChaseStreamResponse : SelnoRelResponse
    {
        public FriendChaseScore[] FriendChaseScores;
		
		public GetFriendChaseStreamResponse() : base()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChase.GetFriendChaseStreamResponse";
			json["FriendChaseScores"] = FriendChaseScores;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
            // This is the same list-to-array conversion the other responses use, typed here to
            // FriendChaseScore.
            FriendChaseScores = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "FriendChaseScores")).ConvertArray<FriendChaseScore>();
            base.Deserialise(json);
		}
    }
}
