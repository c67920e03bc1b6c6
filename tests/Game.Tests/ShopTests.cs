using System;
using System.IO;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

// The shop, the character screen, the currencies and the offers, driven from the main menu as a player would, then
// the purchase rules they rest on.
public class ShopTests : SceneTest
{
	private static void Do(params string[] commands)
	{
		foreach (string command in commands)
		{
			EngineLoop.Execute(command);
			// A short wait after each command lets the UI react.
			Wait(0.1f);
		}
	}

	private static int Setting(string key)
	{
		int value;
		User.Instance.GetSetting(key, out value);
		return value;
	}

	// ... who has also done the purchase tutorial.
	private new static void Boot(params object[] settings)
	{
		// Value 2 marks the purchase tutorial as done.
		User.Instance.SetSetting("UITutorialValue", 2);
		SceneTest.Boot(settings);
	}

	[Fact]
	public void TheShopSwitchesTabsAndSellsBoostsAndUpgradesForCoinsOrGems()
	{
		Boot("Currency_Coins", 9000, "Currency_Gems", 30);
		Do("click ManagedButton Shop", "wait 1");
		Assert.Contains("Tile_600/Boost/Count: x0", Shown());
		Do("click Tile_600/Boost/Buy", "click Tile_606/Boost/Buy", "click Tile_604/Boost/Buy");
		// Magnet level 1 costs 2000 coins, since 100 held is 1900 short in the next test. The
		// other two tiles cost 500 coins and 8 gems between them.
		Assert.Equal(6500, Setting("Currency_Coins"));
		Assert.Equal(22, Setting("Currency_Gems"));
		Assert.Equal(1, Setting("Upgrade_Magnet"));
		string shown = Shown();
		Assert.Contains("Tile_600/Boost/Count: x1", shown);
		Assert.Contains("Tile_604/Boost/Count: x5", shown);
		Assert.Contains("Tile_606/Boost/Count: Level 1/2", shown);
		Assert.Contains("Tile_606/Boost/Buy/Price/Label: 4000", shown);
		Do("click Tile_606/Boost/Buy");
		Assert.Equal(2, Setting("Upgrade_Magnet"));
		Assert.Contains("Tile_606/Boost/Count: Level 2/2", Shown());
		// At level 2 of 2 there is no Buy button left.
		Assert.DoesNotContain("Tile_606/Boost/Buy", Shown());
		// ShopButton switches to the currency packs, and the boost tiles are then gone.
		Do("click ShopButton", "wait 1");
		Assert.Contains("Tile_902/Pack/Titled/Name: 5000 coins", Shown());
		Assert.DoesNotContain("Tile_600", Shown());
	}

	[Fact]
	public void TooFewCoinsOpenNeedMoreWhosePackPaysThenTheFirstPurchaseGoesThrough()
	{
		Boot("Currency_Coins", 100, "Currency_Gems", 20);
		Do("click ManagedButton Shop", "wait 1", "click Tile_606/Boost/Buy");
		string shown = Shown();
		// 2000 - 100 = 1900.
		Assert.Contains("NeedMorePopup/Text: You need 1900 more coins.", shown);
		Assert.Contains("NeedMorePopup/Offer/Pack/Titled/Name: 5000 coins", shown);
		Assert.Equal(0, Setting("Upgrade_Magnet"));
		Do("click NeedMorePopup/Offer/Pack/Buy");
		Assert.False(NeedMorePopup.Instance.IsScreenActive);
		Assert.Equal(10, Setting("Currency_Gems"));
		// The pack costs 10 gems and gives 5000 coins, and then the upgrade is bought: 100 + 5000
		// - 2000 = 3100.
		Assert.Equal(3100, Setting("Currency_Coins"));
		Assert.Equal(1, Setting("Upgrade_Magnet"));
	}

	[Fact]
	public void NeedMoreWithTooFewGemsForItsPackOffersTheGemPackAndWaitsForItsOwnTap()
	{
		Boot("Currency_Coins", 100, "Currency_Gems", 5);
		Do("click ManagedButton Shop", "wait 1", "click Tile_606/Boost/Buy");
		// The gem pack is bought with real money. Only this one purchase will be paid.
		Unibiller.PayNextPurchase();
		Do("click NeedMorePopup/Offer/Pack/Buy");
		Assert.Contains("NeedMorePopup/Offer/Pack/Titled/Name: 20 gems", Shown());
		// The first tap only swaps in the gem pack, because 5 gems cannot pay the 10 for the coin
		// pack.
		Assert.Equal(5, Setting("Currency_Gems"));
		Do("click NeedMorePopup/Offer/Pack/Buy");
		Assert.Equal(15, Setting("Currency_Gems"));
		// 5 + 20 - 10 = 15 gems and 100 + 5000 = 5100 coins. The upgrade is not bought, otherwise
		// coins would be 3100.
		Assert.Equal(5100, Setting("Currency_Coins"));
	}

	[Fact]
	public void TheCharacterScreenBrowsesEquipsAndSellsGearHeadgearAndBoards()
	{
		Boot("Currency_Coins", 5000, "Currency_Gems", 45);
		Do("click Celebrity", "wait 1");
		Assert.Contains("Skateboard InfoWindow/Window/ManagedLable SkateboardName: Classic board", Shown());
		Do("click Skateboard_406");
		Assert.Contains("ManagedButton SkateboardBuyUpgrade/PriceInfo/Label Cost: 3000", Shown());
		Do("click ManagedButton SkateboardBuyUpgrade");
		// The board costs 3000, so 5000 goes to 2000.
		Assert.Equal(2000, Setting("Currency_Coins"));
		Assert.True(User.Instance.CheckPurchase(406));
		Do("click RightExpand", "wait 1", "click Gear_201");
		Assert.Contains("Outfit InfoWindow/Window/ManagedLabel GearName: Agent outfit", Shown());
		Assert.Contains("ManagedButton GearBuyUpgrade/PriceInfo/Label Cost: 30", Shown());
		// The outfit shown is still the normal one until it is bought.
		Assert.Equal("RonCharacter_Normal", Text("Outfit_Jalrania_Gear"));
		Do("click ManagedButton GearBuyUpgrade");
		Assert.Equal(15, Setting("Currency_Gems"));
		Assert.Contains("ManagedButton GearBuyUpgrade/BuyUpgradeLabel: Upgrade", Shown());
		Do("click ManagedButton AccessoryInfoOpen", "wait 1", "click Headgear_304", "click ManagedButton HeadGearBuyUpgrade");
		// Headgear 304 costs 12 gems, taking 15 down to 3.
		Assert.Equal(3, Setting("Currency_Gems"));
		Do("click Headgear_300");
		Assert.Contains("ManagedButton HeadGearBuyUpgrade/PriceInfo/LabelFree: Free", Shown());
		Do("click ManagedButton HeadGearBuyUpgrade", "click RightExpand", "wait 1", "click Gear_200", "click ManagedButton GearBuyUpgrade");
		Assert.Equal("RonCharacter_Normal", Text("Outfit_Jalrania_Gear"));
		Do("click Gear_201");
		// Selecting an owned outfit is enough to wear it.
		Assert.Equal("RonCharacter_Agent", Text("Outfit_Jalrania_Gear"));
		Assert.Equal("RonCharacter_Normal_Headgear", Text("Outfit_Jalrania_Headgear"));
		Assert.Equal("JalraniaCharacter_Skateboard01", Text("Outfit_Jalrania_Skateboard"));
		Do("key Escape", "wait 1");
		Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
	}

	[Fact]
	public void TheCanAffordPopupOffersAnOutfitThePlayerCanNowPayForAndBuysIt()
	{
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		User.Instance.SetSetting("Currency_Gems", 35);
		Wait(1.5f);
		// Boot is not used, because its Escapes would close this popup. Frames pass on the main
		// menu until the popup shows, with up to 20 tries.
		for (int i = 0; i < 20 && UIScreen.TopScreen != CanAffordPopup.Instance; i++)
		{
			Do(UIScreen.TopScreen == MainMenuScreen.Instance ? "frames 1" : "key Escape");
		}
		Assert.Contains("CanAffordPopup/Buy/Price/Label: 30", Shown());
		Assert.Contains("Agent outfit", Shown());
		Do("click CanAffordPopup/Buy");
		// 35 - 30 = 5.
		Assert.Equal(5, Setting("Currency_Gems"));
		Assert.True(User.Instance.CheckPurchase(201));
		Assert.Equal("RonCharacter_Agent", Text("Outfit_Jalrania_Gear"));
		Assert.False(CanAffordPopup.Instance.IsScreenActive);
	}

	[Fact]
	public void EachRealMoneyOfferShowsItsPriceAndItsPurchaseEndsUnpaid()
	{
		Boot("Purchases", 102);
		string[][] offers =
		{
			new[] { "tap MainMenuScreen.OpenStarterPack", "StarterPackPromo/Buy/Price: ¥12.00", "click StarterPackPromo/Buy", "700" },
			new[] { "click LeftGrid/DoubleCoins", "DoubleCoinsPromo/Timer: 23:59", "click DoubleCoinsPromo/Offer", "701" },
			new[] { "frames 1", "DoubleCoinsPopup/Buy/Price: ¥18.00", "click DoubleCoinsPopup/Buy", "701" },
			new[] { "tap MainMenuScreen.OpenOutfitPromoWindow", "OutfitPromo/Buy/Price/Label: ¥25.00", "click OutfitPromo/Buy", "703" },
			new[] { "tap SkateboardUpsellPopup.ShowMenuWhenReady", "SkateboardUpsell/Buy/Price: ¥6.00", "click SkateboardUpsell/Buy", "800" },
			new[] { "tap CelebrityScoopUpsellPopup.ShowMenu", "ScoopUpsellInner/Buy/Price/Label: ¥25.00", "click ScoopUpsellInner/Buy", "703" },
			new[] { "click ManagedButton Shop", "Tile_900/Pack/Buy/Price/Label: ¥6.00", "click Tile_900/Pack/Buy", "900" },
		};
		int failed = 0;
		// Counts purchases that end without payment.
		StoreManager.Instance.PurchaseFailed += () => failed++;
		foreach (string[] offer in offers)
		{
			// The shop needs ShopButton to reach its packs; the other offers need only a frame.
			Do(offer[0], "wait 1", offer[0] == "click ManagedButton Shop" ? "click ShopButton" : "frames 1", "wait 1");
			Assert.Contains(offer[1], Shown());
			Do(offer[2]);
			// No payment was arranged, so nothing is owned after the click.
			Assert.False(User.Instance.CheckPurchase(int.Parse(offer[3])));
			// No waiting overlay is left behind after the failed purchase.
			Assert.DoesNotContain("Wait/Label", Shown());
		}
		// Seven rows but six failures: the DoubleCoinsPromo click opens the popup of the next row
		// instead of buying.
		Assert.Equal(6, failed);
	}

	[Fact]
	public void TheSkateboardPopupSellsOneBoardForCoinsAndTheDay1VideoGivesBoards()
	{
		Boot("Currency_Coins", 700, "Boost_Skateboard", 2);
		Do("click TopRightBar/Boards/Add");
		Assert.Contains("SkateboardPopup/Buy/Price: 500", Shown());
		Do("click SkateboardPopup/Buy");
		// 700 - 500 = 200.
		Assert.Equal(200, Setting("Currency_Coins"));
		Assert.Equal(3, Setting("Boost_Skateboard"));
		Assert.Contains("SkateboardPopup/Quantity: 3", Shown());
		Do("click SkateboardPopup/Buy");
		// 200 coins cannot pay 500, so the need-more popup opens.
		Assert.True(NeedMorePopup.Instance.IsScreenActive);
		Do("key Escape", "key Escape", "tap SkateboardDay1Offer.ShowMenu");
		Assert.Contains("SkateboardDay1Reward/Quantity: x3", Shown());
		Do("click SkateboardDay1Reward/WatchVideo");
		Assert.Equal(3, Setting("Boost_Skateboard"));
		Wait(1.5f);
		// The video's 3 boards arrive only after a delay: 3 + 3 = 6.
		Assert.Equal(6, Setting("Boost_Skateboard"));
		Assert.Contains("Message/Text: You won 3 skateboards!", Shown());
		Assert.False(SkateboardDay1Offer.Instance.IsScreenActive);
	}

	[Fact]
	public void AMysteryBoxBoughtOpensGivesItsPrizeAndContinues()
	{
		Boot("Currency_Coins", 3000);
		Do("click ManagedButton Shop", "wait 1", "click Tile_608/Boost/Buy", "click OpenPrizePanel");
		Assert.Contains("MysteryBox_Rare/Prizes/PrizeName(Clone): gems", Shown());
		Do("key Escape", "click Collect", "wait 1.5");
		// A box bought in the shop does not count as collected in a run.
		Assert.Equal(0, MiderelController.Instance.MysteryBoxesCollected);
		int coins = Setting("Currency_Coins"), gems = Setting("Currency_Gems"), boards = Setting("Boost_Skateboard");
		// The check holds whichever kind of prize came out.
		Assert.True(coins > 500 || gems > 0 || boards > 0 || Setting("Boost_ScoreBoost") + Setting("Boost_BoostStart") + Setting("Tokens_Jalrania") > 0);
		Assert.Contains("MysteryBox/Reward: You won", Shown());
		Do("click Continue");
		Assert.False(MysteryBoxRewardsPage.Instance.IsScreenActive);
		Assert.Same(ShopPage.Instance, UIScreen.TopScreen);
	}

	[Fact]
	public void AFlashSaleFromABulletinShowsItsPricesAndTimerOnTheMainMenu()
	{
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		User.Instance.SetSetting("Purchases", "102");
		Wait(1.5f);
		string shown = Shown();
		// With no Boot, the flash sale opens by itself on top of the main menu.
		Assert.Contains("screens: MainMenuScreen, FlashSalePopup", shown);
		Assert.Contains("FlashSale/OldPrice/Label: 120", shown);
		Assert.Contains("FlashSale/Buy/Price/Label: ¥12.00", shown);
		// The seconds digit is left off because it ticks during the test.
		Assert.Contains("LeftGrid/FlashSale/Timer: 23:59:5", shown);
		Do("click FlashSale/Close", "click FlashSale");
		Assert.True(FlashSalePopup.Instance.IsScreenActive);
	}

	[Fact]
	public void APushSaleIsTheSaleThatTheFlashSalePopupAndItsTileShowAndSell()
	{
		Boot("Purchases", "102");
		Do("tap BulletinManager.RequestBulletinsDebugDocument pushsale");
		Until(() => FlashSalePopup.Instance.IsScreenActive);
		string shown = Shown();
		Assert.Contains("FlashSale/Title: Double coins", shown);
		// A push sale lasts an hour.
		Assert.Contains("LeftGrid/FlashSale/Timer: 00:59:5", shown);
		Unibiller.PayNextPurchase();
		Do("click FlashSale/Buy");
		Assert.True(User.Instance.CheckPurchase(701));
	}

	[Fact]
	public void APushSaleGoesOnAfterARestart()
	{
		Boot();
		Do("tap BulletinManager.RequestBulletinsDebugDocument pushsale");
		Until(() => FlashSaleMgr.Instance.HasActiveSale());
		// A new start on the same data, which keeps the sale.
		Start();
		Boot();
		Assert.StartsWith("pushsale", FlashSaleMgr.Instance.activeSale.Identifier);
	}

	[Fact]
	public void ThePlusOnTheCoinsOpensTheMiniShopOfCurrencyPacks()
	{
		Boot("Currency_Coins", 10, "Currency_Gems", 10);
		Do("click TopRightBar/Coins/Add");
		Assert.Contains("MiniShop/Scroll View/Grid/Tile_902/Pack/Buy/Price/Label: 10", Shown());
		Do("click Tile_902/Pack/Buy");
		// 10 gems are paid for 10 + 5000 coins, and the mini shop stays open.
		Assert.Equal(5010, Setting("Currency_Coins"));
		Assert.Equal(0, Setting("Currency_Gems"));
		Assert.True(MiniShopPopup.Instance.IsScreenActive);
	}

	[Fact]
	public void AnIAPPackIsBoughtOnlyOnceItsMissionIsCompleteAndThenGivesItsRewards()
	{
		Boot("Currency_Coins", 0);
		Do("click ManagedButton Shop", "wait 1", "click IAPPacksButton", "wait 1");
		string shown = Shown();
		Assert.Contains("Pack_704/Objective: Collect 500 coins", shown);
		Assert.DoesNotContain("Pack_704/Bottom/Buy", shown);
		Do("click Shop/Close", "tap MainMenuScreen.Callback_StartGame");
		Until(() => GameController.Instance.state == GameController.State.Endless);
		// 300 coins in the run, 60% of the 500 goal. The progress survives the restart below.
		UI.Instance.AddCoins(300);
		UI.Instance.PauseMenuExitYesCallback();
		Wait(1f);
		Start();
		Boot();
		Do("click ManagedButton Shop", "wait 1", "click IAPPacksButton", "wait 1");
		Assert.Contains("Pack_704/Progress: 60%", Shown());
		Do("click Shop/Close", "tap MainMenuScreen.Callback_StartGame");
		Until(() => GameController.Instance.state == GameController.State.Endless);
		// Another 200 brings the total to 500 and unlocks the pack.
		UI.Instance.AddCoins(200);
		Until(() => Shown().Contains("Toast/Label: Unlocked: Runner pack"));
		UI.Instance.PauseMenuExitYesCallback();
		Wait(1f);
		Assert.Contains("ManagedButton Shop/Badge(Clone)", Shown());
		Do("click ManagedButton Shop", "wait 1", "click IAPPacksButton", "wait 1", "click Pack_704/Top");
		Assert.Contains("Pack_704/Bottom/Buy/Price/Label: ¥12.00", Shown());
		int coins = Setting("Currency_Coins");
		Unibiller.PayNextPurchase();
		Do("click Pack_704/Bottom/Buy", "frames 2");
		// The pack gives 20000 coins, 5 boards and 3 boost starts.
		Assert.Equal(coins + 20000, Setting("Currency_Coins"));
		Assert.Equal(5, Setting("Boost_Skateboard"));
		Assert.Equal(3, Setting("Boost_BoostStart"));
		Assert.DoesNotContain("Pack_704/Bottom", Shown());
	}

	[Fact]
	public void PricesArePaidInTheirOwnCurrencyAndNothingIsTakenThatIsNotHeld()
	{
		Boot("Currency_Coins", 9000, "Currency_Gems", 40, "Tokens_Jalrania", 60);
		Assert.True(StoreManager.Instance.Purchase(StoreManager.Instance.FindItemID(204)));
		Assert.True(StoreManager.Instance.Purchase(StoreManager.Instance.FindItemID(207)));
		// Items 204 and 207 together cost 8000 coins and 40 gems.
		Assert.Equal(1000, Setting("Currency_Coins"));
		Assert.Equal(0, Setting("Currency_Gems"));
		// 60 tokens are 40 short of the price, and none are taken.
		Assert.False(StoreManager.Instance.Purchase(StoreManager.Instance.FindItemID(103)));
		Assert.Equal(60, Setting("Tokens_Jalrania"));
		Assert.Contains("Message/Text: You need 40 more tokens.", Shown());
		User.Instance.SetSetting("Tokens_Jalrania", 100);
		Assert.True(StoreManager.Instance.Purchase(StoreManager.Instance.FindItemID(103)));
		Assert.Equal(100, Setting("Tokens_Jalrania"));
		Assert.False(StoreManager.Instance.Purchase(StoreManager.Instance.FindItemID(405)));
		Assert.False(User.Instance.CheckPurchase(405));
		// When the amount held is short, the would-be result of -5 is returned and the setting is
		// left at 1000.
		Assert.Equal(-5, User.Instance.DecrementSetting("Currency_Coins", 1005));
		Assert.Equal(1000, Setting("Currency_Coins"));
	}

	[Fact]
	public void ADiscountLowersThePricesShownAndPaidUntilItEndsAndATileReadsThatOfItsCurrency()
	{
		Boot("Currency_Gems", 40);
		StoreItem agent = StoreManager.Instance.FindItemID(201), board = StoreManager.Instance.FindItemID(406);
		// The first rate applies to coin prices and the second to gem prices: 3000 coins become
		// 2250, and 30 gems become 15.
		agent.SetDiscountedCosts(0.25f, 0.5f);
		board.SetDiscountedCosts(0.25f, 0.5f);
		Assert.Equal(2250, ((CoinPackage)board.Costs[0]).Coins);
		Do("click Celebrity", "wait 1", "click RightExpand", "wait 1", "click Gear_201");
		Assert.Contains("Gear_201/Label Discount: 50% off", Shown());
		Assert.Contains("Skateboard_406/Label Discount: 25% off", Shown());
		Assert.Contains("PriceInfo/Label DiscountCost: 15", Shown());
		Do("click ManagedButton GearBuyUpgrade");
		Assert.Equal(25, Setting("Currency_Gems"));
		board.RemoveDiscount();
		Assert.False(board.IsDiscounted);
		// Removing the discount restores the full price of 3000.
		Assert.Equal(3000, ((CoinPackage)board.Costs[0]).Coins);
	}

	[Fact]
	public void OwnedItemsAreWornNotSoldAndTheScoopPrizeUnlocksFreeOnceItsTokensAreIn()
	{
		Boot("Purchases", "406", "HuntOverall", 100);
		Do("click Celebrity", "wait 1", "click Skateboard_406");
		Assert.Equal("JalraniaCharacter_Skateboard01", Text("Outfit_Jalrania_Skateboard"));
		Assert.DoesNotContain("ManagedButton SkateboardBuyUpgrade", Shown());
		Do("key Escape", "wait 1", "tap CelebrityScoopUpsellPopup.ShowMenu");
		// With the tokens in, the button reads Unlock instead of showing a price.
		Assert.Contains("ScoopUpsellInner/Buy/Label: Unlock", Shown());
		Do("click ScoopUpsellInner/Buy");
		Assert.True(User.Instance.CheckPurchase(703));
		Assert.True(User.Instance.CheckPurchase(201));
		Assert.Equal("RonCharacter_Agent", Text("Outfit_Jalrania_Gear"));
		Assert.False(CelebrityScoopUpsellPopup.Instance.IsScreenActive);
		Do("click Celebrity", "wait 1", "click ManagedButton AccessoryInfoOpen", "wait 1");
		Assert.Contains("HeadGearName: Cap", Shown());
		Assert.DoesNotContain("Label Collect", Shown());
	}

	[Fact]
	public void NeedMoreOffersTheSmallestPackCoveringTheShortfallOrElseTheLargestWithoutRetry()
	{
		Boot("Currency_Coins", 0, "Currency_Gems", 60);
		int retries = 0;
		NeedMorePopup.Instance.DisplayPanel(NeedMorePopup.ECurrencyType.Coins, 40000, () => retries++);
		// For a 40000 shortfall, no pack covers it, so the largest, 30000, is offered. Buying it
		// does not retry the purchase.
		Assert.Contains("NeedMorePopup/Offer/Pack/Titled/Name: 30000 coins", Shown());
		Do("click NeedMorePopup/Offer/Pack/Buy");
		Assert.Equal(30000, Setting("Currency_Coins"));
		Assert.Equal(0, retries);
		NeedMorePopup.Instance.DisplayPanel(NeedMorePopup.ECurrencyType.Gems, 70, () => retries++);
		// For a 70 gem shortfall, the smallest pack covering it is 120 gems.
		Assert.Contains("NeedMorePopup/Offer/Pack/Titled/Name: 120 gems", Shown());
	}

	private static string Text(string key)
	{
		string value;
		User.Instance.GetSetting(key, out value);
		return value;
	}
}
