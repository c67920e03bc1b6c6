using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//---------------
	// GetFriendRaceCountsResponse.cs
	// Purpose: Returns a list of the players friends for the team, and the total run 
	// counts for the current event.
	//--------------
	public class GetFriendRaceCountsResponse : SelnoRelResponse
	{
		public FriendRunCounter[] FriendCounters;
		
		public GetFriendRaceCountsResponse() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse";
			
			json["FriendCounters"] = this.FriendCounters;
		}
		
		
		public override void Deserialise(Dictionary<string,object> json)
		{		
			this.FriendCounters = EvneDorTools.ConvertArray<FriendRunCounter>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "FriendCounters")));
						
			base.Deserialise(json);
		}
	}
}
