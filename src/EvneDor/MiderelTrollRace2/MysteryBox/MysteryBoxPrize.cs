using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
	//----------------
	// MysteryBoxPrize.cs
	// Purpose: Stores data about a prize that can be won from the mystery box
	//----------------
	public class MysteryBoxPrize : SelnoRelObject
	{
		public string prizeName;
		public double probability;
		public int quantityMin;
		public int quantityMax;

		public MysteryBoxPrize() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize";
			
			json["prizeName"] = this.prizeName;
			json["probability"] = this.probability;
			json["quantityMin"] = this.quantityMin;
			json["quantityMax"] = this.quantityMax;
			
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.prizeName = SafeDeserialisation.GetValueOrDefault<string>(json, "prizeName");
			this.probability = SafeDeserialisation.GetValueOrDefault<double>(json, "probability");
			this.quantityMin = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "quantityMin");
			this.quantityMax = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "quantityMax");
			
			base.Deserialise(json);
		}
	}
}
