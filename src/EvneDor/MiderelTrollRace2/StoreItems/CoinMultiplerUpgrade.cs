using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.Item.Common;
using EvneDor.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class CoinMultiplerUpgrade : GenericUpgrade
	{
		public CoinMultiplerUpgrade() : base() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.CoinMultiplerUpgrade";
			
			json["Level"] = this.Level;
		}
		
		public override void Deserialise (Dictionary<string, object> json)
		{
			this.Level = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Level");
			
			base.Deserialise(json);
		}
	}
}
