using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//--------------
	// GetFriendLeaderBoard.cs
	// Purpose: Overrides SelnoRel friend leaderboard to allow for our 
	// own deserialisation & response routing.
	//-------------
	public class GetFriendLeaderboard : EvneDor.Leaderboards.Friend.GetFriendLeaderboard
	{
		public GetFriendLeaderboard() { }
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendLeaderboard";
			
			json ["LeaderboardKey"] = this.LeaderboardKey;
			json ["UserBuffer"] = this.UserBuffer;
			json ["Ascending"] = this.Ascending;	
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardKey");
			this.UserBuffer = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "UserBuffer");
			this.Ascending = SafeDeserialisation.GetValueOrDefault<bool>(json, "Ascending");
			
			base.Deserialise(json);
		}	
	}
}
