using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvneDor;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.SignIn.Request;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;
using Xunit;

// Missions and goals, the daily event, the daily word, badges and the new-content popup, as the start joins them.
public class MissionTests : SceneTest
{
	// ... who has also seen the new content.
	private new static void Boot(params object[] settings)
	{
		// This version as the last one run keeps the new-content popup shut; the popup test sets
		// an older one to open it.
		User.Instance.SetSetting("LastAppVersion", "1.03.00.4639");
		SceneTest.Boot(settings);
	}

	private static int Setting(string key)
	{
		int value;
		User.Instance.GetSetting(key, out value);
		return value;
	}

	// The saved mission groups: each group's missions, its top one first (as MissionManager saves them)
	internal static void SavedMissions(params string[] groups)
	{
		for (int i = 0; i < groups.Length; i++)
		{
			// Every mission is saved uncompleted with a zero counter. Groups from the count given
			// onward are left as they were.
			string missions = string.Join(",", groups[i].Split(' ').Select(m => "{\"m_Name\":\"" + m + "\",\"m_MissionType\":0,\"m_Counter\":0,\"m_Complete\":0}"));
			User.Instance.SetSetting("MissionGroup_" + i, "{\"kVersion\":1,\"m_debugName\":\"\",\"m_missions\":[" + missions + "]}");
		}
	}

	// The active mission groups (MissionManager.GetActiveMissions is internal)
	private static MissionGroup[] Groups()
	{
		// Reflection is used because the method is non-public.
		return (MissionGroup[])typeof(MissionManager).GetMethod("GetActiveMissions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(MissionManager.Instance, null);
	}

	internal static Mission Top(int group)
	{
		return Groups()[group].TopMission;
	}

	private static void OpenGoals(string page)
	{
		EngineLoop.Execute("click Goals");
		Wait(0.2f);
		EngineLoop.Execute("click Grid/" + page);
		Wait(1.2f);
	}

	[Fact]
	public void TheGoalsMenuShowsTheThreeActiveMissions()
	{
		Boot();
		OpenGoals("Missions");
		string shown = Shown();
		for (int i = 0; i < 3; i++)
		{
			Assert.Contains("Missions/Mission" + i + "/Text: " + Top(i).GetMissionText(), shown);
			Assert.Contains("Missions/Mission" + i + "/Progress: 0/", shown);
		}
		Assert.Contains("Missions/Level: Multiplier x1", shown);
		// The skip price is 1600 coins. The skip test pays it from 2000, leaving 400, and is then
		// 1200 short.
		Assert.Contains("Mission0/Skip/Label: Skip: 1600 coins", shown);
	}

	[Fact]
	public void ARunsCoinsScoreAndPickupsMoveTheirMissions()
	{
		SavedMissions("Coins100 Lane15 Grind3", "Points5000 Spend2000 Revive1", "Magnet2 BoostStart2 Coins500");
		Boot();
		GameController.Instance.GameIntro();
		GameController.Instance.StartEndless();
		UI.Instance.AddCoins(30);
		UI.Instance.AddScore(1000);
		MissionManager.Instance.UsedPickup(ePickups.Magnet, 1);
		MissionManager.Instance.UsedPickup(ePickups.Rocket, 1);
		Assert.Equal(30f, Top(0).CurrentCounter);
		// 1030 is the 1000 points plus the 30 coins, which count toward the score as well. The
		// rocket leaves the magnet mission at 1.
		Assert.Equal(1030f, Top(1).CurrentCounter);
		Assert.Equal(1f, Top(2).CurrentCounter);
		GameController.Instance.ExitGame(() => { });
		OpenGoals("Missions");
		Assert.Contains("Mission0/Text: Collect 100 coins in one run", Shown());
		Assert.Contains("Mission0/Progress: 30/100", Shown());
		Assert.Contains("Mission2/Text: Pick up 2 magnet power-ups in one run", Shown());
	}

	[Fact]
	public void ACompletedMissionGivesItsRewardAndTheNextTakesItsPlaceSavedAcrossARestart()
	{
		SavedMissions("Coins100 Lane15 Grind3", "Points5000 Spend2000 Revive1", "Magnet2 BoostStart2 Coins500");
		Boot();
		// Made rare, the coin mission pays 250 coins when completed.
		Top(0).m_MissionType = Mission.EMissionType.Rare;
		GameController.Instance.StartEndless();
		UI.Instance.AddCoins(100);
		Assert.Equal("Lane15", Top(0).m_Name);
		Assert.DoesNotContain(Groups().SelectMany(g => g.Missions), m => m.m_Name == "Coins100");
		GameController.Instance.ExitGame(() => { });
		UI.Instance.SetupEndGameFlow();
		Wait(0.1f);
		Assert.Contains("GoalsEndScreen/Missions: Collect 100 coins in one run Reward: 250 coins", Shown());
		Assert.Contains("GoalsEndScreen/Level: Multiplier x2", Shown());
		Assert.Equal(2, MiderelController.Instance.CurrentScoreMultiplier);
		Assert.Equal(250, Setting("Currency_Coins"));
		EngineLoop.Execute("click GoalsEndScreen/Next");
		Assert.Same(ScoreEndFlow.Instance, UIScreen.TopScreen);

		Start();
		Boot();
		Assert.Equal("Lane15", Top(0).m_Name);
		Assert.Equal("Grind3", Groups()[0].Missions[1].m_Name);
		Assert.Equal(2, MissionManager.Instance.CurrentLevel);
		Assert.Equal(4 - 3, MissionManager.Instance.CurrentScore);
		Assert.Equal(1, MissionManager.Instance.GetTotalCompleteMissions());
		// The 250 reward plus the run's 100 coins.
		Assert.Equal(250 + 100, Setting("Currency_Coins"));
	}

	// A run whose coins complete a mission, up to the score page after the goals end page
	private static void RunCollecting(int coins)
	{
		GameController.Instance.StartEndless();
		UI.Instance.AddCoins(coins);
		GameController.Instance.ExitGame(() => { });
		UI.Instance.SetupEndGameFlow();
		Wait(0.1f);
		EngineLoop.Execute("click GoalsEndScreen/Next");
	}

	[Fact]
	public void TheLevelUpOntoTheTopLevelRaisesTheNextRunsMultiplierAndOneAtTheTopLeavesIt()
	{
		SavedMissions("Coins100 Coins500 Lane15", "Grind3 Revive1", "Magnet2 BoostStart2");
		// At level 29, one completed mission reaches level 30 and the next run's multiplier
		// follows it.
		Boot("MissionLevel", 29, "MissionManager_CurrentScore", 14);
		RunCollecting(100);
		Assert.Equal(30, MissionManager.Instance.CurrentLevel);
		GameController.Instance.StartEndless();
		Assert.Equal(30, MiderelController.Instance.CurrentScoreMultiplier);
		GameController.Instance.ExitGame(() => { });

		Start();
		// Level 30 carries over from the last start. A completion at the top leaves the level and
		// multiplier at 30 and the score at 0.
		Boot("MissionManager_CurrentScore", 19);
		RunCollecting(500);
		Assert.Equal(0, MissionManager.Instance.CurrentScore);
		Assert.Equal(30, MiderelController.Instance.CurrentScoreMultiplier);
	}

	[Fact]
	public void TheEndOfARunShowsTheGoalsTheDailyWordAndTheScoopPagesInTurnThenTheScore()
	{
		SavedMissions("Coins100 Lane15 Grind3", "Points5000 Spend2000 Revive1", "Magnet2 BoostStart2 Coins500");
		Boot("HuntWeekTokens", 12);
		GameController.Instance.StartEndless();
		UI.Instance.AddCoins(100);
		LetterPickupManager.Instance.CollectLetter();
		// 12 saved plus these 3 make the 15 of 30 shown for the week.
		UI.Instance.m_Tokens = 3;
		GameController.Instance.ExitGame(() => { });
		UI.Instance.SetupEndGameFlow();
		Wait(0.1f);
		Assert.Same(GoalsEndScreen.Instance, UIScreen.TopScreen);
		EngineLoop.Execute("click GoalsEndScreen/Next");
		Assert.Contains("DailyChallengeEndScreen/Status: Collect the letters of the word in your runs!", Shown());
		EngineLoop.Execute("click DailyChallengeEndScreen/Next");
		Assert.Contains("CelebrityScoopEndFlow/Tokens: +3", Shown());
		Assert.Contains("CelebrityScoopEndFlow/Week: 15/30", Shown());
		Assert.Equal(3, Setting("HuntOverall"));
		EngineLoop.Execute("click CelebrityScoopEndFlow/Next");
		Assert.Same(ScoreEndFlow.Instance, UIScreen.TopScreen);
	}

	[Fact]
	public void ANewHuntWeekByTheServersClockStartsTheWeeksCountAgainAndCountsTheWeekGone()
	{
		// A full week of 30 tokens is complete, and 3 weeks done are not yet all of them.
		Boot("HuntWeekTokens", 30, "HuntWeeksDone", 3);
		Assert.True(WeeklyHuntManager.Instance.IsComplete());
		Assert.False(WeeklyHuntManager.Instance.AreAllWeeksDone());
		// With the server's clock a week on, the 31 s wait lets the new week be seen. The full
		// week counts as done, 3 to 4, which is all of them, and the week's count starts again at
		// 1.
		Server.ClockOffset = TimeSpan.FromDays(7);
		Wait(31f);
		Assert.False(WeeklyHuntManager.Instance.IsComplete());
		Assert.True(WeeklyHuntManager.Instance.AreAllWeeksDone());
		GameController.Instance.StartEndless();
		UI.Instance.m_Tokens = 1;
		GameController.Instance.ExitGame(() => { });
		UI.Instance.SetupEndGameFlow();
		Wait(0.1f);
		Assert.Contains("CelebrityScoopEndFlow/Week: 1/30", Shown());
		Assert.Equal(4, Setting("HuntWeeksDone"));
	}

	[Fact]
	public void TimedMissionsCountSecondsAndRunMissionsStartAgainEachRunWhileLifetimeOnesKeepTheirCount()
	{
		SavedMissions("Skateboard10 Lane15 Grind3", "NoCoins300 Spend2000 Revive1", "Coins500 BoostStart2 Magnet2");
		Boot();
		GameController.Instance.GameIntro();
		GameController.Instance.StartEndless();
		MissionManager.Instance.StartSkateboard();
		Wait(3f);
		Assert.Equal(3f, Top(0).CurrentCounter, 0.1f);
		// Getting off the board drops the count back to 0. Only an unbroken 10 s completes the
		// mission.
		MissionManager.Instance.CancelSkateboard();
		Wait(1f);
		Assert.Equal(0f, Top(0).CurrentCounter);
		MissionManager.Instance.StartSkateboard();
		Wait(10.2f);
		Assert.Equal("Lane15", Top(0).m_Name);

		// A coin sets the no-coin distance back to 0, so 120 m followed by 80 m leaves 80. The
		// lifetime coin mission keeps its 5 across the next run, while the run mission starts
		// again at 0.
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_noCoinsDistance, 120);
		UI.Instance.AddCoins(5);
		Assert.Equal(0f, Top(1).CurrentCounter);
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_noCoinsDistance, 80);
		Assert.Equal(80f, Top(1).CurrentCounter);
		Assert.Equal(5f, Top(2).CurrentCounter);
		GameController.Instance.ExitGame(() => { });
		GameController.Instance.GameIntro();
		Assert.Equal(0f, Top(1).CurrentCounter);
		Assert.Equal(5f, Top(2).CurrentCounter);
	}

	// The skateboard goal times the board: 3 s on it, then the run quit, leave 3 s, also after a while on the menu
	[Fact]
	public void TheSkateboardGoalStopsTimingWhenTheRunEnds()
	{
		SavedMissions("Skateboard10 Lane15 Grind3", "NoCoins300 Spend2000 Revive1", "Coins500 BoostStart2 Magnet2");
		Boot("Boost_Skateboard", 1);
		EngineLoop.Execute("click Play");
		Until(() => GameController.Instance.state == GameController.State.Endless);
		EngineLoop.Execute("swipe down");
		Wait(3f);
		EngineLoop.Execute("tap HUDEndlessPage.ButtonPause");
		EngineLoop.Execute("click Quit");
		EngineLoop.Execute("click Yes");
		Wait(10f);
		OpenGoals("Missions");
		Assert.Contains("Mission0/Progress: 3/10", Shown());
	}

	// In a run the lane missions are timed from the start, again from nought on each change of lane, and the no-coin ones
	// count the metres before the first coin
	[Fact]
	public void FifteenSecondsOfARunInOneLaneCompleteTheLaneMission()
	{
		SavedMissions("Lane15 Coins100 Grind3", "NoCoins300 Spend2000 Revive1", "Coins500 BoostStart2 Magnet2");
		Boot();
		EngineLoop.Execute("click Play");
		Until(() => GameController.Instance.state == GameController.State.Endless);
		Wait(1f);
		// Before the first coin, the no-coin mission counts the metres run.
		Assert.Equal((int)MiderelController.Instance.Distance, Top(1).CurrentCounter);
		Wait(2f);
		Assert.Equal(3f, Top(0).CurrentCounter, 0.1f);
		// Two lane changes restart the lane timing from nought within a few frames.
		EngineLoop.Execute("swipe right");
		EngineLoop.Execute("swipe left");
		EngineLoop.RunFrames(6);
		Assert.True(Top(0).CurrentCounter < 0.3f);
		// 14.5 s is still short of 15. The second after it completes the mission, and the coins
		// met on the way reset the no-coin count.
		Wait(14.5f);
		Assert.Equal("Lane15", Top(0).m_Name);
		Assert.True(UI.Instance.m_Coins > 0);
		Assert.Equal(0f, Top(1).CurrentCounter);
		Wait(1f);
		Assert.Equal("Coins100", Top(0).m_Name);
	}

	// From 200 m into a run the track's placeholders show a letter of today's word (to a player past the purchase
	// tutorial): run through, it is collected in the daily word
	[Fact]
	public void ALetterOnTheTrackIsCollectedInTheDailyWord()
	{
		// A value of 2 puts the player past the purchase tutorial, so letters appear on the track.
		Boot("UITutorialValue", 2);
		EngineLoop.Execute("click Play");
		Until(() => LetterPickupManager.Instance.LettersThisRun == 1, 30f);
		Assert.InRange(MiderelController.Instance.Distance, 200f, 300f);
		EngineLoop.Execute("tap HUDEndlessPage.ButtonPause");
		EngineLoop.Execute("click Quit");
		EngineLoop.Execute("click Yes");
		Wait(1f);
		OpenGoals("DailyChallenge");
		string word = LetterPickupManager.Instance.CurrentWord;
		// Only the first letter is collected; the rest of the word shows as underscores.
		Assert.Contains("DailyChallenge/WordActive/Word/Collected: " + word[0] + new string('_', word.Length - 1), Shown());
	}

	[Fact]
	public void SkippingAMissionCostsCoinsAndWithTooFewTheNeedMorePopupOpens()
	{
		Boot("Currency_Coins", 2000);
		OpenGoals("Missions");
		string next = Groups()[0].Missions[1].m_Name;
		EngineLoop.Execute("click Mission0/Skip");
		Assert.Equal(400, Setting("Currency_Coins"));
		Assert.Equal(next, Top(0).m_Name);
		Wait(0.1f);
		Assert.Contains("Mission0/Text: " + Top(0).GetMissionText(), Shown());
		EngineLoop.Execute("click Mission0/Skip");
		Wait(0.1f);
		Assert.True(NeedMorePopup.Instance.IsScreenActive);
		Assert.Contains("NeedMorePopup/Text: You need 1200 more coins.", Shown());
		Assert.Equal(next, Top(0).m_Name);
		Assert.Equal(400, Setting("Currency_Coins"));
	}

	[Fact]
	public void CoinsPaidInTheShopCountTowardSpendingCoinsAndAPurchaseNotAffordedCountsNothing()
	{
		SavedMissions("Spend2000 Grind3");
		Boot("UITutorialValue", 2, "Currency_Coins", 100, "Currency_Gems", 20);
		EngineLoop.Execute("click ManagedButton Shop");
		Wait(1f);
		// With 100 coins the boost can't be bought: the popup opens and nothing is counted. Paying
		// through the popup's pack counts the full 2000 and completes the mission.
		EngineLoop.Execute("click Tile_606/Boost/Buy");
		Assert.True(NeedMorePopup.Instance.IsScreenActive);
		Assert.Equal(0f, Top(0).CurrentCounter);
		EngineLoop.Execute("click NeedMorePopup/Offer/Pack/Buy");
		Assert.Equal(1, Setting("Upgrade_Magnet"));
		Assert.Equal("Grind3", Top(0).m_Name);
		Assert.Equal(2000f, MissionManager.Instance.GetCompletedLastRun().Single(m => m.m_Name == "Spend2000").CurrentCounter);
	}

	[Fact]
	public void AMissionCompletedOutsideARunGivesItsPointOnceAtTheNextStarts()
	{
		SavedMissions("Coins100 Lane15", "Spend2000 Coins500");
		Boot("UITutorialValue", 2, "Currency_Coins", 9000);
		EngineLoop.Execute("click ManagedButton Shop");
		Wait(1f);
		EngineLoop.Execute("click Tile_606/Boost/Buy");
		Assert.Equal("Coins500", Top(1).m_Name);
		// Two restarts in a row show the point is given only once and the mission isn't listed as
		// completed in a run.
		for (int i = 0; i < 2; i++)
		{
			Start();
			Boot();
			Assert.Equal(1, MissionManager.Instance.CurrentScore);
			Assert.Empty(MissionManager.Instance.GetCompletedLastRun());
		}
	}

	// The server's daily events in turn by day (stubs/Server/Data/bulletins.json): the one of that type is asked for
	// days ahead of today's (the server's day counts from the epoch), as the debug offset of DailyEventManager does.
	private static readonly eDailyEventType[] s_EventsByDay = { eDailyEventType.CharacterBonus, eDailyEventType.ItemDiscount, eDailyEventType.MysteryBoxBonus,
		eDailyEventType.ItemTrial, eDailyEventType.TemporaryItem, eDailyEventType.FootballCoinBonus };

	private static DailyEvent DailyEventOfType(eDailyEventType type)
	{
		// The local day number: UTC milliseconds plus the local UTC offset, divided by the
		// 86400000 ms in a day.
		long today = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (long)(DateTime.Now - DateTime.UtcNow).TotalMilliseconds) / 86400000L;
		// The +6 keeps the result from 0 to 5, since C#'s % takes the sign of its left side. For
		// example, ItemDiscount, at index 1, on a day where today % 6 is 4 is (1 − 4 + 6) % 6 = 3
		// days ahead.
		int days = (int)((Array.IndexOf(s_EventsByDay, type) - today % 6 + 6) % 6);
		DailyEventManager.Instance.RequestDebugOffsetBulletin(days * 86400000L);
		// Gives the bulletin request time to answer.
		Wait(0.2f);
		Assert.Equal(type, DailyEventManager.Instance.currentEvent.type);
		return DailyEventManager.Instance.currentEvent;
	}

	private static int Price(int item)
	{
		StoreCostPackage cost = StoreManager.Instance.FindItemID(item).Costs[0];
		return cost is CoinPackage ? ((CoinPackage)cost).Coins : ((GemPackage)cost).Gems;
	}

	[Fact]
	public void TheServersDailyEventShowsItsPageAndItsDiscountLowersPricesUntilItEnds()
	{
		Boot("Purchases", 102);
		DailyEvent sale = DailyEventOfType(eDailyEventType.ItemDiscount);
		// The sale halves item 201, 30 to 15, and takes item 204 from 8000 to 6000. Both return
		// once the event ends.
		Assert.Equal(15, Price(201));
		Assert.Equal(6000, Price(204));
		EngineLoop.Execute("click DailyEvent");
		Wait(1.2f);
		string shown = Shown();
		Assert.Contains("InnerGoalsMenu/DailyEvent/Title: Sale " + sale.dayOfWeek, shown);
		Assert.Contains("DailyEvent/Event/Description: 2 outfits are on sale today!", shown);
		Assert.Matches(@"DailyEvent/Event/TimeLeft: Time left \d\d+:\d\d:\d\d", shown);
		Assert.Contains("DiscountStar/Label: From 50% of the price", shown);
		DailyEventManager.Instance.TriggerEndEvent();
		Wait(0.1f);
		Assert.Null(DailyEventManager.Instance.currentEvent);
		Assert.Equal(30, Price(201));
		Assert.Equal(8000, Price(204));
		Assert.Contains("InnerGoalsMenu/DailyEvent/Title: " + DateTime.Now.DayOfWeek, Shown());
		Assert.False(GameObject.Find("LeftGrid/DailyEvent"));
	}

	[Fact]
	public void ADailyEventEndsAtItsTimeAndTheDaysEventIsAskedForAgain()
	{
		Boot("Purchases", 102);
		string json = "{\"$classname\":\"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemDiscount\",\"coinDiscount\":0.5,\"gemDiscount\":0.5,\"itemSets\":[{\"itemIds\":[301]}]}";
		// The event's end goes by the wall clock. The Sleep lets 0.7 s of it pass without frames;
		// the Wait then lets the manager end the event and ask for the day's bulletin again.
		DailyEventManager.Instance.TriggerDebugBulletin(json, 0.01f, DayOfWeek.Monday);
		Wait(0.1f);
		Assert.StartsWith("Test Bulletin", DailyEventManager.Instance.currentEvent.bulletin.Identifier);
		Assert.Equal(1000, Price(301));
		Wait(0.1f);
		Assert.Equal(1000, Price(301));
		System.Threading.Thread.Sleep(700);
		Wait(0.2f);
		Assert.Equal(2000, Price(301));
		Assert.StartsWith("DailyEvent", DailyEventManager.Instance.currentEvent.bulletin.Identifier);
	}

	[Fact]
	public void ACharacterBonusMultipliesTheScoreOfThatCharactersRunsAndATrialLendsItsItem()
	{
		Boot("Purchases", 102);
		DailyEventOfType(eDailyEventType.CharacterBonus);
		GameController.Instance.StartEndless();
		// The default character gets no bonus. The event's character, index 1, runs at 6.
		Assert.Equal(1, MiderelController.Instance.CurrentScoreMultiplier);
		GameController.Instance.ExitGame(() => { });
		MiderelController.Instance.NewGame();
		CharacterManager.Instance.InitCharacter(1, false);
		GameController.Instance.StartEndless();
		Assert.Equal(6, MiderelController.Instance.CurrentScoreMultiplier);
		GameController.Instance.ExitGame(() => { });

		// Back to the default character before the trial, so the trial lends that character's
		// item: 201, not 207.
		CharacterManager.Instance.InitCharacter(0, false);
		DailyEvent trial = DailyEventOfType(eDailyEventType.ItemTrial);
		Assert.True(trial.IsItemTrial(201));
		Assert.False(trial.IsItemTrial(207));
	}

	// The page of each kind for the default character: its title, text and picture, and where its Show me goes
	[Fact]
	public void TheDailyEventPageOfEachKindShowsItsPictureAndShowMeGoesWhereItSays()
	{
		Boot("Purchases", 102);
		string[,] kinds = {
			{ "ItemTrial", "Free trial", "Try the Agent outfit for free today!", "Jalrania/Thumbnails/RonCharacter_Agent", "GearName: Agent outfit" },
			{ "TemporaryItem", "Cap", "The Cap is yours to use today!", "Jalrania/Thumbnails/RonCharacter_Cap_Headgear", "HeadGearName: Cap" },
			{ "CharacterBonus", "Monkey's day", "Run as Monkey today for a x5 score multiplier!", "Monkey/Thumbnails/MonkeyCharacter_No_Headgear", "MainMenu/" } };
		for (int i = 0; i < kinds.GetLength(0); i++)
		{
			DailyEvent daily = DailyEventOfType(Enum.Parse<eDailyEventType>(kinds[i, 0]));
			EngineLoop.Execute("click DailyEvent");
			Wait(1.2f);
			Assert.Contains("InnerGoalsMenu/DailyEvent/Title: " + kinds[i, 1] + " " + daily.dayOfWeek, Shown());
			Assert.Contains("DailyEvent/Event/Description: " + kinds[i, 2], Shown());
			Assert.Equal("Characters/" + kinds[i, 3], UnityEngine.Object.FindObjectOfType<DailyEventPage>().layoutRootTexture.bodyTexture.mainTexture.name);
			EngineLoop.Execute("click ShowMe");
			Wait(1f);
			Assert.Contains(kinds[i, 4], Shown());
			Assert.DoesNotContain("InnerGoalsMenu", Shown());
			EngineLoop.Execute("key Escape");
			Wait(1f);
		}
		// The character bonus's Show me selects its character, index 1.
		Assert.Equal(1, CharacterManager.Instance.CharacterIndex);
	}

	[Fact]
	public void TheDailyWordPageShowsTodaysWordFromTheServerAndTheFiveDaysCoins()
	{
		Boot();
		OpenGoals("DailyChallenge");
		string shown = Shown();
		string[] words = { "TROLL", "SKATE", "COINS", "GRIND", "BOARD", "JUMPS", "MAGNET" };
		// The word is picked by local day of the year, modulo the seven words.
		Assert.Contains("DailyChallenge/WordActive/Word/Letters: " + words[DateTime.Now.DayOfYear % words.Length], shown);
		Assert.Contains("DailyChallenge/Days/Day1 Block/Title: Today", shown);
		Assert.Contains("DailyChallenge/Days/Day2 Block/Title: Day 2", shown);
		int[] coins = { 250, 500, 750, 1000, 2000 };
		for (int i = 0; i < coins.Length; i++)
		{
			Assert.Contains("Day" + (i + 1) + " Block/Coins: " + coins[i], shown);
		}
	}

	// Yesterday's word was the third day of the streak: on the server's 1 January, after the word of 31 December
	[Fact]
	public void ACompletedWordGivesTheCoinsOfItsDayInTheStreakOnceAlsoAcrossTheNewYear()
	{
		// At noon, so a time-zone difference of a few hours still falls on 1 January.
		DateTime newYear = new DateTime(DateTime.Now.Year + 1, 1, 1, 12, 0, 0);
		Server.ClockOffset = newYear - DateTime.Now;
		// A streak of 2 ending on 31 December makes this word its third day, worth 750 coins. The
		// second GiveReward must not pay it again.
		Boot("DailyStreak", 2, "DailyStreakDay", newYear.AddDays(-1).DayOfYear);
		GameController.Instance.StartEndless();
		LetterPickupManager letters = LetterPickupManager.Instance;
		letters.CollectLetter();
		Assert.Equal(letters.CurrentWord[0] + new string('_', letters.CurrentWord.Length - 1), string.Concat(letters.Progress.Select((p, i) => p ? letters.CurrentWord[i] : '_')));
		while (letters.WordActive)
		{
			letters.CollectLetter();
		}
		GameController.Instance.ExitGame(() => { });
		UI.Instance.SetupEndGameFlow();
		Wait(0.1f);
		Assert.Contains("DailyChallengeEndScreen/Word/Collected: " + letters.CurrentWord, Shown());
		Assert.Contains("DailyChallengeEndScreen/Status: Word complete! You won 750 coins.", Shown());
		Assert.Equal(750, Setting("Currency_Coins"));
		EngineLoop.Execute("click DailyChallengeEndScreen/Next");
		letters.GiveReward();
		Assert.Equal(750, Setting("Currency_Coins"));
		Start();
		Boot();
		OpenGoals("DailyChallenge");
		Assert.Contains("DailyChallenge/WordComplete: Today's word is complete. Come back tomorrow!", Shown());
		Assert.Contains("Day3 Block/Title: Today", Shown());
	}

	// The badges shown, one a line
	private static string Badges()
	{
		return string.Join("\n", Shown().Split('\n').Where(line => line.Contains("Badge(Clone)")));
	}

	// Each path leads through the buttons it names, a badge on each, to its end, which clears it: an IAP pack unlocked
	// (the shop, its packs tab, the pack), a gift received (the social menu, its gift page, the gift), a free headgear
	// (the character screen, the item on its wheel, the buy button of its info window), a new daily event (its page)
	[Fact]
	public void BadgePathsShowOnEachButtonOnTheWayAndClearAtTheirEnd()
	{
		// The gift is sent to this identifier and the player then takes it as their own, so after
		// the restart they have a gift to receive.
		SendCoinsGift("friend-wei");
		User.Instance.SetSetting("SelnoRelIdentifier", "friend-wei");
		User.Instance.SetSetting("Username", "Wei");
		Start();
		Boot("Purchases", 102, "UITutorialValue", 2);
		StoreItem pack = StoreManager.Instance.FindItemID(704);
		// A completed pack mission unlocks the pack and queues its toast, lighting the shop's
		// badge.
		MissionManager.Instance.GetMissionFromStoreItem(pack).ForceComplete();
		MissionManager.Instance.PushIAPPackToast(pack);
		EngineLoop.Execute("tap MainMenuScreen.RefreshBadges");
		Wait(0.1f);
		foreach (string button in new[] { "ManagedButton Shop", "Celebrity", "ManagedButton Leaderboards", "LeftGrid/DailyEvent" })
		{
			Assert.Contains("Content/" + button + "/Badge(Clone)/Count: 1", Badges());
		}
		string[][] paths = {
			new[] { "click ManagedButton Shop", "IAPPacksButton/Badge", "click IAPPacksButton", "Pack_704/Top/Badge", "click Pack_704/Top", "Pack_704/Bottom/Buy/Badge", "click Pack_704/Bottom/Buy", "click Shop/Close" },
			new[] { "click ManagedButton Leaderboards", "Grid/Gifts/Badge", "click Gifts", "GiftEntry_0/Badge", "click Collect", "click OK", "click InnerSocialMenu/Close" },
			new[] { "click Celebrity", "Headgear_500/Badge", "click Headgear_500", "click ManagedButton AccessoryInfoOpen", "HeadGearBuyUpgrade/Badge", "click ManagedButton HeadGearBuyUpgrade", "click ManagedButton Back" },
			new[] { "click DailyEvent", "click InnerGoalsMenu/Close", "tap MainMenuScreen.RefreshBadges" } };
		foreach (string[] path in paths)
		{
			foreach (string step in path)
			{
				// A step with a space is an action to run. Without one it is a badge path that
				// must be showing at that point.
				if (step.Contains(' '))
				{
					EngineLoop.Execute(step);
					Wait(1f);
				}
				else
				{
					Assert.Contains(step, Badges());
				}
			}
		}
		Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
		Assert.Empty(Badges());
	}

	[Fact]
	public void TheNewContentPopupShowsOnceAfterAnUpdate()
	{
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		// An older version as the last one run opens the popup. After it is closed, the next start
		// doesn't show it again.
		User.Instance.SetSetting("LastAppVersion", "1.02.00.0000");
		Wait(1.5f);
		Assert.Contains("screens: MainMenuScreen, NewContent", Shown());
		Assert.Contains("NewContent/Title: Welcome to Shanghai!", Shown());
		Assert.Contains("NewContent/Outfit: New: the New Year outfit for Jalrania!", Shown());
		EngineLoop.Execute("click NewContent/Close");
		Assert.False(NewContent.Instance.IsScreenActive);
		Start();
		Wait(1.5f);
		Assert.DoesNotContain("NewContent", Shown());
	}

	// Once the run's tutorial is done, the shop first darkens and shows the rocket upgrade on top: a tap opens it, the
	// next buys it for nothing; then the character screen does the same with the board and its first upgrade
	[Fact]
	public void ThePurchaseTutorialStepsThroughTheFirstPurchasesForFree()
	{
		Boot();
		EngineLoop.Execute("click ManagedButton Shop");
		Wait(1.5f);
		Assert.True(PurchaseTutorial.Instance.blackoutPrefab.activeSelf);
		Assert.Contains("UI/PurchaseTutorial/Tile_610/Boost/Name: Rocket upgrade", Shown());
		Assert.False(PurchaseTutorial.Instance.IsPurchaseFree());
		// Opening the tile moves the tutorial to step 1, where the buy is free. After it, with no
		// coins, the next buy opens the need-more popup.
		EngineLoop.Execute("click Tile_610/TopContent");
		Wait(1f);
		Assert.Contains("UI/PurchaseTutorial/Tile_610/Boost/Buy/Label: Free sample", Shown());
		Assert.Equal(1, Setting("UITutorialStep"));
		EngineLoop.Execute("click Tile_610/Boost/Buy");
		Wait(0.2f);
		Assert.Equal(1, Setting("Upgrade_Rocket"));
		Assert.False(PurchaseTutorial.Instance.blackoutPrefab.activeSelf);
		Assert.Equal(1, Setting("UITutorialValue"));
		EngineLoop.Execute("click Tile_610/Boost/Buy");
		Assert.True(NeedMorePopup.Instance.IsScreenActive);

		Start();
		Boot();
		EngineLoop.Execute("click Celebrity");
		Wait(1.5f);
		EngineLoop.Execute("click ManagedButton SkateboardBuyUpgrade");
		Wait(1.5f);
		// The label reads 1000, yet the purchase leaves the coins at 0 and completes the tutorial.
		Assert.Contains("UI/PurchaseTutorial/ManagedButton SkateboardBuyUpgrade/PriceInfo/Label Cost: 1000", Shown());
		EngineLoop.Execute("click ManagedButton SkateboardBuyUpgrade");
		Wait(0.2f);
		Assert.True(User.Instance.CheckPurchase(401));
		Assert.Equal(0, Setting("Currency_Coins"));
		Assert.True(PurchaseTutorial.Instance.IsTutorialComplete());
	}
}
