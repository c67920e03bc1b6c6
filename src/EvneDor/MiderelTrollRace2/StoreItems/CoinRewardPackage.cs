using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.Item.Common;
using EvneDor.Core;
namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class CoinRewardPackage : StoreRewardPackage
	{	
		public int Coins;
		
		public CoinRewardPackage() : base() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);

			// Written after the base call so it replaces any $classname StoreRewardPackage set.
			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage";
			
			json["Coins"] = this.Coins;

		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			// Key must match the one written in SerialiseMembers.
			this.Coins = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Coins");
			
			base.Deserialise(json);
		}
	}
}
