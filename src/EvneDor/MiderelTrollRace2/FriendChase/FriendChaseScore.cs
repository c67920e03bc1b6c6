/*
 * One entry in a friend-chase list: an int score with a display name and an image URL. Each is
 * written by a key of the same name after the base call and read back before the base call.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.FriendChase
{
    public class FriendChaseScore : SelnoRelObject
    {
        public int Score;
		public string DisplayName;
		public string ImageUrl;
		
		public FriendChaseScore() : base()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore";
			json["Score"] = Score;
			json["DisplayName"] = DisplayName;
			json["ImageUrl"] = ImageUrl;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			// Score arrives as long and is narrowed to int.
			Score = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Score");
			DisplayName = SafeDeserialisation.GetValueOrDefault<string>(json, "DisplayName");
			ImageUrl = SafeDeserialisation.GetValueOrDefault<string>(json, "ImageUrl");
			base.Deserialise( json );
		}
    }
}
