/*
 * A response carrying one untyped map, Elements, which is written as is and read back as a
 * string-keyed dictionary before the base members are restored.
 */
using System.Collections.Generic;

namespace EvneDor.GenericConfiguration.Core
{
	public class GetGenericConfigurationResponse : SelnoRelResponse
	{
		public Dictionary<string, object> Elements;

		public GetGenericConfigurationResponse ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			// This runs after the base call, so this name replaces any $classname the base wrote.
			json["$classname"] = "EvneDor.GenericConfiguration.Core.GetGenericConfigurationResponse";
			json["Elements"] = Elements;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			Elements = SafeDeserialisation.GetValueOrDefault< Dictionary<string, object> >( json, "Elements" );

			base.Deserialise( json );
		}
	}
}
