using System.Collections.Generic;
using UnityEngine;

// The start, continued: the game's services on the Game root, and the menus (main menu, settings, pause, redeem code,
// username, need more, the promo popups and the screens the main menu and the UI reach) under the UI root.
public static partial class Program
{
	// Labels whose text is a key of the string table, filled in once the table is loaded
	private static readonly List<KeyValuePair<UILabel, string>> s_Texts = new List<KeyValuePair<UILabel, string>>();

	// The services: the player's profile first (the others read it as they wake), then the controller with the server's
	// address, the store, the character, sound, adverts, bulletins and the managers the menus ask.
	private static void BuildGame(GameObject game)
	{
		game.AddComponent<User>();
		GameController controller = game.AddComponent<GameController>();
		controller.m_ServerEndpoints = new[] { "local://server" };
		foreach (System.Type service in new[]
		{
			typeof(StoreManager), typeof(InAppPurchaseManager), typeof(CharacterManager), typeof(MusicBehaviour), typeof(AudioController),
			typeof(MiderelAdverts), typeof(MiderelVideoRecorder), typeof(FFAchievementManager), typeof(BulletinManager), typeof(FlashSaleMgr),
			typeof(PushSaleMgr), typeof(DailyEventManager), typeof(MissionManager), typeof(LetterPickupManager), typeof(ChallengeManager),
			typeof(MysteryBoxManager), typeof(OutfitPowerManager), typeof(WeeklyHuntManager), typeof(PickupManager), typeof(CameraController),
			typeof(EffectsManager), typeof(AudioPoolManager), typeof(MyGamezSDKHelper), typeof(SwipeInterpreter), typeof(FacebookLoginManager), typeof(HTR2GlobalConfig),
		})
		{
			game.AddComponent(service);
		}
		game.GetComponent<OutfitPowerManager>().m_OutfitPowers = new List<OutfitPowerManager.OutfitPower>
		{
			new OutfitPowerManager.OutfitPower { m_ItemName = "RonCharacter_Agent", m_PowerType = eOutfitPower.MagnetTimer, m_Value = 25 },
			new OutfitPowerManager.OutfitPower { m_ItemName = "MonkeyCharacter_Football", m_PowerType = eOutfitPower.PointsDistance, m_Value = 10 },
			new OutfitPowerManager.OutfitPower { m_ItemName = "MiderelCharacter_Cool", m_PowerType = eOutfitPower.DoubleJumpTimer, m_Value = 25 },
		};
		game.AddComponent<UIConnectivityBridge>().OnlineOnlyButtons = new[] { "ManagedButton Leaderboards" };
		Widget<Scylla>(game.transform, "Scylla");
		BuildGoalsServices(game);
	}

	// The menus, under the UI root before it wakes
	private static void BuildMenus(GameObject ui, Transform prefabs)
	{
		BuildPanels(ui);
		BuildWindows(ui);
		BadgeManager badges = ui.AddComponent<BadgeManager>();
		badges.basicBadge = Widget<UISprite>(prefabs, "Badge").gameObject;
		UILabel count = Widget<UILabel>(badges.basicBadge.transform, "Count");
		count.gameObject.AddComponent<PropertyBinding>().target = new PropertyReference(count, "text");
		BuildMainMenu(ui, prefabs);
		BuildSettings(ui, prefabs);

		PauseMenu pause = Screen<PauseMenu>(ui, "PauseInternal", 25);
		Set(pause, "m_DailyWord", Widget<DailyWordDisplay>(pause, "PauseInternal/DailyWord"));
		pause.transform.Find("PauseInternal/DailyWord").GetComponent<DailyWordDisplay>().m_Word = Widget<UILabel>(pause, "PauseInternal/DailyWord/Word");
		Set(pause, "m_DailyTimer", Widget<UILabel>(pause, "PauseInternal/DailyWord/Timer"));
		Set(pause, "m_DailyAvailable", pause.transform.Find("PauseInternal/DailyWord").gameObject);
		Set(pause, "m_DailyUnavailable", Text(pause, "PauseInternal/NoDailyWord", "DailyChallenge_Unavailable").gameObject);
		Button(pause, "PauseInternal/Resume", pause, "PauseMenuBackCallback", "Resume");
		Button(pause, "PauseInternal/Restart", pause, "PauseMenuRestartCallback", "Restart");
		Button(pause, "PauseInternal/Quit", pause, "PauseMenuExitCallback", "Quit");
		Button(pause, "PauseInternal/Settings", pause, "PauseMenuSettingsCallback", "Settings");

		RedeemCodePanel redeem = Screen<RedeemCodePanel>(ui, "RedeemCodeEntry", 22);
		Text(redeem, "RedeemCodeEntry/Title", "EnterRedeemCode");
		UIInput input = Widget<UIInput>(redeem, "RedeemCodeEntry/CodeInput");
		input.onChange.Add(new EventDelegate(redeem, "OnInput"));
		input.onSubmit.Add(new EventDelegate(redeem, "OnSubmit"));
		Set(redeem, "p_Input", input);
		Set(redeem, "p_Label", Widget<UILabel>(redeem, "RedeemCodeEntry/Code"));
		Set(redeem, "p_Button", Button(redeem, "RedeemCodeEntry/Redeem", redeem, "OnSubmit", "Redeem"));

		UsernameEntryPage username = Screen<UsernameEntryPage>(ui, "UsernameEntry", 22);
		Text(username, "UsernameEntry/Title", "Username");
		username.m_Input = Widget<UIInput>(username, "UsernameEntry/UsernameInput");
		username.m_Input.characterLimit = 16;
		username.m_Input.onSubmit.Add(new EventDelegate(username, "OnSubmit"));

		NeedMorePopup needMore = Screen<NeedMorePopup>(ui, "NeedMorePopup", 26);
		needMore.m_title = Widget<UILabel>(needMore, "NeedMorePopup/Title");
		needMore.m_msg = Widget<UILabel>(needMore, "NeedMorePopup/Text");
		needMore.m_ItemTile = Tile(needMore.transform.Find("NeedMorePopup"), "Offer");

		BuildPopups(ui);
		BuildRunScreens(ui, prefabs);
		BuildShop(ui, prefabs);
		BuildTutorials(ui);
		BuildSocial(ui, prefabs);
		BuildGoals(ui, prefabs);
	}

	// The panels UI shows by name: the fade, the wait spinner with its cancel button, the run's flashes, the grind combo,
	// the offline indicator and the character's info window.
	private static void BuildPanels(GameObject ui)
	{
		var hidden = new List<GameObject>();
		UIPanel fade = Widget<UIPanel>(ui.transform, "Fade");
		fade.depth = 100;
		TweenAlpha fading = Widget<UISprite>(fade, "ManagedSprite Fade").gameObject.AddComponent<TweenAlpha>();
		fading.from = 1f;
		fading.to = 0f;
		fading.duration = 0.25f;
		fading.onFinished.Add(new EventDelegate(() => UI.Instance.FadeCallback()));
		UIPanel wait = Widget<UIPanel>(ui.transform, "Wait");
		hidden.Add(wait.gameObject);
		wait.depth = 90;
		Text(wait, "Label", "PleaseWait");
		UIButton cancel = Button(wait, "BackButton", null, null, "Cancel");
		cancel.onClick.Add(new EventDelegate(() => UI.Instance.WaitCancelButtonCallback()));
		foreach (string name in new[] { "Fill", "Resume", "Result", "Flash", "FlashDeath", "NearMiss", "Leaderboards", "Crack", "Awards" })
		{
			hidden.Add(Widget<UIPanel>(ui.transform, name).gameObject);
		}
		GrindComboPage grind = Widget<GrindComboPage>(ui.transform, "GrindCombo");
		hidden.Add(grind.gameObject);
		grind.gameObject.AddComponent<UIPanel>();
		grind.grindCombos = new GameObject[8];
		for (int i = 0; i < grind.grindCombos.Length; i++)
		{
			grind.grindCombos[i] = Widget<UILabel>(grind, "Combo" + i).gameObject;
		}
		Widget<UILabel>(grind, "RailScore");
		UIPanel offline = Widget<UIPanel>(ui.transform, "OfflineIndicator");
		offline.depth = 95;
		Text(offline, "Label", "OfflineMsgTitle");
		hidden.Add(offline.gameObject);

		UIPanel info = Widget<UIPanel>(ui.transform, "Character InfoWindow");
		info.depth = 12;
		FFWindow infoWindow = Widget<FFWindow>(info, "Window");
		infoWindow.m_Width = infoWindow.m_Height = 300;
		foreach (string label in new[] { "ManagedLabel CharacterInfoName", "ManagedLabel TotalDistance", "ManagedLabel TotalCoins", "ManagedLabel TopRun", "ManagedLabel TotalTokens" })
		{
			Widget<UILabel>(infoWindow, label);
		}
		Widget<UISprite>(infoWindow, "ManagedSprite CharacterInfoToken");
		hidden.Add(info.gameObject);
		hidden.ForEach(panel => panel.SetActive(false));
	}

	// The frames the windows (FFWindow) borrow while they are open
	private static void BuildWindows(GameObject ui)
	{
		FFWindowManager windows = Widget<FFWindowManager>(ui.transform, "Windows");
		windows.m_WindowMovemnt_In = windows.m_WindowMovemnt_Out = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		windows.m_WindowAudioIn = Widget<AudioPoolClip>(windows, "AudioIn");
		windows.m_WindowAudioOut = Widget<AudioPoolClip>(windows, "AudioOut");
		for (int i = 0; i < 6; i++)
		{
			Transform frame = Widget<UIPanel>(windows, "Frame " + i).transform;
			Widget<UIWidget>(frame, "Background");
			Widget<UIButton>(frame, "Background/FadeBackground").onClick.Add(new EventDelegate(windows, "BackgroundExitCallback"));
			Widget<UIButton>(frame, "Background/BlurredBackground").onClick.Add(new EventDelegate(windows, "BackgroundExitCallback"));
			Widget<UISprite>(frame, "Texture Frame").gameObject.AddComponent<BoxCollider2D>();
			Widget<UITexture>(frame, "Texture Frame/Texture Decal").mainTexture = new Texture2D(256, 256);
		}
	}

	// The main menu: the currency counters, the character carousel with its info button, play, the buttons to the other
	// screens (shown once the tutorial is done), the promo tiles on the left, and the video offer.
	private static void BuildMainMenu(GameObject ui, Transform prefabs)
	{
		MainMenuScreen menu = Screen<MainMenuScreen>(ui, "MainMenu", 5);
		Transform panel = menu.transform.Find("MainMenu");
		Widget<CoinsContainer>(panel, "TopRightBar/Coins").m_Label = Widget<UILabel>(panel, "TopRightBar/Coins/Label Coins");
		Counter(panel, "TopRightBar/Gems", "Label Gems", "Currency_Gems");
		Counter(panel, "TopRightBar/Boosts", "Label Boosts", "Boost_BoostStart");
		Counter(panel, "TopRightBar/Boards", "ManagedLabel MainMenuBoards", "Boost_Skateboard");

		menu.m_MainContent = Widget<UIWidget>(panel, "Content").gameObject;
		Button(menu.m_MainContent, "ManagedButton Settings", menu, "ShowSettingsScreen", "Settings");
		Button(menu.m_MainContent, "ManagedButton Leaderboards", null, null, "Leaderboards").onClick.Add(new EventDelegate(() => SocialMenu.Instance.ShowMenu()));
		menu.m_LeftGrid = Widget<UIGrid>(menu.m_MainContent.transform, "LeftGrid");
		menu.m_watchVideo = Button(menu.m_LeftGrid, "WatchVideo", menu, "ShowVideoAd", "WatchVideo").gameObject;
		Widget<UISprite>(menu.m_watchVideo.transform, "Gem");
		Widget<UISprite>(menu.m_watchVideo.transform, "Dice");
		string[,] tiles = { { "m_flashSale", "FlashSale", "OpenFlashSale" }, { "m_DoubleCoinTimerTile", "DoubleCoins", "OpenDoublerPromoWindow" },
			{ "m_OutfitTimerTile", "Outfit", "OpenOutfitPromoWindow" }, { "m_StarterPackTile", "StarterPack", "OpenStarterPack" }, { "m_DailyEvent", "DailyEvent", "OpenDailyEvent" } };
		for (int i = 0; i < tiles.GetLength(0); i++)
		{
			UIButton tile = Button(menu.m_LeftGrid, tiles[i, 1], menu, tiles[i, 2], null);
			Widget<UILabel>(tile, "Timer");
			Widget<UITexture>(tile, "ManagedTexture " + tiles[i, 1] + "Tile");
			tile.gameObject.SetActive(false);
			Set(menu, tiles[i, 0], tile.gameObject);
		}

		menu.m_CharacterSelect = Widget<UIWidget>(panel, "CharacterSelect").gameObject;
		UIScrollView carousel = Widget<UIScrollView>(menu.m_CharacterSelect.transform, "Scroll View");
		carousel.movement = UIScrollView.Movement.Horizontal;
		menu.m_ChracterGrid = Widget<FFGridWrap>(carousel, "Grid").transform;
		menu.m_ChracterGrid.gameObject.AddComponent<UICenterOnChild>();
		Set(menu, "m_GridWrapper", menu.m_ChracterGrid.GetComponent<FFGridWrap>());
		menu.m_ChracterSubPanel = Widget<UITexture>(prefabs, "CharacterTile").gameObject;
		menu.m_ChracterSubPanel.AddComponent<UICenterOnClick>();
		Button(menu.m_CharacterSelect, "ManagedButton CharacterInfo", menu, "Character_InfoWindow", "Info");
		Button(panel, "ManagedButton CharacterInfo2", menu, "Character_InfoWindow", "Info");
		menu.m_CharacterInfoOffset = Widget<UIWidget>(panel, "CharacterInfoOffset").transform;
		menu.m_PressStartTweenPosition = Button(panel, "Play", menu, "Callback_StartGame", "Play").gameObject.AddComponent<TweenPosition>();
		menu.m_TransitinoTween = new UITweener[0];
	}

	// A currency counter of the main menu
	private static void Counter(Transform panel, string path, string label, string currency)
	{
		CurrencyContainerBase counter = Widget<CurrencyContainerBase>(panel, path);
		Set(counter, "m_Currency", currency);
		counter.m_Label = Widget<UILabel>(counter, label);
	}

	// A price: the amount and the icon of its currency
	private static PriceRewardLabel Price(Transform parent, string path)
	{
		PriceRewardLabel price = Widget<PriceRewardLabel>(parent, path);
		Set(price, "m_Label", Widget<UILabel>(price, "Label"));
		Set(price, "m_Icon", Widget<UISprite>(price, "Icon"));
		return price;
	}

	// What a screen was missing in the scene (a blank object made when it woke) belongs inside its panel, shown and
	// hidden with it.
	private static void TidyScreens(GameObject ui)
	{
		foreach (UIScreen screen in ui.GetComponentsInChildren<UIScreen>(true))
		{
			Transform panel = screen.ScreenName != null ? screen.transform.Find(screen.ScreenName) : null;
			if (panel == null)
			{
				continue;
			}
			foreach (Transform child in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<Transform>(screen.transform)))
			{
				if (child != panel)
				{
					child.SetParent(panel, false);
				}
			}
		}
	}

	// The settings: a row for each setting of the game (music and sound switches, language, name, code, purchases,
	// tutorial), made from the row prefab. A switch's row shows its state on its button; another row its name.
	private static void BuildSettings(GameObject ui, Transform prefabs)
	{
		SettingsScreen settings = Screen<SettingsScreen>(ui, "Settings", 20);
		Text(settings, "Settings/Title", "Settings");
		Button(settings, "Settings/Close", settings, "HideMenu", "Close");
		Widget<UIScrollView>(settings, "Settings/Scroll View").movement = UIScrollView.Movement.Vertical;
		settings.m_table = Widget<UITable>(settings, "Settings/Scroll View/Table");
		settings.m_table.gameObject.AddComponent<FFGrid>();
		SettingsPanel row = Widget<SettingsPanel>(prefabs, "SettingRow");
		row.icon = Widget<UISprite>(row, "Icon");
		row.iconSnug = Widget<UISprite>(row, "IconSnug");
		row.mainBG = Widget<UISprite>(row, "Background");
		row.toggle = Widget<UIButton>(row, "Toggle");
		row.toggleRootOn = Widget<UISprite>(row.toggle, "On").gameObject;
		row.toggleRootOff = Widget<UISprite>(row.toggle, "Off").gameObject;
		row.buttonBG = Widget<UISprite>(row.toggle, "ButtonBackground");
		row.buttonText = Widget<UILabel>(row.toggle, "Text");
		row.button = Widget<UIButton>(row, "Button");
		row.name = Widget<UILabel>(row.button, "Name");
		row.buttonAlpha = Widget<UISprite>(row.button, "Alpha");
		row.tick = Widget<UISprite>(row.button, "Tick");
		settings.m_settingPrefab = row.gameObject;
		AudioController audio = Object.FindObjectOfType<AudioController>();
		settings.AllSettings = new[]
		{
			Setting(settings, "Music", "Settings_MusicOn", "Settings_MusicOff", "SettingsMusicCallback", new PropertyReference(audio, "musicEnabled"), true),
			Setting(settings, "Sound", "Settings_SoundOn", "Settings_SoundOff", "SettingsSoundCallback", new PropertyReference(audio, "sfxEnabled"), true),
			Setting(settings, "Language", "Language", "Language", "SettingsLanguageCallback", new PropertyReference(), false),
			Setting(settings, "EditUsername", "EditUsername", "EditUsername", "ResetUserName", new PropertyReference(), false),
			Setting(settings, "RedeemCode", "RedeemCode", "RedeemCode", "ButtonOpenRedeemCode", new PropertyReference(), false),
			Setting(settings, "RestorePurchases", "RestorePurchases", "RestorePurchases", "SettingsRestoreCallback", new PropertyReference(), false),
			Setting(settings, "Tutorial", "Tutorial", "Tutorial", "SettingsTutorialCallback", new PropertyReference(), false),
		};
	}

	private static SettingsScreen.SettingInfo Setting(SettingsScreen settings, string name, string on, string off, string method, PropertyReference value, bool inPause)
	{
		return new SettingsScreen.SettingInfo
		{
			iconName = "ButtonIcon_" + name, settingName = name, buttonNameEnabled = on, buttonNameDisabled = off,
			onClick = new EventDelegate(settings, method), currentValue = value, availableInPause = inPause, m_ChinaBuild = true,
		};
	}

	// The promo popups the main menu asks for (each shown by MessageManager when its time comes), and the screens
	// the UI reaches: the run's HUD and save-me, the character screen.
	private static void BuildPopups(GameObject ui)
	{
		StarterPackPromoPopup starter = Screen<StarterPackPromoPopup>(ui, "StarterPackPromo", 24);
		starter.m_CharacterData = new CharacterManager.WindowDisplayData[4];
		for (int i = 0; i < starter.m_CharacterData.Length; i++)
		{
			starter.m_CharacterData[i] = new CharacterManager.WindowDisplayData();
		}
		Text(starter, "StarterPackPromo/Title", "Store_StarterPack");
		Button(starter, "StarterPackPromo/Buy", starter, "OnPurchasePressed", null);
		Set(starter, "m_PriceLabel", Widget<UILabel>(starter, "StarterPackPromo/Buy/Price"));
		Set(starter, "m_BuyButton", starter.transform.Find("StarterPackPromo/Buy").gameObject);
		Button(starter, "StarterPackPromo/Close", starter, "HideMenu", "Close");

		MeetCharacterPopup meet = Screen<MeetCharacterPopup>(ui, "MeetCharacter", 24);
		Text(meet, "MeetCharacter/Title", "Character_Meet_Title_China");
		Button(meet, "MeetCharacter/Close", meet, "HideMenu", "Okay");

		Widget<Camera>(ui.transform, "_UICamera Fore");
		OutfitPromoPopup outfit = Screen<OutfitPromoPopup>(ui, "OutfitPromo", 24);
		Widget<FFWindow>(outfit, "OutfitPromo/Window");
		var looks = new OutfitPromoPopup.CharacterInfo[4];
		for (int i = 0; i < looks.Length; i++)
		{
			looks[i] = new OutfitPromoPopup.CharacterInfo { displayData = new CharacterManager.WindowDisplayData() };
		}
		Set(outfit, "m_CharacterInfo", looks);
		Set(outfit, "m_TitleLabel", Widget<UILabel>(outfit, "OutfitPromo/Title"));
		Button(outfit, "OutfitPromo/Buy", outfit, "PurchasePressed", null);
		Set(outfit, "m_BuyButton", outfit.transform.Find("OutfitPromo/Buy").gameObject);
		Set(outfit, "m_PriceLabel", Price(outfit.transform.Find("OutfitPromo/Buy"), "Price"));
		Button(outfit, "OutfitPromo/Close", outfit, "HideMenu", "Close");

		FlashSalePopup flash = Screen<FlashSalePopup>(ui, "FlashSale", 24);
		flash.m_TitleLabel = Widget<UILabel>(flash, "FlashSale/Title");
		flash.m_TimerLabel = Widget<UILabel>(flash, "FlashSale/Timer");
		Button(flash, "FlashSale/Close", flash, "HideMenu", "Close");

		DoubleCoinsPromoPopup doubleCoins = Screen<DoubleCoinsPromoPopup>(ui, "DoubleCoinsPromo", 24);
		Text(doubleCoins, "DoubleCoinsPromo/Title", "Store_DoubleCoins");
		Button(doubleCoins, "DoubleCoinsPromo/Close", doubleCoins, "HideMenu", "Close");

		CanAffordPopup afford = Screen<CanAffordPopup>(ui, "CanAffordPopup", 24);
		Set(afford, "m_CurrencyPriority", new[] { CanAffordPopup.CostPriorityType.Coins, CanAffordPopup.CostPriorityType.Gems, CanAffordPopup.CostPriorityType.Tokens });
		var shown = new CanAffordPopup.CharacterInfo[4];
		for (int i = 0; i < shown.Length; i++)
		{
			shown[i] = new CanAffordPopup.CharacterInfo();
			Set(shown[i], "m_Character", (eAvatar)i);
			Set(shown[i], "displayData", new CharacterManager.WindowDisplayData());
		}
		Set(afford, "m_DisplayData", shown);
		Set(afford, "m_PriceLabel", Price(afford.transform.Find("CanAffordPopup"), "Buy/Price"));
		Button(afford, "CanAffordPopup/Buy", afford, "BuyButtonPressed", null);
		Button(afford, "CanAffordPopup/Close", afford, "HideMenu", "Close");
		Screen<HUDEndlessPage>(ui, "HUDInternal", 8);
		Screen<SaveMeScreen>(ui, "SaveMeInternal", 15);
	}

	// A label showing the text of that key
	private static UILabel Text(Component parent, string path, string key)
	{
		UILabel label = Widget<UILabel>(parent, path);
		s_Texts.Add(new KeyValuePair<UILabel, string>(label, key));
		return label;
	}

	private static UILabel Text(GameObject parent, string path, string key) { return Text(parent.transform, path, key); }

	// A button calling that method of the target, with its caption (a key of the string table) when it has one
	private static UIButton Button(Component parent, string path, MonoBehaviour target, string method, string caption)
	{
		UIButton button = Widget<UIButton>(parent, path);
		button.gameObject.AddComponent<BoxCollider2D>();
		if (target != null)
		{
			button.onClick.Add(new EventDelegate(target, method));
		}
		if (caption != null)
		{
			Text(button, "Label", caption);
		}
		return button;
	}

	private static UIButton Button(GameObject parent, string path, MonoBehaviour target, string method, string caption) { return Button(parent.transform, path, target, method, caption); }

	// The texts of the labels built, from the string table now loaded
	private static void FillTexts()
	{
		foreach (KeyValuePair<UILabel, string> text in s_Texts)
		{
			text.Key.text = LocalisationManager.Instance.GetLocalisation(text.Value);
		}
		s_Texts.Clear();
	}
}
