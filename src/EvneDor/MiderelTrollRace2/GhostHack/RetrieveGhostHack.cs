/*
 * A request that names a track by a string TrackIdentifier and converts it under a key of the same
 * name.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.GhostHack
{
    public class RetrieveGhostHack : SelnoRelRequest
    {
        public string TrackIdentifier;
		
		/// <summary>
		/// The constructor sets nothing, so TrackIdentifier stays null until it is assigned, and
		/// until then it is written to the dictionary as null.
		/// </summary>
		public RetrieveGhostHack()
		{

		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.GhostHack.RetrieveGhostHack";
			json["TrackIdentifier"] = TrackIdentifier;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			TrackIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "TrackIdentifier");
			base.Deserialise( json );
		}
    }
}
