using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//--------------
	// GetRanksList.cs
	// Purpose: Overrides SelnoRel list ranks to allow for our own deserialisation 
	// & response routing.
	//--------------
	public class GetRanksList : EvneDor.Leaderboards.Ranked.GetRanksList
	{
		public GetRanksList() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetRanksList";
			
			json["LeaderboardKey"] = this.LeaderboardKey;
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardKey");
			
			base.Deserialise(json);
		}
	}
}
