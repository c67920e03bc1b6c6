/*
 * A reward for a challenge: a type string, an integer value and a collected flag. Each is written
 * after the base members and read back before the base deserialises.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class SelnorelChallengeReward : SelnoRelObject
	{
		public string m_RewardType;
		public int m_RewardValue;
		public bool m_IsCollected;

		public SelnorelChallengeReward ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeReward";
			json["m_RewardType"] = m_RewardType;
			json["m_RewardValue"] = m_RewardValue;
			json["m_IsCollected"] = m_IsCollected;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			m_RewardType = SafeDeserialisation.GetValueOrDefault< string >( json, "m_RewardType" );
			// The value is read as long and cast to int, so in an unchecked context anything
			// outside the int range wraps instead of failing.
			m_RewardValue = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "m_RewardValue" );
			m_IsCollected = SafeDeserialisation.GetValueOrDefault< bool >( json, "m_IsCollected" );

			base.Deserialise( json );
		}
	}
}
