using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.Item.Common;
using EvneDor.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class SkateboardRewardPackage : GenericRewardPackage
	{		
		public SkateboardRewardPackage() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.SkateboardRewardPackage";

			json["Count"] = this.Count;
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.Count = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Count");
			
			base.Deserialise(json);
		}
	}
}
