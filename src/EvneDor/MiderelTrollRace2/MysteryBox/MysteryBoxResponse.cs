using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
	//----------------
	// MysteryBoxResponse.cs
	// Purpose: Returns whether the mystery box is enabled, the maximum ad views and the prize list.
	//----------------
	public class MysteryBoxResponse : SelnoRelResponse
	{
		public bool IsEnabled;
		public int MaxAdViews;
		public MysteryBoxPrize[] PrizeList;
		
		public MysteryBoxResponse() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxResponse";

			json["IsEnabled"] = this.IsEnabled;
			json["MaxAdViews"] = this.MaxAdViews;
			json["PrizeList"] = this.PrizeList;
			
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.IsEnabled = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsEnabled");
			this.MaxAdViews = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "MaxAdViews");
			this.PrizeList = EvneDorTools.ConvertArray<MysteryBoxPrize>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "PrizeList")));
			
			base.Deserialise(json);
		}
	}
}
