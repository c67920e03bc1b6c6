using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class GemPackage : StoreCostPackage
	{			
		public int Gems;
		
		public GemPackage() : base () {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);	
			
			// A literal, so renaming the class or namespace leaves this string unchanged.
			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.GemPackage";
			
			json["Gems"] = this.Gems;
		}
		
		public override void Deserialise (Dictionary<string, object> json)
		{
			// Read as long, narrowed to int.
			this.Gems = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Gems");
			base.Deserialise(json);
		}
	}
}
