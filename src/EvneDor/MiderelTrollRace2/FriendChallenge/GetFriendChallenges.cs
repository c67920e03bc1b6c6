/*
 * A request with no fields of its own. SerialiseMembers only adds the class name to the base
 * entries, and Deserialise leaves all the work to the base.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.FriendChallenge
{
    public class GetFriendChallenges : SelnoRelRequest
    {
        
		public GetFriendChallenges() : base()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.GetFriendChallenges";
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			base.Deserialise( json );
		}
    }
}
