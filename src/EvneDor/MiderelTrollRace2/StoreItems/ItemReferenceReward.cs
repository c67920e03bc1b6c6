using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class ItemReferenceReward : EvneDor.Store.Core.StoreRewardPackage
	{
		public string ItemRef;
		public string StoreRef;
		
		public ItemReferenceReward() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward";

			json["ItemRef"] = this.ItemRef;
			json["StoreRef"] = this.StoreRef;
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.ItemRef = SafeDeserialisation.GetValueOrDefault<string>(json, "ItemRef");
			this.StoreRef = SafeDeserialisation.GetValueOrDefault<string>(json, "StoreRef");

			base.Deserialise(json);
		}
	}
}
