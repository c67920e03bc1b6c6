/*
 * A request carrying a score and a FriendBuffer count, both ints. The constructor sets them, and
 * both are converted to and from the dictionary by key.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.FriendChase
{
    public class GetFriendChaseStream : SelnoRelRequest
    {
        public int Score;
		public int FriendBuffer;
		
		/// <summary>
		/// friendBuffer defaults to 10 when callers omit it. Deserialise, by contrast, takes
		/// whatever the dictionary holds for "FriendBuffer".
		/// </summary>
		public GetFriendChaseStream(int score, int friendBuffer = 10)
		{
            Score = score;
            FriendBuffer = friendBuffer;
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChase.GetFriendChaseStream";
			json["Score"] = Score;
			json["FriendBuffer"] = FriendBuffer;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			Score = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Score");
			FriendBuffer = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "FriendBuffer");
			base.Deserialise( json );
		}
    }
}
