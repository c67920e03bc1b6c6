using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//------------------
	// GetLastWeeksLeaderboardRank.cs
	// Purpose: Gets the rank position in the leaderboard last week.
	//------------------
	public class GetLastWeeksLeaderboardRank : SelnoRelRequest
	{	
		public GetLastWeeksLeaderboardRank() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRank";
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{	
			base.Deserialise(json);
		}
	}
}
