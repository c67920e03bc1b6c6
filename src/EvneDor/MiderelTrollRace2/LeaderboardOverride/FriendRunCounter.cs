using System.Collections.Generic;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//--------------
	// FriendRunCounter.cs
	// Purpose: Stores a friends run count
	//-------------
	public class FriendRunCounter : SelnoRelObject
	{
		public BasicSocialUserInformation User;
		public int Count;
		
		public FriendRunCounter() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter";
			
			json["User"] = this.User;
			json["Count"] = this.Count;
		}
		
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.User = (BasicSocialUserInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string,object>>(json, "User"));
			this.Count = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Count");
			
			base.Deserialise(json);
		}
	}
}
