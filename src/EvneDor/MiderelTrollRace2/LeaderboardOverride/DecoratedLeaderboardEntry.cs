using System.Collections.Generic;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//------------------
	// DecoratedLeaderboardEntry.cs
	// Purpose: Contains data about a medal rank.
	//------------------
	public class DecoratedLeaderboardEntry : LeaderboardEntry
	{
		public string MedalType;
		
		public DecoratedLeaderboardEntry() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.DecoratedLeaderboardEntry";
			
			json["MedalType"] = this.MedalType;

			json["User"] = this.User;
			json["Score"] = this.Score;
			json["IsMe"] = this.IsMe;
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.MedalType = SafeDeserialisation.GetValueOrDefault<string>(json, "MedalType");

			this.User = (BasicSocialUserInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string,object>>(json, "User"));
			this.Score = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Score");
			this.IsMe = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsMe");

			base.Deserialise(json);
		}
	}
}
