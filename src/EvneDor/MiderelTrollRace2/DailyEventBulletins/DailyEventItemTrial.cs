/*
 * A daily event bulletin that adds an int array of item ID hints. It also writes and reads every
 * key DailyEventBulletin writes, including the inherited bulletin fields, so these keys pass
 * through both this class and its base on a round trip.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.DailyEventBulletins
{
	public class DailyEventItemTrial : DailyEventBulletin
	{
		public int[] itemIdHints;

		public DailyEventItemTrial ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			// The keys assigned below replace those set by DailyEventBulletin.SerialiseMembers,
			// which reads the same fields, so the output values match.
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemTrial";
			json["itemIdHints"] = itemIdHints;
			json["EventDay"] = EventDay;
			json["EventTag"] = EventTag;
			json["EventParameterDictionary"] = EventParameterDictionary;
			json["StartTimestamp"] = StartTimestamp;
			json["EndTimestamp"] = EndTimestamp;
			json["UniqueIdentifier"] = UniqueIdentifier;
			json["Identifier"] = Identifier;
			json["Priority"] = Priority;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			// The hints are read as List<object> and go through SafelyToArray and then
			// ConvertArray<int>, the same path the string array takes.
			itemIdHints = EvneDorTools.ConvertArray<int>( SafeDeserialisation.SafelyToArray( SafeDeserialisation.GetValueOrDefault< List<object> >( json, "itemIdHints" ) ) );
			EventDay = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "EventDay" );
			#pragma warning disable CS0612 // obsolete warnings disabled on next two lines
			EventTag = SafeDeserialisation.GetValueOrDefault< string >( json, "EventTag" );
			EventParameterDictionary = EvneDorTools.ConvertArray<string>( SafeDeserialisation.SafelyToArray( SafeDeserialisation.GetValueOrDefault< List<object> >( json, "EventParameterDictionary" ) ) );
			#pragma warning restore CS0612
			StartTimestamp = SafeDeserialisation.GetValueOrDefault< long >( json, "StartTimestamp" );
			EndTimestamp = SafeDeserialisation.GetValueOrDefault< long >( json, "EndTimestamp" );
			UniqueIdentifier = SafeDeserialisation.GetValueOrDefault< long >( json, "UniqueIdentifier" );
			Identifier = SafeDeserialisation.GetValueOrDefault< string >( json, "Identifier" );
			Priority = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "Priority" );

			// The base deserialises last, so DailyEventBulletin reads the shared keys again and
			// assigns them once more.
			base.Deserialise( json );
		}
	}
}
