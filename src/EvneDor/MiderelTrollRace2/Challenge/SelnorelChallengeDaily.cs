/*
 * A daily challenge entry that adds a reward object to SelnorelChallengeBasic. Beside the reward,
 * it writes out the fields it inherits: ID, goal type, target value, completion flag, single-run
 * flag and character.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class SelnorelChallengeDaily : SelnorelChallengeBasic
	{
		public SelnorelChallengeReward m_Reward;

		public SelnorelChallengeDaily ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeDaily";
			json["m_Reward"] = m_Reward;
			json["m_ChallengeID"] = m_ChallengeID;
			json["m_GoalType"] = m_GoalType;
			json["m_TargetValue"] = m_TargetValue;
			json["m_IsComplete"] = m_IsComplete;
			json["m_InSingleRun"] = m_InSingleRun;
			json["m_Character"] = m_Character;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			// The explicit cast throws InvalidCastException if ConvertObject returns an object of
			// another type; a null result stays null.
			m_Reward = (SelnorelChallengeReward)EvneDorTools.ConvertObject( SafeDeserialisation.GetValueOrDefault< Dictionary<string, object> >( json, "m_Reward" ) );
			// The ID and the target value are read as long and narrowed by a cast; in an unchecked
			// context 2147483648 becomes -2147483648.
			m_ChallengeID = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "m_ChallengeID" );
			m_GoalType = SafeDeserialisation.GetValueOrDefault< string >( json, "m_GoalType" );
			m_TargetValue = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "m_TargetValue" );
			m_IsComplete = SafeDeserialisation.GetValueOrDefault< bool >( json, "m_IsComplete" );
			m_InSingleRun = SafeDeserialisation.GetValueOrDefault< bool >( json, "m_InSingleRun" );
			m_Character = SafeDeserialisation.GetValueOrDefault< string >( json, "m_Character" );

			base.Deserialise( json );
		}
	}
}
