/*
 * Groups a set of item ids under a debugName so that DailyEventItemDiscount can list several items
 * through one ItemSet entry. Both fields are written under keys of their own names, and
 * Deserialise reads them before calling the base Deserialise.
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

    public class ItemSet : SelnoRelObject
    {
		public string debugName;
		public int[] itemIds;
        
        public ItemSet() : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.DailyEventBulletins.ItemSet";
			json["debugName"] = debugName;
			json["itemIds"] = itemIds;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            debugName = SafeDeserialisation.GetValueOrDefault<string>(json, "debugName");
			// This uses the same list-to-array conversion as the bulletin fields, producing an int
			// array from the stored list.
			itemIds = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "itemIds")).ConvertArray<int>();
            base.Deserialise(json);
        }
    }

}
