using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.Item.Common;
using EvneDor.Core;
namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class GemRewardPackage : StoreRewardPackage
	{	
		public int Gems;
		
		public GemRewardPackage() : base() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);
			
			// Written after the base call so it replaces any $classname StoreRewardPackage set.
			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage";
			
			json["Gems"] = this.Gems;

		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			// Key must match the one written in SerialiseMembers.
			this.Gems = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Gems");
			
			base.Deserialise(json);
		}
	}
}
