/*
 * A request carrying one string, LanguageCode. It is written with the class name after the base
 * members, and read back before the base deserialises its own.
 */
using System.Collections.Generic;

namespace EvneDor.GeoIP.GeoLocation
{
	public class GetRegionInformation : SelnoRelRequest
	{
		public string LanguageCode;

		public GetRegionInformation ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.GeoIP.GeoLocation.GetRegionInformation";
			json["LanguageCode"] = LanguageCode;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			LanguageCode = SafeDeserialisation.GetValueOrDefault< string >( json, "LanguageCode" );

			base.Deserialise( json );
		}
	}
}
