using System.Collections.Generic;
using EvneDor.Leaderboards.Ranked;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	public class WeeklyRankedLeaderboardResponse : GetRankedLeaderboardResponse
	{
		public int WeekNumber;
		public long CurrentWeekEndTime;
		
		public WeeklyRankedLeaderboardResponse() : base() {}
		
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.WeeklyRankedLeaderboardResponse";
			
			json["WeekNumber"] = this.WeekNumber;
			json["CurrentWeekEndTime"] = this.CurrentWeekEndTime;
			json["Ranks"] = this.Ranks;
		}
		
		public override void Deserialise (Dictionary<string, object> json)
		{
			this.WeekNumber = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "WeekNumber");
			this.CurrentWeekEndTime = SafeDeserialisation.GetValueOrDefault<long>(json, "CurrentWeekEndTime");
			this.Ranks = EvneDorTools.ConvertArray<LeaderboardRank>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Ranks")));
				
			base.Deserialise(json);
		}
	}
}
