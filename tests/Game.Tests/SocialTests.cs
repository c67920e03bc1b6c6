using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using UnityEngine;
using Xunit;

// The social part as the start joins it: the player's name, the social menu's leaderboard and gift pages, gifting a
// gift box to a friend, the friend chase of a run, friend challenges and the Facebook sign-in, on the server stand-in.
public class SocialTests : SceneTest
{
	/// <summary>
	/// Reads a user setting back as a string, as the game stored it.
	/// </summary>
	private static string Setting(string key)
	{
		string value;
		User.Instance.GetSetting(key, out value);
		return value;
	}

	// The same player starting the game again, or another player (the identifier of a friend on the server).
	private static void Restart(params object[] settings)
	{
		Start();
		Boot(settings);
	}

	/// <summary>
	/// Runs one scene command, then lets the scene run for the given seconds so its effects show
	/// before the next assert.
	/// </summary>
	private static void Do(string command, float seconds = 0.5f)
	{
		EngineLoop.Execute(command);
		Wait(seconds);
	}

	[Fact]
	public void ARudeOrEmptyNameIsRefusedAndWithANameTheSocialPagesShowConnected()
	{
		Boot();
		Do("click ManagedButton Leaderboards", 1f);
		Assert.Contains("Pages/Leaderboards/NotConnected/Connect/Label: Connect", Shown());
		Do("click Connect");
		// A blank name, a rude word in any case and a reserved name are each refused. The message
		// must be dismissed before the next try.
		foreach (string refused in new[] { "  ", "Big IDIOT", "admin" })
		{
			Do("type UsernameInput " + refused);
			Assert.Contains("Message/Text: That name cannot be used.", Shown());
			Do("click OK");
		}
		// No refused name is stored. The setting stays as it was before any typing.
		Assert.Equal("", Setting("Username"));
		Do("type UsernameInput Pat", 1f);
		Assert.Equal("Pat", Setting("Username"));
		Assert.DoesNotContain("NotConnected", Shown());
		Assert.Contains("Pages/Leaderboards/Connected/Scroll View/Table/LeaderboardEntry_0/Name: Lin", Shown());
	}

	[Fact]
	public void TheFriendsLeaderboardShowsTheScoresSentToTheServerBestFirst()
	{
		Boot();
		Do("click ManagedButton Leaderboards", 1f);
		Do("click Connect");
		Do("type UsernameInput Pat");
		// The end of a run sends the player's score (ScoreEndFlow)
		GameController.Instance.selnoRelter.Send(new SubmitScore { LeaderboardKey = "BestScore_China", Score = 30000 });
		Do("click Friends", 0.2f);
		string board = Shown();
		string[] expected = { "0/Name: Lin", "0/Score: 48000", "1/Name: Pat", "1/Score: 30000", "2/Name: Wei", "3/Name: Mei", "4/Name: Jun", "4/Score: 2500" };
		// Checks the order in pairs. Each text must appear after the one before it, so Pat's 30000
		// must come below Lin's 48000 and above Jun's 2500.
		for (int i = 1; i < expected.Length; i++)
		{
			Assert.True(board.IndexOf(expected[i - 1]) >= 0 && board.IndexOf(expected[i - 1]) < board.IndexOf(expected[i]), expected[i]);
		}
	}

	// The end of a run sends its three scores in one batch (ScoreEndFlow): a friend sees each of the week's runs once
	[Fact]
	public void AFriendSeesEachOfThePlayersRunsOnceOnTheFriendsBoard()
	{
		Boot("Username", "Pat");
		for (int run = 0; run < 2; run++)
		{
			Do("click Play", 7f);
			Do("tap GameController.Death", 7f);
			// Clicks Next at most 5 times, stopping as soon as the score end screen is on top.
			for (int i = 0; i < 5 && UIScreen.TopScreen != ScoreEndFlow.Instance; i++)
			{
				Do("click Next");
			}
			Do("click Continue", 5f);
			Until(() => GameController.Instance.state == GameController.State.MainMenu);
		}
		// Starts the game again as the friend, with another identifier and name.
		Restart("SelnoRelIdentifier", "friend-wei", "Username", "Wei");
		Do("click ManagedButton Leaderboards", 1f);
		// Two runs of three scores each count as 2 runs, not 6. The medal clears once the friends
		// board has been seen.
		Assert.Contains("Medal: 2 new runs", Shown());
		Do("click Friends", 0.2f);
		Assert.DoesNotContain("new runs", Shown());
	}

	// The server outlives its clients: started again, it reads its players, their names and scores back from its file
	[Fact]
	public void TheServerKeepsThePlayersNameAndScoresAcrossItsStartsAndOthersCanGiftToThePlayer()
	{
		Boot();
		UsernameEntryPage.Instance.ShowMenu(null);
		Do("type UsernameInput Pat");
		string pat = Setting("SelnoRelIdentifier");
		GameController.Instance.selnoRelter.Send(new SubmitScore { LeaderboardKey = "BestScore_China", Score = 30000 });
		Wait(0.1f);
		string file = Path.Combine(AppContext.BaseDirectory, "ServerData", "state.json");
		string state = File.ReadAllText(file);
		// Reset wipes the server. Writing the saved file back makes the next start read the
		// players from it, as a restarted server would.
		Server.Reset();
		File.WriteAllText(file, state);
		Restart();
		// Restarting with no settings keeps the same player.
		Assert.Equal(pat, Setting("SelnoRelIdentifier"));
		Do("click ManagedButton Leaderboards", 1f);
		Assert.Contains("LeaderboardEntry_1/Name: Pat", Shown());
		Assert.Contains("LeaderboardEntry_1/Score: 30000", Shown());
		// Another player can send Pat a gift: the weekly board's score counts as Pat's best score
		Restart("SelnoRelIdentifier", "friend-wei", "Username", "Wei");
		GiftBoxPage.Instance.ShowMenu();
		Do("click Gift");
		Assert.Contains("Button/Name: Pat", Shown());
	}

	[Fact]
	public void TheWeeklyBoardShowsRanksAndTheScoreToTheNextRank()
	{
		Boot("Username", "Pat", "BestScore", 30000);
		GameController.Instance.selnoRelter.Send(new SubmitScore { LeaderboardKey = "BestScore_China", Score = 30000 });
		Do("click ManagedButton Leaderboards", 1f);
		Do("click Weekly");
		Assert.Contains("LeaderboardEntry_1/Medal: Grinder", Shown());
		Assert.Contains("Connected/Rank: Grinder: 20000 away from the next rank", Shown());
		// A week later, the week's board starts empty
		Server.ClockOffset = TimeSpan.FromDays(7);
		Do("click Friends");
		Do("click Weekly");
		Assert.DoesNotContain("LeaderboardEntry_", Shown());
		Assert.Equal("Rookie", LeaderboardHelper.GetRankName(0));
		Assert.Equal(5000, LeaderboardHelper.GetScoreToNextRank(0));
		Assert.Equal(0, LeaderboardHelper.GetScoreToNextRank(250000));
		Assert.False(LeaderboardHelper.IsNewRank(49999));
		Assert.True(LeaderboardHelper.IsNewRank(50000));
	}

	[Fact]
	public void AGiftBoxIsGivenToAFriendWhoCollectsItOnce()
	{
		Boot();
		UsernameEntryPage.Instance.ShowMenu(null);
		Do("type UsernameInput Pat");
		UI.Instance.MainMenuFacebookCallback();
		Do("facebook fb-100");
		Assert.True(FacebookLoginManager.Singleton.IsLoggedIn());
		Do("click OK");
		// Right after the sign-in the count is still -2. It becomes 4 only once the server's reply
		// has been handled.
		Assert.Equal(-2, GiftBoxGive.FriendCount);
		Wait(0.1f);
		Assert.Equal(4, GiftBoxGive.FriendCount);
		// The end of a run that found a gift box
		GiftBoxPage.Instance.ShowMenu();
		Do("click Gift");
		Assert.Contains("GiftEntry_1/Button/Name: Wei", Shown());
		Do("click Wei");
		Assert.Contains("Message/Text: Your gift is on its way to Wei.", Shown());
		Do("click OK");
		Assert.False(GiftBoxPage.Instance.IsScreenActive);

		Restart("SelnoRelIdentifier", "friend-wei", "Username", "Wei");
		GiftBulletin gift = BulletinManager.Instance.giftList[0];
		// Each gift type and the setting it credits. A token gift goes to the current character's
		// tokens.
		var keys = new Dictionary<string, string> { { "MysteryBox_Coin", "Currency_Coins" }, { "MysteryBox_Gem", "Currency_Gems" }, { "MysteryBox_Board", "Boost_Skateboard" },
			{ "MysteryBox_ScoreBoost", "Boost_ScoreBoost" }, { "MysteryBox_StartBoost", "Boost_BoostStart" }, { "MysteryBox_Token", "Tokens_" + CharacterManager.Instance.CharacterName } };
		Do("click ManagedButton Leaderboards", 1f);
		Do("click Gifts", 1f);
		Assert.Contains("Pages/Gifts/Connected/Scroll View/Table/GiftEntry_0/Label: Pat sent you a Gift", Shown());
		Do("click Collect");
		Assert.Equal(gift.Quantity.ToString(), Setting(keys[gift.GiftType]));
		Assert.Contains("Gifts/Error: No gifts yet.", Shown());
		// Started again after collecting: no badge, no gift, and the quantity is not credited a
		// second time.
		Restart();
		Assert.DoesNotContain("Leaderboards/Badge", Shown());
		Do("click ManagedButton Leaderboards", 1f);
		Do("click Gifts", 1f);
		Assert.Contains("Gifts/Error: No gifts yet.", Shown());
		Assert.Equal(gift.Quantity.ToString(), Setting(keys[gift.GiftType]));
	}

	// The HUD of a run, shown by hand with the tutorial done
	private static void ShowHUD()
	{
		UI.Instance.DisplayPanel("HUDInternal", true);
		HUDEndlessPage.Instance.TutorialComplete();
		Wait(0.1f);
	}

	private static string Chase()
	{
		// Null when no chaser is shown under the anchor.
		FriendChaserController shown = HUDEndlessPage.Instance.m_FriendChaseAnchor.GetComponentInChildren<FriendChaserController>();
		return shown == null ? null : shown.GetComponentInChildren<UILabel>().text;
	}

	// Points scored in the run, which the HUD's chase follows each frame
	private static void Score(int points)
	{
		UI.Instance.AddScore(points);
		// The chaser is updated by hand because the HUD is shown outside a real run.
		HUDEndlessPage.Instance._friendChaser.UpdateProgress((int)UI.Instance.m_Score, 0, 0);
		Wait(0.1f);
	}

	// Runs in the middle lane (clear of obstacles) until the score passes that many points
	private static void RunTo(int points)
	{
		// Capped at 900 frames so a stalled run cannot hang the test.
		for (int i = 0; i < 900 && UI.Instance.m_Score <= points; i++)
		{
			EngineLoop.Frame();
		}
	}

	// A run, at 30 points a metre: the nearest friend's best above the score (Jun's 2500) shows from the start with the
	// points left to beat it; once beaten it goes, and the next (Mei's 9000) shows when within 5000 points
	[Fact]
	public void TheFriendChaseOfARunShowsTheNextFriendsScoreToBeat()
	{
		Boot("MissionLevel", 30);
		Do("tap MainMenuScreen.Callback_StartGame", 6f);
		Assert.Equal(GameController.State.Endless, GameController.Instance.state);
		// The label shows the points left, so label plus score should be Jun's 2500. The upper
		// bound leaves 60 points, 2 m at 30 points a metre, for the score moving on between label
		// and read.
		Assert.InRange(int.Parse(Chase()) + (int)UI.Instance.m_Score, 2500, 2560);
		RunTo(2500);
		// Gives the beaten friend's label time to go.
		Wait(1.5f);
		Assert.Null(Chase());
		// 4100 is past 9000 - 5000 = 4000, so Mei's score is within range and shows.
		RunTo(4100);
		Assert.InRange(int.Parse(Chase()) + (int)UI.Instance.m_Score, 9000, 9060);
	}

	[Fact]
	public void AFriendChallengeIsProposedAttemptedCompletedAndAcknowledged()
	{
		Boot("Username", "Pat", "BestScore", 30000);
		string pat = Setting("SelnoRelIdentifier");
		Do("click ManagedButton Leaderboards", 1f);
		Do("click LeaderboardEntry_1/Challenge");
		Assert.Contains("Message/Text: You challenged Wei to beat your score of 30000.", Shown());

		Restart("SelnoRelIdentifier", "friend-wei", "Username", "Wei");
		// Wei's active challenge carries Pat's score to beat.
		Assert.Equal(30000, ChallengeManager.Instance.ActiveFriendChallenge.Result);
		// Zeroes the run's stats so only this run counts.
		ChallengeManager.Instance.ResetSingleRunStats();
		ShowHUD();
		Score(0);
		Assert.IsType<FriendChallengeChaser>(HUDEndlessPage.Instance._friendChaser);
		Assert.Equal("30000", Chase());
		// The run ends (ScoreEndFlow): its totals count and complete the challenge
		ChallengeManager.Instance.Stats.AddToStats("Score_Miderel", 35000);
		ChallengeManager.Instance.CheckStatsForRewards();
		Wait(0.1f);
		Assert.Null(ChallengeManager.Instance.ActiveFriendChallenge);
		Assert.Equal("1", Setting("FriendChallenges_Won"));
		Assert.Equal("35000", Setting("Challenge_Score_Miderel"));

		// Rebuilds the scene as Pat, whose start picks up Wei's win.
		EngineLoop.Reset();
		Program.BuildScene();
		User.Instance.SetSetting("SelnoRelIdentifier", pat);
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		Wait(1.5f);
		Assert.Contains("Message/Text: Wei beat your score of 30000!", Shown());
		// The alert stays at 1 until the challenges are asked for again.
		Assert.Equal(1, ChallengeManager.Instance.AlertValue);
		ChallengeManager.Instance.RequestFriendChallenges();
		Wait(0.1f);
		Assert.Equal(0, ChallengeManager.Instance.AlertValue);
	}

	// The end of a run (ScoreEndFlow) counts its totals: daily challenge 3 (Grind 30, over runs: its gems) is offered on
	// even days of the server's clock, the event (Grind, bronze 150: 1000 coins, silver 300) each week; each offer pays
	// once and counts the runs since it was first seen
	[Fact]
	public void ServerChallengesPayOnceAnOfferCountingItsOwnRunsAndEventProgressGoesToItsBoard()
	{
		// Shifts the server clock 0 or 1 day so today is an even day. For example, day 20001 since
		// the epoch gets 1 day, which lands on 20002.
		Server.ClockOffset = TimeSpan.FromDays(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 86400000 % 2);
		Boot();
		var board = new EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboard { ChallengeId = 100 };
		Action<int> run = grind =>
		{
			ChallengeManager.Instance.ResetSingleRunStats();
			ChallengeManager.Instance.Stats.AddToStats("Grind_Miderel", grind);
			ChallengeManager.Instance.CheckStatsForRewards();
			GameController.Instance.selnoRelter.Send(board);
			Wait(0.1f);
		};
		Func<int> best = () => ((EvneDor.Leaderboards.Standard.GetLeaderboardResponse)board.selnorelResponse).Entries[0].Score;
		// 200 + 50 = 250 passes bronze (150) but not silver (300), so the event pays 1000 coins
		// once. The week's board holds the sum, 250.
		run(200);
		run(50);
		Assert.Equal("1000", Setting("Currency_Coins"));
		Assert.Equal("2", Setting("Currency_Gems"));
		Assert.Equal(250, best());
		// A week later the event counts that week's runs alone: its bronze again, no silver
		Server.ClockOffset += TimeSpan.FromDays(7);
		Restart();
		run(260);
		Assert.Equal("2000", Setting("Currency_Coins"));
		Assert.Equal(260, best());
		// Challenge 3 offered again: a run without grinding gives nothing, 30 of grinding its gems
		Server.ClockOffset += TimeSpan.FromDays(7);
		Restart();
		run(0);
		Assert.Equal("2", Setting("Currency_Gems"));
		run(30);
		Assert.Equal("4", Setting("Currency_Gems"));
		// Past midnight, before the day's challenges are asked for again, a run counts for the offer that is done
		SelnoRelTime.SynchroniseWithServerTime(SelnoRelTime.DateTimeToEpoch(SelnoRelTime.UtcNow.AddDays(1)));
		run(0);
		Assert.Equal("4", Setting("Currency_Gems"));
	}

	[Fact]
	public void AFacebookSignInPaysForAFacebookItemAndJoinsTheAccountItWasFirstJoinedTo()
	{
		// Purchase 102 owns the character. Skateboard 405 needs a Facebook sign-in, so it fails
		// while signed out and after a cancelled sign-in.
		Boot("Purchases", 102);
		string first = Setting("SelnoRelIdentifier");
		EvneDor.Store.Core.StoreItem board = StoreManager.Instance.FindItemName("Skateboard", "MiderelCharacter_Skateboard01");
		Assert.False(StoreManager.Instance.Purchase(board));
		Do("facebook cancel");
		Assert.False(FacebookLoginManager.Singleton.IsLoggedIn());
		Assert.False(StoreManager.Instance.Purchase(board));
		Assert.False(User.Instance.CheckPurchase(405));
		Do("facebook fb-200");
		Assert.Contains("Message/Text: You are logged in.", Shown());
		Do("click OK");
		Do("click Character_102", 1f);
		Do("click Celebrity", 1f);
		Do("click Skateboard_405", 1f);
		Assert.True(User.Instance.CheckPurchase(405));
		Assert.Equal("MiderelCharacter_Skateboard01", Setting("Outfit_Miderel_Skateboard"));
		FacebookReward.Instance.ShowMenu();
		Do("click Collect");
		Assert.Equal("1000", Setting("Currency_Coins"));
		Assert.Equal(3, UI.Instance.m_Skateboards);

		// Clearing the prefs makes a new install with a new identifier. Signing in with the same
		// Facebook id must rejoin the first account.
		EngineLoop.Reset();
		PlayerPrefs.DeleteAll();
		Program.BuildScene();
		Boot();
		Assert.NotEqual(first, Setting("SelnoRelIdentifier"));
		UI.Instance.MainMenuFacebookCallback();
		Do("facebook fb-200");
		Assert.Equal(first, Setting("SelnoRelIdentifier"));
		Assert.Equal("fb-200", PlayerPrefs.GetString("FacebookUserId"));
	}
}
