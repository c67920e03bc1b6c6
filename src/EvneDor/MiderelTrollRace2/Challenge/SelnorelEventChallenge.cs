/*
 * Extends the basic challenge with a dated event: start and end strings, display text, an image
 * URL, bronze, silver and gold targets and rewards, and leaderboard rewards, all written to and
 * read from a dictionary. Rewards nest as their own dictionaries and are rebuilt through
 * EvneDorTools.ConvertObject. The start and end strings are parsed to DateTime on request using
 * DATE_TIME_FORMAT. A thumbnail texture is held only in memory and destroyed by the finalizer.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;

namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class SelnorelEventChallenge : SelnorelChallengeBasic
	{
		/// <summary>
		/// Exact layout both date strings must follow: four-digit year, two-digit month and day
		/// separated by slashes, then a space and a 24-hour hour and minute.
		/// </summary>
		public const string DATE_TIME_FORMAT = "yyyy/MM/dd HH:mm";

		public string m_StartDate;
		public string m_EndDate;
		public string m_ChallengeName;
		public string m_ChallengeSummary;
		public string m_ImageURL;
		public SelnorelChallengeReward m_LeaderboardTop1Reward;
		public SelnorelChallengeReward m_LeaderboardTop10Reward;
		public SelnorelChallengeReward m_LeaderboardTop100Reward;
		public int m_TargetValueBronze;
		public int m_TargetValueSilver;
		public SelnorelChallengeReward m_BronzeReward;
		public SelnorelChallengeReward m_SilverReward;
		public SelnorelChallengeReward m_GoldReward;
		public bool m_IsBronzeComplete;
		public bool m_IsSilverComplete;
		/// <summary>
		/// Never serialised or read back, so a deserialised challenge starts with no thumbnail.
		/// </summary>
		public Texture2D m_CachedThumbnail = null;

		public SelnorelEventChallenge ()
		{
		}

		protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			base.SerialiseMembers( json );
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge";
			json["m_StartDate"] = m_StartDate;
			json["m_EndDate"] = m_EndDate;
			json["m_ChallengeName"] = m_ChallengeName;
			json["m_ChallengeSummary"] = m_ChallengeSummary;
			json["m_ImageURL"] = m_ImageURL;
			json["m_LeaderboardTop1Reward"] = m_LeaderboardTop1Reward;
			json["m_LeaderboardTop10Reward"] = m_LeaderboardTop10Reward;
			json["m_LeaderboardTop100Reward"] = m_LeaderboardTop100Reward;
			json["m_TargetValueBronze"] = m_TargetValueBronze;
			json["m_TargetValueSilver"] = m_TargetValueSilver;
			json["m_BronzeReward"] = m_BronzeReward;
			json["m_SilverReward"] = m_SilverReward;
			json["m_GoldReward"] = m_GoldReward;
			json["m_IsBronzeComplete"] = m_IsBronzeComplete;
			json["m_IsSilverComplete"] = m_IsSilverComplete;
			// The inherited fields are written here as well as by the base call; both store the
			// same field values under the same keys.
			json["m_ChallengeID"] = m_ChallengeID;
			json["m_GoalType"] = m_GoalType;
			json["m_TargetValue"] = m_TargetValue;
			json["m_IsComplete"] = m_IsComplete;
			json["m_InSingleRun"] = m_InSingleRun;
			json["m_Character"] = m_Character;
		}

		public override void Deserialise( Dictionary<string, object> json )
		{
			m_StartDate = SafeDeserialisation.GetValueOrDefault< string >( json, "m_StartDate" );
			m_EndDate = SafeDeserialisation.GetValueOrDefault< string >( json, "m_EndDate" );
			m_ChallengeName = SafeDeserialisation.GetValueOrDefault< string >( json, "m_ChallengeName" );
			m_ChallengeSummary = SafeDeserialisation.GetValueOrDefault< string >( json, "m_ChallengeSummary" );
			m_ImageURL = SafeDeserialisation.GetValueOrDefault< string >( json, "m_ImageURL" );
			// Each reward is read as a nested dictionary and rebuilt by ConvertObject; the cast
			// throws InvalidCastException if that yields a non-null object of another type.
			m_LeaderboardTop1Reward = (SelnorelChallengeReward)EvneDorTools.ConvertObject( SafeDeserialisation.GetValueOrDefault< Dictionary<string, object> >( json, "m_LeaderboardTop1Reward" ) );
			m_LeaderboardTop10Reward = (SelnorelChallengeReward)EvneDorTools.ConvertObject( SafeDeserialisation.GetValueOrDefault< Dictionary<string, object> >( json, "m_LeaderboardTop10Reward" ) );
			m_LeaderboardTop100Reward = (SelnorelChallengeReward)EvneDorTools.ConvertObject( SafeDeserialisation.GetValueOrDefault< Dictionary<string, object> >( json, "m_LeaderboardTop100Reward" ) );
			m_TargetValueBronze = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "m_TargetValueBronze" );
			m_TargetValueSilver = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "m_TargetValueSilver" );
			m_BronzeReward = (SelnorelChallengeReward)EvneDorTools.ConvertObject( SafeDeserialisation.GetValueOrDefault< Dictionary<string, object> >( json, "m_BronzeReward" ) );
			m_SilverReward = (SelnorelChallengeReward)EvneDorTools.ConvertObject( SafeDeserialisation.GetValueOrDefault< Dictionary<string, object> >( json, "m_SilverReward" ) );
			m_GoldReward = (SelnorelChallengeReward)EvneDorTools.ConvertObject( SafeDeserialisation.GetValueOrDefault< Dictionary<string, object> >( json, "m_GoldReward" ) );
			m_IsBronzeComplete = SafeDeserialisation.GetValueOrDefault< bool >( json, "m_IsBronzeComplete" );
			m_IsSilverComplete = SafeDeserialisation.GetValueOrDefault< bool >( json, "m_IsSilverComplete" );
			// Inherited fields are read here and again by SelnorelChallengeBasic.Deserialise
			// through base.Deserialise, from the same keys, so both reads agree.
			m_ChallengeID = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "m_ChallengeID" );
			m_GoalType = SafeDeserialisation.GetValueOrDefault< string >( json, "m_GoalType" );
			m_TargetValue = (int)SafeDeserialisation.GetValueOrDefault< long >( json, "m_TargetValue" );
			m_IsComplete = SafeDeserialisation.GetValueOrDefault< bool >( json, "m_IsComplete" );
			m_InSingleRun = SafeDeserialisation.GetValueOrDefault< bool >( json, "m_InSingleRun" );
			m_Character = SafeDeserialisation.GetValueOrDefault< string >( json, "m_Character" );

			base.Deserialise( json );
		}

		public DateTime GetStartTime()
		{
			Debug.Log( "Testing date: " + m_StartDate );
			// ParseExact with the invariant culture rejects any other layout with a
			// FormatException and a null string with ArgumentNullException; the result has
			// DateTimeKind.Unspecified, so no time zone is applied.
			return DateTime.ParseExact( m_StartDate, DATE_TIME_FORMAT, CultureInfo.InvariantCulture );
		}

		public DateTime GetEndTime()
		{
			// Same parsing rules as GetStartTime, applied to m_EndDate.
			return DateTime.ParseExact( m_EndDate, DATE_TIME_FORMAT, CultureInfo.InvariantCulture );
		}

		~SelnorelEventChallenge()
		{
			// Unity's overloaded equality treats an already destroyed texture as null, so a
			// texture destroyed elsewhere is skipped here.
			if( m_CachedThumbnail != null )
			{
				GameObject.DestroyImmediate( m_CachedThumbnail );
			}
		}
	}
}
