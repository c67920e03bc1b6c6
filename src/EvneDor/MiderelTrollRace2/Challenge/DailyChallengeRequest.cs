/*
 * An empty request in the Challenge namespace. Its $classname tells it apart from the
 * DailyChallengeRequest of the same name in the DailyChallenge namespace, which carries a
 * TimeZoneOffset.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class DailyChallengeRequest : SelnoRelRequest
	{
		public DailyChallengeRequest ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.DailyChallengeRequest";
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			base.Deserialise( json );
		}
	}
}
