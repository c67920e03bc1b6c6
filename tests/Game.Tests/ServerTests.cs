using System.Collections.Generic;
using System.Linq;
using EvneDor;
using EvneDor.Bulletin.Core;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.SignIn.Request;
using EvneDor.Store.Core;
using EvneDor.Store.RewardCode;
using UnityEngine;
using Xunit;
using SubmitScore = EvneDor.MiderelTrollRace2.LeaderboardOverride.SubmitScore;

// Server calls through the client SDK stand-in and the in-process server stand-in, answered on a later frame.
public class ServerTests : SceneTest
{
	static AuthenticatedSelnoRelter SignedIn(string identifier = null)
	{
		var relter = new AuthenticatedSelnoRelter { endPointUrls = new List<string> { "local://server" } };
		var signIn = new AnonymousSignIn { Identifier = identifier };
		relter.Send(signIn);
		EngineLoop.RunFrames(1);
		relter.Session = ((AnonymousSignInResponse)signIn.selnorelResponse).Session;
		return relter;
	}

	[Fact]
	public void ASubmittedScoreComesBackRankedAmongFriendsOnALaterFrame()
	{
		AuthenticatedSelnoRelter relter = SignedIn();
		var board = new GetFriendLeaderboard { LeaderboardKey = "BestScore", UserBuffer = 10 };
		LeaderboardEntry[] entries = null;
		relter.Send(new SelnoRelRequest[] { new SubmitScore { LeaderboardKey = "BestScore", Score = 30000 }, new SubmitScore { LeaderboardKey = "BestScore", Score = 100 }, board });
		board.selnorelRequestCompleteCallback = r => entries = ((GetLeaderboardResponse)r.selnorelResponse).Entries;
		Assert.Null(entries);
		EngineLoop.RunFrames(1);
		Assert.Equal(new[] { 48000, 30000, 21000, 9000, 2500 }, entries.Select(e => e.Score));
		Assert.True(entries[1].IsMe);
		Assert.Equal(2, ((GetLeaderboardResponse)board.selnorelResponse).PersonalPositionEstimate);
		Assert.Equal("Lin", entries[0].User.DisplayName);
	}

	[Fact]
	public void AGiftSentBecomesAGiftBulletinOfItsTarget()
	{
		AuthenticatedSelnoRelter sender = SignedIn();
		sender.Send(new SendGift { GiftType = "MysteryBox_Coin", Quantity = 250, TargetIdentifier = "friend-wei" });
		AuthenticatedSelnoRelter wei = SignedIn("friend-wei");
		var bulletins = new GetActiveBulletins();
		wei.Send(bulletins);
		EngineLoop.RunFrames(1);
		GiftBulletin gift = ((GetActiveBulletinsResponse)bulletins.selnorelResponse).Bulletins.OfType<GiftBulletin>().Single();
		Assert.Equal(250, gift.Quantity);
		Assert.Equal("friend-wei", gift.TargetUserIdentifier);
		Assert.NotEqual("friend-wei", gift.Sender.Identifier);
	}

	[Fact]
	public void AGoodRewardCodeGivesItsItemsAndAnUnknownOneNoSuchRewardCode()
	{
		AuthenticatedSelnoRelter relter = SignedIn();
		var good = new RedeemRewardCode { RewardCode = "MIDERELTROLL" };
		var bad = new RedeemRewardCode { RewardCode = "ABCDEFGHIJKL" };
		relter.Send(new SelnoRelRequest[] { good, bad });
		EngineLoop.RunFrames(1);
		StoreItem[] items = ((RedeemRewardCodeResponse)good.selnorelResponse).RewardItems;
		Assert.Equal(new[] { "Skateboard_1", "Coins_1" }, items.Select(i => i.Name));
		Assert.Equal(1, ((SkateboardRewardPackage)items[0].Rewards[0]).Count);
		Assert.Equal(10, ((GemPackage)items[1].Costs[0]).Gems);
		Assert.IsType<NoSuchRewardCode>(bad.selnorelError);
		Assert.Null(bad.selnorelResponse);
	}

	[Fact]
	public void TheConnectivityMonitorFollowsTheServerAndARequestNotAskingForNetworkErrorsWaitsForItsAnswer()
	{
		var relter = new AuthenticatedSelnoRelter { endPointUrls = new List<string> { "local://server" } };
		ConnectivityMonitor.SelnoRelterLink link = ConnectivityMonitor.Instance.LinkSelnoRelter(relter).EnableRibbit();
		Wait(0.2f);
		Assert.True(link.CurrentlyOnline);
		Assert.Contains("local://server-2", relter.endPointUrls);

		Server.Online = false;
		var plain = new RedeemRewardCode { RewardCode = "MIDERELTROLL" };
		var flagged = new RedeemRewardCode { RewardCode = "MIDERELTROLL" };
		relter.Send(plain);
		relter.Send(flagged, new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true });
		int called = 0;
		plain.selnorelRequestCompleteCallback = flagged.selnorelRequestCompleteCallback = r => called++;
		EngineLoop.RunFrames(1);
		Assert.Equal(1, called);
		Assert.IsType<SelnorelNetworkAccessError>(flagged.selnorelError);
		Assert.False(link.CurrentlyOnline);

		Server.Online = true;
		Wait(31f);
		Assert.True(link.CurrentlyOnline);
		Assert.Equal(2, called);
		Assert.IsType<RedeemRewardCodeResponse>(plain.selnorelResponse);
		Assert.Equal(new[] { "local://server", "local://server-2" }, relter.endPointUrls);
	}

	[Fact]
	public void ConvertObjectRebuildsNestedObjectsAndArraysByClassname()
	{
		var sale = new SalesBulletin
		{
			Identifier = "Sale",
			OldCosts = new StoreCostPackage[] { new CoinPackage { Coins = 900 } },
			RewardItem = new StoreItem { ItemId = 7, Name = "Pack", Costs = new StoreCostPackage[] { new GemPackage { Gems = 30 } }, Rewards = new StoreRewardPackage[] { new ItemReferenceReward { ItemRef = "RonCharacter_Agent", StoreRef = "Gear" } } }
		};
		var copy = (SalesBulletin)EvneDorTools.ConvertObject(MiniJSON.Json.Deserialize(sale.Serialise()));
		Assert.Equal(900, ((CoinPackage)copy.OldCosts[0]).Coins);
		Assert.Equal(30, ((GemPackage)copy.RewardItem.Costs[0]).Gems);
		Assert.Equal("Gear", ((ItemReferenceReward)copy.RewardItem.Rewards[0]).StoreRef);

		var board = new GetLeaderboardResponse { Entries = new LeaderboardEntry[] { new DecoratedLeaderboardEntry { MedalType = "Pro", Score = 5 }, null } };
		var json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(board.Serialise());
		((List<object>)json["Entries"])[1] = new Dictionary<string, object> { { "$classname", "EvneDor.NoSuchEntry" } };
		var entries = ((GetLeaderboardResponse)json.ConvertObject()).Entries;
		Assert.Equal("Pro", ((DecoratedLeaderboardEntry)entries[0]).MedalType);
		Assert.Null(entries[1]);
		Assert.Null(EvneDorTools.ConvertObject(new Dictionary<string, object> { { "$classname", "EvneDor.NoSuchClass" } }));
	}
}
