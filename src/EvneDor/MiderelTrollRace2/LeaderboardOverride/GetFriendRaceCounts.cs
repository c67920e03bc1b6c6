using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//------------
	// GetFriendRaceCounts.cs
	// Purpose: Gets a list of the players teams friends, with the total 
	// run counts for the current event
	//-----------
	public class GetFriendRaceCounts : SelnoRelRequest
	{
		public GetFriendRaceCounts() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCounts";
			
		}
		
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			
			base.Deserialise(json);
		}
	}
}
