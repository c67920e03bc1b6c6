// Stand-in for the EvneDor (SelnoRel) client SDK's message classes that the game derives from, casts to or sends:
// store, bulletins, leaderboards, users, sign-in, reward codes and the server list. Their fields travel by name.
using EvneDor.Store.Core;
using EvneDor.UserAccount.Common;

namespace EvneDor.Store.Core
{
	public class StoreCostPackage : SelnoRelObject
	{
	}

	public class StoreRewardPackage : SelnoRelObject
	{
	}

	// Paid through the platform's billing, under the product identifier.
	public class InAppPurchaseCost : StoreCostPackage
	{
		public string ProductIdentifier;
	}

	// Partial: the game adds what it needs to know of its own items (characters, discounts) beside it.
	public partial class StoreItem : SelnoRelObject
	{
		public int ItemId;
		public string Name;
		public bool ItemEnabled;
		public StoreCostPackage[] Costs;
		public StoreRewardPackage[] Rewards;
	}

	public class StoreFront : SelnoRelObject
	{
		public string Name;
		public StoreItem[] Items;
	}

	// The catalogue.
	public class GetStoreFronts : SelnoRelRequest
	{
	}

	public class GetStoreFrontsResponse : SelnoRelResponse
	{
		public StoreFront[] StoreFronts;
	}
}

namespace EvneDor.Store.RewardCode
{
	public class RedeemRewardCode : SelnoRelRequest
	{
		public string RewardCode;
	}

	public class RedeemRewardCodeResponse : SelnoRelResponse
	{
		public StoreItem[] RewardItems;
	}

	public class NoSuchRewardCode : SelnoRelError
	{
	}
}

namespace EvneDor.Bulletin.Core
{
	public class Bulletin : SelnoRelObject
	{
		public long UniqueIdentifier;
		public string Identifier;
		public int Priority;
	}

	// For every player, between the two times (epoch milliseconds).
	public class GlobalBulletin : Bulletin
	{
		public long StartTimestamp;
		public long EndTimestamp;
	}

	// For one player, from another.
	public class UserBulletin : Bulletin
	{
		public string TargetUserIdentifier;
		public string SourceUserIdentifier;
		public bool RequestedReceipt;
		public long SentTimestamp;
	}

	public class GetActiveBulletins : SelnoRelRequest
	{
		public long DebugTimeOffset;
		public long LocalTimeOffset;
	}

	public class GetDebugBulletins : SelnoRelRequest
	{
		public string DebugDocumentName;
	}

	public class GetActiveBulletinsResponse : SelnoRelResponse
	{
		public Bulletin[] Bulletins;
	}
}

namespace EvneDor.UserAccount.Common
{
	public class BasicSocialUserInformation : SelnoRelObject
	{
		public string Identifier;
		public string DisplayName;
		public string ImageUrl;
	}
}

namespace EvneDor.Leaderboards.Standard
{
	public class LeaderboardEntry : SelnoRelObject
	{
		public BasicSocialUserInformation User;
		public int Score;
		public bool IsMe;
	}

	// The entries around the player: UserBuffer on each side; Ascending when a lower score ranks higher.
	public class GetLeaderboard : SelnoRelRequest
	{
		public string LeaderboardKey;
		public int UserBuffer;
		public bool Ascending;
	}

	// PersonalPositionEstimate: the player's place, from 1 (0 when not on the board).
	public class GetLeaderboardResponse : SelnoRelResponse
	{
		public LeaderboardEntry[] Entries;
		public int PersonalPositionEstimate;
	}

	public class SubmitScore : SelnoRelRequest
	{
		public int Score;
		public string LeaderboardKey;
		public bool Ascending;
	}
}

namespace EvneDor.Leaderboards.Friend
{
	public class GetFriendLeaderboard : EvneDor.Leaderboards.Standard.GetLeaderboard
	{
	}
}

namespace EvneDor.Leaderboards.Ranked
{
	public class GetRankedLeaderboard : EvneDor.Leaderboards.Standard.GetLeaderboard
	{
	}

	public class GetRanksList : SelnoRelRequest
	{
		public string LeaderboardKey;
	}

	public class LeaderboardRank : SelnoRelObject
	{
		public string Name;
		public int MinimumScore;
	}

	public class GetRankedLeaderboardResponse : SelnoRelResponse
	{
		public LeaderboardRank[] Ranks;
	}
}

namespace EvneDor.Ribbit.LoadBalancing
{
	public class GetServerList : SelnoRelRequest
	{
	}

	// The endpoints to use besides the seeds, and the server's time (epoch milliseconds).
	public class GetServerListResponse : SelnoRelResponse
	{
		public string[] serverList;
		public long dateTime;
	}
}

namespace EvneDor.SignIn.Request
{
	// Signs in the player of that identifier, or a new one when it is null or unknown.
	public class AnonymousSignIn : SelnoRelRequest
	{
		public string Identifier;
		public string DisplayName;
	}

	public class AnonymousSignInResponse : SelnoRelResponse
	{
		public string Identifier;
		public string DisplayName;
		public string Session;
	}
}

namespace EvneDor.Facebook.SignIn
{
	public class ConnectFacebook : SelnoRelRequest
	{
		public string UserId;
		public string AccessToken;

		public ConnectFacebook(string userId, string accessToken)
		{
			UserId = userId;
			AccessToken = accessToken;
		}

		public ConnectFacebook(string userId) : this(userId, null)
		{
		}
	}

	// ExistingIdentifier: the player already joined to that Facebook user, else the one signed in.
	public class ConnectFacebookResponse : SelnoRelResponse
	{
		public string DisplayName;
		public string NewAccessToken;
		public string ExistingIdentifier;
	}
}

// Namespaces that the game imports and that hold nothing it uses.
namespace EvneDor.Core.Requests { internal class NamespaceAnchor { } }
namespace EvneDor.Item.Common { internal class NamespaceAnchor { } }
namespace EvneDor.Scheduling.Standard { internal class NamespaceAnchor { } }
namespace EvneDor.SelnoRel { internal class NamespaceAnchor { } }
namespace EvneDor.Version { internal class NamespaceAnchor { } }
namespace EvneDor.MiderelTrollRace2.Store { internal class NamespaceAnchor { } }
namespace SelnoRelBase { internal class NamespaceAnchor { } }
