/*
 * Runs the game's top-level UI flow: screen fades, the move between the front-end menu and an
 * endless run, per-run score and coin tallies, and the stack of screens shown after a run.
 * FadeScreen arms a small fade state machine, Update walks it from Delay to FadeIn or FadeOut and
 * starts the TweenAlpha, and FadeCallback finishes it by running the stored callback. A run starts
 * when PlayEndlessStartCallback launches the PlayEndless coroutine, which builds the track, resets
 * state and plays the intro; IntroCutsceneEndCallback then starts play. The pause-menu exit and
 * restart paths fade to black, tear the run down and ask GameController to rebuild the track, and
 * their TrackBuilt callbacks return to the front end or begin a new run. Per-run counters are
 * zeroed by ResetValues and grown by AddCoins, AddScore and AddScoreMultiplier.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using FFStats;
using EvneDor.Facebook.SignIn;
using EvneDor.SignIn.Request;
using EvneDor.Leaderboards.Standard;



using BrivaRo.Adverts;

public class UI : UIBase<UI>
{
    private GameController.backButtonDelegate m_prevBackButtonCallback = null;

    public delegate void UICallback();
    public delegate void WaitBackButtonPressedDelegate();

    /// <summary>
    /// Refreshed every frame in Update from MiderelController.Distance, truncated to an int, and
    /// zeroed by ResetValues.
    /// </summary>
    [System.NonSerialized][HideInInspector] public int m_Distance;

    [System.NonSerialized][HideInInspector] public int m_GrindDistance;
    /// <summary>
    /// Copied every frame in Update from MiderelController.SubGrindComboScore.
    /// </summary>
    [System.NonSerialized][HideInInspector] public int m_SubGrindDistance;
    /// <summary>
    /// These three counts are loaded from user settings by UpdateValues; m_Skateboards is then
    /// lowered by UseSkateboard.
    /// </summary>
    [System.NonSerialized][HideInInspector] public int m_Skateboards;
    [System.NonSerialized][HideInInspector] public int m_BoostStarts;
    [System.NonSerialized][HideInInspector] public int m_ScoreBoosts;

    public GameObject	m_MainCameraGO;
    public GameObject	m_AvertControls;
    public Material		m_BlurredBackgroundMaterial;
    public TextMesh		m_ScoreTextMesh;
    public TextMesh		m_ScoreTitleTextMesh;
	public CameraBehaviourFollowCutscene	m_CutsceneCameraBehaviour;
	public Color			m_HilightColor;
	
	public Transform		m_IntroCharacterPosition;
	public Transform		m_CutsceneCameraTransform;
	public Transform[]		m_CharacterCameraList;
	public AudioPoolClip	m_Sting;

	[HeaderAttribute("-Friends-")]
    public UIGrid           m_FriendsGrid;

    public Transform		m_LeaderboardSelect;
    public GameObject       m_ResultsEntry;
    public GameObject       m_ResultsEntryPlayer;
	public Transform		m_ResultsSelect;

	[HeaderAttribute("-HUD-")]
    public UIFont			m_dynamicFontCache;

    [HeaderAttribute("-Grind Combo-")]
    public UILabel[]		m_GrindComboLabel;
    public Color            m_ComboStartColor;
    public Color            m_ComboEndColor;
    public float            m_ComboColorScale;

	[HeaderAttribute("-Tutorial-")]
    public PurchaseTutorial	PurchaseTutorial;
	
    [HeaderAttribute("-Debug-")]
    public Transform		m_DebugControlStart;
    public Transform		m_DebugControlDo;
    public Transform		m_DebugControlEnd;
    public GameObject		m_DebugControlPanel;

    public UIAtlas[]		m_AtlasList;
	
	public AudioPoolRandomClip m_RadialMenuAudio_MoveHeavy;
	public AudioPoolRandomClip m_RadialMenuAudio_MoveLight;
	
	/// <summary>
	/// Per-run coin counts held as ObscuredInt. AddCoins adds to m_BoostCoins only while
	/// PickupManager reports a boost, and ResetValues zeroes all three.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BoostCoins = 0;
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_MagnetCoins = 0;
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_PickupCounter = 0;

	/// <summary>
	/// Run score, grown by AddScore and AddScoreMultiplier and zeroed by ResetValues.
	/// </summary>
	[System.NonSerialized][HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_Score = 0;

	[System.NonSerialized][HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_Tokens = 0;
	[System.NonSerialized][HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_Coins = 0;
	[System.NonSerialized][HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_WitchCoins = 0;
	
	/// <summary>
	/// When true, AddCoins credits twice the collected coins to m_Coins and m_BoostCoins.
	/// </summary>
	[System.NonSerialized][HideInInspector] public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool m_DoubleCoinIAP = false;

	[HeaderAttribute("-RateThisApp-")]
	public string m_RatingAppleAppStoreURL = string.Empty;
	public string m_RatingGooglePlayURL = string.Empty;
	public string m_RatingAmazonAppStoreURL = string.Empty;
	public string m_RatingWindowsPhoneAppStoreURL = string.Empty;
	public string m_RatingWindowsAppStoreURL = string.Empty;

    /// <summary>
    /// Public wrapper over m_OnWaitBackButtonPressed that logs each subscribe and unsubscribe;
    /// WaitCancelButtonCallback invokes the combined delegate.
    /// </summary>
    public event WaitBackButtonPressedDelegate OnWaitBackButtonPressed
    {
        add
        { 
            m_OnWaitBackButtonPressed += value;
            MoonBug.Log( "Adding callback to OnWaitBackButtonPressed" );
        }
        remove
        { 
            m_OnWaitBackButtonPressed -= value;
            MoonBug.Log( "Removing callback from OnWaitBackButtonPressed" );
        }
    }
    
    bool m_InterstitialPending = false;

	/// <summary>
	/// m_ScreenFade is the TweenAlpha under the Fade panel, found in Awake. m_FadeState is the
	/// current step, and m_NextFadeState is the step Update moves to once the Delay step runs out.
	/// </summary>
	private TweenAlpha		m_ScreenFade;
	private UICallback      m_FadeCallback;
	private enum eFadeState { None, FadeIn, FadeOut, Delay }
	private eFadeState      m_FadeState;
	private eFadeState      m_NextFadeState;
	/// <summary>
	/// Counted down with unscaled time, so a queued fade still goes ahead while Pause holds
	/// Time.timeScale at 0.
	/// </summary>
	private float			m_FadeStateDelay;

    private bool			m_FirstBoot = false;
    
	private int				m_GrindComboSide;
	
	[SerializeField]
	private Texture2D		m_BlurredBackground;

	private HUDEndlessPage	m_HUDEndlessPage;

	//  Keeps a reference to fade panel for efficiency
	private GameObject 		m_FadePanelGameObject;
	/// <summary>
	/// Set true by the FadeOut step and false by the FadeIn step. FadeCallback hides the Fade panel
	/// only when this is true, so the panel stays up after fading in and is removed after fading
	/// out.
	/// </summary>
	private bool 			m_DisableFadePanelOnComplete = false;

	/// <summary>
	/// Write-only: assigning it turns the main camera object on or off.
	/// </summary>
	public bool MainCameraGO
	{
		set { m_MainCameraGO.SetActive(value); }
	}

	// Propery to keep and update the current amount of coins the player has in the boost
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt BoostCoins
	{
		get { return m_BoostCoins; }
		set { m_BoostCoins = value; } 
	}

	// Propery to keep and update the current amount of coins the player has in the magnet
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt MagnetCoins
	{
		get { return m_MagnetCoins; }
		set { m_MagnetCoins = value; }
	}
	
	//-- Ammount of times we pickup coins or gems
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt PickupCounter
	{
		get { return m_PickupCounter; }
		set { m_PickupCounter = value; }
	}
    
    public int UsedSkateboards { get; set; }
	
	public HUDEndlessPage GetHUDEndlessPage
	{
		get { return m_HUDEndlessPage; }
	}
    
    private int				m_UsedSkateboards;
	private bool			m_EveryPlayEnabled = true;
    private WaitBackButtonPressedDelegate       m_OnWaitBackButtonPressed;
    /// <summary>
    /// Set by SetEveryplayUiAvailability when the share button is removed, and read back there to
    /// reattach the button's parent if recording support is reported later.
    /// </summary>
    private Transform		_pauseReattach; //-- Used to keep a track of the parent of the Pause Menu share button incase of an android device which cannot run Everyplay. This is so we can reinstate if the properties of that device were to change.

	
	/// <summary>
	/// The Fade panel is shown first so that GetComponentInChildren, which skips inactive objects
	/// by default, can find its TweenAlpha. If the lookup fails, the error is logged and execution
	/// carries on.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		UIPanel fade_panel = DisplayPanel("Fade", true);
		
		if(fade_panel == null)
		{
			MoonBug.LogError("Fade panel came back as null");
		}
		
		m_ScreenFade = fade_panel.GetComponentInChildren<TweenAlpha>();


		// Cached so GetHUDEndlessPage and ResetGame reach the HUD page without going through the
		// singleton again.
		m_HUDEndlessPage = HUDEndlessPage.Instance;
	}
	
	// Use this for initialization
	void Start() 
	{
        
        // Sets the localised high-score title, warms the dynamic font sizes and initialises the
        // HUD page once, at scene start.
        m_ScoreTitleTextMesh.text = LocalisationManager.Instance.GetLocalisation( LocalisationEnum.HiScore.ToString() );

        PrepareDynamicFont();

		HUDEndlessPage.Instance.Initialise();
        
        
        
	}
	
	// Update is called once per frame
	void Update() 
	{
		m_Distance = (int) MiderelController.Instance.Distance;
		m_SubGrindDistance = MiderelController.Instance.SubGrindComboScore;

		//-- Cache Fade Panel because finding is slow
		if (m_FadePanelGameObject == null)
		{
			// Looked up only once. "Fade" goes through the overridden GetPanel, so a CHINA_Fade
			// panel is used if one exists.
			m_FadePanelGameObject = GetPanel("Fade").gameObject;
		}

		switch(m_FadeState)
		{
			case eFadeState.None:
				break;
			
			case eFadeState.Delay:
				
				// Unscaled time lets the delay expire during a pause. For example, a 0.25 s delay
				// ends after about 0.25 real seconds even at timeScale 0.
				m_FadeStateDelay -= Time.unscaledDeltaTime;
            
				if(m_FadeStateDelay <= 0)
				{
					m_FadeState = m_NextFadeState;
				}
				
				break;

            case eFadeState.FadeIn:
                if (!m_FadePanelGameObject.activeInHierarchy)
                {
                    DisplayPanel("Fade", true);
                }

                // The tween starts only on a frame shorter than 0.2 s. On a longer frame the state
                // stays FadeIn and is tried again next frame. deltaTime is scaled, so at timeScale
                // 0 it is 0 and passes the check.
                if(Time.deltaTime < 0.2)
                {
                    m_FadeState = eFadeState.None;
                    // Direction is forced to Reverse before ResetToBeginning so that the reset and
                    // PlayReverse agree on which end the tween starts from.
                    if(m_ScreenFade.direction == AnimationOrTween.Direction.Forward)
                    {
                        m_ScreenFade.Toggle();
                    }
                    m_ScreenFade.ResetToBeginning();
                    m_ScreenFade.PlayReverse();                
                }
                m_DisableFadePanelOnComplete = false;
                break;
            
            case eFadeState.FadeOut:
                if (!m_FadePanelGameObject.activeInHierarchy)
                {
                    DisplayPanel("Fade", true);
                }

                if (Time.deltaTime < 0.2)
                {
                    m_FadeState = eFadeState.None;
                    
                    // Mirror of the FadeIn step: direction is forced to Forward before resetting
                    // and playing forward.
                    if (m_ScreenFade.direction == AnimationOrTween.Direction.Reverse)
                    {
                        m_ScreenFade.Toggle();
                    }
                    
                    m_ScreenFade.ResetToBeginning();
                    m_ScreenFade.PlayForward();
                }
                m_DisableFadePanelOnComplete = true;
                break;
		}
    }

    public void InitStore(StoreFront[] lStoreFrontList)
    {
        StoreManager.Instance.InitStore(lStoreFrontList);
    }

	//-- Called on UI start when the player comes back to main menu and backend needed loaded
	public void StartFrontend()
	{
		ResetGame();
		m_MainCameraGO.SetActive(true);
		GameController.Instance.SetCameraBehaviour("FollowCutsceneStatic", true);
		m_CutsceneCameraBehaviour.CamersShake = true;
		MiderelController.Instance.AnimationPrefix = MiderelController.eAnimationPrefix.Outfits;

		FrontendCharacterUpdate();

        //-- High score
        m_ScoreTextMesh.text = User.Instance.BestScore.ToString();
        m_ScoreTextMesh.transform.parent.gameObject.SetActive(true);
        
        SetEveryplayUiAvailability();
		PurchaseTutorial.ShowMenu();
    }
    
	public void StartFrontendStartCallback()
	{
		LoadingScreen.Instance.HideMenu();
	}
    
	/// <summary>
	/// Hides the run floor, moves the character to m_IntroCharacterPosition and plays the FrontEnd
	/// animation with no blend.
	/// </summary>
	public void FrontendCharacterUpdate()
	{	
		MiderelController.Instance.m_FloorTransform.gameObject.SetActive(false);
		MiderelController.Instance.m_MiderelAnimationTransform.gameObject.SetActive(true);
		MiderelController.Instance.m_MiderelTransform.position = m_IntroCharacterPosition.position;
		MiderelController.Instance.m_MiderelTransform.rotation = m_IntroCharacterPosition.rotation;
		CharacterManager.Instance.ResetShadow();
		MiderelController.Instance.PlayAnimationInstant("FrontEnd");
	}
	
	/// <summary>
	/// Runs every subscriber of OnWaitBackButtonPressed and then hands the global back button back,
	/// undoing ShowWaitCancelButton(true).
	/// </summary>
	public void WaitCancelButtonCallback()
	{
        MoonBug.Log("Running UI.WaitCancelButtonCallback");

        m_OnWaitBackButtonPressed();
        GameController.Instance.BackButtonEnabled = true;
    }

    /// <summary>
    /// Expects a direct child named BackButton on the panel. While the cancel button is shown, the
    /// global back button is disabled so that cancel is the only back action.
    /// </summary>
    public void ShowWaitCancelButton(UIPanel lCurrentWaitPanel, bool lShow)
    {
        Transform btnCancel = lCurrentWaitPanel.transform.FindChild("BackButton");
        btnCancel.gameObject.SetActive(lShow);

        //-- Cancel has highest priority
        if (lShow)
        {
            GameController.Instance.BackButtonEnabled = false;
        }
        else
        {
            GameController.Instance.BackButtonEnabled = true;
        }
    }

    public void DisplayWaitPanelWithCancelButton(bool lShow)
    {

        // DisplayPanel returns the Wait panel it toggled, so the same panel object feeds the
        // cancel-button logic.
        UI.Instance.ShowWaitCancelButton(UI.Instance.DisplayPanel("Wait", lShow), lShow);

    }
    
	/// <summary>
	/// Shows the loading screen with its progress reset. AchievmentInit is currently empty.
	/// </summary>
	public void BeginGame()
	{	
        LoadingScreen.Instance.ShowMenu();
        LoadingScreen.Instance.ResetLoadingProgress();
	
		AchievmentInit();
	}
    
	/// <summary>
	/// Order matters here: loading is hidden, the front end and main menu are set up behind the
	/// cover, and only then does a white cover fade out after 0.25 s.
	/// </summary>
	public void LoadingEndCallback()
	{
		LoadingScreen.Instance.HideMenu();
		
		StartFrontend();
		MainMenuDisplay();
		
        //-- Let loading screen exit
        FadeScreen(false, Color.white, null, 0.25f);
	}
    
	/// <summary>
	/// For each registered panel, resets the first ResetAnimations component found under it, if
	/// there is one.
	/// </summary>
	private void ResetPanelAnimations( )
	{
		foreach(KeyValuePair<string, UIPanel> kvp in m_PanelList)
		{
			ResetAnimations reset = kvp.Value.GetComponentInChildren<ResetAnimations>();
			
			if(reset != null)
			{
				reset.DoReset();
			}
		}
	}
	
	/// <summary>
	/// Returns false only when the built-in version is older than the server's required version. It
	/// also returns true when offline or when no requirement is set. Fields are compared as
	/// integers from left to right, and the first differing field decides.
	/// </summary>
	public bool CheckVersion()
	{
        if (GameController.Instance.HasInternet == false || string.IsNullOrEmpty(GameController.Instance.selnoRelter.RequiredClientVersion))
        {
            return true;
        }
        
		string[] sv = GameController.Instance.selnoRelter.RequiredClientVersion.Split('.');
		// Fixed version of this client, split into the same dot-separated fields as the
		// requirement.
		string[] av = "1.03.00.4639".Split('.');

		int v_2, v_1;
		
		for (int i = 0; i < sv.Length; i++)
		{
			// A field that fails to parse ends the check with true. Leading zeros don't matter: a
			// required "1.04" gives field 1 as 4 against the built-in 3, so the result is false. A
			// required "1.02" gives 3 > 2, so the result is true.
			if (int.TryParse(sv[i], out v_2) && int.TryParse(av[i], out v_1))
			{
				if (v_1 < v_2)
				{
					return false;
				}
				
				if (v_1 > v_2)
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Does not start the tween; it only stages the fade. It disables the tween, sets the start
	/// value and the colour alpha (0.01 for fade-in, 1 for fade-out) and enters Delay. Update then
	/// switches to the chosen step after lDelay unscaled seconds. A second call before the first
	/// finishes replaces the stored callback.
	/// </summary>
	public void FadeScreen(bool lFadeIn, Color lColor, UICallback lCallback, float lDelay = 0)
	{
        m_FadeStateDelay	= lDelay;
        m_FadeCallback		= lCallback;

	    m_ScreenFade.enabled = false;

        m_FadeState 		= eFadeState.Delay;

        if (lFadeIn)
		{
			m_ScreenFade.value = 0.01f;
			lColor.a = 0.01f;
			GetSprite("ManagedSprite Fade").color = lColor;
			m_NextFadeState = eFadeState.FadeIn;
		}
		else
		{
			m_ScreenFade.value = 1;
			lColor.a = 1;
			GetSprite("ManagedSprite Fade").color = lColor;
			m_NextFadeState = eFadeState.FadeOut;
		}
	}
	
	/// <summary>
	/// The field is cleared before the callback runs, so a callback that calls FadeScreen again can
	/// store its own callback without that one being wiped afterwards.
	/// </summary>
	public void FadeCallback()
	{
		if(m_FadeCallback != null)
		{
			UICallback callback = m_FadeCallback;
			m_FadeCallback = null;
			callback();
		}
		
		//  Node Cached fade panel hare because it swaps with its custom screen
		if (m_DisableFadePanelOnComplete)
		{
			DisplayPanel("Fade", false);	
		}
}
	
	/// <summary>
	/// Turns off the Flash panel, and FlashDeathCallback does the same for FlashDeath.
	/// </summary>
	public void FlashCallback()
	{
        UIPanel obj = GetPanel("Flash");
		obj.gameObject.SetActive(false);
	}
	
	public void FlashDeathCallback()
	{
        UIPanel obj = GetPanel("FlashDeath");
		obj.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Passes this object's name and the handler's name to the billing SDK, which reports its
	/// result to MyGamezExitCallback as a string.
	/// </summary>
	public void ExitApplicationCallback()
	{
		MySDKCaller.Billing.Instance.Exit(base.name, "MyGamezExitCallback");
	}

	// Callback must have on parameter as string
	void MyGamezExitCallback(string lResult)
	{
		Debug.Log("MyGamezExitCallback Result received: Result=" + lResult);
		// Only the exact result "1" quits the application; any other result leaves the game
		// running.
		if("1".Equals(lResult))
		{
			Application.Quit();
		}
	}
	
	private void ExitApplicationYesCallback()
	{
		Application.Quit();
	}
	
	/// <summary>
	/// Switches to menu music with the Theatre ambience, opens the main menu and refreshes the
	/// challenge alert count with 0.
	/// </summary>
	private void MainMenuDisplay()
	{
		//-- Checks
		MusicBehaviour.Instance.playing = MusicBehaviour.Music.Menu;
		MusicBehaviour.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Theatre;

		MainMenuScreen.Instance.ShowMenu();
		ChallengeManager.Instance.UpdateAlertValue(0);        
    }
	
	private void AchievmentInit()
	{
	}
	
	void AchievmentInitCallback(bool lResult)
	{
	}

	public void EarnCallback()
	{
	}
	
	/// <summary>
	/// Music is paused while the MENU_OFFERS advert plays. WatchVideoCallback unpauses it whatever
	/// the result.
	/// </summary>
	public void WatchCallback()
	{
		MusicBehaviour.Instance.PauseMusic(true);
        MiderelAdverts.Instance.DisplayAdvert(MiderelAdverts.AdSector.MENU_OFFERS, WatchVideoCallback);
    }

    private void WatchVideoCallback(AdvertDisplayResult lResult)
    {
        MusicBehaviour.Instance.PauseMusic(false);

        // Only a fully watched advert logs the metric and refreshes the TopRightBar currency
        // labels on the MainMenu panel.
        if (lResult == AdvertDisplayResult.Watched)
        {
            MetricsManager.LogEvent("MainMenu_WatchedVideo");
            string tmp = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.TapjoyPointsEarned.ToString());
            RefreshCurrency("MainMenu", "TopRightBar");
        }
    }
	
	/// <summary>
	/// Colours the named child's sprite with m_HilightColor when lStatus is true and white
	/// otherwise. The child must exist and carry a UISprite.
	/// </summary>
	public void ButtonSetting(Transform lRoot, string lName, bool lStatus)
	{
		Transform button = lRoot.FindChild(lName); 
		UISprite sprite = button.GetComponent<UISprite>();
		
		sprite.color = lStatus ? m_HilightColor : Color.white;
	}

	public void PlayEndlessStartCallback()
	{
		StartCoroutine(PlayEndless());
	}
	
	/// <summary>
	/// The Fill panel covers the screen, and a one-frame wait follows before the track work begins.
	/// FinishInitialisingTrack is stepped by hand, and each value it yields is forwarded, so
	/// everything below waits until the track is finished.
	/// </summary>
	private IEnumerator PlayEndless()
	{
		DisplayPanel("Fill", true);
		
		yield return 0;

		Character.Instance.StopAllAnimation();
		
		IEnumerator tmr = GameController.Instance.FinishInitialisingTrack();
        while( tmr.MoveNext() )
        {
		    yield return tmr.Current;
        }

		ResetGame();
		MiderelController.Instance.NewGame();
        ChallengeManager.Instance.ResetSingleRunStats();
        GameController.Instance.GameIntro();
		
		//-- Performing track clear cleanup a few frames later.
		this.InvokeFrameFF("PLayClearInvoke", 2);

		MusicBehaviour.Instance.playing		= MusicBehaviour.Music.None;
		MusicBehaviour.Instance.PlayingAmbient = MusicBehaviour.eAmbient.None;

        if (GameController.Instance.tutorialComplete)
        {
			MissionManager.Instance.ToastCurrentProgress();
        }
		
		MessageManager.Instance.OnNewRunStarted();
        
		CutsceneManager.Instance.PlayCutscene("GameIntro");
		MiderelController.Instance.PlayAnimationInstant("GameStart");

		// Scheduled for the length of the GameStart animation, in scaled time, so the run starts
		// when the intro animation ends.
		Invoke("IntroCutsceneEndCallback", MiderelController.Instance.AnimationTime("GameStart"));
		
		yield return 0;
		DisplayPanel("Fill", false);
    }

	/// <summary>
	/// Unloads unused assets, readies the pickup pool and re-prepares both dynamic font sizes.
	/// </summary>
	public void PLayClearInvoke()
	{
		Resources.UnloadUnusedAssets();
        PickupManager.Instance.PreparePickups();
        PrepareDynamicFont();
    }
    
    /// <summary>
    /// Sends UIResetGame to this object and its children without requiring a receiver, then resets
    /// the save-me screen, Scylla, the character pose and the run counters. UpdateValues runs after
    /// ResetValues so the boost counts are read fresh from storage.
    /// </summary>
    public void ResetGame()
	{
		BroadcastMessage("UIResetGame", SendMessageOptions.DontRequireReceiver);

        SaveMeScreen.Instance.Reset();
		Scylla.Instance.ResetScylla();
		Scylla.Instance.m_ScyllaSub.gameObject.SetActive(false);
		MiderelController.Instance.SetInitialPositionAndRotation(Vector3.zero, Quaternion.identity);
		ResetValues();
		UpdateValues();

        //-- Return all tokens and set all bad combos back to initial pool
		UI.Instance.GetHUDEndlessPage.ReturnAllTokensToPool();
    }

    /// <summary>
    /// Sends UIResetValues to the hierarchy before zeroing the score, coin, distance, token, boost,
    /// magnet, pickup and skateboard-use counters.
    /// </summary>
    public void ResetValues()
    {
		BroadcastMessage("UIResetValues", SendMessageOptions.DontRequireReceiver);
        
		m_Score = 0;

		m_Coins = 0;
        m_Distance = 0;
        m_Tokens = 0;

        m_BoostCoins = 0;
        m_MagnetCoins = 0;
        m_PickupCounter = 0;
		m_UsedSkateboards = 0;
    }
    
	/// <summary>
	/// Loads the stored counts of skateboards, boost starts and score boosts into the matching
	/// fields.
	/// </summary>
	public void UpdateValues()
	{
		User.Instance.GetSetting("Boost_Skateboard", out m_Skateboards);
		User.Instance.GetSetting("Boost_BoostStart", out m_BoostStarts);
		User.Instance.GetSetting("Boost_ScoreBoost", out m_ScoreBoosts);
	}

    public void MainMenuChallengeButtonPressed()
    {
        
	}

	/// <summary>
	/// Starts the login and attaches one-shot handlers: completion and cancellation each
	/// unsubscribe both handlers. Both variables are declared first so each lambda can refer to the
	/// other. Optional extra handlers are combined in with += before subscribing, and the lambdas
	/// read the captured variables, so the removal matches the combined delegate that was added.
	/// </summary>
	public void MainMenuFacebookCallback(
		  FacebookLoginManager.FacebookLoginCompleteHandler lExtraCompleteHandler = null
		, FacebookLoginManager.FacebookLoginCancelledHandler lExtraCancelledHandler = null)
	{
		MetricsManager.LogEvent("Facebook_LogIn");
		FacebookLoginManager.Singleton.Login(GameController.Instance.selnoRelter);

		FacebookLoginManager.FacebookLoginCompleteHandler lCompleteHandler = null;
		FacebookLoginManager.FacebookLoginCancelledHandler lCancelledHandler = null;

		// On successful login; the app will inform SelnoRel that there's been a new Facebook login 
		// and get informed of whether this account has been assigned to another user account.
		lCompleteHandler = (ConnectFacebook lConnectFacebookRequest) =>
		{
			// A non-null selnorelError means the server-side link failed, and a localised error
			// message is shown.
			if (lConnectFacebookRequest.selnorelError != null)
			{
                Debug.Log("[Facebook] ConnectFacebookRequest failed.");

                string title = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString());
                string msg = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString());
				UISingletonScreen<Message>.Instance.DisplaySimpleMessage(title,msg);
			}
			else
			{
				// fire FB LogIn to metrics
				MetricsManager.LogEvent("Facebook_LoggedIn");

				Debug.Log("[Facebook] ConnectFacebookRequest succeeded.");

				// It is important to register the device for push notification after a new Facebook linkage
				// because this means the user might have changed.
				StartCoroutine(GameController.Instance.RegisterForPushNotifications());

				if (GameController.Instance.FacebookConnected() == false)
				{
                    UISingletonScreen<Message>.Instance.DisplaySimpleMessage
                    (
                         LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Facebook.ToString())
                        ,LocalisationManager.Instance.GetLocalisation(LocalisationEnum.LoggedIn.ToString())
                        
                    );
				}
			}
			FacebookLoginManager.Singleton.FacebookLoginComplete -= lCompleteHandler;
			FacebookLoginManager.Singleton.FacebookLoginCancelled -= lCancelledHandler;
		};

		lCancelledHandler = () =>
		{
			FacebookLoginManager.Singleton.FacebookLoginComplete -= lCompleteHandler;
			FacebookLoginManager.Singleton.FacebookLoginCancelled -= lCancelledHandler;
		};

		if (null != lExtraCompleteHandler)
		{
			lCompleteHandler += lExtraCompleteHandler;
		}
		if (null != lExtraCancelledHandler)
		{
			lCancelledHandler += lExtraCancelledHandler;
		}

		FacebookLoginManager.Singleton.FacebookLoginComplete += lCompleteHandler;
		FacebookLoginManager.Singleton.FacebookLoginCancelled += lCancelledHandler;
    }

    /// <summary>
    /// Hide the Facebook Reward popup.
    /// </summary>
    public void HideFacebookReward()
    {
        UISingletonScreen<FacebookReward>.Instance.HideMenu();
    }

    /// <summary>
    /// FriendsTabScore moves the selector to the pressed button, and the position is then reset to
    /// zero so the page opens with the first tab marked.
    /// </summary>
    public void FriendsPageCallback()
    {
        DisplayPanel("Leaderboards", true);
        MainMenuScreen.Instance.HideMenu();
        FriendsTabScore();
		m_LeaderboardSelect.localPosition = Vector3.zero;
    }
    
	/// <summary>
	/// Moves the selector to the pressed button if one triggered the call, clears the grid and
	/// requests up to 20 friend entries for best score. Results are passed to
	/// FriendsTabGenerateLeaderboardContent. The Distance and Coins tabs differ only in leaderboard
	/// type.
	/// </summary>
	public void FriendsTabScore()
	{
        if( UIButton.current != null )
        {
		    m_LeaderboardSelect.localPosition = UIButton.current.transform.localPosition;
        }
        Generic.DestroyChildren(m_FriendsGrid.transform);

        LeaderboardHelper.AggregateLeaderboardsForType
        (
              LeaderboardHelper.LeaderboardScope.Friends
            , EvneDor.MiderelTrollRace2.Leaderboard.LeaderboardType.BestScore
            , FriendsTabGenerateLeaderboardContent
            , 20
        );
	}

	public void FriendsTabDistance()
	{
        if( UIButton.current != null )
        {
            m_LeaderboardSelect.localPosition = UIButton.current.transform.localPosition;
        }
        Generic.DestroyChildren(m_FriendsGrid.transform);
        
        LeaderboardHelper.AggregateLeaderboardsForType
        (
              LeaderboardHelper.LeaderboardScope.Friends
            , EvneDor.MiderelTrollRace2.Leaderboard.LeaderboardType.BestDistance
            , FriendsTabGenerateLeaderboardContent
            , 20
        );
	}
    
	public void FriendsTabCoins()
	{
        if( UIButton.current != null )
        {
            m_LeaderboardSelect.localPosition = UIButton.current.transform.localPosition;
        }
        Generic.DestroyChildren(m_FriendsGrid.transform);
        
        LeaderboardHelper.AggregateLeaderboardsForType
        (
              LeaderboardHelper.LeaderboardScope.Friends
            , EvneDor.MiderelTrollRace2.Leaderboard.LeaderboardType.BestCoins
            , FriendsTabGenerateLeaderboardContent
            , 20
        );
	}
    
    private void FriendsTabGenerateLeaderboardContent(EvneDor.Leaderboards.Standard.LeaderboardEntry[] Entries, EvneDor.MiderelTrollRace2.Leaderboard.LeaderboardType lLeaderboardType)
    {
    }
    
	public void TutorialDisplay(string lName)
	{
        DisplayPanel(lName, true);
    }

    /// <summary>
    /// Succeeds only when m_Skateboards is positive. The stored count is decremented, and its
    /// return value is written back so the field matches storage. The lifetime skateboard stat is
    /// incremented, and its new value goes to the BumpAndGrind challenge.
    /// </summary>
    public bool UseSkateboard()
	{
		if(m_Skateboards > 0)
		{
            m_UsedSkateboards++;
            
			m_Skateboards = User.Instance.DecrementSetting("Boost_Skateboard", 1);
			FFAchievementManager.Instance.CompleteChallenge("BumpAndGrind", User.Instance.IncrementSetting("Stat_Skateboards", 1));
			return true;
		}
		return false;
	}
	
	void IntroStingCallback()
	{
		m_Sting.PlayClip( 1.0f );
	}
    
    /// <summary>
    /// Prepares the dynamic font at sizes 65 and 45 through LocalisationManager.
    /// </summary>
    private void PrepareDynamicFont()
    {
        LocalisationManager.Instance.PrepareDynamicFont(m_dynamicFontCache.dynamicFont, 65);
        LocalisationManager.Instance.PrepareDynamicFont(m_dynamicFontCache.dynamicFont, 45);
    }

	/// <summary>
	/// Ends the intro: switches to the Follow camera, starts the endless run, applies the effect
	/// for the zone of the current track node's theme, starts recording and hides the high-score
	/// display.
	/// </summary>
	void IntroCutsceneEndCallback()
	{
		GameController.Instance.SetCameraBehaviour("Follow", 0);
        GameController.Instance.StartEndless();

        string tmp = EffectsManager.Instance.FindZoneName(GameController.Instance.endlessController.currentNode.themeContext);
        EffectsManager.Instance.DoEffect(tmp, null, true);
        MiderelVideoRecorder.Instance.StartRecording();
        
        m_ScoreTextMesh.transform.parent.gameObject.SetActive(false);
        ChallengeManager.Instance.m_CanShowRewards = true;
	}
	
    /// <summary>
    /// timeScale 0 stops scaled time and Invoke timers; fades still work because the fade delay
    /// uses unscaled time.
    /// </summary>
    public void Pause()
    {
        MusicBehaviour.Instance.PauseMusic(true);
		MiderelVideoRecorder.Instance.PauseRecording();
        
        Time.timeScale = 0;
    }

	/// <summary>
	/// Restores the music on/off state from the audio settings, resumes or restarts recording,
	/// clears swipe input state and shows the Resume panel.
	/// </summary>
	public void Unpause(bool lShowResume)
	{
		MusicBehaviour.Instance.OnOff = AudioController.Instance.musicEnabled;
        MusicBehaviour.Instance.PauseMusic(false);
        
		MiderelVideoRecorder.Instance.ResumeOrRestartRecording();
		SwipeInterpreter.Instance.Reset();
		DisplayPanel("Resume", true);
	}
	
    /// <summary>
    /// Hides and returns every active panel except the one whose object name equals ignoreMe,
    /// panels tagged IgnorePanel and the panel registered under the key Fade. The caller gets the
    /// list so it can show those panels again later.
    /// </summary>
    public List<UIPanel> GetAndDisableActivePanels(string ignoreMe)
    {
        List<UIPanel> activePanels = new List<UIPanel>();

		for(int i = 0; i < m_PanelList.Count; i++)
		{
			foreach(KeyValuePair<string, UIPanel> keyvalue in m_PanelList)
			{
				if (keyvalue.Value.name == ignoreMe || keyvalue.Value.gameObject.tag == "IgnorePanel") continue;
			
				if (keyvalue.Value.gameObject.activeSelf)
				{
					if (keyvalue.Key != "Fade")
					{
                        activePanels.Add(keyvalue.Value);
                        DisplayPanel(keyvalue.Value.name, false);
					}
				}
			}
		}

        return activePanels;
	}
	
	public PickupBar CreatePickupBar(ePickups lPickup, float lTime)
	{
		return UI.Instance.GetHUDEndlessPage.CreatePickupBar(lPickup, lTime);
	}

	public void NearMissCallback()
	{
		DisplayPanel("NearMiss", true);
	}

	public void GameIntroEndCallback()
	{
		CutsceneManager.Instance.StopCutscene();
	}
	
	/// <summary>
	/// For example, with double coins owned, 5 coins add 10 to m_Coins, and to m_BoostCoins while
	/// boosting. The mission counters get the raw 5. During a FootballCoinBonus event the score
	/// gets 5 × 2 = 10 before AddScoreMultiplier applies the current multiplier. FailNoGoldRun
	/// fires when the run's coin count is still 0, that is, on the first pickup.
	/// </summary>
	public void AddCoins(int lCoins)
    {
		int multi = 1;
		if ((bool)m_DoubleCoinIAP) multi++;
		
		if((int)m_Coins == 0)
		{
            MissionManager.Instance.FailNoGoldRun();
		}
        
		m_Coins += lCoins * multi;
		
	    if(PickupManager.Instance.Boosting)
        {
        		m_BoostCoins += lCoins * multi;
        }
		        
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectCoins, lCoins);
		
        if(PickupManager.Instance.Magnet)
        {
        	MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_coinMagnet, lCoins);
        }
        
        int n = 1;
        if (DailyEventManager.Instance.currentEvent != null )
        {
            if ( DailyEventManager.Instance.currentEvent.type == eDailyEventType.FootballCoinBonus )
            {
                n++;
            }
        }
        
        AddScoreMultiplier(lCoins * n);
        
    }

    /// <summary>
    /// Subtracts coins and clamps the result at zero; for example, 3 minus 5 leaves 0.
    /// </summary>
    public void RemoveCoins(int lCoins)
    {
		m_Coins -= lCoins;
		
		if((int)m_Coins < 0)
		{
			m_Coins = 0;
		}
    }
    
	/// <summary>
	/// Multiplies by the controller's current score multiplier first, so both the score and the
	/// collect-points mission receive the multiplied amount. For example, 10 at ×3 adds 30.
	/// </summary>
	public void AddScoreMultiplier(int lScore)
    {
        int mult = MiderelController.Instance.CurrentScoreMultiplier;

        lScore *= mult;
        
		m_Score += lScore;
		
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectPoints, lScore);
    }

    public void AddScore(int lScore)
    {
		m_Score += lScore;
		
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectPoints, lScore);
    }
	
	/// <summary>
	/// Logs the metric, shows the pause menu if the game is running and stops recording; the share
	/// dialog's close callback only logs a metric.
	/// </summary>
	public void EveryplayStopAndShare()
	{
		MetricsManager.LogEvent("Watch_Everyplay_InGame");
		// Show pause menu for when your from everyplay when you tap on 'Continue'
		if(Time.timeScale > 0)
		{
			PauseMenu.Instance.ShowMenu();
		}
		
		MiderelVideoRecorder.Instance.StopRecording(EveryplayShareDialogClosedCallback);
    }
    
    public void EveryplayShareDialogClosedCallback()
	{
		MetricsManager.LogEvent("EveryPlay_ShareDialog_Closed");
	}

	/// <summary>
	/// Includes inactive children; each Animation is stopped and its transform scale set back to
	/// one.
	/// </summary>
	public void ResetAnimators(GameObject lGo)
	{
		Animation[] animations = lGo.GetComponentsInChildren<Animation>(true);
		for(int i = 0; i < animations.Length; i++)
		{
			animations[i].Stop();
			animations[i].transform.localScale = Vector3.one;
		}
	}
	
	/// <summary>
	/// If recording is supported, the share button is enabled and its parent is reattached to the
	/// stored node when that parent is detached. Otherwise the button's grandparent is stored in
	/// _pauseReattach and the button is destroyed.
	/// </summary>
	public void SetEveryplayUiAvailability()
	{
		MoonBug.Log("[Everyplay]Define flag set for EVERYPLAY_ANDROID");
		
		MoonBug.Log("[Everyplay]Setting everyplay UI enabled: " + MiderelVideoRecorder.Instance.IsEveryplaySupported);

        UIButton btn = GetButton("ManagedButton EveryplayBoardRight");
        if( btn != null )
        {
            if(MiderelVideoRecorder.Instance.IsEveryplaySupported)
            {
                btn.gameObject.SetActive(true);

                //-- Attach the Pause Menu share button back to the UI node
                if( _pauseReattach != null && btn.transform.parent.parent == null )
                {
                    Generic.ObjectAttach(btn.transform.parent, _pauseReattach);
                }
            }
            else
            {
                _pauseReattach = btn.transform.parent.parent;
                UI.Instance.DestroyItemNGUI(btn.gameObject);
            }
        }
	}
	
    /// <summary>
    /// Fades to black and, once covered, runs ExitGameFadedOutCallback, which tears the run down
    /// and asks GameController to rebuild the track. ExitGameTrackBuilt then restores the front
    /// end. Completed missions are processed while the fade runs.
    /// </summary>
    public void PauseMenuExitYesCallback()
    {
		ToastManager.Instance.ClearAllToasts();
        FadeScreen(true, Color.black, ExitGameFadedOutCallback, 0);
		MissionManager.Instance.QuietlyProcessCompletedMissions();
    }

	/// <summary>
	/// Silences music, hides the HUD and fades to black. RestartFadedOutCallback then clears the
	/// run, and RestartGameTrackBuilt starts a fresh one.
	/// </summary>
	public void PauseMenuRestartYesCallback()
	{
		ToastManager.Instance.ClearAllToasts();
		MusicBehaviour.Instance.playing = MusicBehaviour.Music.None;
		MusicBehaviour.Instance.PlayingAmbient = MusicBehaviour.eAmbient.None;
		HUDEndlessPage.Instance.HideMenu();
		FadeScreen(true, Color.black, RestartFadedOutCallback, 0);
	}

	void RestartFadedOutCallback()
	{
		DisplayPanel("Result", false);
		PauseMenu.Instance.HideMenu();
		MiderelVideoRecorder.Instance.StopRecording(null);
		ResetGame();
		PickupManager.Instance.ClearPickups();
		MiderelController.Instance.EndGame();
		GameController.Instance.RestartGame(RestartGameTrackBuilt);

	}
	
	private void ExitGameFadedOutCallback()
	{
        PauseMenu.Instance.HideMenu();
        PickupManager.Instance.ClearPickups();
        MiderelController.Instance.EndGame();
		GameController.Instance.ExitGame(ExitGameTrackBuilt);
	}
	
	private void ExitGameTrackBuilt()
	{
		StartFrontend();	
		
		MainMenuDisplay();
		
        FadeScreen(false, Color.black, null, 0.25f);
    }
	
	public void EndGameCompleteRestartMainMenu()
	{
		//-- Pressed end game after watching ad, so do all this stuff way after.
		ExitGameTrackBuilt();
	}

	void RestartGameTrackBuilt()
	{
		StartFrontend();
		// Unlike a normal return to the menu, the restart turns camera shake off and goes straight
		// into PlayEndless after the front-end reset.
		m_CutsceneCameraBehaviour.CamersShake = false;
		FadeScreen(false, Color.black, null, 0.25f);
		PlayEndlessStartCallback();

        GameController.Instance.OfflineIndicatorController.IsInsideDisplayableZone = false;
	}

    public void ResetEndGameState()
    {
        SetupEndGameFlow();
    }

    /// <summary>
    /// Builds an ordered list of end-of-run screens, starting with the main menu and the score flow
    /// and followed by each screen whose condition holds. All entries except the last are pushed
    /// unshown, and the last one is shown. For example, with mystery boxes and goals due,
    /// GoalsEndScreen opens with the others stacked beneath it.
    /// </summary>
    public void SetupEndGameFlow()
    {
        List<UIScreen> screensToShow = new List<UIScreen>();

        //  Clear the toast manager just in case state got screwed up
        if (ToastManager.Instance != null) {
            ToastManager.Instance.ClearAllToasts();
        }

        //  Remove any panels like PauseMenu if we are coming from a pause menu restart
        UIScreen.ClearStack(true);

        screensToShow.Add(MainMenuScreen.Instance);
        screensToShow.Add(ScoreEndFlow.Instance);

        //-- Celebrity Scoop
        WeeklyHuntManager.Instance.AddRunTokens();
        if (CelebrityScoopEndFlow.Instance.NeedToShow())
        {
            screensToShow.Add(CelebrityScoopEndFlow.Instance);
        }

        //-- Show gift boxes if one was collected this run and we are logged in and have friends
        if (MiderelController.Instance.GiftBoxesCollected > 0 && FacebookLoginManager.Singleton.IsLoggedIn() && GiftBoxGive.FriendCount > 0)
        {
            screensToShow.Add(GiftBoxPage.Instance);
        }
        
        //-- Mystery boxes
        if (MiderelController.Instance.MysteryBoxesCollected > 0)
        {
            //-- Super dialog overrides standard mystery box dialog
            if (MiderelController.Instance.SuperMysteryBoxesCollected > 0)
            {
                MysteryBoxRewardsPage.SetType(MysteryBoxManager.EMysteryBoxType.Super);
            } 
            else
            {
                MysteryBoxRewardsPage.SetType(MysteryBoxManager.EMysteryBoxType.Standard);
            }

			screensToShow.Add(MysteryBoxRewardsPage.Instance);
        }

        if (DailyChallengeEndScreen.Instance.NeedToShow())
        {
            screensToShow.Add(DailyChallengeEndScreen.Instance);
        }

        if (GoalsEndScreen.Instance.NeedToShow())
        {
            screensToShow.Add(GoalsEndScreen.Instance);
        }

        for (int i = 0; i < screensToShow.Count; i++)
        {
            if (i == screensToShow.Count - 1)
            {
                screensToShow[i].ShowMenu();
            }
            else
            {
                UIScreen.PushWithoutShowing(screensToShow[i]);
            }
        }
    }

	/// <summary>
	/// Refreshes coin, gem, boost-start and skateboard labels found at
	/// "&lt;lPath&gt;/&lt;Kind&gt;/Label &lt;Kind&gt;" under the panel. A label that cannot be
	/// found is skipped.
	/// </summary>
	public void RefreshCurrency(string lPanelName, string lPath)
	{
		Transform panel = GetPanel(lPanelName).transform;
		 
		RefreshCurrencyValue(panel, string.Format("{0}/Coins/Label Coins", lPath), "Currency_Coins");
        RefreshCurrencyValue(panel, string.Format("{0}/Gems/Label Gems", lPath), "Currency_Gems");
        RefreshCurrencyValue(panel, string.Format("{0}/Boosts/Label Boosts", lPath), "Boost_BoostStart");
        RefreshCurrencyValue(panel, string.Format("{0}/Boards/Label Boards", lPath), "Boost_Skateboard");
	}
	
	private void RefreshCurrencyValue(Transform lTransformPanel, string lPath, string lValueName)
	{
		Transform t = lTransformPanel.FindChild(lPath);
		
		if(t != null)
		{
			int val = 0;
			User.Instance.GetSetting(lValueName, out val);
			t.GetComponent<UILabel>().text = val.ToString();
		}
	}

    /// <summary>
    /// Returns the stored integer setting as text; the value stays 0 if GetSetting leaves it
    /// unchanged.
    /// </summary>
    public string CurrencyValue(string lValueName)
    {
		int val = 0;
		User.Instance.GetSetting(lValueName, out val);
		
		return val.ToString();
    }
	
    /// <summary>
    /// Tries the CHINA_-prefixed variant first and falls back to the plain name. For example,
    /// "Wait" resolves to CHINA_Wait if it exists, otherwise to Wait.
    /// </summary>
    public override UIPanel GetPanel(string lName)
    {
        UIPanel panel = null;

        panel = base.GetPanel("CHINA_" + lName);
        if (panel == null)
        {
            panel = base.GetPanel(lName);
        }

        return panel;
    }

	/// <summary>
	/// Uses the first atlas in m_AtlasList that contains the sprite name. Returns false and leaves
	/// the sprite untouched if no atlas has it.
	/// </summary>
	public bool SetSprite(UISprite lSprite, string lName)
	{
		UISpriteData cycle = null;
		
		for(int i = 0; i < m_AtlasList.Length; i++)
		{
			cycle = m_AtlasList[i].GetSprite(lName);
			
			if(cycle != null)
			{
				lSprite.atlas = m_AtlasList[i];
				lSprite.spriteName = lName;
				
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Uses the per-character offset from CameraCharacterOffset when that component exists and has
	/// an entry for the current character index; otherwise the shift is zero.
	/// </summary>
	public void NewCameraPosition(Transform lPos, float lTime)
	{
		Vector3 shift = Vector3.zero;
		CameraCharacterOffset camoff = lPos.GetComponent<CameraCharacterOffset>();
		
		if(camoff != null && camoff.m_CharacterOffset.Length > CharacterManager.Instance.CharacterIndex)
		{
			shift = camoff.m_CharacterOffset[CharacterManager.Instance.CharacterIndex];
		}
	
		m_CutsceneCameraBehaviour.NewCameraPositon(lPos, shift, lTime);
	}
}
