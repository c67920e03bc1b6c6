using System;
using System.Collections.Generic;
using UnityEngine;

// The start, continued: the run. The runner's body, animations and pickups on the Game root; the run's screens (HUD,
// boost start, save me, results, last week's top run) and panels under the UI root.
public static partial class Program
{
	// Labels showing a value of the UI (the score, the distance ...), bound once the UI exists
	private static readonly List<KeyValuePair<UILabel, string>> s_Bindings = new List<KeyValuePair<UILabel, string>>();

	// The pickups of the run: name, kind, seconds it lasts (0: at once), its upgrade's extra seconds, whether touching it
	// takes it away, whether picking it again adds time
	private static readonly object[,] kPickups =
	{
		{ "Pickup_Magnet", ePickups.Magnet, 10f, 2f, true, true }, { "Pickup_Boost", ePickups.Boost, 3f, 0.5f, true, true },
		{ "Pickup_BoostStart", ePickups.BoostStart, 4f, 1f, true, true }, { "Pickup_Rocket", ePickups.Rocket, 5f, 1f, true, false },
		{ "Pickup_Skateboard", ePickups.Skateboard, 30f, 0f, true, false }, { "Pickup_DoubleJump", ePickups.DoubleJump, 10f, 2f, true, true },
		{ "Pickup_CoinJump", ePickups.CoinJump, 10f, 2f, true, true }, { "Pickup_Letter", ePickups.LetterPickup, 0f, 0f, true, false },
		{ "Pickup_MysteryBox", ePickups.MysteryBox, 0f, 0f, true, false }, { "Pickup_Token", ePickups.Token, 0f, 0f, true, false },
		{ "Pickup_GiftBox", ePickups.GiftDice, 0f, 0f, true, false },
	};

	// The runner's body (a trigger the size of the troll, moved by script), its model's animations (the intro's lasts as
	// the intro cutscene), the pickups' data, and the boost's and the placeholder pickups' controllers.
	private static void BuildRunner(Transform game)
	{
		MiderelController runner = game.GetComponentInChildren<MiderelController>(true);
		runner.m_MiderelTransform = runner.transform;
		BoxCollider body = runner.gameObject.AddComponent<BoxCollider>();
		body.isTrigger = true;
		body.center = new Vector3(0f, 0.9f, 0f);
		body.size = new Vector3(1f, 1.8f, 1f);
		runner.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		runner.m_Animation = Widget<Animation>(runner, "Model");
		runner.m_Animation.AddClip(new AnimationClip { name = "GameStart", length = 5f }, "GameStart");

		var pickups = new List<Pickup>();
		for (int i = 0; i < kPickups.GetLength(0); i++)
		{
			pickups.Add(new Pickup { m_Name = (string)kPickups[i, 0], m_Type = (ePickups)kPickups[i, 1], m_Duration = (float)kPickups[i, 2], m_UpgradeDuration = (float)kPickups[i, 3], m_Collect = (bool)kPickups[i, 4], m_AddTime = (bool)kPickups[i, 5] });
		}
		pickups[0].m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData { type = ePickups.Magnet, modelPath = kMagnet };
		// The pickups that the track's placeholders show (kPlaceholderPickups, by their models): each from 200 m into a run,
		// once its interval (m) is run since the last one placed
		foreach (KeyValuePair<string, int> model in kPlaceholderPickups)
		{
			Pickup pickup = pickups.Find(p => p.m_Name == "Pickup_" + ResourceMan.ResMan.PrettyAssetName(model.Key));
			pickup.m_Flags = Pickup.eFlags.PlaceholderPickup;
			pickup.m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData { identifier = pickup.m_Name, type = pickup.m_Type, modelPath = model.Key, minDistance = 200, maxInterval = model.Value };
		}
		game.GetComponent<PickupManager>().m_Pickups = pickups.ToArray();
		game.gameObject.AddComponent<PlaceholderPickupMgr>();

		// The rewards a start boost lands on, by the boost of the run (three at most): magnets
		BoostPickupController boost = game.gameObject.AddComponent<BoostPickupController>();
		Type rewards = typeof(BoostPickupController).GetNestedType("PickupPathPoolData", System.Reflection.BindingFlags.NonPublic);
		Array pools = Array.CreateInstance(rewards, 3);
		for (int i = 0; i < pools.Length; i++)
		{
			object pool = Activator.CreateInstance(rewards, true);
			Set(pool, "pickups", new[] { ePickups.Magnet });
			pools.SetValue(pool, i);
		}
		Set(boost, "boostPickups", pools);
	}

	// The run's screens and panels, under the UI root before it wakes
	private static void BuildRunScreens(GameObject ui, Transform prefabs)
	{
		BuildHUD(ui, prefabs);

		SaveMeScreen saveMe = ui.GetComponentInChildren<SaveMeScreen>(true);
		Transform panel = saveMe.transform.Find("SaveMeInternal");
		Text(panel, "Title", "SaveMe");
		Set(saveMe, "m_GemsButton", Button(panel, "Gems", saveMe, "SaveMeWithGems", "SaveMe_Gems").gameObject);
		Set(saveMe, "m_WatchVideoButton", Button(panel, "WatchVideo", saveMe, "SaveMeWithVideo", "SaveMe_Video").gameObject);
		Button(panel, "Skip", saveMe, "SaveMeSkip", "Skip");
		UIButton buy = Button(panel, "Buy", saveMe, "SaveMeWithChinaPurchase", "SaveMe_Buy");
		Set(saveMe, "m_ChinaButton", buy.gameObject);
		Set(saveMe, "m_ChinaLabel", Widget<UILabel>(buy, "Price"));
		Set(saveMe, "m_TopTile", Widget<SaveMeTile>(panel, "Tiles/Top"));
		Set(saveMe, "m_BottomTile", Widget<SaveMeTile>(panel, "Tiles/Bottom"));
		Set(saveMe, "m_SkipIncrement", 1f);

		BuildScoreEndFlow(ui);

		TopRunResults top = Screen<TopRunResults>(ui, "TopRunResultsInternal", 30);
		panel = top.transform.Find("TopRunResultsInternal");
		Button(panel, "Tap", top, "OnPressed", null);
		Set(top, "m_IntroGroup", Text(panel, "Intro", "TopRunMag_Intro").gameObject);
		Set(top, "m_WeekName", Widget<UILabel>(panel, "Intro/Week"));
		Set(top, "m_ScoreGroup", Widget<UIWidget>(panel, "Result").gameObject);
		Set(top, "m_MedalName", Widget<UILabel>(panel, "Result/Medal"));
		Set(top, "m_ScoreLabel", Counter(panel, "Score"));
		Set(top, "m_CountingTime", 1f);
		FocalControllers(top, panel);

		// Resuming counts down while time stands still, then the run goes on; the flash of a death fades
		UIPanel resume = Widget<UIPanel>(ui.transform, "Resume");
		resume.depth = 40;
		Text(resume, "Label", "Resume");
		PlayOnShow(resume, 1f).onFinished.Add(new EventDelegate(() =>
		{
			Time.timeScale = 1f;
			UI.Instance.DisplayPanel("Resume", false);
		}));
		PlayOnShow(Widget<UIPanel>(ui.transform, "FlashDeath"), 0.5f).onFinished.Add(new EventDelegate(() => UI.Instance.FlashDeathCallback()));
	}

	// The HUD: the score, distance and coins on the right, the pickup bars on the left, the score multiplier, the grind
	// combo's parts, the pause button, and the boost start's buttons with its gauge panel
	private static void BuildHUD(GameObject ui, Transform prefabs)
	{
		HUDEndlessPage hud = ui.GetComponentInChildren<HUDEndlessPage>(true);
		Transform panel = hud.transform.Find("HUDInternal");
		hud.m_leftUI = Widget<UIWidget>(panel, "Left").transform;
		hud.m_leftGrid = Widget<UIGrid>(hud.m_leftUI, "Pickups");
		hud.m_rightUI = Widget<UIWidget>(panel, "Right").transform;
		hud.m_rightGrid = Widget<UIGrid>(hud.m_rightUI, "Grid");
		hud.m_rightGrid.gameObject.AddComponent<TweenPosition>();
		hud.m_centerUI = Widget<UIWidget>(panel, "Center").transform;
		hud.m_grindPanel = Widget<UIWidget>(hud.m_centerUI, "Grind").transform;
		Set(hud, "m_TotalGrindLabel", Widget<UILabel>(hud.m_grindPanel, "Total"));
		Widget<UISprite>(hud.m_grindPanel, "ManagedSprite GrindManual");
		hud.m_grindPanel.gameObject.SetActive(false);
		foreach (string value in new[] { "m_Score", "m_Distance", "m_Coins" })
		{
			s_Bindings.Add(new KeyValuePair<UILabel, string>(Widget<UILabel>(hud.m_rightUI, "ManagedLabel HUD" + value.Substring(2)), value));
		}
		Widget<UILabel>(hud.m_rightUI, "ManagedLabel ScoreMultiplier").gameObject.AddComponent<TweenColor>();
		Button(hud.m_rightUI, "Pause", hud, "ButtonPause", null);
		hud.m_pickupBar = PickupBarPrefab(prefabs, "PickupBar");
		hud.m_pickupBarSmall = PickupBarPrefab(prefabs, "PickupBarSmall");
		hud.m_pickupBarNoSkateboards = PickupBarPrefab(prefabs, "PickupBarNoSkateboards");
		hud.m_grindScoreCarrier = CarrierPrefab(prefabs, "GrindScoreCarrier");
		hud.m_subScoreCarrier = CarrierPrefab(prefabs, "SubScoreCarrier");
		hud.m_distancePopup = Widget<UIWidget>(prefabs, "DistancePopup").gameObject;
		Widget<TweenPosition>(hud.m_distancePopup.transform, "Slide").duration = 2.5f;
		Widget<UILabel>(hud.m_distancePopup.transform, "Slide/Label");

		BoostStartUIController boost = Widget<BoostStartUIController>(panel, "BoostStartUI");
		boost.m_tableLayout = Widget<UITable>(boost, "Table");
		UIButton start = Button(boost.m_tableLayout.transform, "BoostStart", boost, "OnButtonBoostInventory", null);
		Button(start.transform, "WatchVideo", boost, "OnButtonBoostVideo", "BoostStart_Video");
		s_Bindings.Add(new KeyValuePair<UILabel, string>(Widget<UILabel>(start, "Label BoostStarts"), "m_BoostStarts"));
		Button(boost.m_tableLayout.transform, "ScoreBoost", boost, "ActivateScoreBoost", "ScoreBoost");
		UIPanel gauge = Widget<UIPanel>(ui.transform, "BoostStartGauge");
		var gauges = new GameObject[3];
		for (int i = 0; i < gauges.Length; i++)
		{
			gauges[i] = Widget<TweenScale>(gauge, "Gauge " + i + "/Fill").transform.parent.gameObject;
		}
		Set(boost, "m_BoostStartGuages", gauges);
	}

	// A pickup's bar: its dial and icon slide in under the pickup grid
	private static GameObject PickupBarPrefab(Transform prefabs, string name)
	{
		PickupBar bar = Widget<PickupBar>(prefabs, name);
		bar.tweenPosition = Widget<TweenPosition>(bar, "Slide");
		Set(bar, "progressBar", Widget<UISprite>(bar.tweenPosition, "Progress"));
		Set(bar, "_dialPivot", Widget<UIWidget>(bar.tweenPosition, "Dial"));
		bar.icon = Widget<UISprite>(bar.tweenPosition, "Sprite Icon");
		bar.tweenAlpha = bar.icon.gameObject.AddComponent<TweenAlpha>();
		bar.quantity = Widget<UILabel>(bar.tweenPosition, "Quantity");
		return bar.gameObject;
	}

	// A grind score flying to the total: a label with its own physics and tweens
	private static GameObject CarrierPrefab(Transform prefabs, string name)
	{
		GrindScoreCarrier carrier = Widget<GrindScoreCarrier>(prefabs, name);
		foreach (Type part in new[] { typeof(Rigidbody2D), typeof(UILabel), typeof(TweenPosition), typeof(TweenScale), typeof(TweenRotation) })
		{
			carrier.gameObject.AddComponent(part);
		}
		carrier.GetComponent<TweenPosition>().onFinished.Add(new EventDelegate(carrier, "AnimCompleteCallback"));
		return carrier.gameObject;
	}

	// The score screen: the score counting up after its intro, the new high score banner, then the coins, the tiles and
	// the buttons sliding in; a tap skips ahead
	private static void BuildScoreEndFlow(GameObject ui)
	{
		ScoreEndFlow score = Screen<ScoreEndFlow>(ui, "ScoreEndFlowInner", 20);
		Transform panel = score.transform.Find("ScoreEndFlowInner");
		Button(panel, "Next", score, "Next", null);
		GameObject group = Widget<TweenScale>(panel, "Score").gameObject;
		group.AddComponent<TweenPosition>();
		Set(score, "m_ScoreGroup", group);
		Set(score, "m_ScoreLabel", Counter(group.transform, "Value"));
		TweenPosition intro = PlayOnShow(Widget<UIWidget>(group.transform, "Intro"), 0.5f);
		intro.onFinished.Add(new EventDelegate(score, "StartCounting"));
		Set(score, "m_InitialScoreTween", intro);
		Set(score, "m_HighScoreBanner", Text(group.transform, "HighScore", "Magazine_HiScore").gameObject);
		Set(score, "m_CountingTime", 1.5f);
		Set(score, "m_HighScoreDuration", 1f);
		Set(score, "m_HighScoreParticles", new ParticleSystem[0]);

		TweenPosition bottom = Widget<TweenPosition>(panel, "Bottom");
		bottom.onFinished.Add(new EventDelegate(score, "BottomTweenComplete"));
		Set(score, "m_BottomIntroTween", bottom);
		Set(score, "m_TileGroup", Widget<UIWidget>(bottom, "Tiles").gameObject);
		Set(score, "m_TileGrid", Widget<UIGrid>(bottom, "Tiles"));
		Widget<SaveMeTile>(bottom, "Tiles/Tile 0");
		Widget<SaveMeTile>(bottom, "Tiles/Tile 1");
		Set(score, "m_GoldLabel", Counter(bottom.transform, "Coins"));
		Set(score, "m_ButtonGrid", Widget<UIGrid>(bottom, "Buttons"));
		Set(score, "m_DoubleButton", Button(bottom, "Buttons/Double", score, "DoubleNowPressed", "DoubleCoins").gameObject);
		Set(score, "m_ShareButton", Button(bottom, "Buttons/Share", score, "SharePressed", "Share").gameObject);
		Button(bottom, "Buttons/Continue", score, "ContinuePressed", "Continue");
		FocalControllers(score, panel);
	}

	// Where the character is shown on a results screen (either character), with its moves
	private static void FocalControllers(MonoBehaviour screen, Transform panel)
	{
		foreach (string field in new[] { "m_FocalControllerRonaldo", "m_FocalControllerMiderel" })
		{
			TweenPosition move = Widget<TweenPosition>(panel, field.Substring(2));
			move.gameObject.AddComponent<TweenScale>();
			Set(screen, field, move.transform);
		}
		Set(screen, "m_HighScoreParticles", new ParticleSystem[0]);
	}

	private static BlurCounter Counter(Transform parent, string path)
	{
		BlurCounter counter = Widget<BlurCounter>(parent, path);
		counter.m_Label = counter.gameObject.AddComponent<UILabel>();
		return counter;
	}

	// A tween (unscaled time) that plays again each time its object shows, as the prefab's animation did
	private static TweenPosition PlayOnShow(Component at, float duration)
	{
		TweenPosition tween = at.gameObject.AddComponent<TweenPosition>();
		tween.duration = duration;
		at.gameObject.AddComponent<PlayTweensOnShow>();
		return tween;
	}

	public class PlayTweensOnShow : MonoBehaviour
	{
		void OnEnable()
		{
			foreach (UITweener tween in GetComponents<UITweener>())
			{
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}
	}

	// Once the UI exists: the HUD's labels show its values, the high score stands on its own stand, the intro's sting
	private static void BindRun(UI root)
	{
		foreach (KeyValuePair<UILabel, string> binding in s_Bindings)
		{
			PropertyBinding copy = binding.Key.gameObject.AddComponent<PropertyBinding>();
			copy.source = new PropertyReference(root, binding.Value);
			copy.target = new PropertyReference(binding.Key, "text");
		}
		s_Bindings.Clear();
		root.m_ScoreTextMesh = Widget<TextMesh>(root, "HighScore/Score");
		root.m_Sting = Widget<AudioPoolClip>(root, "Sting");
	}
}
