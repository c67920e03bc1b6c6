using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class TokenPackage : StoreCostPackage
	{
		public int Tokens;
		
		public TokenPackage() : base() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);
			
			// A literal, so renaming the class or namespace leaves this string unchanged.
			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.TokenPackage";
			
			json["Tokens"] = this.Tokens;
		}
		
		public override void Deserialise (Dictionary<string, object> json)
		{
			// Key must match SerialiseMembers; read as long, narrowed to int.
			this.Tokens = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Tokens");
			
			base.Deserialise(json);
		}
	}
}
