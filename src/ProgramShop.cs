using System.Collections.Generic;
using UnityEngine;

// The start, continued: the shop, the mini shop, the character screen, the offers and the mystery boxes, and the
// main-menu buttons that open them.
public static partial class Program
{
	private static void BuildShop(GameObject ui, Transform prefabs)
	{
		// Passing true finds the menu even while it is inactive. Everything below that uses menu
		// assumes it exists.
		MainMenuScreen menu = ui.GetComponentInChildren<MainMenuScreen>(true);
		ShopPage shop = Screen<ShopPage>(ui, "Shop", 14);
		Button(shop, "Shop/Close", shop, "HideMenu", "Close");
		UIScrollView wheel = Widget<UIScrollView>(Widget<UIPanel>(shop, "Shop Menu"), "Scroll View");
		wheel.movement = UIScrollView.Movement.Horizontal;
		shop.m_RadialGrid = Widget<FFGridWrap>(wheel, "Grid");
		foreach (string tab in new[] { "Boosts", "Shop", "IAPPacks" })
		{
			// The tab buttons call nothing themselves. UICenterOnClick only centres the tapped tab
			// in the horizontal wheel, and each caption key is "Shop_" plus the tab, e.g.
			// "Shop_Boosts".
			Button(shop.m_RadialGrid, tab + "Button", null, null, "Shop_" + tab).gameObject.AddComponent<UICenterOnClick>();
			// Each badge takes the button's own name, e.g. "BoostsButton".
			Badge(shop.m_RadialGrid.transform.Find(tab + "Button"), tab + "Button");
		}
		shop.m_Window = Widget<FFWindow>(Widget<UIPanel>(shop, "Shop Window"), "Window");
		shop.m_Window.m_Width = shop.m_Window.m_Height = 600;
		// Both panels are built hidden, after their children are wired, so the shop opens with
		// neither the tab wheel nor the window showing.
		wheel.transform.parent.gameObject.SetActive(false);
		shop.m_Window.transform.parent.gameObject.SetActive(false);
		StoreGrid(shop, shop.m_Window.transform, prefabs);
		shop.m_IAPPackPrefab = Pack(prefabs);
		Button(menu.m_MainContent, "ManagedButton Shop", shop, "ShowMenu", "Shop");
		Badge(menu.m_MainContent.transform.Find("ManagedButton Shop"), "Store");

		MiniShopPopup mini = Screen<MiniShopPopup>(ui, "MiniShop", 26);
		Text(mini, "MiniShop/Title", "Shop_Shop");
		Button(mini, "MiniShop/Close", mini, "HideMenu", "Close");
		StoreGrid(mini, mini.transform.Find("MiniShop"), prefabs);
		Button(menu.transform.Find("MainMenu/TopRightBar/Coins"), "Add", menu.GetComponentInChildren<CoinsContainer>(true), "AddCoinsCallback", null);

		BuildCharacterScreen(ui, prefabs, menu);
		BuildOffers(ui, prefabs, menu);

		// The mission pool for packs holds a single mission, collecting 500 coins.
		var packs = new List<Mission> { new Mission { m_Name = "RunnerPackMission", m_Description = "Mission_CollectCoins", m_ObjectiveType = Mission.EObjectiveType.k_collectCoins, m_Target = 500 } };
		Set(Object.FindObjectOfType<MissionManager>(), "m_IAPPackPool", packs);
	}

	// A shop's grid of store tiles in a vertical scroll view, its tile made from the prefab
	private static void StoreGrid<T>(ShopBaseSingleton<T> shop, Transform parent, Transform prefabs) where T : class
	{
		UIScrollView scroll = Widget<UIScrollView>(parent, "Scroll View");
		scroll.movement = UIScrollView.Movement.Vertical;
		// The spring and the centring below are added switched off, so the store grid scrolls
		// freely until something enables them.
		scroll.gameObject.AddComponent<SpringPanel>().enabled = false;
		shop.m_storeGrid = Widget<UIGrid>(scroll, "Grid");
		shop.m_storeGrid.gameObject.AddComponent<UICenterOnChild>().enabled = false;
		// The shop and the mini shop share one tile prefab. The first StoreGrid call builds
		// "StoreTile" under the prefabs, and later calls find it there. This relies on BuildShop
		// wiring the shop before the mini shop.
		shop.m_TilePrefab = prefabs.Find("StoreTile") != null ? prefabs.Find("StoreTile").gameObject : Tile(prefabs, "StoreTile").gameObject;
	}

	// A store tile: a top that opens its details; a boost or upgrade with its count or level, details and buy button,
	// or a pack with its name and price on its buy button
	private static StoreItemTile Tile(Transform parent, string name)
	{
		StoreItemTile tile = Widget<StoreItemTile>(parent, name);
		Button(tile, "TopContent", tile, "Toggle", null);
		ExpandableLayout boost = tile.m_Expandable = Widget<ExpandableLayout>(tile, "Boost");
		foreach (string[] field in new[] { new[] { "m_NameLabel", "Name" }, new[] { "m_ShortDescription", "Short" }, new[] { "m_LongDescription", "Details" }, new[] { "m_IconCountLabel", "Count" } })
		{
			Set(boost, field[0], Widget<UILabel>(boost, field[1]));
		}
		Set(boost, "m_UpgradeBar", Widget<UIWidget>(boost, "Level").gameObject);
		// Five level segments, Segment0 to Segment4, so an upgrade bar shows at most five steps.
		GameObject[] segments = new GameObject[5];
		for (int i = 0; i < segments.Length; i++)
		{
			segments[i] = Widget<UISprite>(boost, "Level/Segment" + i).gameObject;
		}
		Set(boost, "m_UpgradeSegments", segments);
		tile.m_BuyButton = Button(boost, "Buy", null, null, "Buy");
		Set(boost, "m_PrimaryButton", tile.m_BuyButton.gameObject);
		Set(boost, "m_PrimaryButtonLabel", tile.m_BuyButton.transform.Find("Label").GetComponent<UILabel>());
		Set(boost, "m_Cost", Price(tile.m_BuyButton.transform, "Price"));
		tile.m_Details = boost.transform.Find("Details").gameObject;
		NonExpandableLayout pack = tile.m_NonExpandable = Widget<NonExpandableLayout>(tile, "Pack");
		Set(pack, "m_TitleLabel", Widget<UILabel>(pack, "Titled/Name"));
		Set(pack, "m_TitledDescriptionLabel", Widget<UILabel>(pack, "Titled/Text"));
		Set(pack, "m_TitledGroup", pack.transform.Find("Titled").gameObject);
		Set(pack, "m_DescriptionLabel", Widget<UILabel>(pack, "Untitled/Text"));
		foreach (string group in new[] { "Untitled", "TwoButtons", "SingleIAP", "SingleEarn" })
		{
			// Only "Untitled" gets the "Group" suffix, giving m_UntitledGroup, m_TwoButtons,
			// m_SingleIAP and m_SingleEarn.
			Set(pack, "m_" + group + (group == "Untitled" ? "Group" : string.Empty), Widget<Transform>(pack, group).gameObject);
		}
		UIButton buy = Button(pack, "Buy", null, null, null);
		Set(pack, "m_SingleButton", buy.gameObject);
		Set(pack, "m_PriceRewardLabel", Price(buy.transform, "Price"));
		return tile;
	}

	// The tile of a pack that a mission unlocks: its name, the mission and its progress, a padlock until the mission is
	// complete, then the buy button with the price; the rewards it holds
	private static GameObject Pack(Transform prefabs)
	{
		IAPPackItemTile pack = Widget<IAPPackItemTile>(prefabs, "PackTile");
		Button(pack, "Top", pack, "Toggle", null);
		Set(pack, "m_ProductName", Widget<UILabel>(pack, "Name"));
		Set(pack, "m_objective", Widget<UILabel>(pack, "Objective"));
		ClippedProgressBar progress = Widget<ClippedProgressBar>(pack, "Progress");
		progress.foregroundWidget = Widget<UISprite>(progress, "Foreground");
		Set(pack, "m_progress", progress);
		UIButton buy = Button(pack, "Bottom/Buy", pack, "BuyButtonPressed", null);
		// This price label sits on the buy button but is not kept in any field of the pack.
		Price(buy.transform, "Price");
		Set(pack, "m_BuyButton", buy);
		Set(pack, "m_bottomPanel", pack.transform.Find("Bottom").gameObject);
		// The buy button is the only control disabled while the pack is closed.
		Set(pack, "m_DisableIfClosed", new[] { buy });
		Set(pack, "m_rewardGrid", Widget<UIGrid>(pack, "Rewards"));
		Transform reward = Widget<UISprite>(prefabs, "PackReward").transform;
		Widget<UILabel>(reward, "Label");
		Set(pack, "m_rewardPrefab", reward.gameObject);
		Set(pack, "m_expandBadge", Badge(pack.transform.Find("Top"), null));
		Set(pack, "m_purchaseBadge", Badge(buy.transform, null));
		Set(pack, "m_OnToggle", new List<EventDelegate>());
		return pack.gameObject;
	}

	// The character screen: its header, and beside it the panels it shows: three wheels of the character's items (boards along the bottom, gear on the right, headgear
	// at the top), each with the button that opens its info window (name, price or upgrade, buy button, the powers of
	// the upgrades); the "+" to the mini shop. The carpet behind the character, which the board window speeds up.
	private static void BuildCharacterScreen(GameObject ui, Transform prefabs, MainMenuScreen menu)
	{
		Character character = Screen<Character>(ui, "CharacterHeader", 6);
		Text(character, "CharacterHeader/Title", "Character_Title");
		// The buttons screen hangs off the UI root rather than the character screen, and starts
		// hidden.
		character.m_ButtonsScreen = Widget<UIPanel>(ui.transform, "MenuButtons");
		character.m_ButtonsScreen.gameObject.SetActive(false);
		Button(character.m_ButtonsScreen, "ManagedButton Back", character, "HideMenu", "Close");
		Button(character.m_ButtonsScreen, "ManagedButton MiniStore", character, "ShowMiniStore", null);
		// The left panel is created only to be hidden.
		Widget<UIPanel>(ui.transform, "CharacterScreenLeft").gameObject.SetActive(false);
		string[][] wheels = { new[] { "CharacterScreenBottom", "BottomExpand", "NavButton_Bottom", "Skateboard" }, new[] { "CharacterScreenRight", "RightExpand", "NavButton_Right", "Gear" },
			new[] { "CharacterScreenTop", "ManagedButton AccessoryInfoOpen", "NavButton_Top", "Headgear" } };
		character.m_ItemGrids = new Transform[3];
		character.m_ItemPenels = new GameObject[3];
		character.m_SubCameraPosition = new Transform[3];
		TweenPosition[] navigation = new TweenPosition[3];
		for (int i = 0; i < 3; i++)
		{
			UIPanel panel = Widget<UIPanel>(character.transform, wheels[i][0]);
			// Only the right panel nests its slide under "Anchor", and only it scrolls vertically.
			Transform slide = Widget<TweenPosition>(panel, i == 1 ? "Anchor/Slide" : "Slide").transform;
			UIScrollView scroll = Widget<UIScrollView>(slide, "Scroll View");
			scroll.movement = i == 1 ? UIScrollView.Movement.Vertical : UIScrollView.Movement.Horizontal;
			character.m_ItemGrids[i] = Widget<FFGridWrap>(scroll, "Grid").transform;
			// Unlike the store grid, the item wheels centre on a child from the start.
			character.m_ItemGrids[i].gameObject.AddComponent<UICenterOnChild>();
			navigation[i] = Button(panel, wheels[i][1], character, wheels[i][2], "Character_" + wheels[i][3]).gameObject.AddComponent<TweenPosition>();
			Badge(navigation[i].transform, wheels[i][1]);
			panel.gameObject.SetActive(false);
			character.m_SubCameraPosition[i] = Widget<Transform>(character, "Camera " + i);
			// One item prefab is built per wheel, "CharacterItem 0" to "CharacterItem 2". Its
			// locked, event and discount marks start hidden.
			UITexture item = Widget<UITexture>(prefabs, "CharacterItem " + i);
			item.gameObject.AddComponent<UICenterOnClick>();
			item.gameObject.AddComponent<BadgeComponent>();
			foreach (string mark in new[] { "Sprite Locked", "Sprite DailyEvent" })
			{
				Widget<UISprite>(item, mark).gameObject.SetActive(false);
			}
			Widget<UILabel>(item, "Label Discount").gameObject.SetActive(false);
			character.m_ItemPenels[i] = item.gameObject;
		}
		character.m_ButtonTweenBottom = navigation[0];
		character.m_ButtonTweenRight = navigation[1];
		character.m_ButtonTweenTop = navigation[2];
		character.m_StickerColorList = new[] { Color.white, Color.green, Color.yellow };
		// Gear gets upgrade points 0 to 2, and headgear gets only point 1 (lFirst 1, lEnd 2).
		character.m_Gear_ToolTip = InfoWindow(character, "Outfit InfoWindow", "ManagedLabel GearName", "ManagedButton GearBuyUpgrade", "ManagedLabel GearTooltip", 0, 3);
		character.m_Headgear_ToolTip = InfoWindow(character, "Accessory InfoWindow", "ManagedLabel HeadGearName", "ManagedButton HeadGearBuyUpgrade", "ManagedLabel HeadGearTooltip", 1, 2);
		// The skateboard window has no tooltip, so its points call SkateboardPreviewCallback. The
		// null it returns is not stored.
		InfoWindow(character, "Skateboard InfoWindow", "ManagedLable SkateboardName", "ManagedButton SkateboardBuyUpgrade", null, 0, 3);
		Button(menu.m_MainContent, "Celebrity", character, "ShowMenu", "Character_Title");
		Badge(menu.m_MainContent.transform.Find("Celebrity"), "Celebrity");

		// FindObjectOfType returns only active objects, and null when there is none. The manager
		// must already be in the scene.
		OutfitPowerManager powers = Object.FindObjectOfType<OutfitPowerManager>();
		powers.m_OutfitPowers.Add(new OutfitPowerManager.OutfitPower { m_ItemName = "RonCharacter_Agent_Legs", m_PowerType = eOutfitPower.PointsDuckJump, m_Value = 5 });
		powers.m_OutfitPowers.Add(new OutfitPowerManager.OutfitPower { m_ItemName = "RonCharacter_Normal_Headgear_Upgrade1", m_PowerType = eOutfitPower.MagnetTimer, m_Value = 10 });
		eSkateboardPower[] boards = { eSkateboardPower.TrailEffect, eSkateboardPower.Magnet, eSkateboardPower.SpeedBoost };
		for (int i = 0; i < boards.Length; i++)
		{
			// This gives Upgrade0 a trail effect worth 10, Upgrade1 a magnet worth 20 and Upgrade2
			// a speed boost worth 30.
			powers.m_SkateboardPowers.Add(new OutfitPowerManager.SkateboardPower { m_ItemName = "JalraniaCharacter_Skateboard00_Upgrade" + i, m_PowerType = boards[i], m_Value = 10 * (i + 1) });
		}
		IntroModelController intro = Widget<IntroModelController>(ui.transform, "IntroModel");
		Widget<MeshRenderer>(intro, "Carpet").material = new Material();
		Set(intro, "_UVAnimator", intro.transform.Find("Carpet").gameObject.AddComponent<AnimateUVs>());
		GameController.Instance.introController = intro;
	}

	// An info window of the character screen: the item's name, its buy button (price, free, trial, collect or tokens),
	// the upgrade points lFirst..lEnd-1 with their powers, and the tooltip of a power
	private static TweenPosition InfoWindow(Character character, string panel, string name, string buy, string tooltip, int lFirst, int lEnd)
	{
		UIPanel info = Widget<UIPanel>(character.transform.parent, panel);
		FFWindow window = Widget<FFWindow>(info, "Window");
		window.m_Width = window.m_Height = 300;
		window.m_Animate = true;
		Widget<UILabel>(window, name);
		Transform buttons = Widget<UIWidget>(window, "Buy").transform;
		UIButton button = Button(buttons, buy, null, null, null);
		Badge(button.transform, "Purchase");
		Widget<UILabel>(button, "BuyUpgradeLabel");
		// Both spellings, "LabelFree" and "Label Free", get the "Free" text, so either name is
		// found.
		string[][] prices = { new[] { "Label Collect", "Collect" }, new[] { "Label Trial", "Trial" }, new[] { "LabelFree", "Free" }, new[] { "Label Free", "Free" } };
		foreach (string[] price in prices)
		{
			Text(button, "PriceInfo/" + price[0], price[1]);
		}
		Widget<UILabel>(button, "PriceInfo/Label Cost");
		Widget<UILabel>(button, "PriceInfo/Label DiscountCost");
		Widget<UISprite>(button, "PriceInfo/Sprite Icon");
		Text(buttons, "FullyUpgraded", "FullyUpgraded");
		Text(buttons, "NoUpgrades", "NoUpgrades");
		Widget<UILabel>(buttons, "Tokens/Label Tokens");
		Widget<UISprite>(buttons, "Tokens/Sprite Icon");
		for (int i = lFirst; i < lEnd; i++)
		{
			// The presence of a tooltip decides the callback: a power description when there is
			// one, otherwise the skateboard preview.
			UIButton point = Button(window, "Upgrades/UpgradesWidget/Upgrade_" + i, character, tooltip != null ? "DisplayUpgradeDescription" : "SkateboardPreviewCallback", null);
			foreach (string sprite in new[] { "UpgradePoint_GreenFill", "UpgradePoint_Timer", "UpgradePoint_SpritePower" })
			{
				Widget<UISprite>(point, sprite);
			}
			Widget<UILabel>(point, "UpgradePoint_AmountLabel");
			Badge(point.transform, point.name);
		}
		// With no tooltip, no tip is built and null is returned.
		TweenPosition tip = tooltip == null ? null : Widget<TweenPosition>(window, "Tooltip/Tip");
		if (tip != null)
		{
			Widget<UILabel>(tip, tooltip);
		}
		info.gameObject.SetActive(false);
		return tip;
	}

	// The offers: double coins, the skateboard popups (one board for coins, the day-1 video, the pack in a run), the
	// celebrity scoop's prize, the flash sale's prices, the mystery boxes and their prizes, and
	// save-me with gems
	private static void BuildOffers(GameObject ui, Transform prefabs, MainMenuScreen menu)
	{
		DoubleCoinsPromoPopup promo = ui.GetComponentInChildren<DoubleCoinsPromoPopup>(true);
		promo.m_TimerLabel = Widget<UILabel>(promo, "DoubleCoinsPromo/Timer");
		Button(promo, "DoubleCoinsPromo/Offer", promo, "OpenOffer", "Offer");
		DoubleCoinPopup doubleCoins = Popup<DoubleCoinPopup>(ui, "DoubleCoinsPopup", "Store_DoubleCoins", "PurchaseProduct");
		doubleCoins.priceTag = Widget<UILabel>(doubleCoins, "DoubleCoinsPopup/Buy/Price");

		SkateboardPopup board = Popup<SkateboardPopup>(ui, "SkateboardPopup", "Store_Skateboard_1", "PurchaseProduct");
		board.quantityRemain = Widget<UILabel>(board, "SkateboardPopup/Quantity");
		board.priceTag = Widget<UILabel>(board, "SkateboardPopup/Buy/Price");
		board.priceIcon = Widget<UISprite>(board, "SkateboardPopup/Buy/Icon");
		Button(menu.transform.Find("MainMenu/TopRightBar/Boards"), "Add", board, "ShowMenu", null);
		SkateboardDay1Offer day1 = Popup<SkateboardDay1Offer>(ui, "SkateboardDay1Reward", "Day1IncentiveNotification", "WatchVideo", "Watch");
		day1.quantity = Widget<UILabel>(day1, "SkateboardDay1Reward/Quantity");
		SkateboardUpsellPopup upsell = Popup<SkateboardUpsellPopup>(ui, "SkateboardUpsell", "Store_SkateboardPack", "PurchaseProduct");
		Set(upsell, "m_PriceLabel", Widget<UILabel>(upsell, "SkateboardUpsell/Buy/Price"));
		upsell.m_QuantityLabel = Widget<UILabel>(upsell, "SkateboardUpsell/Quantity");

		// A null title skips the title label, leaving only the buy and close buttons.
		CelebrityScoopUpsellPopup scoop = Popup<CelebrityScoopUpsellPopup>(ui, "ScoopUpsellInner", null, "PurchaseProduct");
		scoop.m_TitleLabel = Widget<UILabel>(scoop, "ScoopUpsellInner/Title");
		scoop.m_OfferLabel = Widget<UILabel>(scoop, "ScoopUpsellInner/Offer");
		scoop.m_PowerupLabel = Widget<UILabel>(scoop, "ScoopUpsellInner/Power");
		scoop.m_overallProgressBar = Widget<ClippedProgressBar>(scoop, "ScoopUpsellInner/Progress");
		scoop.m_overallProgressBar.foregroundWidget = Widget<UISprite>(scoop.m_overallProgressBar, "Foreground");
		scoop.m_overallProgressText = Widget<UILabel>(scoop, "ScoopUpsellInner/Progress/Tokens");
		scoop.m_timeRemain = Widget<UILabel>(scoop, "ScoopUpsellInner/TimeLeft");
		scoop.m_BuyLabel = Widget<UILabel>(scoop, "ScoopUpsellInner/Buy/Label");
		scoop.m_price = Price(scoop.transform.Find("ScoopUpsellInner/Buy"), "Price");
		Set(scoop, "m_DisplayData", new CharacterManager.WindowDisplayData());
		WeeklyHuntManager hunt = Object.FindObjectOfType<WeeklyHuntManager>();
		hunt.m_GrandPrize = new ScoopPrizeData { ItemName = "AgentOutfitPack", ProductCategory = "BoostIAP", IsOutfit = true };
		Set(hunt.m_GrandPrize, "m_AvailableLocalization", LocalisationEnum.WeeklyHuntCollectPrompt);
		Set(hunt.m_GrandPrize, "m_UnlockedLocalization", LocalisationEnum.WeeklyHuntComplete);

		FlashSalePopup flash = ui.GetComponentInChildren<FlashSalePopup>(true);
		// The old price sits directly under "FlashSale", while the new price sits on the buy
		// button.
		flash.m_OldPrice = Price(flash.transform.Find("FlashSale"), "OldPrice");
		flash.m_Price = Price(Button(flash, "FlashSale/Buy", flash, "BuyPressed", null).transform, "Price");

		MysteryBoxRewardsPage boxes = Screen<MysteryBoxRewardsPage>(ui, "MysteryBoxInternal", 27);
		Transform page = Widget<UIPanel>(boxes.transform.Find("MysteryBoxInternal"), "MysteryBox").transform;
		string[][] buttons = { new[] { "m_CollectButton", "MysteryBoxCollect", "Collect" }, new[] { "m_ContinueButton", "MysteryBoxTapToContinue", "Continue" }, new[] { "m_PrizesButton", "OpenPrizePanel", "MysteryBox_Prizes" } };
		foreach (string[] button in buttons)
		{
			// The button's name doubles as the name of the method it calls on the page, e.g.
			// "MysteryBoxCollect".
			Set(boxes, button[0], Button(page, button[1], boxes, button[1], button[2]).gameObject);
		}
		Set(boxes, "m_RewardLabel", Widget<UILabel>(page, "Reward"));
		boxes.tokenProgress = Widget<UIProgressBar>(page, "Tokens");
		boxes.tokenProgressText = Widget<UILabel>(boxes.tokenProgress, "Count");
		boxes.tokenProgressSprite = Widget<UITexture>(boxes.tokenProgress, "Next");
		// Scale rises linearly from 0 to 1 over one unit of time.
		boxes.mysteryBoxScaleAnimation = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		// The cutscene box must exist on MiderelController. Its three models and open effect are
		// added and then hidden.
		Transform box = MiderelController.Instance.m_CutsceneMysteryBox.transform;
		foreach (string model in new[] { "Mystery_Box", "Mystery_Box_Green", "Mystery_Box_Gold" })
		{
			Widget<Transform>(box, model);
		}
		Widget<ParticleSystem>(box, "OpenEffect");
		box.gameObject.SetActive(false);

		// A null action leaves this popup with just its title and close button.
		MysteryBoxPrizePopup prizes = Popup<MysteryBoxPrizePopup>(ui, "MysteryBoxPrize", "MysteryBox_Prizes", null);
		prizes.m_Grid = Widget<UIGrid>(prizes, "MysteryBoxPrize/Categories");
		prizes.m_PanelPrefab = Widget<MysteryBoxPanel>(prefabs, "PrizeCategory");
		prizes.m_PanelPrefab.categoryName = Widget<UILabel>(prizes.m_PanelPrefab, "Name");
		prizes.m_PanelPrefab.commonGrid = Widget<UIGrid>(prizes.m_PanelPrefab, "Prizes");
		prizes.m_PanelPrefab.categoryItemPrefab = Widget<UILabel>(prefabs, "PrizeName").gameObject;
		// Only Common (0.2) and Special (0.1) set a minimum probability. Rare leaves it unset.
		prizes.m_Categories = new[]
		{
			new MysteryBoxPrizeDistribution.Rarities { m_Id = "MysteryBox_Common", m_CategoryColour = Color.white, m_MinProbability = 0.2f },
			new MysteryBoxPrizeDistribution.Rarities { m_Id = "MysteryBox_Special", m_CategoryColour = Color.green, m_MinProbability = 0.1f },
			new MysteryBoxPrizeDistribution.Rarities { m_Id = "MysteryBox_Rare", m_CategoryColour = Color.yellow },
		};

		SaveMeGemsPopup saveMe = Popup<SaveMeGemsPopup>(ui, "SaveMeGems", "SaveMe_Gems", "GetGems", "GetGems");
		saveMe.m_CostLabel = Widget<UILabel>(saveMe, "SaveMeGems/Cost");
		// Assigning a new list replaces whatever Popup wired to Close, so closing this popup calls
		// only Cancel.
		saveMe.transform.Find("SaveMeGems/Close").GetComponent<UIButton>().onClick = new List<EventDelegate> { new EventDelegate(saveMe, "Cancel") };
		MeetCharacterPopup meet = ui.GetComponentInChildren<MeetCharacterPopup>(true);
		meet.m_NameLabel = Widget<UILabel>(meet, "MeetCharacter/Name");
		Button(meet, "MeetCharacter/PlayAs", meet, "PlayAs", "Play");
		ui.AddComponent<UIAdvert>();
	}

	// A popup over the menus: its title, its action button and a close button
	private static T Popup<T>(GameObject ui, string panel, string title, string action, string caption = "Buy") where T : UIScreen
	{
		T popup = Screen<T>(ui, panel, 25);
		if (title != null)
		{
			Text(popup, panel + "/Title", title);
		}
		if (action != null)
		{
			// A PurchaseProduct action always uses a button named "Buy". Any other action's button
			// is named after the action, e.g. "WatchVideo".
			Button(popup, panel + "/" + (action == "PurchaseProduct" ? "Buy" : action), popup, action, caption);
		}
		Button(popup, panel + "/Close", popup, "HideMenu", "Close");
		return popup;
	}
}
