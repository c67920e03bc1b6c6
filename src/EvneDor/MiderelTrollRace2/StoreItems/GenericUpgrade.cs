using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.Item.Common;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class GenericUpgrade : StoreRewardPackage
	{
		public int Level;
		
		public GenericUpgrade() : base () {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade";
			
			json["Level"] = this.Level;
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.Level = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Level");

			base.Deserialise(json);
		}
	}
}
