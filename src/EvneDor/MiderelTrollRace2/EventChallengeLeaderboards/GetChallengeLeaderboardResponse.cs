/*
 * Answers a challenge leaderboard request. It adds FirstEntryPosition to the inherited Entries
 * array of LeaderboardEntry and to PersonalPositionEstimate, and serialises and deserialises all
 * three under their own keys.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.Leaderboard;

namespace EvneDor.MiderelTrollRace2.EventChallengeLeaderboards
{
    public class GetChallengeLeaderboardResponse : GetLeaderboardResponse
    {
        public int FirstEntryPosition;
		
		public GetChallengeLeaderboardResponse() : base()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboardResponse";
			json["FirstEntryPosition"] = FirstEntryPosition;
			// Inherited members are written after the base call, so these keys hold this object's
			// values whatever the base wrote.
			json["Entries"] = Entries;
			json["PersonalPositionEstimate"] = PersonalPositionEstimate;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
            FirstEntryPosition = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "FirstEntryPosition");
            // Entries are read as a list and converted to a LeaderboardEntry array through the
            // shared two-step conversion.
            Entries = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Entries")).ConvertArray<LeaderboardEntry>();
			PersonalPositionEstimate = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "PersonalPositionEstimate");
			base.Deserialise( json );
		}
    }
}
