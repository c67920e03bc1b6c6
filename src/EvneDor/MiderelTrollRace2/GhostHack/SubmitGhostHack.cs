/*
 * A request carrying a track identifier, a Facebook id and a ghost key, all strings. Each is
 * written and read under a key of the same name around the base calls.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.GhostHack
{
    public class SubmitGhostHack : SelnoRelRequest
    {
        public string TrackIdentifier;
        public string FacebookId;
        public string GhostKey;
		
		/// <summary>
		/// All three fields start as null. Callers must set them after construction, since the
		/// constructor takes no arguments.
		/// </summary>
		public SubmitGhostHack()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.GhostHack.SubmitGhostHack";
			json["TrackIdentifier"] = TrackIdentifier;
			json["FacebookId"] = FacebookId;
			json["GhostKey"] = GhostKey;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			TrackIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "TrackIdentifier");
			FacebookId = SafeDeserialisation.GetValueOrDefault<string>(json, "FacebookId");
			GhostKey = SafeDeserialisation.GetValueOrDefault<string>(json, "GhostKey");
			base.Deserialise( json );
		}
    }
}
