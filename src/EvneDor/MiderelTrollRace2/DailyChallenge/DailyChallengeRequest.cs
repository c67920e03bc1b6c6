/*
 * A request in the DailyChallenge namespace that sends one long, TimeZoneOffset. It stays a long
 * on both write and read, so no narrowing happens.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.DailyChallenge
{
	public class DailyChallengeRequest : SelnoRelRequest
	{
		public long TimeZoneOffset;

		public DailyChallengeRequest ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			// The full name tells it apart from Challenge.DailyChallengeRequest, which has the
			// same simple name.
			json["$classname"] = "EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeRequest";
			json["TimeZoneOffset"] = TimeZoneOffset;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			TimeZoneOffset = SafeDeserialisation.GetValueOrDefault< long >( json, "TimeZoneOffset" );

			base.Deserialise( json );
		}
	}
}
