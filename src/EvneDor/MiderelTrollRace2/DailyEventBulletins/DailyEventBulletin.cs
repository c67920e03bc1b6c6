/*
 * A global bulletin for a daily event, adding an event day and two obsolete fields, a tag and a
 * string array. Serialising writes these and writes again the inherited start and end timestamps,
 * unique identifier, identifier and priority. Deserialising reads all of them from the same keys
 * before passing the dictionary on to GlobalBulletin.
 */
using System.Collections.Generic;
using System;
using EvneDor.Bulletin.Core;

namespace EvneDor.MiderelTrollRace2.DailyEventBulletins
{
	public class DailyEventBulletin : EvneDor.Bulletin.Core.GlobalBulletin
	{
		public int EventDay;
		[Obsolete]
		public string EventTag;
		[Obsolete]
		public string[] EventParameterDictionary; // serialised key value pairs

		public DailyEventBulletin ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin";
			json["EventDay"] = EventDay;
			json["EventTag"] = EventTag;
			json["EventParameterDictionary"] = EventParameterDictionary;
			// These inherited fields are written after the base call, so their values replace any
			// the base wrote under the same keys.
			json["StartTimestamp"] = StartTimestamp;
			json["EndTimestamp"] = EndTimestamp;
			json["UniqueIdentifier"] = UniqueIdentifier;
			json["Identifier"] = Identifier;
			json["Priority"] = Priority;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			EventDay = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "EventDay" );
			#pragma warning disable CS0612 // obsolete warnings disabled on next two lines
			EventTag = SafeDeserialisation.GetValueOrDefault< string >( json, "EventTag" );
			EventParameterDictionary = EvneDorTools.ConvertArray<string>( SafeDeserialisation.SafelyToArray( SafeDeserialisation.GetValueOrDefault< List<object> >( json, "EventParameterDictionary" ) ) );
			#pragma warning restore CS0612
			StartTimestamp = SafeDeserialisation.GetValueOrDefault< long >( json, "StartTimestamp" );
			EndTimestamp = SafeDeserialisation.GetValueOrDefault< long >( json, "EndTimestamp" );
			UniqueIdentifier = SafeDeserialisation.GetValueOrDefault< long >( json, "UniqueIdentifier" );
			Identifier = SafeDeserialisation.GetValueOrDefault< string >( json, "Identifier" );
			// Priority is read as long and narrowed to int, while the timestamps and
			// UniqueIdentifier stay long.
			Priority = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "Priority" );

			base.Deserialise( json );
		}
	}
}
