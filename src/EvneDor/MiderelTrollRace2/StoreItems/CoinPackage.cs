using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class CoinPackage : StoreCostPackage
	{
		public int Coins;
		
		public CoinPackage() : base() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);
			
			// A literal, so renaming the class or namespace leaves this string unchanged.
			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.CoinPackage";
			
			json["Coins"] = this.Coins;
		}
		
		public override void Deserialise (Dictionary<string, object> json)
		{
			// Read as long, narrowed to int.
			this.Coins = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Coins");
			
			base.Deserialise(json);
		}
	}
}
