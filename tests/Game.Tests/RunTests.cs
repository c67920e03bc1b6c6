using System;
using System.IO;
using System.Linq;
using EvneDor;
using EvneDor.Leaderboards.Standard;
using UnityEngine;
using Xunit;
using SubmitScore = EvneDor.MiderelTrollRace2.LeaderboardOverride.SubmitScore;

// A run from the main menu on the level the start builds: every lane-item piece has a magnet and a boost on one side
// lane, a hurdle (and on barrier pieces a barrier) on the other, coins along; which side is chosen with the piece.
public class RunTests : SceneTest
{
	static MiderelController Runner { get { return MiderelController.Instance; } }
	static GameController.State State { get { return GameController.Instance.state; } }

	// Play: the run starts after the intro
	static void StartRun(params object[] settings)
	{
		Boot(settings);
		EngineLoop.Execute("tap MainMenuScreen.Callback_StartGame");
		Until(() => State == GameController.State.Endless);
	}

	// The nearest of these objects shown ahead of the runner
	static Transform Ahead(string[] names)
	{
		// Names are compared with "(Clone)" stripped so spawned copies match their prefab names.
		// Inactive objects, such as pickups already taken, are skipped. Only objects past the
		// runner's collision front count, so something just passed is never picked again. Returns
		// null when nothing matches.
		return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => names.Contains(t.name.Replace("(Clone)", "")) && t.gameObject.activeInHierarchy
			&& t.position.z > Runner.GetMiderelCollisionFront().z).OrderBy(t => t.position.z).FirstOrDefault();
	}

	// Swipes to the lane of the nearest of these ahead and runs to it, jumping just before it when asked
	static Transform RunInto(bool jump, params string[] names)
	{
		Transform target = null;
		// Polls each frame for up to ten seconds. The assignment inside the lambda keeps the
		// object that was found.
		Until(() => (target = Ahead(names)) != null);
		// The z is read now because a taken pickup is deactivated (the magnet test asserts this).
		float z = target.position.z;
		// Lanes are 3 apart in x. For example, a target at x = 3 with the runner at -3 gives 2
		// swipes right.
		int lanes = Mathf.RoundToInt((target.position.x - Runner.transform.position.x) / 3f);
		for (int i = 0; i < Mathf.Abs(lanes); i++)
		{
			EngineLoop.Execute(lanes > 0 ? "swipe right" : "swipe left");
		}
		// Three frames per swipe let the lane changes register before the jump check.
		EngineLoop.RunFrames(3 * Mathf.Abs(lanes));
		if (jump)
		{
			// Jumps once the gap is under 0.3 s of travel. At a driving velocity of 20, that is
			// within 6 units.
			Until(() => z - Runner.GetMiderelCollisionFront().z < Runner.DrivingVelocity * 0.3f);
			EngineLoop.Execute("swipe up");
		}
		// A crash leaves Endless, which ends the wait early instead of letting it time out.
		Until(() => Runner.transform.position.z > z + 1f || State != GameController.State.Endless);
		return target;
	}

	static readonly string[] Obstacles = { "Hurdle Collision", "Barrier Collision" };

	static void RunIntoAnObstacle()
	{
		// A lane with no obstacle, or one jumped, moves on to the next one. This is at most five
		// tries, and it stops as soon as the run leaves Endless.
		for (int i = 0; i < 5 && State == GameController.State.Endless; i++)
		{
			RunInto(false, Obstacles);
		}
		Assert.Equal(GameController.State.Death, State);
	}

	[Fact]
	public void PlayShowsTheIntroThenTheRunnerRunsAndTheHUDCountsScoreAndDistance()
	{
		// Boot is not used here, so the intro can be checked from the tap on. This setting skips
		// the first-run tutorial, as Boot does.
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		Wait(1.5f);
		EngineLoop.Execute("tap MainMenuScreen.Callback_StartGame");
		Wait(2f);
		Assert.True(CutsceneManager.Instance.IsPlaying);
		Assert.Equal(0f, Runner.Distance);
		Assert.DoesNotContain("HUDEndlessPage", Shown());
		Until(() => State == GameController.State.Endless);
		Wait(1.5f);
		// After 1.5 s of running, 20 to 40 metres means roughly 13 to 27 per second.
		Assert.InRange(Runner.Distance, 20f, 40f);
		Assert.Equal(Runner.CurrentVelocity, Runner.DrivingVelocity);
		string shown = Shown();
		Assert.Contains("HUDInternal/Right/ManagedLabel HUDScore: " + (int)UI.Instance.m_Score, shown);
		Assert.Contains("HUDInternal/Right/ManagedLabel HUDDistance: " + UI.Instance.m_Distance, shown);
		Assert.True(UI.Instance.m_Distance >= 20);
		// With no coins taken, the score is just the whole distance.
		Assert.Equal(UI.Instance.m_Distance, (int)UI.Instance.m_Score);
	}

	// A new player's first run shows each control in turn until the player swipes as it asks (another swipe, even the
	// board's with none in stock, goes on to the next), offering no boost start from stock; then the HUD shows its left
	// side and the tutorial is done
	[Fact]
	public void ANewPlayersFirstRunTeachesTheSwipesOneByOneThenTheTutorialIsDone()
	{
		Wait(1.5f);
		// Tutorial_Tilt is left unset so this runs as a new player. Up to eight Escapes close the
		// startup popups.
		for (int i = 0; i < 8 && UIScreen.TopScreen != MainMenuScreen.Instance; i++)
		{
			EngineLoop.Execute("key Escape");
			Wait(0.1f);
		}
		// One boost start is in stock, to show that the tutorial run does not offer it.
		User.Instance.SetSetting("Boost_BoostStart", 1);
		EngineLoop.Execute("click Play");
		Until(() => State == GameController.State.Endless);
		// A swipe before the first prompt. The loop below still expects Left first.
		EngineLoop.Execute("swipe down");
		EngineLoop.RunFrames(3);
		Assert.DoesNotContain("BoostStartUI/Table/BoostStart", Shown());
		// The order is Left, Right, Up, Down. Each prompt must be showing, with the HUD's left
		// side hidden, before its swipe.
		foreach (string swipe in new[] { "Left", "Right", "Up", "Down" })
		{
			Assert.Contains("Tutorial_Swipe" + swipe + "/Label: Swipe " + swipe.ToLower(), Shown());
			Assert.False(HUDEndlessPage.Instance.m_leftUI.gameObject.activeSelf);
			EngineLoop.Execute("swipe " + swipe.ToLower());
			EngineLoop.RunFrames(3);
		}
		Assert.DoesNotContain("Tutorial_Swipe", Shown());
		Assert.True(GameController.Instance.tutorialComplete);
		Assert.True(HUDEndlessPage.Instance.m_leftUI.gameObject.activeSelf);
		Wait(1f);
		EngineLoop.Execute("swipe down");
		EngineLoop.RunFrames(3);
		// Boost_Skateboard was never set, so the board bar shows a stock of 0.
		Assert.Contains("PickupBarNoSkateboards(Clone)/Slide/Quantity: 0", Shown());
	}

	[Fact]
	public void CoinsAndPickupsAreCollectedTheMagnetPullsCoinsAndTheRocketFlies()
	{
		StartRun();
		Transform magnet = RunInto(false, "Magnet");
		Assert.False(magnet.gameObject.activeSelf);
		// Invariant culture keeps the decimal separator a point, so x = 3 and z = 120.5 read
		// "Magnet 3,120.5".
		Assert.DoesNotContain(FormattableString.Invariant($"Magnet {magnet.position.x:0.#},{magnet.position.z:0.#}"), Shown("track"));
		Assert.True(PickupManager.Instance.Magnet);
		// One pickup bar, for the magnet. The rocket adds a second one below.
		Assert.Single(HUDEndlessPage.Instance.m_leftGrid.GetComponentsInChildren<PickupBar>());
		Wait(2f);
		Assert.True((int)UI.Instance.MagnetCoins > 0);
		Assert.True((int)UI.Instance.m_Coins >= (int)UI.Instance.MagnetCoins);
		// Score is whole distance plus coins, e.g. 40 m and 12 coins give 52.
		Assert.Equal(UI.Instance.m_Distance + (int)UI.Instance.m_Coins, (int)UI.Instance.m_Score);

		RunInto(false, "Rocket");
		Assert.True(PickupManager.Instance.IsPickupEnabled(ePickups.Rocket));
		Assert.Equal(2, HUDEndlessPage.Instance.m_leftGrid.GetComponentsInChildren<PickupBar>().Length);
		Wait(0.5f);
		Assert.Equal(Runner.m_RocketBoostSpeed, Runner.DrivingVelocity);
		Assert.True(Runner.transform.position.y > 2f);
		Until(() => !PickupManager.Instance.Boosting);
		// The rocket's bar is removed within a second of the boost ending.
		Until(() => HUDEndlessPage.Instance.m_leftGrid.GetComponentsInChildren<PickupBar>().Length == 1, 1f);
	}

	// The rocket's upgrade makes it last longer; three rockets taken (one a run) complete "Pick up 3 rocket power-ups"
	[Fact]
	public void TheRocketFliesFurtherWithItsUpgradeAndThreeCompleteTheirMission()
	{
		// A mission group holding Rocket3 and Grind3, both with counters at zero.
		StartRun("MissionGroup_0", "{\"kVersion\":1,\"m_debugName\":\"\",\"m_missions\":[{\"m_Name\":\"Rocket3\",\"m_MissionType\":0,\"m_Counter\":0,\"m_Complete\":0},{\"m_Name\":\"Grind3\",\"m_MissionType\":0,\"m_Counter\":0,\"m_Complete\":0}]}");
		float[] flights = new float[3];
		for (int run = 0; run < 3; run++)
		{
			if (run > 0)
			{
				// Only runs 1 and 2 have the upgrade, so run 0 is the baseline for the comparison
				// below.
				PlayAgain("Upgrade_Rocket", 2);
			}
			float start = RunInto(false, "Rocket").position.z;
			Until(() => !PickupManager.Instance.Boosting);
			flights[run] = Runner.Distance - start;
		}
		Assert.True(flights[1] > flights[0] + 50f);
		// Only Rocket3 completes; Grind3 is never advanced in these runs.
		Assert.Equal(1, MissionManager.Instance.GetTotalCompleteMissions());
	}

	// Quits the run to the main menu and plays again with these settings
	static void PlayAgain(string key, object value)
	{
		EngineLoop.Execute("tap HUDEndlessPage.ButtonPause");
		EngineLoop.Execute("click Quit");
		EngineLoop.Execute("click Yes");
		Wait(1f);
		// Set while on the main menu, before Play, so the new run reads it.
		User.Instance.SetSetting(key, value.ToString());
		EngineLoop.Execute("click Play");
		Until(() => State == GameController.State.Endless);
	}

	[Fact]
	public void SwipesChangeLanesAndJumpOverAnObstacleAndTheNextOneKills()
	{
		StartRun();
		EngineLoop.Execute("swipe right");
		Wait(0.5f);
		// The runner starts in the middle lane at x = 0.
		Assert.Equal(3f, Runner.transform.position.x, 3);
		EngineLoop.Execute("swipe left");
		// Two lefts sent back to back from the right lane carry it across to -3.
		EngineLoop.Execute("swipe left");
		Wait(0.7f);
		Assert.Equal(-3f, Runner.transform.position.x, 3);
		// A left from the leftmost lane keeps x at -3.
		EngineLoop.Execute("swipe left");
		Wait(0.5f);
		Assert.Equal(-3f, Runner.transform.position.x, 3);

		RunInto(true, Obstacles);
		Assert.Equal(GameController.State.Endless, State);
		RunIntoAnObstacle();
		Assert.Equal(MiderelController.eState.Dead, Runner.MiderelState);
		float distance = Runner.Distance;
		Wait(1.5f);
		// After death the distance stays frozen.
		Assert.Equal(distance, Runner.Distance);
		Assert.True(SaveMeScreen.Instance.IsScreenActive);
	}

	// Running through a ring frees its eight coins, which fly to the runner and are taken; the pickups' models bob and spin
	[Fact]
	public void ARingsCoinsAreTakenAtOnceAndThePickupsModelsBobAndSpin()
	{
		StartRun();
		// The model's pose is read before running, while the magnet is still ahead and untouched.
		Transform model = Ahead(new[] { "Magnet" }).Find("Model");
		Vector3 position = model.localPosition;
		Quaternion rotation = model.localRotation;
		Transform ring = RunInto(false, "Ring");
		Wait(0.2f);
		Assert.NotEqual(position, model.localPosition);
		Assert.NotEqual(rotation, model.localRotation);
		// Inactive children are included because taken coins are deactivated.
		Assert.Equal(8, ring.GetComponentsInChildren<CoinPickup>(true).Count(c => !c.gameObject.activeSelf));
	}

	// On a skateboard the runner grinds the two rails in the middle of a barrier piece, each a rail more in the combo,
	// which is scored once the runner has been off the rails for a while; the metres grinded count (for the Grind challenges)
	[Fact]
	public void OnASkateboardTheRunnerGrindsTheRailsAndTheComboIsScored()
	{
		StartRun("Boost_Skateboard", 1);
		EngineLoop.Execute("swipe down");
		// Allows up to 20 s to reach a combo of two rails.
		Until(() => Runner.GrindComboSessionMax >= 2, 20f);
		Assert.True(HUDEndlessPage.Instance.m_grindPanel.gameObject.activeSelf);
		Assert.True(UI.Instance.m_GrindDistance > 0);
		// While the combo is open, the score is still only distance plus coins.
		Assert.Equal(UI.Instance.m_Distance + (int)UI.Instance.m_Coins, (int)UI.Instance.m_Score);
		// The combo is scored once its sub-score returns to 0.
		Until(() => Runner.SubGrindComboScore == 0, 20f);
		Assert.True((int)UI.Instance.m_Score > UI.Instance.m_Distance + (int)UI.Instance.m_Coins + 20);
	}

	[Fact]
	public void ABoostStartAndAScoreBoostComeFromThePlayersStock()
	{
		StartRun("Boost_BoostStart", 2, "Boost_ScoreBoost", 1);
		Wait(0.2f);
		Assert.Contains("BoostStartUI/Table/BoostStart/Label BoostStarts: 2", Shown());
		Assert.Contains("BoostStartUI/Table/ScoreBoost/Label: Score x5", Shown());
		int multiplier = Runner.CurrentScoreMultiplier;
		EngineLoop.Execute("tap BoostStartUIController.ActivateScoreBoost");
		// A score boost adds 5 to the multiplier rather than multiplying it.
		Assert.Equal(multiplier + 5, Runner.CurrentScoreMultiplier);
		EngineLoop.Execute("tap BoostStartUIController.OnButtonBoostInventory");
		Assert.True(PickupManager.Instance.IsPickupEnabled(ePickups.BoostStart));
		Wait(0.5f);
		int stock, scoreBoosts;
		User.Instance.GetSetting("Boost_BoostStart", out stock);
		User.Instance.GetSetting("Boost_ScoreBoost", out scoreBoosts);
		// Each boost was used once: starts went from 2 to 1, and score boosts from 1 to 0.
		Assert.Equal(1, stock);
		Assert.Equal(0, scoreBoosts);
		Assert.DoesNotContain("ScoreBoost/Label", Shown());
		Assert.Equal(Runner.m_BoostStartBaseVelocity, Runner.DrivingVelocity);
		Wait(5f);
		Assert.False(PickupManager.Instance.Boosting);
		Assert.DoesNotContain("BoostStartUI/Table/BoostStart", Shown());
	}

	// The head start's upgrade (the shop's tiles 603 and 605) makes it longer
	[Fact]
	public void TheHeadStartFliesFurtherWithItsUpgrade()
	{
		// Two boost starts in stock, one for each run.
		StartRun("Boost_BoostStart", 2);
		float[] flights = new float[2];
		for (int run = 0; run < 2; run++)
		{
			if (run > 0)
			{
				PlayAgain("Upgrade_BoostStart", 2);
			}
			Wait(0.2f);
			// Clicked while the boost start button is still offered, 0.2 s into the run.
			EngineLoop.Execute("click BoostStart");
			float start = Runner.Distance;
			Assert.True(PickupManager.Instance.Boosting);
			Until(() => !PickupManager.Instance.Boosting);
			flights[run] = Runner.Distance - start;
		}
		Assert.True(flights[1] > flights[0] + 50f);
	}

	[Fact]
	public void SaveMeWithGemsThenWithTheVideoThenLettingItRunOutEndsTheRun()
	{
		StartRun("Currency_Gems", 3);
		RunIntoAnObstacle();
		Until(() => SaveMeScreen.Instance.IsScreenActive);
		EngineLoop.Execute("tap SaveMeScreen.SaveMeWithGems");
		// The first save costs 2 gems, leaving 1 of the 3.
		Assert.Equal(3 - 2, int.Parse(PlayerPrefs.GetString("Currency_Gems")));
		Assert.Equal(GameController.State.Endless, State);
		Assert.Equal(MiderelController.eState.Running, Runner.MiderelState);

		RunIntoAnObstacle();
		Until(() => SaveMeScreen.Instance.IsScreenActive);
		EngineLoop.Execute("tap SaveMeScreen.SaveMeWithGems");
		// With 1 gem the save is not paid for, and the gems popup opens instead.
		Assert.Equal(1, int.Parse(PlayerPrefs.GetString("Currency_Gems")));
		Assert.True(SaveMeGemsPopup.Instance.IsScreenActive);
		EngineLoop.Execute("click Close");
		EngineLoop.Execute("tap SaveMeScreen.SaveMeWithVideo");
		// Right after the video tap the state is still Death. The run resumes within 1.5 s.
		Assert.Equal(GameController.State.Death, State);
		Wait(1.5f);
		Assert.Equal(GameController.State.Endless, State);
		float distance = Runner.Distance;
		Wait(0.5f);
		Assert.True(Runner.Distance > distance);

		RunIntoAnObstacle();
		Until(() => SaveMeScreen.Instance.IsScreenActive);
		// The save-me screen runs out on its own within 4.5 s and leads to the results.
		Wait(4.5f);
		Assert.False(SaveMeScreen.Instance.IsScreenActive);
		Assert.Equal(GameController.State.Result, State);
	}

	[Fact]
	public void TheScoreScreenSavesTheBestsSubmitsTheScoreDoublesTheCoinsAndGoesBackToTheMenu()
	{
		StartRun("Username", "Troll", "Currency_Coins", 100);
		RunInto(false, "Coin");
		RunIntoAnObstacle();
		// Read at death, before any save-me choice can change them.
		int score = UI.Instance.m_Score, coins = UI.Instance.m_Coins, distance = UI.Instance.m_Distance;
		Assert.True(coins > 0);
		Until(() => SaveMeScreen.Instance.IsScreenActive);
		Wait(0.3f);
		Assert.Contains("SaveMeInternal/Tiles/Top/m_BottomLabel: from the next rank", Shown());
		// Repeated skip taps until the screen closes.
		for (int i = 0; i < 5; i++)
		{
			EngineLoop.Execute("tap SaveMeScreen.SaveMeSkip");
		}
		Until(() => !SaveMeScreen.Instance.IsScreenActive);
		// At most five Next clicks to reach the score screen.
		for (int i = 0; i < 5 && UIScreen.TopScreen != ScoreEndFlow.Instance; i++)
		{
			EngineLoop.Execute("click Next");
		}
		Assert.Same(ScoreEndFlow.Instance, UIScreen.TopScreen);
		Assert.Equal(score, User.Instance.BestScore);
		Assert.Equal(distance.ToString(), PlayerPrefs.GetString("BestDistance"));
		// The run's coins are added to the 100 held, e.g. 7 coins give 107.
		Assert.Equal((100 + coins).ToString(), PlayerPrefs.GetString("Currency_Coins"));
		Wait(5f);
		Assert.Contains("ScoreEndFlowInner/Score/Value: " + score, Shown());
		Assert.Contains("ScoreEndFlowInner/Score/HighScore: New high score!", Shown());

		var board = new GetLeaderboard { LeaderboardKey = "BestScore_China", UserBuffer = 10 };
		GameController.Instance.selnoRelter.Send(board);
		EngineLoop.RunFrames(2);
		// The response arrives after a later frame. The entry marked IsMe holds the score just
		// played.
		Assert.Equal(score, ((GetLeaderboardResponse)board.selnorelResponse).Entries.Single(e => e.IsMe).Score);

		EngineLoop.Execute("click Double your coins");
		Wait(1.5f);
		// Doubling adds the run's coins a second time: 100 + 2 × 7 = 114.
		Assert.Equal((100 + 2 * coins).ToString(), PlayerPrefs.GetString("Currency_Coins"));
		EngineLoop.Execute("click Continue");
		Wait(1f);
		Assert.Equal(GameController.State.MainMenu, State);
		Assert.True(MainMenuScreen.Instance.IsScreenActive);
		Assert.Equal(0f, Runner.Distance);
	}

	// Double coins paid (the push sale's, the billing stand-in paying this once) doubles each coin of a run
	[Fact]
	public void OwnedDoubleCoinsDoubleTheCoinsOfARun()
	{
		MissionTests.SavedMissions("Coins500 Lane15", "Grind3 Revive1", "Magnet2 BoostStart2");
		Boot();
		EngineLoop.Execute("tap BulletinManager.RequestBulletinsDebugDocument pushsale");
		Until(() => FlashSalePopup.Instance.IsScreenActive);
		// Only the next purchase is paid, so the Buy below succeeds.
		Unibiller.PayNextPurchase();
		EngineLoop.Execute("click FlashSale/Buy");
		StartRun();
		// Read once the run has started, so only coins from this run count.
		int before = UI.Instance.m_Coins;
		RunInto(false, "Coin");
		// the coins goal counts the coins as taken, before the doubling
		int taken = (int)MissionTests.Top(0).CurrentCounter;
		Assert.True(taken > 0);
		// Each coin counts twice in the total, e.g. 4 taken add 8.
		Assert.Equal(before + 2 * taken, (int)UI.Instance.m_Coins);
	}

	[Fact]
	public void ThePauseMenuResumesRestartsAndQuitsTheRun()
	{
		StartRun();
		EngineLoop.Execute("tap HUDEndlessPage.ButtonPause");
		float distance = Runner.Distance;
		Wait(1f);
		// While paused, time is stopped and the distance is frozen.
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(distance, Runner.Distance);
		EngineLoop.Execute("click Resume");
		Wait(0.5f);
		// Half a second after Resume the distance is still unchanged. It grows only within the
		// following second.
		Assert.Equal(distance, Runner.Distance);
		Wait(1f);
		Assert.True(Runner.Distance > distance);

		EngineLoop.Execute("tap HUDEndlessPage.ButtonPause");
		EngineLoop.Execute("click Restart");
		EngineLoop.Execute("click Yes");
		Wait(1f);
		Assert.Equal(0f, Runner.Distance);
		// A restart resets the distance to zero and time to normal speed.
		Assert.Equal(1f, Time.timeScale);
		Until(() => State == GameController.State.Endless);
		Wait(0.5f);
		Assert.True(Runner.Distance > 0f);

		EngineLoop.Execute("tap HUDEndlessPage.ButtonPause");
		EngineLoop.Execute("click Quit");
		EngineLoop.Execute("click Yes");
		Wait(1f);
		Assert.Equal(GameController.State.MainMenu, State);
		Assert.True(MainMenuScreen.Instance.IsScreenActive);
		Assert.False(HUDEndlessPage.Instance.IsScreenActive);
	}

	[Fact]
	public void TheBackButtonPausesUnderTheHUDAndClosesSettingsBeforeThePauseMenu()
	{
		StartRun();
		EngineLoop.Execute("key Escape");
		Assert.Same(PauseMenu.Instance, UIScreen.TopScreen);
		// The pause menu opens on top of the HUD, which stays active underneath.
		Assert.True(HUDEndlessPage.Instance.IsScreenActive);
		EngineLoop.Execute("click PauseInternal/Settings");
		// The first Escape closes Settings; the pause menu stays on top.
		EngineLoop.Execute("key Escape");
		Assert.False(SettingsScreen.Instance.IsScreenActive);
		Assert.Same(PauseMenu.Instance, UIScreen.TopScreen);
		EngineLoop.Execute("key Escape");
		Wait(1.5f);
		Assert.Same(HUDEndlessPage.Instance, UIScreen.TopScreen);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void LastWeeksTopRunIsShownOnceCountingUpToItsScore()
	{
		Boot();
		// Submitted directly with a score of 12345, without playing a run.
		GameController.Instance.selnoRelter.Send(new SubmitScore { LeaderboardKey = "BestScore_China", Score = 12345 });
		EngineLoop.RunFrames(2);
		// The clock is moved forward a week so that the week's board is over.
		Server.ClockOffset = TimeSpan.FromDays(7);
		EngineLoop.Execute("tap GameController.CheckCollectLeaderboard");
		EngineLoop.RunFrames(2);
		Assert.True(TopRunResults.Instance.IsScreenActive);
		int week;
		User.Instance.GetSetting("TopRunWeek", out week);
		Assert.Contains("TopRunResultsInternal/Intro/Week: Week " + week, Shown());
		EngineLoop.Execute("tap TopRunResults.OnPressed");
		// Two taps before the wait, then a third one closes the screen.
		EngineLoop.Execute("tap TopRunResults.OnPressed");
		Wait(1.5f);
		Assert.Contains("TopRunResultsInternal/Score: 12345", Shown());
		Assert.Contains("TopRunResultsInternal/Result/Medal: Skater of the week!", Shown());
		EngineLoop.Execute("tap TopRunResults.OnPressed");
		Assert.False(TopRunResults.Instance.IsScreenActive);

		EngineLoop.Execute("tap GameController.CheckCollectLeaderboard");
		EngineLoop.RunFrames(2);
		// A second check shows nothing, because the result is shown only once.
		Assert.False(TopRunResults.Instance.IsScreenActive);
	}
}
