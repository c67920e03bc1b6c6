using System.Collections.Generic;
using EvneDor.Bulletin.Core;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.Gifting
{
	public class GiftBulletin : UserBulletin
	{
		public string GiftType;
		public int Quantity;
		public BasicSocialUserInformation Sender;
		
		public GiftBulletin() {}
		
		protected override void SerialiseMembers(Dictionary<string,object> json)
		{	
			base.SerialiseMembers(json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.Gifting.GiftBulletin";
			
			json["GiftType"] = this.GiftType;
			json["Quantity"] = this.Quantity;
			json["Sender"] = this.Sender;
			json["TargetUserIdentifier"] = this.TargetUserIdentifier;
			json["SourceUserIdentifier"] = this.SourceUserIdentifier;
			json["RequestedReceipt"] = this.RequestedReceipt;
			json["SentTimestamp"] = this.SentTimestamp;
			json["UniqueIdentifier"] = this.UniqueIdentifier;
			json["Identifier"] = this.Identifier;
			json["Priority"] = this.Priority;
		}
		
		public override void Deserialise(Dictionary<string,object> json)
		{
			this.GiftType = SafeDeserialisation.GetValueOrDefault<string>(json, "GiftType");
			this.Quantity = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Quantity");
			this.Sender = (BasicSocialUserInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string,object>>(json, "Sender"));
			this.TargetUserIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "TargetUserIdentifier");
			this.SourceUserIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "SourceUserIdentifier");
			this.RequestedReceipt = SafeDeserialisation.GetValueOrDefault<bool>(json, "RequestedReceipt");
			this.SentTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "SentTimestamp");
			this.UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long>(json, "UniqueIdentifier");
			this.Identifier = SafeDeserialisation.GetValueOrDefault<string>(json, "Identifier");
			this.Priority = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Priority");
			
			base.Deserialise(json);
		}
	}
}
