using UnityEngine;

// The start, continued: the tutorials. The panels of the first run's steps (MiderelController shows them through
// UI.TutorialDisplay), and the purchase tutorial: once the run's tutorial is done, the first visit to the shop makes
// the rocket's first upgrade a free sample, then the first visit to the character screen the board and its first
// upgrade; each step darkens the screen (the back button does nothing meanwhile) and shows a clone of the item on top,
// whose button buys it.
public static partial class Program
{
	private static void BuildTutorials(GameObject ui)
	{
		foreach (string step in new[] { "Tutorial_SwipeLeft", "Tutorial_SwipeRight", "Tutorial_SwipeUp", "Tutorial_SwipeDown" })
		{
			UIPanel panel = Widget<UIPanel>(ui.transform, step);
			panel.depth = 9;
			Text(panel, "Label", step);
			panel.gameObject.SetActive(false);
		}

		PurchaseTutorial tutorial = Screen<PurchaseTutorial>(ui, "PurchaseTutorial", 50);
		tutorial.blackoutPrefab = Widget<UIWidget>(tutorial, "Blackout").gameObject;
		tutorial.blackoutPrefab.AddComponent<PurchaseTutorialBackBlocker>();
		tutorial.blackoutPrefab.SetActive(false);
		tutorial.tapInstruction = Widget<UIPanel>(tutorial, "TapInstruction");
		Text(Widget<UISprite>(tutorial.tapInstruction, "Hand"), "Label", "Tutorial_IAP_Tap");
		tutorial.tapInstruction.gameObject.SetActive(false);
		EventDelegate wait = new EventDelegate(tutorial, "WaitASecondBeforeShow");
		ShopPage shopPage = ui.GetComponentInChildren<ShopPage>(true);
		UIPanel shop = shopPage.transform.Find("Shop Window").GetComponent<UIPanel>();
		UIPanel board = ui.transform.Find("Skateboard InfoWindow").GetComponent<UIPanel>();
		string buy = "ManagedButton SkateboardBuyUpgrade";
		PurchaseTutorial.TutorialStep upgrade = Step(board, buy, null, wait, "BuyUpgradeLabel");
		upgrade.tutorialStepManualOverrideCallback = new EventDelegate(tutorial, "checkClothingTutorialCanContinue");
		tutorial.Tutorials = new[]
		{
			Tutorial(tutorial, "checkUpgradeTutorialCanContinue", Step(shop, "Tile_610", "TopContent", wait, null),
				Step(shop, "Tile_610", "Buy", new EventDelegate(shopPage, "OpenPanelAndRemoveDragScrollView"), "Label"), End(shop)),
			Tutorial(tutorial, "checkClothingTutorialCanContinue", Step(board, buy, null, wait, null), upgrade, End(board)),
		};
		tutorial.gameObject.SetActive(false);
	}

	// A tutorial, skipped by its check when the player already has what it teaches to buy
	private static PurchaseTutorial.Tutorial Tutorial(PurchaseTutorial tutorial, string check, params PurchaseTutorial.TutorialStep[] steps)
	{
		return new PurchaseTutorial.Tutorial { tutorialIsValid = new EventDelegate(tutorial, check), Steps = steps };
	}

	// A step on that panel, set up by its start callback: the object highlighted, found by name under the panel, and its
	// button that goes on (the object itself when none is named). With a caption to change, its purchase is free and the
	// caption says so (the step after it keeps it free for the purchase that the same tap makes).
	private static PurchaseTutorial.TutorialStep Step(UIPanel panel, string highlighted, string button, EventDelegate start, string caption)
	{
		PurchaseTutorial.TutorialStep step = new PurchaseTutorial.TutorialStep { panel = panel, stepStartCallback = start, tapLocation = PurchaseTutorial.TutorialStep.ETapLocation.Below };
		step.highlightedObjectRef = new PurchaseTutorial.TutorialUIRef(highlighted, null);
		step.buttonRef = button == null ? new PurchaseTutorial.TutorialUIRef() : new PurchaseTutorial.TutorialUIRef(button, null);
		if (caption != null)
		{
			step.purchasesAreFree = true;
			step.buttonText = "Tutorial_IAP_FreeSample";
			step.priceLabelRef = new PurchaseTutorial.TutorialUIRef(caption, null);
		}
		return step;
	}

	// The last step, skipped at once: the tutorial is done
	private static PurchaseTutorial.TutorialStep End(UIPanel panel)
	{
		return new PurchaseTutorial.TutorialStep { panel = panel, instantSkip = true };
	}
}
