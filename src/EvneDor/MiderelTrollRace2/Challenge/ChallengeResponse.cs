/*
 * A response wrapping an array of SelnorelChallengeBasic entries under the key m_Challenges.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class ChallengeResponse : SelnoRelResponse
	{
		public SelnorelChallengeBasic[] m_Challenges;

		public ChallengeResponse ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.ChallengeResponse";
			json["m_Challenges"] = m_Challenges;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			// The stored value is read as List<object> and passed through
			// SafeDeserialisation.SafelyToArray; EvneDorTools.ConvertArray then builds the typed
			// array. Serialising writes the typed array itself.
			m_Challenges = EvneDorTools.ConvertArray<SelnorelChallengeBasic>( SafeDeserialisation.SafelyToArray( SafeDeserialisation.GetValueOrDefault< List<object> >( json, "m_Challenges" ) ) );

			base.Deserialise( json );
		}
	}
}
