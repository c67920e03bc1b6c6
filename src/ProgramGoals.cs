using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// The start, continued: missions and goals, the daily event and the daily word, the end-of-run pages, badges and
// the new-content popup.
public static partial class Program
{
	// The mission pools and level thresholds (src/Resources/Missions.json: each mission "Name objective target length
	// text bonus count [pickup]"), and the coins of each day of the daily word's streak.
	private static void BuildGoalsServices(GameObject game)
	{
		var data = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "Missions.json")));
		MissionManager missions = game.GetComponent<MissionManager>();
		Set(missions, "m_ScoreThresholds", ((List<object>)data["ScoreThresholds"]).Select(Convert.ToInt32).ToArray());
		Set(missions, "m_MaxConcurrentRares", Convert.ToInt32(data["MaxConcurrentRares"]));
		foreach (Mission.EMissionType type in new[] { Mission.EMissionType.Easy, Mission.EMissionType.Medium, Mission.EMissionType.Hard })
		{
			Set(missions, "m_" + type + "Pool", ((List<object>)data[type.ToString()]).Select(row => MissionFrom((string)row, type)).ToList());
		}
		game.GetComponent<GameController>().dailyRewards = new[] { 250, 500, 750, 1000, 2000 }.Select(c => new GameController.DailyReward { quantity = c }).ToArray();
	}

	private static Mission MissionFrom(string row, Mission.EMissionType type)
	{
		string[] f = row.Split(' ');
		return new Mission
		{
			m_Name = f[0], m_MissionType = type, m_ObjectiveType = Enum.Parse<Mission.EObjectiveType>(f[1]), m_Target = float.Parse(f[2], System.Globalization.CultureInfo.InvariantCulture),
			m_MissionLength = Enum.Parse<Mission.EMissionLength>(f[3]), m_Description = f[4], m_Bonus = Enum.Parse<Mission.EMissionBonus>(f[5]), m_BonusCount = int.Parse(f[6]),
			m_Pickup = f.Length > 7 ? Enum.Parse<ePickups>(f[7]) : ePickups.Count,
		};
	}

	// The goals menu (a wheel of its pages: missions, the daily word, the daily event, the celebrity scoop) opened by
	// the main menu's Goals button; the end-of-run pages; the new-content popup; the main menu's badges.
	private static void BuildGoals(GameObject ui, Transform prefabs)
	{
		GoalsMenu goals = Screen<GoalsMenu>(ui, "InnerGoalsMenu", 18);
		Transform panel = goals.transform.Find("InnerGoalsMenu");
		Text(panel, "Title", "Goals");
		Button(panel, "Close", goals, "HideMenu", "Close");
		Set(goals, "m_SelectionWheel", Widget<UIWidget>(panel, "Wheel").gameObject);
		Widget<UIScrollView>(panel, "Wheel/Scroll View").movement = UIScrollView.Movement.Horizontal;
		FFGridWrap wheel = Widget<FFGridWrap>(panel, "Wheel/Scroll View/Grid");
		wheel.gameObject.AddComponent<UICenterOnChild>();
		Set(goals, "m_WheelGrid", wheel);
		string[,] pages = { { "Missions", "Missions" }, { "DailyChallenge", "DailyChallenge_Title" }, { "DailyEvent", "DailyEvent" }, { "CelebrityScoop", "Celebrity_Scoop_Subheader" } };
		var windows = new FFWindow[pages.GetLength(0)];
		for (int i = 0; i < windows.Length; i++)
		{
			Button(wheel, pages[i, 0], null, null, pages[i, 1]).gameObject.AddComponent<UICenterOnClick>();
			wheel.transform.Find(pages[i, 0]).localPosition = new Vector3(i * wheel.itemSize, 0f, 0f);
			windows[i] = Widget<FFWindow>(panel, pages[i, 0]);
			windows[i].gameObject.AddComponent<UIPanel>();
			windows[i].m_Width = 600;
			windows[i].m_Height = 400;
			windows[i].gameObject.SetActive(false);
		}
		Set(goals, "m_ChildScreens", windows);
		BuildMissionsPage(windows[0].gameObject.AddComponent<MissionsPage>());
		BuildDailyChallengePage(windows[1].gameObject);
		BuildDailyEventPage(windows[2].gameObject);
		Text(windows[3], "Title", "Celebrity_Scoop_Objective");

		Transform menu = ui.GetComponentInChildren<MainMenuScreen>(true).m_MainContent.transform;
		Button(menu, "ManagedButton Goals", goals, "ShowMenu", "Goals");
		Badge(menu.Find("ManagedButton Leaderboards"), "Leaderboards");
		Badge(menu.Find("LeftGrid/DailyEvent"), "DailyEvent");
		Badge(ui.GetComponentInChildren<MainMenuScreen>(true).m_ChracterSubPanel.transform, null);
		BuildEndFlow(ui);

		NewContent news = Screen<NewContent>(ui, "NewContent", 24);
		Set(news, "m_TitleLabel", Widget<UILabel>(news, "NewContent/Title"));
		Set(news, "m_Outfit1Label", Widget<UILabel>(news, "NewContent/Outfit"));
		Button(news, "NewContent/Close", ui.GetComponentInChildren<MainMenuScreen>(true), "HideNewContentPopup", "Okay");
	}

	// A badge shown on the button (on its background) while a path of BadgeManager ends or passes there (the
	// identifier: the name of the button, or the object's own name when null, as the carousel's tiles are named
	// after their item).
	private static BadgeComponent Badge(Transform button, string identifier)
	{
		if (button.GetComponent<UIWidget>() == null)
		{
			button.gameObject.AddComponent<UISprite>();
		}
		BadgeComponent badge = button.gameObject.AddComponent<BadgeComponent>();
		badge.BadgeIdentifier = identifier;
		return badge;
	}

	// Each goal's text, progress and skip button, the mission level and its points
	private static void BuildMissionsPage(MissionsPage page)
	{
		Text(page, "Title", "Missions");
		page.m_LevelLabel = Widget<UILabel>(page, "Level");
		page.m_PointsLabel = Widget<UILabel>(page, "Points");
		page.m_Rows = new MissionsPage.MissionRow[3];
		for (int i = 0; i < page.m_Rows.Length; i++)
		{
			string row = "Mission" + i;
			page.m_Rows[i] = new MissionsPage.MissionRow { m_Text = Widget<UILabel>(page, row + "/Text"), m_Progress = Widget<UILabel>(page, row + "/Progress"), m_Skip = Button(page, row + "/Skip", page, "OnSkipPressed", null) };
			page.m_Rows[i].m_SkipCost = Widget<UILabel>(page.m_Rows[i].m_Skip, "Label");
		}
	}

	// Today's word with its letters, the time left, and the five days of the streak with their coins
	private static void BuildDailyChallengePage(GameObject window)
	{
		window.SetActive(false);
		DailyChallengePage page = window.AddComponent<DailyChallengePage>();
		Text(page, "Title", "DailyChallenge_Title");
		DailyWordDisplay word = Widget<DailyWordDisplay>(page, "WordActive/Word");
		word.m_Word = Widget<UILabel>(word, "Letters");
		word.m_Collected = Widget<UILabel>(word, "Collected");
		Set(page, "m_WordDisplay", word);
		Set(page, "m_wordActive", word.transform.parent.gameObject);
		Set(page, "m_wordComplete", Text(page, "WordComplete", "DailyChallenge_Complete2").gameObject);
		Set(page, "m_MenuTimer", Widget<UILabel>(page, "Timer"));
		Set(page, "m_Unavailable", Text(page, "Unavailable", "DailyChallengeUnavailable").gameObject);
		page.m_CurrentDayColour = Color.yellow;
		page.m_RegularDayColour = Color.white;
		for (int i = 1; i <= 5; i++)
		{
			DailyChallengeTile tile = Widget<DailyChallengeTile>(page, "Days/Day" + i + " Block");
			tile.m_Title = Widget<UILabel>(tile, "Title");
			tile.m_Reward = Widget<UILabel>(tile, "Coins");
			tile.m_Background = Widget<UISprite>(tile, "Background");
			tile.m_Done = Widget<UISprite>(tile, "Tick").gameObject;
			tile.m_Today = Widget<UISprite>(tile, "Today").gameObject;
		}
	}

	// The daily event: no event (the day's name), or its title, text, time left, the discount, and "show me"
	private static void BuildDailyEventPage(GameObject window)
	{
		DailyEventPage daily = window.AddComponent<DailyEventPage>();
		daily.noEventGroup = Widget<UIWidget>(daily, "NoEvent").gameObject;
		daily.eventGroup = Widget<UIWidget>(daily, "Event").gameObject;
		daily.titleText = Widget<UILabel>(daily, "Title");
		daily.descriptionLabel = Widget<UILabel>(daily.eventGroup.transform, "Description");
		daily.timeLabel = Widget<UILabel>(daily.eventGroup.transform, "TimeLeft");
		daily.discountStar = Widget<UISprite>(daily.eventGroup.transform, "DiscountStar").gameObject;
		daily.discountLabel = Widget<UILabel>(daily.discountStar.transform, "Label");
		daily.showMeLabel = Widget<UILabel>(Button(daily.eventGroup.transform, "ShowMe", daily, "OnShowMore", null), "Label");
		daily.footballTexture = new Texture2D(64, 64);
		daily.layoutRootSprite = Widget<DailyEventLayouts.DefaultLayout>(daily.eventGroup.transform, "Sprite");
		daily.layoutRootTexture = Widget<DailyEventLayouts.DefaultLayout>(daily.eventGroup.transform, "Texture");
		daily.layoutRootTexture.bodyTexture = Widget<UITexture>(daily.layoutRootTexture, "Body");
		daily.layoutRootMultiSprite = Widget<DailyEventLayouts.ItemDiscountsLayout>(daily.eventGroup.transform, "MultiSprite");
		daily.layoutRootMultiTexture = Widget<DailyEventLayouts.ItemDiscountsLayout>(daily.eventGroup.transform, "MultiTexture");
		daily.layoutRootMultiSprite.layoutSprites = Enumerable.Range(0, 4).Select(i => Widget<UISprite>(daily.layoutRootMultiSprite, "Sprite" + i)).ToArray();
		daily.layoutRootMultiTexture.layoutTextures = Enumerable.Range(0, 3).Select(i => Widget<UITexture>(daily.layoutRootMultiTexture, "Texture" + i)).ToArray();
	}

	// The pages of the end of a run that UI.SetupEndGameFlow stacks, each with its Next button
	private static void BuildEndFlow(GameObject ui)
	{
		CelebrityScoopEndFlow scoop = Screen<CelebrityScoopEndFlow>(ui, "CelebrityScoopEndFlow", 16);
		Text(scoop, "CelebrityScoopEndFlow/Title", "Celebrity_Scoop_Subheader");
		scoop.m_TokensLabel = Widget<UILabel>(scoop, "CelebrityScoopEndFlow/Tokens");
		scoop.m_WeekLabel = Widget<UILabel>(scoop, "CelebrityScoopEndFlow/Week");
		Button(scoop, "CelebrityScoopEndFlow/Next", scoop, "Next", "Next");

		DailyChallengeEndScreen daily = Screen<DailyChallengeEndScreen>(ui, "DailyChallengeEndScreen", 16);
		Text(daily, "DailyChallengeEndScreen/Title", "DailyChallenge_Title");
		daily.m_WordDisplay = Widget<DailyWordDisplay>(daily, "DailyChallengeEndScreen/Word");
		daily.m_WordDisplay.m_Word = Widget<UILabel>(daily.m_WordDisplay, "Letters");
		daily.m_WordDisplay.m_Collected = Widget<UILabel>(daily.m_WordDisplay, "Collected");
		daily.m_StatusLabel = Widget<UILabel>(daily, "DailyChallengeEndScreen/Status");
		Button(daily, "DailyChallengeEndScreen/Next", daily, "Next", "Next");

		GoalsEndScreen goals = Screen<GoalsEndScreen>(ui, "GoalsEndScreen", 16);
		Text(goals, "GoalsEndScreen/Title", "Missions_Complete");
		goals.m_MissionsLabel = Widget<UILabel>(goals, "GoalsEndScreen/Missions");
		goals.m_LevelLabel = Widget<UILabel>(goals, "GoalsEndScreen/Level");
		Button(goals, "GoalsEndScreen/Next", goals, "Next", "Next");
	}
}
