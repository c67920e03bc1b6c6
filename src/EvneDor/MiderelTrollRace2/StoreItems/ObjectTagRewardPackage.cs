using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.Item.Common;
using EvneDor.Core;
namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class ObjectTagRewardPackage : StoreRewardPackage
	{	
		public string Tag;
		
		public ObjectTagRewardPackage() : base() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);

			// Set after the base call so it replaces any $classname StoreRewardPackage wrote.
			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage";
			
			json["Tag"] = this.Tag;

		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			// Read under the same key SerialiseMembers writes.
			this.Tag = SafeDeserialisation.GetValueOrDefault<string>(json, "Tag");
			
			base.Deserialise(json);
		}
	}
}
