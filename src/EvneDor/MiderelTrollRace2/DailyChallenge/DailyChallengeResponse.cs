/*
 * A daily challenge response: day of year, a word string and seconds remaining, written under
 * matching keys and restored before the base deserialises.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.DailyChallenge
{
	public class DailyChallengeResponse : SelnoRelResponse
	{
		public int DayOfYear;
		public string DailyWord;
		public int SecondsRemaining;

		public DailyChallengeResponse ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeResponse";
			json["DayOfYear"] = DayOfYear;
			json["DailyWord"] = DailyWord;
			json["SecondsRemaining"] = SecondsRemaining;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			// Both integers are read as long and cast to int; in an unchecked context a value such
			// as 4294967297 becomes 1.
			DayOfYear = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "DayOfYear" );
			DailyWord = SafeDeserialisation.GetValueOrDefault< string >( json, "DailyWord" );
			SecondsRemaining = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "SecondsRemaining" );

			base.Deserialise( json );
		}
	}
}
