/*
 * A request that pokes a friend named by a single string Identifier. The constructor sets it, and
 * it is converted under the "Identifier" key.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.FriendInteraction
{
    public class PokeFriend : SelnoRelRequest
    {
        public string Identifier;
		
		/// <summary>
		/// No parameterless constructor exists, so code that builds this request must supply the
		/// identifier.
		/// </summary>
		public PokeFriend(string identifier)
		{
            Identifier = identifier;
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.FriendInteraction.PokeFriend";
			json["Identifier"] = Identifier;
		}
		
		public override void Deserialise( Dictionary<string, object> json )
		{
			Identifier = SafeDeserialisation.GetValueOrDefault<string>(json, "Identifier");
			base.Deserialise( json );
		}
    }
}
