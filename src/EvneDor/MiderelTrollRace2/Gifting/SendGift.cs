/*
 * A request that sends a gift, with a string GiftType, an int Quantity and a string
 * TargetIdentifier, each converted by key.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.Gifting
{
    public class SendGift : SelnoRelRequest
    {
        public string GiftType;
        public int Quantity;
        public string TargetIdentifier;
		
		/// <summary>
		/// Fields keep their default values until they are set: null for the strings and zero for
		/// Quantity.
		/// </summary>
		public SendGift()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.Gifting.SendGift";
			json["GiftType"] = GiftType;
			json["Quantity"] = Quantity;
			json["TargetIdentifier"] = TargetIdentifier;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			GiftType = SafeDeserialisation.GetValueOrDefault<string>(json, "GiftType");
			// Quantity is read as long and narrowed to int. Nothing here checks it for zero or a
			// negative value.
			Quantity = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Quantity");
			TargetIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "TargetIdentifier");
			base.Deserialise( json );
		}
    }
}
