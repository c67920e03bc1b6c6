/*
 * A response holding four strings, an ISO code and a localised name for the country and for the
 * continent. Each is written and read under a key that matches its field name.
 */
using System.Collections.Generic;

namespace EvneDor.GeoIP.GeoLocation
{
	public class GetRegionInformationResponse : SelnoRelResponse
	{
		public string CountryIsoCode;
		public string CountryLocalisedName;
		public string ContinentIsoCode;
		public string ContinentLocalisedName;

		public GetRegionInformationResponse ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			// The base members are written first, so the $classname set here overrides any value
			// the base put under that key.
			json["$classname"] = "EvneDor.GeoIP.GeoLocation.GetRegionInformationResponse";
			json["CountryIsoCode"] = CountryIsoCode;
			json["CountryLocalisedName"] = CountryLocalisedName;
			json["ContinentIsoCode"] = ContinentIsoCode;
			json["ContinentLocalisedName"] = ContinentLocalisedName;
		}

		/// <summary>
		/// These four fields are read before base.Deserialise runs, so they are already set when
		/// the base processes the same dictionary.
		/// </summary>
		public override void Deserialise( Dictionary<string, object> json )
		{
			CountryIsoCode = SafeDeserialisation.GetValueOrDefault< string >( json, "CountryIsoCode" );
			CountryLocalisedName = SafeDeserialisation.GetValueOrDefault< string >( json, "CountryLocalisedName" );
			ContinentIsoCode = SafeDeserialisation.GetValueOrDefault< string >( json, "ContinentIsoCode" );
			ContinentLocalisedName = SafeDeserialisation.GetValueOrDefault< string >( json, "ContinentLocalisedName" );

			base.Deserialise( json );
		}
	}
}
