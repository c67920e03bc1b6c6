/*
 * Drives the in-run heads-up display: pooled pickup bars, grind score carriers and sub-score
 * carriers, a timed distance popup, a friend-chase marker, and the grind combo labels, meter and
 * score tallies. Every pooled object handed out is recorded in _tokenLookup under its GameObject,
 * and ReturnTokenToPool is the way each one goes back; a second return of the same object only
 * logs an error. Initialise must run before any Take call so the pools exist, and ShowMenu must
 * run before the grind methods because it finds the RailScore template and the multiplier label.
 * Update runs each frame while the screen is active: it advances both tallies, syncs the friend
 * chaser and toggles the recording button. EndGame returns any outstanding carriers, resets the
 * tallies and hides the screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDEndlessPage : UISingletonScreen<HUDEndlessPage>
{
	/// <summary>
	/// Indices of tween groups on m_grindPanel, passed to UIUtil.PlayTweenGroup; indices 3 and 4
	/// are not used here.
	/// </summary>
	private const int kGrindAnimIn = 0;
	private const int kGrindAnimOut = 1;
	private const int kGrindAnimOutFail = 2;
	private const int kGrindMultiplierPulse = 5;
	private const int kGrindScorePulse = 6;

	/// <summary>
	/// Shows the grind tally's current value; it is rewritten every Update and after each tally
	/// reset.
	/// </summary>
	[SerializeField]
	private UILabel m_TotalGrindLabel;

	public UIGrid m_leftGrid;
	public UIGrid m_rightGrid;
	public Transform m_leftUI;
	public Transform m_rightUI;
	public Transform m_centerUI;
	public Transform m_grindPanel;
	public Transform m_assetPool;
	public GameObject m_pickupBar;
	public GameObject m_pickupBarSmall;
	public GameObject m_pickupBarNoSkateboards;
	public GameObject m_distancePopup;
	public GameObject m_friendChasePrefab;
	public GameObject m_tokenHUDRef;
	public GameObject m_grindScoreCarrier;
	public GameObject m_subScoreCarrier;
	public Color m_grindManualColour;
	public Color m_grindManualColourUrgent;
	public UIWidget m_tickerWiggle;
	public GameObject m_EveryplayButton;
	public GameObject m_FriendChaseAnchor;
	/// <summary>
	/// Tween group index that CreateTempToast plays on m_grindPanel.
	/// </summary>
	public int tempAnimTest;

	[Header("Audio")]
	public AudioClip m_distanceIn;
	public AudioClip m_distanceOut;

	private GrindComboPage m_GrindComboPage;

	[HideInInspector]
	public FriendChaser _friendChaser;

	private GameObject _friendChaseInstance;
	/// <summary>
	/// The RailScore transform inside the grind combo page. Carriers are parented beside it and
	/// given it as m_clone, and EndGame skips it when it clears its siblings.
	/// </summary>
	private Transform _grindScoreCurrent;
	private UILabel _scoreMultiplier;
	/// <summary>
	/// Next slot in the rotating combo label set. It advances modulo the label count after each
	/// label shown and is reset to 0 by GrindComboReset.
	/// </summary>
	private int m_GrindComboSide;
	/// <summary>
	/// Carrier for the rail being ground now, or null between rails; Update copies the live
	/// sub-combo score into it each frame.
	/// </summary>
	private GrindScoreCarrier _currentGrindScoreCarrier;
	private AssetPool _pickupPool;
	private AssetPool _pickupPoolSmall;
	private AssetPool _pickupPoolNoSkateboard;
	private AssetPool _grindScoreCarrierPool;
	private AssetPool _subScoreCarrierPool;
	private GameObject _distanceInstance;
	/// <summary>
	/// Progress sprite of the no-skateboards bar on screen. While it is non-null, ShowNoSkateboards
	/// makes no second bar; RemoveNoSkateboard clears it.
	/// </summary>
	private UISprite noSkateboardSprite;

	/// <summary>
	/// Current grind multiplier text. It is set to "x1" at combo start and on every tally reset,
	/// and written as "xN" for multipliers of 2 or more.
	/// </summary>
	public string m_grindMultiplierValue = "x1";
		
	/// <summary>
	/// Seconds a no-skateboard request stays counted in mSkateboardRequestTime.
	/// </summary>
	public int noSkateboardUpsellTimeWindow = 10;

	/// <summary>
	/// Number of requests inside the window that opens the upsell popup; with 10 and 2, a second
	/// tap within 10 seconds of the first shows it.
	/// </summary>
	public int noSkateboardUpsellDoubleTapCount = 2;

	/// <summary>
	/// Both tallies are advanced in Update and read through GetCurrentValue. For the multiplier,
	/// IsComplete decides whether the controller's value or the in-progress value is displayed.
	/// </summary>
	private UIUtil.TimedIntScoreUpdate _grindScoreUpdater = new UIUtil.TimedIntScoreUpdate(0.5f, 0);
	private UIUtil.TimedIntScoreUpdate _scoreMultiplierUpdater = new UIUtil.TimedIntScoreUpdate(3f, 0);
	/// <summary>
	/// Last cool-word index chosen, so consecutive fifth-multiple combos never show the same word;
	/// -1 means none has been chosen yet.
	/// </summary>
	private int m_RandLast = -1;
	/// <summary>
	/// Times of recent no-skateboard requests; the list is trimmed to the window on every call.
	/// </summary>
	private List<DateTime> mSkateboardRequestTime = new List<DateTime>();
	/// <summary>
	/// Maps each pooled GameObject currently handed out to its token, so it can be returned by
	/// GameObject alone.
	/// </summary>
	private Dictionary<GameObject, AssetToken> _tokenLookup = new Dictionary<GameObject, AssetToken>();
	private bool m_EndlessHudEnabled = true;

	/// <summary>
	/// Score gap reported by the friend chaser, or -1 while no chaser has been created.
	/// </summary>
	public int m_FriendScore
	{
		get
		{
			if (_friendChaser != null)
			{
				return _friendChaser.DisplayableScoreDifference;
			}
			return -1;
		}
	}

	protected override string m_ScreenName
	{
		get
		{
			return "HUDInternal";
		}
	}

	/// <summary>
	/// Displays the combo page, finds and hides the RailScore template, and stops the multiplier's
	/// colour tween. Before the tutorial is complete only the right-hand UI shows; after it, all
	/// three areas show and a friend chaser is created. Grind panel tweens are disabled so none
	/// play until a combo starts.
	/// </summary>
	public override void ShowMenu()
	{
		base.ShowMenu();
		if (m_GrindComboPage == null)
		{
			m_GrindComboPage = SingletonMonoBehaviour<UI>.Instance.GetPanel("GrindCombo").GetComponent<GrindComboPage>();
		}
		m_GrindComboPage = DisplayPanel("GrindCombo", true).GetComponent<GrindComboPage>();
		_grindScoreCurrent = Transform_FindInChildren.FindInChildren(m_GrindComboPage.transform, "RailScore");
		_grindScoreCurrent.gameObject.SetActive(false);
		_scoreMultiplier = GetLabel("ManagedLabel ScoreMultiplier");
		_scoreMultiplier.GetComponent<TweenColor>().enabled = false;
		if (!SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
		{
			m_leftUI.gameObject.SetActive(false);
			m_centerUI.gameObject.SetActive(false);
			m_rightUI.gameObject.SetActive(true);
		}
		else
		{
			m_leftUI.gameObject.SetActive(true);
			m_centerUI.gameObject.SetActive(true);
			m_rightUI.gameObject.SetActive(true);
			InitFriendChaser();
		}
		UIUtil.DisableAllTweens(m_grindPanel.gameObject);
	}

	/// <summary>
	/// Hides any friend-chase marker at once, with no reverse tween, and turns off the combo page
	/// that ShowMenu displayed.
	/// </summary>
	public override void HideMenu()
	{
		base.HideMenu();
		FriendChaseHideDone();
		m_GrindComboPage.gameObject.SetActive(false);
	}

	public override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Creates the five pools, all parented under m_assetPool with the counts given, and fills each
	/// one straight away through PopulateAssetPool.
	/// </summary>
	public void Initialise()
	{
		_pickupPool = new AssetPool(m_pickupBar, 10, m_assetPool);
		PopulateAssetPool(_pickupPool);
		_pickupPoolSmall = new AssetPool(m_pickupBarSmall, 2, m_assetPool);
		PopulateAssetPool(_pickupPoolSmall);
		_pickupPoolNoSkateboard = new AssetPool(m_pickupBarNoSkateboards, 2, m_assetPool);
		PopulateAssetPool(_pickupPoolNoSkateboard);
		_grindScoreCarrierPool = new AssetPool(m_grindScoreCarrier, 5, m_assetPool);
		PopulateAssetPool(_grindScoreCarrierPool);
		_subScoreCarrierPool = new AssetPool(m_subScoreCarrier, 5, m_assetPool);
		PopulateAssetPool(_subScoreCarrierPool);
	}

	/// <summary>
	/// Steps the pool's instance count until UpdateInstanceCountNextStep reports no more work. The
	/// parameter shadows the field of the same name, so the pool filled is whichever one is passed.
	/// </summary>
	private void PopulateAssetPool(AssetPool _pickupPool)
	{
		bool done = false;
		while (!done)
		{
			done = !_pickupPool.UpdateInstanceCountNextStep();
		}
	}

	/// <summary>
	/// Cancels the pending distance sound and detaches the popup, resets both tallies, and returns
	/// the live carrier plus any other pooled objects under the RailScore parent. It then clears
	/// the combo labels and hides the screen.
	/// </summary>
	internal void EndGame()
	{
		m_grindPanel.gameObject.SetActive(false);
		TweenPosition rightGridTween = m_rightGrid.GetComponent<TweenPosition>();
		rightGridTween.ResetToBeginning();
		if (_distanceInstance != null)
		{
			CancelInvoke("DistanceOut");
			_distanceInstance.SetActive(false);
			_distanceInstance.transform.parent = null;
		}
		_scoreMultiplierUpdater.Reset();
		_grindScoreUpdater.Reset();
		m_grindMultiplierValue = "x1";
		m_TotalGrindLabel.text = _grindScoreUpdater.GetCurrentValue().ToString();
		if (_currentGrindScoreCarrier != null)
		{
			ReturnTokenToPool(_currentGrindScoreCarrier.gameObject);
			_currentGrindScoreCarrier = null;
		}
		// The template itself is skipped, and only children recorded in _tokenLookup are returned,
		// so siblings that are not pooled are left alone.
		for (int i = 0; i < _grindScoreCurrent.parent.childCount; i++)
		{
			Transform child = _grindScoreCurrent.parent.GetChild(i);
			if (child == _grindScoreCurrent)
			{
				continue;
			}
			if (_tokenLookup.ContainsKey(child.gameObject))
			{
				ReturnTokenToPool(child.gameObject);
			}
		}
		GrindComboReset();
		HideMenu();
	}

	/// <summary>
	/// Pushes score, coins and distance into the chaser and copies the live sub-combo score into
	/// the current carrier. It then advances both tallies, writes their labels, and shows the
	/// recording button only while recording.
	/// </summary>
	public void Update()
	{
		if (IsScreenActive)
		{
			if (_friendChaser != null)
			{
				_friendChaser.UpdateProgress((int)UiInstance.m_Score, (int)UiInstance.m_Coins, UiInstance.m_Distance);
			}
			if (_currentGrindScoreCarrier != null)
			{
				_currentGrindScoreCarrier.m_score = SingletonMonoBehaviour<MiderelController>.Instance.SubGrindComboScore;
			}
			_grindScoreUpdater.Update();
			_scoreMultiplierUpdater.Update();
			m_TotalGrindLabel.text = _grindScoreUpdater.GetCurrentValue().ToString();
			// Once the multiplier animation has finished, the controller's value is shown
			// directly, so the label settles on the true multiplier; while it is running, the
			// animated value is shown.
			if (_scoreMultiplierUpdater.IsComplete)
			{
				_scoreMultiplier.text = "x" + SingletonMonoBehaviour<MiderelController>.Instance.CurrentScoreMultiplier;
			}
			else
			{
				_scoreMultiplier.text = "x" + _scoreMultiplierUpdater.GetCurrentValue();
			}
			if (_friendChaseInstance != null)
			{
				_friendChaseInstance.GetComponent<FriendChaserController>().SetProgress((int)UiInstance.m_Score);
			}
			// The button is toggled only when its state differs, so SetActive is not called every
			// frame.
			if (SingletonMonoBehaviour<MiderelVideoRecorder>.Instance.IsEveryplaySupported && m_EveryplayButton != null)
			{
				if (m_EveryplayButton.activeInHierarchy && !SingletonMonoBehaviour<MiderelVideoRecorder>.Instance.IsRecording)
				{
					m_EveryplayButton.SetActive(false);
				}
				else if (!m_EveryplayButton.activeInHierarchy && SingletonMonoBehaviour<MiderelVideoRecorder>.Instance.IsRecording)
				{
					m_EveryplayButton.SetActive(true);
				}
			}
		}
	}

	internal void UpdatePickups()
	{
		m_leftGrid.repositionNow = true;
	}

	/// <summary>
	/// Removes every SpringPosition component on the left grid's children; the callers then tell
	/// the grid to reposition.
	/// </summary>
	private void ClearPickupPositionTweens()
	{
		for (int i = 0; i < m_leftGrid.transform.childCount; i++)
		{
			SpringPosition spring = m_leftGrid.GetChild(i).GetComponent<SpringPosition>();
			if (spring != null)
			{
				Destroy(spring);
			}
		}
	}

	/// <summary>
	/// Takes a bar from the pool, records it, strips any leftover spring and clears its finish
	/// callbacks. It rewinds the position and alpha tweens and forces full alpha so a reused bar
	/// starts fresh, then attaches it to the left grid at full progress. BoostStart uses the Boost
	/// icon ("Icon_Graphic_Boost"), and only Skateboard shows a count.
	/// </summary>
	internal PickupBar CreatePickupBar(ePickups lPickup, float lTime)
	{
		AssetToken token = _pickupPool.Take();
		_tokenLookup.Add(token.assetGameObject, token);
		SpringPosition spring = token.assetGameObject.GetComponent<SpringPosition>();
		if (spring != null)
		{
			Destroy(spring);
		}
		PickupBar pickupBar = token.GetCachedComponent<PickupBar>();
		pickupBar.tweenPosition.onFinished.Clear();
		pickupBar.tweenPosition.ResetToBeginning();
		pickupBar.tweenAlpha.ResetToBeginning();
		pickupBar.tweenAlpha.enabled = false;
		pickupBar.tweenAlpha.gameObject.GetComponent<UIWidget>().alpha = 1f;
		ClearPickupPositionTweens();
		token.assetGameObject.SetActive(true);
		Generic.ObjectAttach(token.assetGameObject.transform, m_leftGrid.transform);
		m_leftGrid.repositionNow = true;
		pickupBar.progress = 1f;
		ePickups iconPickup = lPickup == ePickups.BoostStart ? ePickups.Boost : lPickup;
		SingletonMonoBehaviour<UI>.Instance.SetSprite(pickupBar.icon, string.Format("Icon_Graphic_{0}", iconPickup));
		if (lPickup == ePickups.Skateboard)
		{
			pickupBar.quantity.text = SingletonMonoBehaviour<UI>.Instance.m_Skateboards.ToString();
		}
		else
		{
			pickupBar.quantity.text = string.Empty;
		}
		return pickupBar;
	}

	/// <summary>
	/// Finish callback for a bar sliding out; UITweener.current is the tween that just ended. It is
	/// rewound and unhooked so a reused bar will not fire this again, the bar's alpha is restored,
	/// and the tween's parent (the pooled root) goes back to the pool before the grid reflows.
	/// </summary>
	public void PickupBarOutComplete()
	{
		UITweener tweener = UITweener.current;
		tweener.ResetToBeginning();
		tweener.RemoveOnFinished(new EventDelegate(PickupBarOutComplete));
		TweenAlpha tweenAlpha = UITweener.current.transform.parent.gameObject.GetComponentInChildren<TweenAlpha>();
		if (tweenAlpha != null)
		{
			tweenAlpha.ResetToBeginning();
			tweenAlpha.enabled = false;
			tweenAlpha.GetComponent<UIWidget>().alpha = 1f;
		}
		ReturnTokenToPool(UITweener.current.transform.parent.gameObject);
		ClearPickupPositionTweens();
		m_leftGrid.repositionNow = true;
	}

	public void CreateTempToast()
	{
		UIUtil.PlayTweenGroup(m_grindPanel.gameObject, tempAnimTest);
	}

	/// <summary>
	/// Reuses a single popup instance. It writes the localised metre text with the distance
	/// truncated (250.7 gives 250) and hooks the last TweenPosition on the first child to hide the
	/// popup when done. It then attaches the popup to the right grid, plays the in sound and
	/// schedules the out sound 2 seconds later.
	/// </summary>
	internal void ShowDistance(float lDistance)
	{
		if (_distanceInstance == null)
		{
			_distanceInstance = Instantiate<GameObject>(m_distancePopup);
		}
		UILabel label = Transform_FindInChildren.FindInChildren(_distanceInstance.transform, "Label").GetComponent<UILabel>();
		label.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("X_Metres"), (int)lDistance);
		TweenPosition[] tweens = _distanceInstance.transform.GetChild(0).GetComponents<TweenPosition>();
		tweens[tweens.Length - 1].AddOnFinished(new EventDelegate.Callback(DistanceAnimFinished));
		Generic.ObjectAttach(_distanceInstance.transform, m_rightGrid.transform);
		_distanceInstance.SetActive(true);
		m_rightGrid.repositionNow = true;
		SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClip(m_distanceIn, 1f, false, 1f);
		Invoke("DistanceOut", 2f);
	}

	private void DistanceOut()
	{
		SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClip(m_distanceOut, 1f, false, 1f);
	}

	/// <summary>
	/// Hides the popup and unparents it from the right grid; ShowDistance attaches it again next
	/// time.
	/// </summary>
	private void DistanceAnimFinished()
	{
		_distanceInstance.SetActive(false);
		_distanceInstance.transform.parent = null;
	}

	/// <summary>
	/// Uses a challenge-backed chaser when a friend challenge is active and a plain one otherwise,
	/// subscribes to its show and hide events, and seeds it with zero progress.
	/// </summary>
	private void InitFriendChaser()
	{
		_friendChaser = SingletonMonoBehaviour<ChallengeManager>.Instance.ActiveFriendChallenge != null ? new FriendChallengeChaser(SingletonMonoBehaviour<ChallengeManager>.Instance.ActiveFriendChallenge) : new FriendChaser();
		_friendChaser.OnShouldHideFriendChase += FriendChaseHideCallback;
		_friendChaser.OnShouldShowFriendChase += FriendChaseShowCallback;
		_friendChaser.UpdateProgress(0, 0, 0);
	}

	/// <summary>
	/// Replaces any existing marker with a fresh, inactive instance and starts it from the friend's
	/// score and the current score. It then loads the friend's picture into the marker's texture;
	/// the marker is attached and shown only once that load calls back.
	/// </summary>
	public void FriendChaseShowCallback(EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore lFriendChaseScore)
	{
		if (_friendChaseInstance != null)
		{
			DestroyImmediate(_friendChaseInstance);
			_friendChaseInstance = null;
		}
		_friendChaseInstance = Instantiate<GameObject>(m_friendChasePrefab);
		FriendChaserController controller = _friendChaseInstance.GetComponent<FriendChaserController>();
		_friendChaseInstance.gameObject.SetActive(false);
		controller.Init(lFriendChaseScore.Score, (int)UiInstance.m_Score);
		StartCoroutine(FacebookLoginManager.Singleton.LoadSocialNetworkProfilePictureAsync(lFriendChaseScore.ImageUrl, controller.texture, FriendChaseShowReadyCallback));
	}

	public void FriendChaseShowReadyCallback()
	{
		Generic.ObjectAttach(_friendChaseInstance.transform, m_FriendChaseAnchor.transform);
		m_rightGrid.Reposition();
		_friendChaseInstance.gameObject.SetActive(true);
	}

	/// <summary>
	/// Plays the slide tween backwards and hides the marker when the tween ends; does nothing if no
	/// marker exists.
	/// </summary>
	public void FriendChaseHideCallback()
	{
		if (_friendChaseInstance == null)
		{
			return;
		}
		Transform chaseTransform = _friendChaseInstance.transform.FindChild("Transform");
		TweenPosition tween = chaseTransform.GetComponent<TweenPosition>();
		tween.PlayReverse();
		tween.AddOnFinished(new EventDelegate.Callback(FriendChaseHideDone));
	}

	/// <summary>
	/// Hides and unparents the marker and unhooks this callback from its tween. HideMenu also calls
	/// it directly, skipping the tween.
	/// </summary>
	private void FriendChaseHideDone()
	{
		if (_friendChaseInstance != null)
		{
			_friendChaseInstance.gameObject.SetActive(false);
			_friendChaseInstance.transform.parent = null;
			Transform chaseTransform = _friendChaseInstance.transform.FindChild("Transform");
			TweenPosition tween = chaseTransform.GetComponent<TweenPosition>();
			tween.RemoveOnFinished(new EventDelegate(FriendChaseHideDone));
		}
	}

	/// <summary>
	/// Clears the combo labels and meter, shows the grind panel with its intro tweens, and slides
	/// the right grid and friend anchor forward. The anchor delay is 0 here and 0.7 in
	/// GrindComboEnd, so the forward move starts at once and the reverse move waits 0.7 seconds.
	/// </summary>
	public void GrindComboStart()
	{
		GrindComboReset();
		m_grindMultiplierValue = "x1";
		m_grindPanel.gameObject.SetActive(true);
		UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindAnimIn);
		TweenPosition rightGridTween = m_rightGrid.GetComponent<TweenPosition>();
		rightGridTween.PlayForward();
		TweenPosition anchorTween = m_FriendChaseAnchor.GetComponent<TweenPosition>();
		anchorTween.delay = 0f;
		anchorTween.PlayForward();
	}

	/// <summary>
	/// Returns the current carrier if one exists. Otherwise, when the template is known, it takes a
	/// new carrier from the pool, parents it beside RailScore, aims it from the template to the
	/// grind total label and seeds it with the sub-grind distance. It returns null when neither a
	/// carrier nor the template exists.
	/// </summary>
	private GrindScoreCarrier SpawnGrindScore()
	{
		if (_currentGrindScoreCarrier == null && _grindScoreCurrent != null)
		{
			AssetToken token = _grindScoreCarrierPool.Take();
			_tokenLookup.Add(token.assetGameObject, token);
			GameObject carrierObject = token.assetGameObject;
			carrierObject.SetActive(true);
			Generic.ObjectAttach(carrierObject.transform, _grindScoreCurrent.parent);
			GrindScoreCarrier carrier = carrierObject.GetComponent<GrindScoreCarrier>();
			carrier.m_clone = _grindScoreCurrent;
			carrier.m_target = m_TotalGrindLabel.transform;
			carrier.m_score = SingletonMonoBehaviour<UI>.Instance.m_SubGrindDistance;
			carrier.ResetPhysics();
			return carrierObject.GetComponent<GrindScoreCarrier>();
		}
		return _currentGrindScoreCarrier;
	}

	/// <summary>
	/// Like SpawnGrindScore, but it always makes a new carrier with the given score and calls
	/// SpotScore on it. That carrier is not stored in _currentGrindScoreCarrier, so it is tracked
	/// only in _tokenLookup.
	/// </summary>
	public void SpawnSubScore(int lScore)
	{
		if (_grindScoreCurrent != null)
		{
			AssetToken token = _subScoreCarrierPool.Take();
			_tokenLookup.Add(token.assetGameObject, token);
			GameObject carrierObject = token.assetGameObject;
			carrierObject.SetActive(true);
			Generic.ObjectAttach(carrierObject.transform, _grindScoreCurrent.parent);
			GrindScoreCarrier carrier = carrierObject.GetComponent<GrindScoreCarrier>();
			carrier.m_clone = _grindScoreCurrent;
			carrier.m_target = m_TotalGrindLabel.transform;
			carrier.m_score = lScore;
			carrier.ResetPhysics();
			carrier.SpotScore();
		}
	}

	/// <summary>
	/// Plays the fail or normal out tweens, lets the live carrier finish its animation instead of
	/// returning it, and sends the friend anchor back after 0.7 seconds.
	/// </summary>
	public void GrindComboEnd(bool lFail)
	{
		if (lFail)
		{
			UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindAnimOutFail);
		}
		else
		{
			UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindAnimOut);
		}
		if (_currentGrindScoreCarrier != null)
		{
			_currentGrindScoreCarrier.FinishAnimation();
			_currentGrindScoreCarrier = null;
		}
		TweenPosition anchorTween = m_FriendChaseAnchor.GetComponent<TweenPosition>();
		anchorTween.delay = 0.7f;
		anchorTween.PlayReverse();
	}

	/// <summary>
	/// For a multiplier N of 2 or more, writes "xN" into the next label slot. Its colour is lerped
	/// from start to end by N divided by m_ComboColorScale: with scale 10, N 5 gives the midpoint,
	/// and any N above 10 stays at the end colour. A multiplier of 1 always uses slot 7 with the
	/// "Grind" text; values below 1 do nothing.
	/// </summary>
	public void GrindComboMultiplier(int lMultiplier)
	{
		UI ui = SingletonMonoBehaviour<UI>.Instance;
		if (lMultiplier >= 2)
		{
			m_grindMultiplierValue = string.Format("x{0}", lMultiplier.ToString());
			UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindMultiplierPulse);
			Color comboColor = Color.Lerp(ui.m_ComboStartColor, ui.m_ComboEndColor, 1f / ui.m_ComboColorScale * lMultiplier);
			ui.m_GrindComboLabel[m_GrindComboSide].text = string.Format("x{0}", lMultiplier.ToString());
			ui.m_GrindComboLabel[m_GrindComboSide].gradientBottom = comboColor;
			ui.m_GrindComboLabel[m_GrindComboSide].color = comboColor;
			m_GrindComboPage.grindCombos[m_GrindComboSide].SetActive(true);
			m_GrindComboSide = (m_GrindComboSide + 1) % ui.m_GrindComboLabel.Length;
			if (lMultiplier % 5 == 0)
			{
				// Integer Random.Range excludes its upper bound, so indices run 1 to 10. Drawing
				// again until the index differs from the last one avoids a repeated word.
				int wordIndex = m_RandLast;
				while (wordIndex == m_RandLast)
				{
					wordIndex = UnityEngine.Random.Range(1, 11);
				}
				m_RandLast = wordIndex;
				ui.m_GrindComboLabel[m_GrindComboSide].text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("CoolWord{0}", wordIndex)).ToUpper();
				ui.m_GrindComboLabel[m_GrindComboSide].gradientBottom = comboColor;
				ui.m_GrindComboLabel[m_GrindComboSide].color = comboColor;
				m_GrindComboPage.grindCombos[m_GrindComboSide].SetActive(true);
				m_GrindComboSide = (m_GrindComboSide + 1) % ui.m_GrindComboLabel.Length;
			}
		}
		else if (lMultiplier == 1)
		{
			ui.m_GrindComboLabel[7].text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Grind");
			ui.m_GrindComboLabel[7].gradientBottom = ui.m_ComboStartColor;
			ui.m_GrindComboLabel[7].color = ui.m_ComboStartColor;
			m_GrindComboPage.grindCombos[7].SetActive(true);
		}
	}

	/// <summary>
	/// Resets the slot counter and grind distance, hides every combo label, fills the manual meter,
	/// and sets the ticker to the full-progress angle: Lerp(24,114,1) is 114, capped to 83.
	/// </summary>
	private void GrindComboReset()
	{
		m_GrindComboSide = 0;
		SingletonMonoBehaviour<UI>.Instance.m_GrindDistance = 0;
		for (int i = 0; i < SingletonMonoBehaviour<UI>.Instance.m_GrindComboLabel.Length; i++)
		{
			m_GrindComboPage.grindCombos[i].SetActive(false);
		}
		UISprite manualSprite = GetSprite("ManagedSprite GrindManual");
		manualSprite.fillAmount = 1f;
		manualSprite.color = m_grindManualColour;
		m_tickerWiggle.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Min(Mathf.Lerp(24f, 114f, 1f), 83f));
	}

	/// <summary>
	/// Fill and ticker follow progress, and the urgent colour shows below 0.25. The angle is 24 +
	/// 90·p capped at 83, so 0.5 gives 69 and anything above about 0.656 gives 83.
	/// </summary>
	public void GrindManualProgress(float lProgress)
	{
		UISprite manualSprite = GetSprite("ManagedSprite GrindManual");
		manualSprite.fillAmount = lProgress;
		manualSprite.color = lProgress < 0.25f ? m_grindManualColourUrgent : m_grindManualColour;
		m_tickerWiggle.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Min(Mathf.Lerp(24f, 114f, lProgress), 83f));
	}

	public void GrindNewRail()
	{
		_currentGrindScoreCarrier = SpawnGrindScore();
	}

	public void GrindReset()
	{
	}

	public void GrindManualEnabled(bool lState)
	{
	}

	/// <summary>
	/// Lets the current carrier finish its animation and forgets it, so the next GrindNewRail
	/// spawns a new one.
	/// </summary>
	public void GrindEnd()
	{
		if (_currentGrindScoreCarrier == null)
		{
			return;
		}
		_currentGrindScoreCarrier.FinishAnimation();
		_currentGrindScoreCarrier = null;
	}

	/// <summary>
	/// Adds to the grind tally and pulses the score; the tally reaches the run score only in
	/// GrindSuccessAnimEnd.
	/// </summary>
	public void QueueGrindScore(int lSubScore)
	{
		_grindScoreUpdater.IncrementScore(lSubScore);
		UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindScorePulse);
	}

	/// <summary>
	/// Skips the grind tally and adds straight to the run score.
	/// </summary>
	public void QueueSpotScore(int lSubScore)
	{
		SingletonMonoBehaviour<UI>.Instance.AddScore(lSubScore);
	}

	/// <summary>
	/// Does the same as the completed-tutorial branch of ShowMenu, for when the tutorial ends while
	/// this screen is showing.
	/// </summary>
	public void TutorialComplete()
	{
		m_leftUI.gameObject.SetActive(true);
		m_centerUI.gameObject.SetActive(true);
		m_rightUI.gameObject.SetActive(true);
		InitFriendChaser();
	}

	/// <summary>
	/// Banks the tally's current value into the run score and then clears it. GrindFailAnimEnd
	/// clears without banking, so a failed combo adds nothing from its tally.
	/// </summary>
	public void GrindSuccessAnimEnd()
	{
		SingletonMonoBehaviour<UI>.Instance.AddScore(_grindScoreUpdater.GetCurrentValue());
		_grindScoreUpdater.Reset();
		m_grindMultiplierValue = "x1";
		m_TotalGrindLabel.text = _grindScoreUpdater.GetCurrentValue().ToString();
		UIUtil.PlayTweenGroup(GetLabel("ManagedLabel HUDScore").gameObject, 0);
	}

	public void GrindFailAnimEnd()
	{
		_grindScoreUpdater.Reset();
		m_grindMultiplierValue = "x1";
		m_TotalGrindLabel.text = _grindScoreUpdater.GetCurrentValue().ToString();
	}

	public void GrindMultiplierAnimDone()
	{
	}

	/// <summary>
	/// Reverses the right-grid slide started in GrindComboStart.
	/// </summary>
	public void GrindComboMeterOffScreenCallback()
	{
		TweenPosition rightGridTween = m_rightGrid.GetComponent<TweenPosition>();
		rightGridTween.PlayReverse();
	}

	/// <summary>
	/// Starts the tally at the controller's present multiplier, raises the controller by i, and
	/// animates the tally up by the same amount while the label tint plays. For example, 3 plus 2
	/// counts from 3 to 5.
	/// </summary>
	public void AddToScoreMultiplier(int i)
	{
		_scoreMultiplierUpdater.SetCurrentScore(SingletonMonoBehaviour<MiderelController>.Instance.CurrentScoreMultiplier);
		SingletonMonoBehaviour<MiderelController>.Instance.IncrementSessionScoreMultiplier(i);
		_scoreMultiplierUpdater.IncrementScore(i);
		_scoreMultiplier.GetComponent<TweenColor>().PlayForward();
	}

	/// <summary>
	/// Records this request and drops any older than the window; if enough remain, the upsell popup
	/// opens. Requests at 0s and 6s with window 10 and count 2 leave two entries and open it, while
	/// requests at 0s and 12s leave one. If no bar is showing, a new one is set up and
	/// RemoveNoSkateboard is scheduled 2 seconds later.
	/// </summary>
	internal void ShowNoSkateboards()
	{
		mSkateboardRequestTime.Add(SelnoRelTime.UtcNow);
		mSkateboardRequestTime.RemoveAll(x => x < SelnoRelTime.UtcNow.AddSeconds(-noSkateboardUpsellTimeWindow));
		if (mSkateboardRequestTime.Count >= noSkateboardUpsellDoubleTapCount)
		{
			DisplayNoSkateboardsPopup();
		}
		if (noSkateboardSprite != null)
		{
			return;
		}
		AssetToken token = _pickupPoolNoSkateboard.Take();
		_tokenLookup.Add(token.assetGameObject, token);
		GameObject barObject = token.assetGameObject;
		barObject.SetActive(true);
		SpringPosition spring = barObject.GetComponent<SpringPosition>();
		if (spring != null)
		{
			Destroy(spring);
		}
		ClearPickupPositionTweens();
		Generic.ObjectAttach(barObject.transform, m_leftGrid.transform);
		m_leftGrid.repositionNow = true;
		UISprite progressSprite = Transform_FindInChildren.FindInChildren(barObject.transform, "Progress").GetComponent<UISprite>();
		progressSprite.fillAmount = 0f;
		UISprite iconSprite = Transform_FindInChildren.FindInChildren(barObject.transform, "Sprite Icon").GetComponent<UISprite>();
		SingletonMonoBehaviour<UI>.Instance.SetSprite(iconSprite, "Icon_Graphic_Skateboard");
		Transform_FindInChildren.FindInChildren(barObject.transform, "Quantity").GetComponent<UILabel>().text = SingletonMonoBehaviour<UI>.Instance.m_Skateboards.ToString();
		TweenPosition tweenPosition = barObject.transform.GetComponentInChildren<TweenPosition>();
		tweenPosition.PlayForward();
		tweenPosition.ResetToBeginning();
		tweenPosition.enabled = true;
		TweenAlpha tweenAlpha = barObject.transform.GetComponentInChildren<TweenAlpha>();
		tweenAlpha.PlayForward();
		tweenAlpha.ResetToBeginning();
		tweenAlpha.enabled = true;
		noSkateboardSprite = progressSprite;
		Invoke("RemoveNoSkateboard", 2f);
	}

	private void DisplayNoSkateboardsPopup()
	{
		UISingletonScreen<SkateboardUpsellPopup>.Instance.ShowMenuWhenReady();
	}

	/// <summary>
	/// Slides the bar out in reverse, and PickupBarOutComplete returns it to its pool when the
	/// tween ends. Clearing noSkateboardSprite lets the next request make a fresh bar.
	/// </summary>
	private void RemoveNoSkateboard()
	{
		TweenPosition tween = noSkateboardSprite.transform.parent.GetComponent<TweenPosition>();
		tween.AddOnFinished(new EventDelegate.Callback(PickupBarOutComplete));
		tween.PlayReverse();
		tween.ResetToBeginning();
		tween.enabled = true;
		noSkateboardSprite = null;
	}

	internal void DestroyCarrier(GameObject gameObject)
	{
		ReturnTokenToPool(gameObject);
	}

	/// <summary>
	/// Returns the token and drops its entry. A GameObject that is not a recorded pooled root, or
	/// was already returned, only logs an error.
	/// </summary>
	private void ReturnTokenToPool(GameObject gameObject)
	{
		if (_tokenLookup.ContainsKey(gameObject))
		{
			AssetToken token = _tokenLookup[gameObject];
			token.Return();
			_tokenLookup.Remove(gameObject);
		}
		else
		{
			Debug.LogError("This should not error!! Was the gameobject the root of the pooled prefab? Or Has the gameobject already been returned? See Alex ");
		}
	}

	/// <summary>
	/// Copies the keys first because ReturnTokenToPool removes entries, and a Dictionary cannot be
	/// changed while it is being enumerated.
	/// </summary>
	public void ReturnAllTokensToPool()
	{
		GameObject[] pooledObjects = new GameObject[_tokenLookup.Count];
		int index = 0;
		foreach (KeyValuePair<GameObject, AssetToken> entry in _tokenLookup)
		{
			pooledObjects[index++] = entry.Key;
		}
		for (index = 0; index < pooledObjects.Length; index++)
		{
			ReturnTokenToPool(pooledObjects[index]);
		}
	}

	public void ButtonPause()
	{
		UISingletonScreen<PauseMenu>.Instance.ShowMenu();
		SingletonMonoBehaviour<MyGamezSDKHelper>.Instance.InGamePause();
	}

	/// <summary>
	/// The back button pauses the game before the base handling runs.
	/// </summary>
	protected override void BackButton()
	{
		ButtonPause();
		base.BackButton();
	}

	/// <summary>
	/// Turns player control off and sets up the purchase tutorial UI.
	/// </summary>
	public void LockControls()
	{
		SingletonMonoBehaviour<MiderelController>.Instance.ControlState = MiderelController.eControlState.Off;
		UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
	}

	private class AssetTokenLookup
	{
		public AssetToken token;
		public AssetPool pool;
	}
}
