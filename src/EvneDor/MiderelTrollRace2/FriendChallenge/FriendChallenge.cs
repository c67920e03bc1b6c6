/*
 * Holds one friend challenge: its long id, the two players as BasicSocialUserInformation objects,
 * the leaderboard type and state as strings, and an int result. Each member is written under a key
 * of the same name after the base entries and read back before base.Deserialise.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.FriendChallenge
{
    public class FriendChallenge : SelnoRelObject
    {
        public long ChallengeId;
        public BasicSocialUserInformation Challenger;
        public BasicSocialUserInformation Challengee;
        public string LeaderboardType;
        public int Result;
        public string State;

        
		public FriendChallenge() : base()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.FriendChallenge";
			json["ChallengeId"] = ChallengeId;
			json["Challenger"] = Challenger;
			json["Challengee"] = Challengee;
			json["LeaderboardType"] = LeaderboardType;
			json["Result"] = Result;
			json["State"] = State;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			ChallengeId = SafeDeserialisation.GetValueOrDefault<long>(json, "ChallengeId");
			// Each player is read as a nested dictionary, turned into an object by ConvertObject
			// and then cast. If the converted object is of another type, the cast throws
			// InvalidCastException.
			Challenger = (BasicSocialUserInformation)SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "Challenger").ConvertObject();
			Challengee = (BasicSocialUserInformation)SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "Challengee").ConvertObject();
			LeaderboardType = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardType");
			// Result arrives as long and is narrowed to int, matching the other integer fields.
			Result = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Result");
			State = SafeDeserialisation.GetValueOrDefault<string>(json, "State");
			base.Deserialise( json );
		}
    }
}
