/*
 * A request with no fields of its own: it adds only its class name when serialising and leaves
 * deserialising wholly to the base.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class EventChallengeRequest : SelnoRelRequest
	{
		public EventChallengeRequest ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.EventChallengeRequest";
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			base.Deserialise( json );
		}
	}
}
