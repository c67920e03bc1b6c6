using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//------------------
	// GetLastWeeksLeaderboardRankResponse.cs
	// Purpose: Holds information about the rank position last week for a user.
	//------------------
	public class GetLastWeeksLeaderboardRankResponse : SelnoRelResponse
	{
		public int Rank;
		public int WeekNumber;
		public int OldScore;
		
		public GetLastWeeksLeaderboardRankResponse() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRankResponse";
			
			json["Rank"] = this.Rank;
			json["WeekNumber"] = this.WeekNumber;
			json["OldScore"] = this.OldScore;
		}
		
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.Rank = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Rank");
			this.WeekNumber = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "WeekNumber");
			this.OldScore = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "OldScore");
			
			base.Deserialise(json);
		}
	}
}
