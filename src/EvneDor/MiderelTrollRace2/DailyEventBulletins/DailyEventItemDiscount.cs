/*
 * Describes a daily-event bulletin that discounts items, and converts it to and from a
 * string-keyed dictionary. The items are given both as a flat itemIds array and as itemSets, where
 * each ItemSet carries its own id list. Gem and coin discounts are held as separate values.
 * SerialiseMembers writes the base entries first, then this class's name and fields. Deserialise
 * reads the same keys and calls the base last.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins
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

    public class DailyEventItemDiscount : DailyEventBulletin
    {
		/// <summary>
		/// This field is marked obsolete, yet it is still written and read below, so the "itemIds"
		/// key stays in the serialised form alongside "itemSets".
		/// </summary>
		[System.ObsoleteAttribute]
		public int[] itemIds;
		public ItemSet[] itemSets;
		public double gemDiscount;
		public double coinDiscount;
        
        public DailyEventItemDiscount() : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemDiscount";
			json["itemIds"] = itemIds;
			json["itemSets"] = itemSets;
			json["gemDiscount"] = gemDiscount;
			json["coinDiscount"] = coinDiscount;
			json["EventDay"] = EventDay;
			json["EventTag"] = EventTag;
			json["EventParameterDictionary"] = EventParameterDictionary;
			json["StartTimestamp"] = StartTimestamp;
			json["EndTimestamp"] = EndTimestamp;
			json["UniqueIdentifier"] = UniqueIdentifier;
			json["Identifier"] = Identifier;
			json["Priority"] = Priority;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            itemIds = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "itemIds")).ConvertArray<int>();
			// The stored list is turned into an array before ConvertArray runs. Every array field
			// in these classes uses the same two-step read.
			itemSets = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "itemSets")).ConvertArray<ItemSet>();
			// Discounts are read as double, unlike the integer fields, which arrive as long and
			// are narrowed to int.
			gemDiscount = SafeDeserialisation.GetValueOrDefault<double>(json, "gemDiscount");
			coinDiscount = SafeDeserialisation.GetValueOrDefault<double>(json, "coinDiscount");
			EventDay = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "EventDay");
			EventTag = SafeDeserialisation.GetValueOrDefault<string>(json, "EventTag");
			EventParameterDictionary = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "EventParameterDictionary")).ConvertArray<string>();
			StartTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "StartTimestamp");
			EndTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "EndTimestamp");
			UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long>(json, "UniqueIdentifier");
			Identifier = SafeDeserialisation.GetValueOrDefault<string>(json, "Identifier");
			Priority = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Priority");
            base.Deserialise(json);
        }
    }

}
