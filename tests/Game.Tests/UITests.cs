using System;
using System.IO;
using UnityEngine;
using Xunit;

// The UI as the start builds it: the loading screen, the screen stack and the back button, the language, the message box.
public class UITests : SceneTest
{
	[Fact]
	public void TheLoadingScreenShowsAHintAndItsProgressUntilTheMainMenu()
	{
		Wait(0.1f);
		Assert.Contains("screens: LoadingScreen", Shown());
		Assert.Matches(@"Loading/Hint: Tip: \w+", Shown());
		// Up to 60 frames for the bar to reach 100%. The screen stays at 100% and is gone half a
		// second later.
		for (int i = 0; i < 60 && !Shown().Contains("ProgressBar: 100%"); i++)
		{
			EngineLoop.Frame();
		}
		Assert.Contains("screens: LoadingScreen", Shown());
		Wait(0.5f);
		Assert.DoesNotContain("LoadingScreen", Shown());
		Assert.Contains("MainMenuScreen", Shown());
	}

	[Fact]
	public void TheBackButtonHidesTheTopScreenAndShowsTheOneQueuedBelowIt()
	{
		Wait(0.1f);
		// Queued below without showing. It appears only when the screen above it is hidden.
		UIScreen.PushWithoutShowing(DisclaimerPopup.Instance);
		UISingletonScreen<UIScreen>.Instance.ShowMenu();
		Wait(0.1f);
		Assert.False(DisclaimerPopup.Instance.IsScreenActive);
		Assert.NotNull(GameObject.Find("Language"));
		EngineLoop.Execute("key Escape");
		Assert.Null(GameObject.Find("Language"));
		Assert.Same(DisclaimerPopup.Instance, UIScreen.TopScreen);
		Assert.NotNull(GameObject.Find("Disclaimer"));
		EngineLoop.Execute("key Escape");
		Assert.Same(LoadingScreen.Instance, UIScreen.TopScreen);
		Assert.Null(GameObject.Find("Disclaimer"));
	}

	[Fact]
	public void ALanguageChosenInThePopupIsSpokenAfterARestart()
	{
		UISingletonScreen<UIScreen>.Instance.ShowMenu();
		Wait(0.1f);
		EngineLoop.Execute("click Deutsch");
		Assert.Contains("Message/Text: The new language will be used the next time you start the game.", Shown());
		// Only the message sits above the loading screen. The language changes on the next start.
		Assert.Contains("screens: LoadingScreen, Message\n", Shown());
		// Rebuilding keeps the prefs, so the chosen language is used.
		EngineLoop.Reset();
		Program.BuildScene();
		Wait(0.1f);
		Assert.Matches(@"Loading/Hint: Tipp: \w+", Shown());
	}

	[Fact]
	public void AYesNoMessageRunsTheCallbackOfTheAnswerAndTheNextMessageWaitsItsTurn()
	{
		Wait(0.1f);
		string answers = "";
		Message.Instance.DisplayYesNoMessage("Quit", "Sure?", () => answers += "yes ", () => answers += "no ");
		// Waits until the yes/no message is answered.
		Message.Instance.DisplaySimpleMessage("Saved", "Done", () => answers += "ok ");
		Assert.Contains("Message/ButtonYes/Label: Yes", Shown());
		Assert.DoesNotContain("ButtonOk", Shown());
		EngineLoop.Execute("click ButtonNo");
		Assert.Equal("no ", answers);
		Assert.Contains("Message/Title: Saved", Shown());
		EngineLoop.Execute("tap Message.OkPressed");
		Assert.Equal("no ok ", answers);
		Message.Instance.DisplayYesNoMessage("Quit", "Sure?", () => answers += "yes ", () => answers += "no ");
		// Escape on a yes/no message runs the No callback.
		EngineLoop.Execute("key Escape");
		Assert.Equal("no ok no ", answers);
		Assert.False(Message.Instance.IsScreenActive);
	}
}
