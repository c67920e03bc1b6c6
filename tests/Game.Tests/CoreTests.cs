using System;
using System.Collections.Generic;
using System.IO;
using EvneDor;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.SignIn.Request;
using UnityEngine;
using Xunit;

// The game's core as the start joins it: the boot to the main menu, the carousel, settings, redeem codes, the back
// button, the connection to the server stand-in and bulletins.
public class CoreTests : SceneTest
{
	[Fact]
	public void TheGameBootsToTheMainMenuShowingThePlayersCurrencies()
	{
		// The loading screen must be up before Boot runs, so this checks the state the boot starts
		// from.
		Wait(0.1f);
		Assert.Contains("screens: LoadingScreen", Shown());
		// The arguments are key-value pairs of saved settings. Each value must come back on its
		// label: 1234 coins, 56 gems, and 3 skateboards shown as MainMenuBoards.
		Boot("Currency_Coins", 1234, "Currency_Gems", 56, "Boost_Skateboard", 3);
		Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);
		Assert.Contains("TopRightBar/Coins/Label Coins: 1234", Shown());
		Assert.Contains("TopRightBar/Gems/Label Gems: 56", Shown());
		Assert.Contains("ManagedLabel MainMenuBoards: 3", Shown());
		Assert.NotNull(StoreManager.Instance.FindItemName("Character", "Character01"));
	}

	[Fact]
	public void ACharacterChosenOnTheCarouselBecomesThePlayersAndIsSaved()
	{
		Boot();
		EngineLoop.Execute("click Character_101");
		Wait(1f);
		Assert.Equal(1, CharacterManager.Instance.CharacterIndex);
		EngineLoop.Execute("click Info");
		Wait(0.1f);
		Assert.Contains("ManagedLabel CharacterInfoName: Monkey", Shown());
		// After Start is called again the name must still read Monkey, which is how this test
		// checks that the choice was saved.
		Start();
		Assert.Equal("Monkey", CharacterManager.Instance.CharacterName);
	}

	[Fact]
	public void MusicAndSoundSwitchedOffStayOffAfterARestart()
	{
		Boot();
		EngineLoop.Execute("click Settings");
		Wait(0.1f);
		// The clicks name each toggle by its current text, so these two clicks switch music and
		// sound off.
		EngineLoop.Execute("click Music: on");
		EngineLoop.Execute("click Sound: on");
		Wait(0.1f);
		Assert.Contains("Toggle/Text: Music: off", Shown());
		Assert.False(MusicBehaviour.Instance.OnOff);
		Start();
		Boot();
		// Both flags are checked before the settings screen is opened again, so the off state has
		// to come from what was saved rather than from the toggles.
		Assert.False(AudioController.Instance.musicEnabled);
		Assert.False(MusicBehaviour.Instance.OnOff);
		EngineLoop.Execute("click Settings");
		Wait(0.1f);
		Assert.Contains("Toggle/Text: Music: off", Shown());
		Assert.Contains("Toggle/Text: Sound: off", Shown());
	}

	[Fact]
	public void TheSettingsChangeTheLanguageAndResetTheTutorial()
	{
		Boot();
		EngineLoop.Execute("click Settings");
		Wait(0.1f);
		EngineLoop.Execute("click Replay tutorial");
		Assert.Contains("Message/Text: The tutorial will play again in your next run.", Shown());
		Assert.False(GameController.Instance.tutorialComplete);
		EngineLoop.Execute("key Escape");
		EngineLoop.Execute("click Language");
		Wait(0.1f);
		EngineLoop.Execute("click Français");
		// The language is stored in PlayerPrefs under GameLanguage as a two-letter code.
		Assert.Equal("fr", PlayerPrefs.GetString("GameLanguage"));
	}

	[Fact]
	public void ARenameIsFreeTheFirstTimeThenCostsGemsOrOffersMore()
	{
		Boot("Username", "Troll", "Currency_Gems", 25);
		EngineLoop.Execute("click Settings");
		Wait(0.1f);
		EngineLoop.Execute("click Change name");
		EngineLoop.Execute("type UsernameInput Trolly");
		Assert.Contains("Message/Text: Your name has been changed.", Shown());
		EngineLoop.Execute("key Escape");
		EngineLoop.Execute("click Change name");
		EngineLoop.Execute("type UsernameInput Troll2");
		Assert.Equal("Troll2", UsernameEntryPage.Instance.Username);
		// The first rename was free, so 25 gems less the second rename leaves 15, which means a
		// rename costs 10.
		Assert.Equal("15", Setting("Currency_Gems"));
		EngineLoop.Execute("key Escape");
		// With 5 gems, below the 10 a rename costs, the more-gems offer must appear and the name
		// must stay Troll2.
		User.Instance.SetSetting("Currency_Gems", 5);
		EngineLoop.Execute("click Change name");
		Assert.Contains("NeedMorePopup/Offer/Pack/Titled/Name: 20 gems", Shown());
		Assert.Equal("Troll2", UsernameEntryPage.Instance.Username);
	}

	private static string Setting(string key)
	{
		string value;
		User.Instance.GetSetting(key, out value);
		return value;
	}

	[Fact]
	public void ARedeemCodeGivesItsItemsOnceAndUnknownOrShortCodesAreRefused()
	{
		Boot();
		EngineLoop.Execute("tap SettingsScreen.ButtonOpenRedeemCode");
		// An empty code and a seven-letter code must both be refused without any message, and the
		// redeem button must stay disabled.
		EngineLoop.Execute("type CodeInput");
		EngineLoop.Execute("type CodeInput MIDEREL");
		Wait(0.2f);
		Assert.False(Message.Instance.IsScreenActive);
		Assert.False(RedeemCodePanel.Instance.GetComponentInChildren<UIButton>().isEnabled);
		Assert.True(RedeemCodePanel.Instance.IsScreenActive);
		// The code is accepted in lower case, and the upper-case try further down counts as the
		// same, already used code.
		EngineLoop.Execute("type CodeInput midereltroll");
		Wait(0.2f);
		Assert.Contains("Message/Text: Your code has been accepted. Enjoy your rewards!", Shown());
		Assert.Contains("Label Coins: 5000", Shown());
		Assert.Contains("ManagedLabel MainMenuBoards: 1", Shown());
		EngineLoop.Execute("key Escape");
		EngineLoop.Execute("tap SettingsScreen.ButtonOpenRedeemCode");
		EngineLoop.Execute("type CodeInput MIDERELTROLL");
		Assert.Contains("Message/Text: You have already used this code.", Shown());
		EngineLoop.Execute("key Escape");
		EngineLoop.Execute("type CodeInput NOSUCHCODE12");
		Wait(0.2f);
		Assert.Contains("Message/Text: This code does not exist.", Shown());
		// Coins must still be 5000, so the unknown code gave nothing.
		Assert.Equal("5000", Setting("Currency_Coins"));
	}

	[Fact]
	public void TheBackButtonOnTheMainMenuAsksToExitAndThePlayerStaysOrQuits()
	{
		Boot();
		EngineLoop.Execute("key Escape");
		// When the exit prompt is answered no, nothing may quit and the main menu must be the top
		// screen again.
		EngineLoop.Execute("exit no");
		Wait(0.1f);
		Assert.False(EngineLoop.QuitRequested);
		Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
		EngineLoop.Execute("key Escape");
		EngineLoop.Execute("exit yes");
		Assert.True(EngineLoop.QuitRequested);
	}

	[Fact]
	public void TheOfflineIndicatorShowsAndTheFriendsButtonTakesNoClickWhileTheServerIsOffTheNetwork()
	{
		Boot();
		Assert.True(GameController.Instance.HasInternet);
		EngineLoop.Execute("server off");
		// The test waits 31 seconds of game time before the offline label is expected, and waits
		// the same again after the server comes back.
		Wait(31f);
		Assert.Contains("OfflineIndicator/Label: You are offline", Shown());
		Assert.False(GameController.Instance.HasInternet);
		EngineLoop.Execute("click ManagedButton Leaderboards");
		Assert.False(SocialMenu.Instance.IsScreenActive);
		EngineLoop.Execute("server on");
		Wait(31f);
		Assert.DoesNotContain("OfflineIndicator", Shown());
		EngineLoop.Execute("click ManagedButton Leaderboards");
		Assert.True(SocialMenu.Instance.IsScreenActive);
	}

	[Fact]
	public void AnOfflineStartReachesTheMainMenuAndItsBulletinsArriveOnceTheServerIsBack()
	{
		Boot();
		User.Instance.Purchase(102);
		EngineLoop.Execute("server off");
		Start();
		Boot();
		// With the server off at start no daily event is set, and one must arrive within the
		// 31-second wait once the server is back.
		Assert.Null(DailyEventManager.Instance.currentEvent);
		EngineLoop.Execute("server on");
		Wait(31f);
		Assert.NotNull(DailyEventManager.Instance.currentEvent);
	}

	[Fact]
	public void TheBulletinsOfTheBootGoToTheirManagers()
	{
		// The gift is sent before Start so that it is already waiting when the game boots; its
		// quantity must come out as 250 in the first slot of the gift list.
		SendCoinsGift("friend-wei");
		User.Instance.SetSetting("SelnoRelIdentifier", "friend-wei");
		User.Instance.Purchase(102);
		Start();
		Boot();
		Assert.StartsWith("StarterPackSale", FlashSaleMgr.Instance.activeSale.Identifier);
		Assert.True(OutfitPromoPopup.Instance.HasBulletinData);
		Assert.NotNull(DailyEventManager.Instance.currentEvent);
		Assert.Equal(250, BulletinManager.Instance.giftList[0].Quantity);
	}
}
