/*
 * Describes a sale as a global bulletin: the previous costs as a StoreCostPackage array, a
 * StoreItem reward and an int TimeWindow. SerialiseMembers writes these after the base entries,
 * then repeats the inherited timestamps, identifiers and priority. Deserialise reads the same keys
 * and calls the base last.
 */
namespace EvneDor.MiderelTrollRace2.GameBulletins
{
	using System.Collections.Generic;
	using EvneDor;
	using EvneDor.UserAccount.Common;
	using EvneDor.Leaderboards.Standard;
	using EvneDor.MiderelTrollRace2;
	using EvneDor.MiderelTrollRace2.Store;
	using EvneDor.Scheduling.Standard;
	using EvneDor.Bulletin.Core;
	using EvneDor.Version;
	using EvneDor.Store.Core;

    public class SalesBulletin : GlobalBulletin
    {
		public StoreCostPackage[] OldCosts;
		public StoreItem RewardItem;
		public int TimeWindow;
        
        public SalesBulletin() : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.GameBulletins.SalesBulletin";
			json["OldCosts"] = OldCosts;
			json["RewardItem"] = RewardItem;
			json["TimeWindow"] = TimeWindow;
			// Inherited keys are rewritten after the base call, so these entries carry this
			// object's current values.
			json["StartTimestamp"] = StartTimestamp;
			json["EndTimestamp"] = EndTimestamp;
			json["UniqueIdentifier"] = UniqueIdentifier;
			json["Identifier"] = Identifier;
			json["Priority"] = Priority;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            OldCosts = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "OldCosts")).ConvertArray<StoreCostPackage>();
			// The reward is read as a nested dictionary, converted and cast to StoreItem. If the
			// converted object is of another type, the cast throws InvalidCastException.
			RewardItem = (StoreItem)SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "RewardItem").ConvertObject();
			// Narrowed from long, like the other int fields.
			TimeWindow = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "TimeWindow");
			StartTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "StartTimestamp");
			EndTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "EndTimestamp");
			UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long>(json, "UniqueIdentifier");
			Identifier = SafeDeserialisation.GetValueOrDefault<string>(json, "Identifier");
			Priority = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Priority");
            base.Deserialise(json);
        }
    }

}
