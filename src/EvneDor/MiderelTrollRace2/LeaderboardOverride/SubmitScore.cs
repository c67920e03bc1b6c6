using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
	//---------------
	// SubmitScore.cs
	// Purpose: This is an override of the SelnoRel leaderboard score submission.
	//--------------
	public class SubmitScore : EvneDor.Leaderboards.Standard.SubmitScore
	{
		public SubmitScore() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.SubmitScore";
			
			json["Score"] = this.Score;
			json["LeaderboardKey"] = this.LeaderboardKey;
			json["Ascending"] = this.Ascending;
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.Score = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Score");
			this.LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardKey");
			this.Ascending = SafeDeserialisation.GetValueOrDefault<bool>(json, "Ascending");

			base.Deserialise(json);
		}
	}
}
