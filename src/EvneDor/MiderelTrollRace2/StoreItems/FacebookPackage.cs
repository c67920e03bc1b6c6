using System.Collections.Generic;
using EvneDor.Store.Core; 
namespace EvneDor.MiderelTrollRace2.StoreItems
{
	/// <summary>
	/// Adds no fields; serialisation only adds its own $classname after the base members.
	/// </summary>
	public class FacebookPackage : StoreCostPackage
	{		
		public FacebookPackage() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.FacebookPackage";
		}
		

		public override void Deserialise(Dictionary<string,object> json)
		{	
			base.Deserialise(json);
		}
	}
}
