/*
 * A response carrying two string arrays, GhostKeys and FacebookIds. Each is written under its own
 * key and rebuilt from a stored list when read.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.GhostHack
{
    public class RetrieveGhostHackResponse : SelnoRelResponse
    {
        public string[] GhostKeys;
        public string[] FacebookIds;
		
		public RetrieveGhostHackResponse()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.GhostHack.RetrieveGhostHackResponse";
			json["GhostKeys"] = GhostKeys;
			json["FacebookIds"] = FacebookIds;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
            // The two arrays are read independently, so nothing here checks that they have the
            // same length or that their positions correspond.
            GhostKeys = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "GhostKeys")).ConvertArray<string>();
            FacebookIds = SafeDeserialisation.SafelyToArray(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "FacebookIds")).ConvertArray<string>();
            base.Deserialise(json);
		}
    }
}
