using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//------------------
	// CollectFriendRaceCount.cs
	// Purpose: Submits the friend race count confirmation
	//------------------
	public class CollectFriendRaceCount : SelnoRelRequest
	{		
		public string[] Identifiers;
	
		public CollectFriendRaceCount() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.CollectFriendRaceCount";
			
			json["Identifiers"] = this.Identifiers;

		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{	
			this.Identifiers = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Identifiers")));
						
			base.Deserialise(json);
		}
	}
}
