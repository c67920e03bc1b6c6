/*
 * Converts a daily-event bulletin of the football-bonus kind to and from a string-keyed
 * dictionary. SerialiseMembers fills the dictionary after the base class has written its own
 * entries, and Deserialise reads the same keys back before passing the dictionary to the base. The
 * class declares no fields of its own, so every key it writes besides "$classname" belongs to a
 * member inherited from DailyEventBulletin or above.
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

    public class DailyEventFootballBonus : DailyEventBulletin
    {
        
        public DailyEventFootballBonus() : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            // This is written after the base call, so this class name replaces any "$classname"
            // the base put in the dictionary.
            json["$classname"] = "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventFootballBonus";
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
            // Integers are read as long and then narrowed with an explicit cast. In the default
            // unchecked context, a stored value outside the int range would be truncated rather
            // than raise an error.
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
