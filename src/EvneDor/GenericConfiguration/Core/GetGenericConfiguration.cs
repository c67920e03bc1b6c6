/*
 * A request with no fields of its own: serialising adds only its fully qualified class name after
 * the base members, and deserialising leaves everything to the base.
 */
using System.Collections.Generic;

namespace EvneDor.GenericConfiguration.Core
{
	public class GetGenericConfiguration : SelnoRelRequest
	{
		public GetGenericConfiguration ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.GenericConfiguration.Core.GetGenericConfiguration";
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			base.Deserialise( json );
		}
	}
}
