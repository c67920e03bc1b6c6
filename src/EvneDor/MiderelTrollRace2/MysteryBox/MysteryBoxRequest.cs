using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
	//----------------
	// MysteryBoxRequest.cs
	// Purpose: Requests the mystery box settings and prize list.
	//----------------
	public class MysteryBoxRequest : SelnoRelRequest
	{
		public MysteryBoxRequest() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxRequest";
			
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{	
			base.Deserialise(json);
		}
	}
}
