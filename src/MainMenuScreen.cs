/*
 * Drives the game's front-end menu. It keeps the left-hand tile column (video reward, flash sale,
 * daily event and promo timers) in step with several managers, runs the character carousel, and
 * switches between a maximised menu and a minimised view that moves the camera. ShowMenu prepares
 * tiles, promo messages and badges and then maximises the UI; HideMenu flips back the culling-mask
 * bit, drops the bulletin listener, clears the carousel and arms the promo messages for the next
 * show. While the screen is active, Update polls ad, sale and promo state, plays idle animation
 * variants and counts down to an automatic minimise when there is no input. Character changes flow
 * from grid callbacks through ChangeCharacter and SaveCharacter, and static builders turn store
 * gift items into badge paths.
 */
using UnityEngine;
using System;
using EvneDor;

/// <summary>
/// Main Menu Screen
/// 
/// This script updates the labels and grid for the main menu.
/// It also Initialises all the events on the GUI,animations and triggers the CameraController to perform a transition.
/// </summary>
public class MainMenuScreen : UISingletonScreen<MainMenuScreen>
{
	/// <summary>
	/// Pairs a storefront name with the static builder that turns a gift item from that storefront
	/// into a badge path; CheckForCharacterGifts walks the StoreNames entries of this type.
	/// </summary>
	public class FreeGiftBadge
	{
		public string StoreFront;
		/// <summary>
		/// Called with the store item and ButtonName; AddSkateboardBadge and AddAccessoryBadge
		/// match this signature.
		/// </summary>
		public Action<EvneDor.Store.Core.StoreItem, string> AddBadgeFn;
		public string ButtonName;
	}
	
	[Header("-References-")]
	public UIGrid 				m_LeftGrid;
	public Transform			m_ChracterGrid;
	public GameObject			m_ChracterSubPanel;
	public GameObject			m_MainContent;
	
	[Header("-Character Select-")]
	public GameObject			m_CharacterSelect;
	public Transform			m_CharacterInfoOffset;
	/// <summary>
	/// Local Y given to m_CharacterInfoOffset when the carousel holds only one character; with more
	/// than one, the offset is reset to zero.
	/// </summary>
	public float				m_CharacterInfoYOffset = -100f;
	
	[Header("-Press Start-")]
	public TweenPosition		m_PressStartTweenPosition;
	/// <summary>
	/// Target for m_PressStartTweenPosition when more than one character is selectable; the
	/// _NoCharacter value is used for a single-character grid.
	/// </summary>
	public Vector3				m_PressStartPosition_Nortmal = Vector3.zero;
	public Vector3				m_PressStartPosition_NoCharacter = Vector3.zero;
	
	[Header("-Button References-")]
	public GameObject			m_watchVideo;
	
	[Header("-Update-")]
	public string	m_AppleAppStoreURL		= string.Empty;
	public string	m_GooglePlayURL			= string.Empty;
	public string	m_AmazonAppStoreURL		= string.Empty;
	public string	m_WindowsPhoneAppStoreURL = string.Empty;
	public string	m_WindowsAppStoreURL		= string.Empty;
	
	
	[Header("- Notifications-")]
    [SerializeField]
    private GameObject m_DoubleCoinTimerTile;
    [SerializeField]
    private GameObject m_OutfitTimerTile;
    [SerializeField]
    private GameObject m_flashSale;
    [SerializeField]
    private GameObject m_DailyEvent;
    [SerializeField]
    private GameObject m_StarterPackTile;

	[Header("-Other-")]
	[SerializeField]
	private GameObject						m_ClickBlocker;
	[SerializeField]
	private FFGridWrap						m_GridWrapper;
	
	[Header("-Camera-")]
	public Transform						m_CameraMinimisePosition;
	/// <summary>
	/// Seconds without input before Update auto-minimises the maximised UI; m_InactiveTime is reset
	/// to this value.
	/// </summary>
	public float							m_IdleTime				= 5.0f;
	/// <summary>
	/// Delay before a non-paused camera move starts, after which the camera travels for
	/// m_CameraTime seconds.
	/// </summary>
	public float							m_CameraDelay			= 0.2f;
	public float							m_CameraTime			= 1.0f;
	/// <summary>
	/// Tweens played forward on maximise and in reverse on minimise by ResetTweens.
	/// </summary>
	public UITweener[]						m_TransitinoTween;

	/// <summary>
	/// Timer labels are looked up lazily in Update on the first frame their tile is active.
	/// </summary>
	private UILabel 						m_DoubleCoinTimerLabel;
	private UILabel							m_OutfitTimerLabel;
	private UILabel							m_StarterPackTimerLabel;
    private bool				m_AnimationVariantsEnabled = false;
	
	/// <summary>
	/// Mirrors whether m_watchVideo is shown, so Update only toggles the button when ad
	/// availability changes.
	/// </summary>
	private bool							adAvailable = false;
	
	/// <summary>
	/// True while the flash sale tile is showing; flashSaleTimer is looked up at the moment it
	/// turns on.
	/// </summary>
	private bool							showingFlashSale;
	private UILabel							flashSaleTimer;
	private DateTime						_flashSaleEndTime;
	
    /// <summary>
    /// Counts down to the next front-end animation variant; SetAnimationVariationEnabled resets it
    /// to a random 3 to 5 seconds.
    /// </summary>
    private float                           m_AnimationVarientTimer = 0.0f;
    private ShuffleBag<string>              m_AnimationVarients = new ShuffleBag<string>(new string[]
                                                                                                {
                                                                                                    "FrontEndVariation01",
                                                                                                    "FrontEndVariation02",
                                                                                                    "FrontEndVariation03",
                                                                                                });
    /// <summary>
    /// Idle clip queued after each variant; FrontEnd and FrontEndAlt each appear twice in the bag.
    /// </summary>
    private ShuffleBag<string>              m_AnimationIdleVarients = new ShuffleBag<string>(new string[]
                                                                                                {
                                                                                                    "FrontEnd",
                                                                                                    "FrontEndAlt",
                                                                                                    "FrontEnd",
                                                                                                    "FrontEndAlt",
                                                                                                });
    
	/// <summary>
	/// Carousel index the user has centred; it can differ from CharacterManager.CharacterIndex
	/// until Character_OnFinishCallback applies it.
	/// </summary>
	private int								m_CurrentCharacter;
	private int								m_Tokens				= 0;
	
	/// <summary>
	/// Set once a drag has played the transition-out clip, and cleared when the new character is
	/// applied.
	/// </summary>
	private bool							m_CharacterTransition;
	/// <summary>
	/// Starts true; DoMinimise writes it and Invoke_Minimise toggles it.
	/// </summary>
	private bool							m_UIMaximised			= true;
	/// <summary>
	/// Gift entry badge paths from the last CreateGiftBadges call, kept so they can be removed
	/// before the next rebuild.
	/// </summary>
	private BadgeManager.BadgePath[]		giftBoxBadges;

	/// <summary>
	/// Scans every item of each storefront in StoreNames, but only once the bonus character is
	/// unlocked and only while _createdBadges is false. For each reward that is an
	/// ObjectTagRewardPackage tagged "Gift" on an item the user has not bought, it calls that
	/// storefront's badge builder; an item with two such rewards is passed twice. Afterwards it
	/// refreshes the MainMenu panel's badges once and sets the guard.
	/// </summary>
	private void CheckForCharacterGifts()
	{
		// _createdBadges is static, so once set it stays set for every instance of this screen.
		if (_createdBadges || !SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked())
			return;
		
		for(int i = 0; i < StoreNames.Length; ++i)
		{
			var shopFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(StoreNames[i].StoreFront);
			for(int j = 0; j < shopFront.Items.Length; ++j)
			{
				var item = shopFront.Items[j];
				for(int k = 0; k < item.Rewards.Length; ++k)
				{
					// Only rewards of this package type carry a Tag; any other reward type casts
					// to null and is skipped.
					var reward = item.Rewards[k] as EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage;
					if(null != reward && reward.Tag == "Gift" && !SingletonMonoBehaviour<User>.Instance.CheckPurchase(item.ItemId))
					{
						StoreNames[i].AddBadgeFn(item, StoreNames[i].ButtonName);
					}
				}
			}
		}
		SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
		_createdBadges = true;
	}
	
	/// <summary>
	/// Derives the character from the item name's prefix before the first underscore, which must
	/// contain "Character". For example, "MonkeyCharacter_NewYearH_Headgear" gives
	/// "MonkeyCharacter" and then "Monkey". A prefix without "Character" leaves the character null.
	/// Items for Miderel are skipped until the bonus character is unlocked.
	/// </summary>
	public static void AddAccessoryBadge(EvneDor.Store.Core.StoreItem item,string buttonName = "Collect")
	{
		var lPage = Character.Instance;
		var idx = item.Name.IndexOf('_');// character
		string character = item.Name.Substring(0, idx);
		if (!character.Contains("Character"))
			character = null;
		else
			character = character.Substring(0, character.Length - "Character".Length);
		// Items named with the Ron prefix belong to the character listed as Jalrania.
		if(character == "Ron")
			character = "Jalrania";
		if(character == "Miderel" && !SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked())
			return;
		var shortName = character;
		var characterItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Character", string.Format("Character{0:00}", Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, character)));
		// The path starts at the MainMenu Celebrity button, and each AddPath call chains one more
		// screen and button onto it.
		var charBadge = SingletonMonoBehaviour<BadgeManager>.Instance.AddPath("MainMenu", "Celebrity", BadgeManager.EBadgeType.BasicBadge);
		var accBadge = charBadge.AddPath("CharacterScreenTop","Headgear_"+item.ItemId);

		// The last hops open the accessory info window, whose handler decides from the item
		// whether the badge is active, and end on its Purchase button; FinalizePath completes the
		// chain.
		accBadge.AddPath("CharacterScreenTop","ManagedButton AccessoryInfoOpen",r=>lPage.BadgeActiveHandler_CurrentAccessoryItem(item)).AddPath("Accessory InfoWindow","Purchase").FinalizePath();
	}
	
	/// <summary>
	/// Handles upgrade items only. For a name like "XCharacter_Board_Upgrade3", the last character
	/// gives upgrade 3, the text before the last underscore ("XCharacter_Board") names the
	/// skateboard, and "X" is the character. The path runs from MainMenu Celebrity, which is active
	/// only while that character is shown, to the board in CharacterScreenBottom, then the expand
	/// button, and finally Upgrade_3 in the skateboard info window.
	/// </summary>
	public static void AddSkateboardBadge(EvneDor.Store.Core.StoreItem item, string buttonName = "Collect")
	{
		if (!item.Name.Contains("_Upgrade")) return;
		var lPage = Character.Instance;
		// Subtracting 48, the character code of '0', turns the final digit into its number; only a
		// single trailing digit is read.
		int upgNum = (item.Name[item.Name.Length - 1])-48;
		int lastIdx = item.Name.LastIndexOf('_');//upgrade level
		string skateName = item.Name.Substring(0, lastIdx);
		var lSkate = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", skateName);
		var idx = item.Name.IndexOf('_');// character
		string character = item.Name.Substring(0, idx);
		if (!character.Contains("Character"))
			character = null;
		else
			character = character.Substring(0, character.Length - "Character".Length);
		if(character == "Ron")
			character = "Jalrania";
		// Boards for both bonus characters wait for the bonus unlock.
		if(character == "Miderel" || character == "Monkey")
			if(!SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked())
				return;
		var shortName = character;	
		var characterItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Character", string.Format("Character{0:00}", Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, character)));
		// Unlike the accessory path, this first hop takes a handler keyed on the short character
		// name.
		var charBadge = SingletonMonoBehaviour<BadgeManager>.Instance.AddPath("MainMenu", "Celebrity", BadgeManager.EBadgeType.BasicBadge,r => lPage.BadgeActiveHandler_CharacterIs(shortName));
		var skateBadge = charBadge.AddPath("CharacterScreenBottom","Skateboard_"+lSkate.ItemId);
		var skUpg = skateBadge.AddPath("CharacterScreenBottom","BottomExpand", r=>lPage.BadgeActiveHandler_CurrentSkateboardItem(lSkate));
		var upgBadge = skUpg.AddPath("Skateboard InfoWindow", string.Format("Upgrade_{0}", upgNum));
		upgBadge.FinalizePath();
	}
	
	/// <summary>
	/// CheckForCharacterGifts runs each entry's builder over that storefront's gift items, scanning
	/// Skateboard before Accessory.
	/// </summary>
	FreeGiftBadge[] StoreNames = new FreeGiftBadge[]
	{
		new FreeGiftBadge { StoreFront = "Skateboard",AddBadgeFn = AddSkateboardBadge, ButtonName = "Collect"},
		new FreeGiftBadge { StoreFront = "Accessory", AddBadgeFn = AddAccessoryBadge,ButtonName = "Collect"}
	};
	/// <summary>
	/// Set by AddMiderelBadge, and removed by SaveCharacter once the character at index 2 is
	/// chosen.
	/// </summary>
	BadgeManager.BadgePath m_MiderelBadge;
	
	protected override string m_ScreenName { get {return "MainMenu"; } }

	/// <summary>
	/// Gets the tokens.
	/// </summary>
	/// <returns>
	/// The tokens.
	/// </returns>
	public int Tokens
	{
		// Cached by SetupCharacterInfoWindow from CharacterManager; it stays zero until that
		// method runs.
		get
		{
			return m_Tokens;
		}
	}
	
	/// <summary>
	/// Seconds left before auto-minimise; Update counts it down, and any input restores it to
	/// m_IdleTime.
	/// </summary>
	float m_InactiveTime = 0.0f;
	
	/// <summary>
	/// Starts this instance.
	/// </summary>
	public override void Start()
	{
		base.Start();
		// The daily event tile starts visible only if an event is running. The handlers below
		// toggle it later and reposition the grid so the other tiles close up.
		m_DailyEvent.gameObject.SetActive(SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent!=null);
		SingletonMonoBehaviour<DailyEventManager>.Instance.OnEventBegan +=   (e) =>
		{
			m_DailyEvent.gameObject.SetActive(true);
			m_LeftGrid.Reposition();
		};
		SingletonMonoBehaviour<DailyEventManager>.Instance.OnEventEnded += (e) =>
		{
			m_DailyEvent.gameObject.SetActive(false);
			m_LeftGrid.Reposition();
		};
		// Before a fixed cutoff, grants three holiday outfit items once and equips them. The
		// AwardedNewYearGift setting prevents repeats, and a missing setting counts as not
		// awarded.
		if (DateTime.Now < new DateTime(2016, 2, 23))
		{
			bool awarded = false;
			if (!SingletonMonoBehaviour<User>.Instance.GetSetting("AwardedNewYearGift", out awarded))
				awarded = false;
			if (!awarded)
			{
				var item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Gear", "RonCharacter_NewYear");
				SingletonMonoBehaviour<StoreManager>.Instance.MarkAsPurchased(item);
				// Each item is marked as purchased and written to its matching Outfit setting so
				// the character wears it.
				SingletonMonoBehaviour<User>.Instance.SetSetting("Outfit_Jalrania_Gear", "RonCharacter_NewYear");
				
				item = null;
				item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Gear", "MonkeyCharacter_NewYear");
				SingletonMonoBehaviour<StoreManager>.Instance.MarkAsPurchased(item);
				SingletonMonoBehaviour<User>.Instance.SetSetting("Outfit_Monkey_Gear", "MonkeyCharacter_NewYear");
				
				item = null;
				item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Headgear", "MonkeyCharacter_NewYearH_Headgear");
				SingletonMonoBehaviour<StoreManager>.Instance.MarkAsPurchased(item);
				SingletonMonoBehaviour<User>.Instance.SetSetting("Outfit_Monkey_Headgear", "MonkeyCharacter_NewYearH_Headgear");
				
				SingletonMonoBehaviour<User>.Instance.SetSetting("AwardedNewYearGift", true);
			}
		}
	}
	
	/// <summary>
	/// Static guard for CheckForCharacterGifts, shared by every instance and never reset within
	/// this class.
	/// </summary>
	private static bool _createdBadges = false;

	/// <summary>
	/// Shows the menu without triggering an invoke method.
	/// </summary>
	public override void ShowMenu()
	{
		UiInstance.ResetAnimators(gameObject);
		
		SetVideoReward();
		// The video button shows only when the menu ad sector has an ad and the mystery box can
		// show its reward; Update later rechecks ad availability alone.
		bool canShowAd = MenuAdAvailable() && SingletonMonoBehaviour<MysteryBoxManager>.Instance.CanDisplayMysteryBoxReward();

		if(canShowAd)
		{
			m_watchVideo.SetActive(true);
			adAvailable = true;
			m_LeftGrid.repositionNow = true;
		}
		else if(!canShowAd)
		{
			m_watchVideo.SetActive(false);
			adAvailable = false;
			m_LeftGrid.repositionNow = true;
		}
		// When CheckNewUpdate finds the stored version older than the built-in one, this queues
		// the NewContent message and records the built-in version, so the message appears once.
		if(UI.Instance.CheckVersion())
		{
			if(CheckNewUpdate())
			{
				MessageManager.Instance.CreateMessage("NewContent");
				User.Instance.SetSetting("LastAppVersion", "1.03.00.4639");
			}
		}

		m_LeftGrid.Reposition();
		
		SetAnimationVariationEnabled(true);
		
		// Sets layer 13 in the main camera's culling mask; HideMenu flips the same bit with XOR.
		CameraController.Instance.mainCamera.cullingMask |= 1<<13;
		// Runs once per show after a HideMenu. It creates the promo popups' messages, shows the
		// starter pack tile if its notification is due, and starts the outfit and doubler promo
		// timers.
		if(m_ShouldResetMessageTrigger)
		{
			m_ShouldResetMessageTrigger = false;
			MessageManager.Instance.ResetTriggerEvent();
			
		
			StarterPackPromoPopup.CreateMessage();
			MeetCharacterPopup.Instance.CreateMessage();
			
			OutfitPromoPopup.CreateMessage();
			DoubleCoinsPromoPopup.CreateMessage();
			CanAffordPopup.CreateMessage();
			
			SetStarterPackPromoVisible(StarterPackPromoPopup.Instance.ShouldShowNotification());
			
			OutfitPromoPopup.Instance.InitialMainMenuTrigger();		//Notify OutfitPromo Timer, Menu has been shown so activate notification
			DoubleCoinsPromoPopup.InitialMainMenuTrigger();			//Notify DoublerPromo Timer, Menu has been shown so activate notification
		}
		


		if (FacebookLoginManager.Singleton.IsLoggedIn())
			GameController.Instance.CheckCollectLeaderboard();

		// Gift badges are built now if bulletins are already loaded, and again whenever bulletins
		// load.
		if (BulletinManager.Instance.giftList.Count > 0)
		{
			this.CreateGiftBadges();
		}
		// Removing the handler before adding it keeps a single subscription across repeated shows.
		BulletinManager.Instance.OnBulletinsLoaded -= Instance_OnBulletinsLoaded;
		BulletinManager.Instance.OnBulletinsLoaded += Instance_OnBulletinsLoaded;
		DisplayPanel("Character InfoWindow", false);
		GetButton("ManagedButton CharacterInfo").gameObject.SetActive(true);
		m_CharacterTransition		= false;
		// Main content stays hidden until the tutorial is complete.
		m_MainContent.SetActive(GameController.Instance.tutorialComplete);
		m_InactiveTime				= m_IdleTime;
		
		LetterPickupManager.Instance.ResetPerRunValues();
		
		base.ShowMenu();
		// Once the tutorial is done, this maximises without moving the camera. During the tutorial
		// it leaves the tweens disabled at their start and moves the camera straight to the
		// minimised position.
		DoMinimise(true, !GameController.Instance.tutorialComplete, !GameController.Instance.tutorialComplete);
		
	}

	public void ShowSettingsScreen()
	{
		SettingsScreen.Instance.ShowMenu();
	}

	/// <summary>
	/// Shows the menu with invoke method.
	/// </summary>
	public override void ShowMenu_InvokeNextFrame()
	{
		// Fills in the board count, rebuilds the carousel that HideMenu cleared, then tries the
		// one-time gift scan.
		GetLabel("ManagedLabel MainMenuBoards").text = UI.Instance.m_Skateboards.ToString();		
		PopulateCharacterMenu();
		CheckForCharacterGifts();
	}
	
	/// <summary>
	/// Hides the menu.
	/// </summary>
	public override void HideMenu()
	{
		base.HideMenu();
		
		if(CameraController.Instance != null && CameraController.Instance.mainCamera != null)
			CameraController.Instance.mainCamera.cullingMask ^= 1 << 13;
		
		// Makes the next ShowMenu recreate the promo messages and restart the promo timers.
		m_ShouldResetMessageTrigger = true;
		if (GameController.Instance.tutorialComplete)
			SingletonMonoBehaviour<User>.Instance.SetSetting("FirstRunComplete", true);
			
		BulletinManager.Instance.OnBulletinsLoaded -= Instance_OnBulletinsLoaded;

		// Completes any pending character change, then destroys the carousel items.
		ClearCharacterMenu();
		CancelInvoke("Invoke_Minimise");
	}
	
	/// <summary>
	/// Backs the button.
	/// </summary>
	protected override void BackButton()
	{
		UiInstance.ExitApplicationCallback();
	}
	
	private bool m_ShouldResetMessageTrigger = true;

	public void Update()
	{
		// All polling below runs only while this screen is active.
		if (IsScreenActive)
		{
			// Toggles the video button only when ad availability differs from the last frame.
			if(!adAvailable)
			{
				if(MenuAdAvailable())
				{
					m_watchVideo.SetActive(true);
					adAvailable = true;
				}
			}
			else if(!MenuAdAvailable())
			{
				m_watchVideo.SetActive(false);
				adAvailable = false;
			}

			// While the flash sale tile is off, it turns on only if a sale is active, the popup is
			// ready and the end time is still ahead. While it is on, it turns off as soon as no
			// sale is active; otherwise its timer text is refreshed every frame.
			if(!showingFlashSale) //off
			{
				if(SingletonMonoBehaviour<FlashSaleMgr>.Instance.HasActiveSale()&&FlashSalePopup.Instance.IsReadyToDisplay()) //should be on
				{
					// EndTimestamp is epoch time converted to a DateTime and compared with UtcNow;
					// a sale already past its end keeps the tile off.
					_flashSaleEndTime = SelnoRelTime.EpochToDateTime(SingletonMonoBehaviour<FlashSaleMgr>.Instance.activeSale.EndTimestamp, false);
					var timeRemaining = _flashSaleEndTime - SelnoRelTime.UtcNow;
					if(timeRemaining.TotalSeconds > 0)
					{
						showingFlashSale = true;
						m_flashSale.SetActive(true);
						m_LeftGrid.Reposition();
						
						// The label is found once, when the tile turns on, and reused for later
						// timer updates.
						flashSaleTimer = m_flashSale.transform.FindInChildren("Timer").GetComponent<UILabel>();
					}
					else //not active
					{
						showingFlashSale = false;
						if(m_flashSale.activeInHierarchy)
						{
							m_flashSale.SetActive(false);
							m_LeftGrid.Reposition();
						}
					}
				}
				else // not on anyway - stay off
				{
					showingFlashSale = false;
					if(m_flashSale.activeInHierarchy)
					{
						m_flashSale.SetActive(false);
						m_LeftGrid.Reposition();
					}
				}
			}
			else if(!SingletonMonoBehaviour<FlashSaleMgr>.Instance.HasActiveSale()) //on - turn off
			{
				showingFlashSale = false;
				if(m_flashSale.activeInHierarchy)
				{
					m_flashSale.SetActive(false);
					m_LeftGrid.Reposition();
				}
			}
			else if(flashSaleTimer != null) //stay on and update timer
			{
				flashSaleTimer.text = FlashSalePopup.Instance.GetTimeRemainString();
			}		
			
			
			// Animation variants #charactervarients
			if (m_AnimationVariantsEnabled)
			{
				// A variant plays only when the timer runs out. For example, a 2.5-second clip
				// sets the next wait to between 5.5 and 7.5 seconds.
				m_AnimationVarientTimer -= Time.deltaTime;
				
				if (m_AnimationVarientTimer <= 0.0f)
				{
	                if (!CharacterManager.Instance.IsCamraWindowActive)
	                {
	                    // Plays the variant, queues an idle clip and then FrontEnd, and starts a
	                    // cutscene named after the character and the variant, such as
	                    // "<CharacterName>_FrontEndVariation02".
	                    string nextAnim = m_AnimationVarients.Next();
	                    m_AnimationVarientTimer = MiderelController.Instance.AnimationTime(nextAnim) + UnityEngine.Random.Range(3.0f, 5.0f);
	                    
	                    MiderelController.Instance.PlayAnimation(nextAnim);
	                    MiderelController.Instance.PlayAnimationQueued(m_AnimationIdleVarients.Next());
                    	MiderelController.Instance.PlayAnimationQueued("FrontEnd");

                        CutsceneManager.Instance.PlayCutscene(string.Format("{0}_{1}",
                                                                            CharacterManager.Instance.CharacterName,
                                                                            nextAnim), false);
	                }
	                else
	                {
	                    // While the camera window is open, checks again in 2 seconds instead of
	                    // playing.
	                    m_AnimationVarientTimer = 2.0f;
	                }
				}
			}
			
			if (m_DoubleCoinTimerTile.activeInHierarchy)
			{
	            // The first active frame only caches the label, so the countdown text starts on
	            // the next frame. The tile hides once its timer lapses or its items are bought;
	            // the outfit tile below works the same way.
	            if (m_DoubleCoinTimerLabel == null)
				{
					m_DoubleCoinTimerLabel = m_DoubleCoinTimerTile.GetComponentInChildren<UILabel>();
				}
				else if (DoubleCoinsPromoPopup.IsTimerValid() && !DoubleCoinsPromoPopup.ItemsPurchased())
				{
					m_DoubleCoinTimerLabel.text = DoubleCoinsPromoPopup.GetTimeRemainingAsString();
				}
				else
				{
					SetDoubleCoinPromoVisible(false);
				}
			}

			if (m_OutfitTimerTile.activeInHierarchy)
			{
	            if(m_OutfitTimerLabel == null)
				{
					m_OutfitTimerLabel = m_OutfitTimerTile.GetComponentInChildren<UILabel>();
				}
				else if (OutfitPromoPopup.Instance.IsTimerValid() && !OutfitPromoPopup.Instance.ItemsPurchased())
				{
					m_OutfitTimerLabel.text = OutfitPromoPopup.Instance.GetTimeRemainingAsString();
				}
				else
				{
					SetOutfitPromoVisible(false);
				}
			}

			if (m_StarterPackTile.activeInHierarchy)
			{
	            // Unlike the other two tiles, this label is used in the same frame it is found,
	            // and the tile hides when the notification is no longer due.
	            if(m_StarterPackTimerLabel == null)
				{
					m_StarterPackTimerLabel = m_StarterPackTile.GetComponentInChildren<UILabel>();
				}

				if(StarterPackPromoPopup.Instance.ShouldShowNotification())
				{
					m_StarterPackTimerLabel.text = StarterPackPromoPopup.Instance.GetTimeRemainingAsString();
				}
				else
				{
					SetStarterPackPromoVisible(false);
				}
			}
			
			// Auto-minimise happens only while maximised and outside the purchase tutorial. Any
			// input source resets the countdown. For example, with m_IdleTime at 5, five seconds
			// without input call Invoke_Minimise, which minimises because m_UIMaximised is true.
			if (m_UIMaximised && !UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialActive())
			{
				if (UICamera.CountInputSources() > 0)
				{
					m_InactiveTime = m_IdleTime;
				}
				else
				{
					m_InactiveTime -= Time.deltaTime;
					if (m_InactiveTime <= 0.0f)
					{
						Invoke_Minimise();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Callback_s the start game.
	/// </summary>
	public void Callback_StartGame()
	{
		// Cancels a queued minimise, hides this screen, then starts the endless run.
		CancelInvoke("Invoke_Minimise");
		HideMenu();
		UiInstance.PlayEndlessStartCallback();
	}
	
	/// <summary>
	/// Callback_s the minimise.
	/// </summary>
	public void Callback_Minimise()
	{
		// Ignored until the tutorial is complete. Repeated calls replace the queued minimise, so
		// it runs 0.25 seconds after the last call.
		if (GameController.Instance.tutorialComplete)
		{
			CancelInvoke("Invoke_Minimise");	
			Invoke("Invoke_Minimise", 0.25f);
		}
	}
	
	/// <summary>
	/// invokes minimise command after input stop
	/// </summary>
	private void Invoke_Minimise()
	{
		// Cancels any pending camera move so it cannot undo the toggle below.
		CancelInvoke("Invoke_CameraDelayMaximise");
		CancelInvoke("Invoke_CameraDelayMinimise");
		
		DoMinimise(!m_UIMaximised, false, true);
	}
	
	/// <summary>
	/// lState true maximises and false minimises, and the tweens play in that direction. With
	/// lUpdateCamera and no pause, the matching camera move follows after m_CameraDelay. With
	/// lPause, the opposite camera move runs at once and the tweens are left disabled. Minimising
	/// also closes the character info window.
	/// </summary>
	private void DoMinimise(bool lState, bool lPause, bool lUpdateCamera)
	{
		m_UIMaximised = lState;
		ResetTweens(lState, lPause);
		
		if (lState)
		{
			m_InactiveTime = m_IdleTime;

			if (lUpdateCamera)
				if (!lPause)
					Invoke("Invoke_CameraDelayMaximise", m_CameraDelay);
				else
					Invoke_CameraDelayMinimise();
		}
		else
		{
			
			if (lUpdateCamera)
				if (!lPause)
					Invoke("Invoke_CameraDelayMinimise", m_CameraDelay);
				else
					Invoke_CameraDelayMaximise();
			
			Character_DisplayInfoWindow(false);
		}
	}
	
	/// <summary>
	/// Sets each transition tween's direction and resets it to the start of that direction. With
	/// lPause, it disables the tween so it stays there.
	/// </summary>
	private void ResetTweens(bool lForward, bool lPause)
	{
		for (int i=0; i < m_TransitinoTween.Length; i++)
		{
			if (lForward)
				m_TransitinoTween[i].PlayForward();
			else
				m_TransitinoTween[i].PlayReverse();
			
			m_TransitinoTween[i].ResetToBeginning();
			
			if (lPause)
				m_TransitinoTween[i].enabled = false;
		}
	}
	
	/// <summary>
	/// Invoke_s the camera delay minimise.
	/// </summary>
	public void Invoke_CameraDelayMinimise()
	{
		// Moves the camera to m_CameraMinimisePosition over m_CameraTime seconds.
		UiInstance.NewCameraPosition(m_CameraMinimisePosition, m_CameraTime);
	}
	
	/// <summary>
	/// Invokes the camera maximise.
	/// </summary>
	public void Invoke_CameraDelayMaximise()
	{
		// Returns the camera to this screen's m_CameraPosition over m_CameraTime seconds.
		UiInstance.NewCameraPosition(m_CameraPosition, m_CameraTime);
	}

	/// <summary>
	/// Rebuilds the gift badges when bulletins finish loading, if any gifts came with them.
	/// </summary>
	void Instance_OnBulletinsLoaded()
	{
		if (BulletinManager.Instance.giftList.Count > 0)
		{
			this.CreateGiftBadges();
		}
	}
	/// <summary>
	/// Removes the previous gift paths, then builds one path per bulletin gift, running from
	/// MainMenu Leaderboards through InnerSocialMenu Gifts to GiftEntry_i. With three gifts, the
	/// entries are GiftEntry_0 to GiftEntry_2. The MainMenu panel's badges are refreshed
	/// afterwards.
	/// </summary>
	public void CreateGiftBadges()
	{
		if (null != this.giftBoxBadges)
		{
			for (int i = 0; i < this.giftBoxBadges.Length; ++i)
			{
				BadgeManager.Instance.RemoveBadgePath(this.giftBoxBadges[i]);
			}
		}
		this.giftBoxBadges = new BadgeManager.BadgePath[BulletinManager.Instance.giftList.Count];
		for (int i = 0; i < BulletinManager.Instance.giftList.Count; ++i)
		{
			giftBoxBadges[i] = BadgeManager.Instance.AddPath("MainMenu", "Leaderboards", BadgeManager.EBadgeType.BasicBadge).AddPath("InnerSocialMenu", "Gifts").AddPath("Gifts", string.Format("GiftEntry_{0}", i));
			giftBoxBadges[i].FinalizePath();
		}
		BadgeManager.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
	}
	
	/// <summary>
	/// True when the MENU_OFFERS ad sector has an ad; Update polls this every active frame.
	/// </summary>
	private static bool MenuAdAvailable()
	{
		return MiderelAdverts.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.MENU_OFFERS);
	}
	
	/// <summary>
	/// Returns true when no version is stored (after storing the built-in one) or when the stored
	/// version is older. Components split on '.' are compared as integers from the left, and the
	/// first difference decides. For example, equal first components followed by a stored 2 against
	/// a built-in 3 give true. Equal versions, a newer stored version, or a non-numeric component
	/// give false.
	/// </summary>
	private bool CheckNewUpdate()
	{
		string version = null;
		
		if (!User.Instance.GetSetting("LastAppVersion", out version))
		{
			User.Instance.SetSetting("LastAppVersion", "1.03.00.4639");
			return true;
		}
		
		string[] digits = version.Split('.');
		string[] digits2 = "1.03.00.4639".Split('.');
		int playerVersion = 0;
		int gameVersion = 0;
		for(int i = 0; i < digits.Length; i++)
		{
			if(int.TryParse(digits[i], out playerVersion) && int.TryParse(digits2[i], out gameVersion))
			{
				if(gameVersion < playerVersion)
					return false;
				else if(gameVersion > playerVersion)
					return true;
			}
			else
			{
				return false;
			}
		}
		
		return false;
	}
	
	private void DebugOpenRateMe()
	{
		RateMeScreen.Instance.ShowMenu();
	}
	
	/// <summary>
	/// Requests an ad only if one is available; the result arrives in AdDisplayCallback.
	/// </summary>
	public void ShowVideoAd()
	{
		if(MenuAdAvailable())
		{
			MiderelAdverts.Instance.DisplayAdvert(MiderelAdverts.AdSector.MENU_OFFERS, AdDisplayCallback);
		}
	}
	
	/// <summary>
	/// Any result other than Watched shows the localised no-ad message. A watched ad grants the
	/// daily video reward, logs the stored video count and refreshes the gem and dice icons.
	/// </summary>
	private void AdDisplayCallback(BrivaRo.Adverts.AdvertDisplayResult lObj)
	{
		if(BrivaRo.Adverts.AdvertDisplayResult.Watched != lObj)
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation("Error_Title"), LocalisationManager.Instance.GetLocalisation("NoAd"));
		}
		else
		{
			MysteryBoxManager.Instance.RewardDailyVideoAd();
			
			int adCount = 0;
			User.Instance.GetSetting("LastGemVideoCount", out adCount);
			MetricsManager.LogGoogleEvent("DailyVideoAd", "Count", adCount);
			
			SetVideoReward();
		}
	}
	
	public void DownloadUpdate()
	{
		Application.OpenURL(m_GooglePlayURL);
	}
	
	public void HideUpdateAvailable()
	{
		UISingletonScreen<UpdateAvailablePopup>.Instance.HideMenu();
	}
	
	public void HideNewContentPopup()
	{
		UISingletonScreen<NewContent>.Instance.HideMenu();
	}
	
	public void OpenAwards()
	{
		DisplayPanel("Awards", true);
	}
	
	/// <summary>
	/// Shows the gem icon until today's key matches LastGemVideo, then the dice icon. The key is
	/// Year + Month*10000 + Day*1000000, so day 12, month 3 adds 12,000,000 + 30,000 to the year. A
	/// four-digit year stays below 10,000 and does not collide with the month digits.
	/// </summary>
	public void SetVideoReward()
	{
		var gem = m_watchVideo.transform.FindInChildren("Gem").gameObject;
		var dice = m_watchVideo.transform.FindInChildren("Dice").gameObject; 
		var lastCollect = 0;
		User.Instance.GetSetting("LastGemVideo", out lastCollect);
		int today = DateTime.UtcNow.Year + (DateTime.UtcNow.Month * 10000 + (DateTime.UtcNow.Day * 1000000));
		if(lastCollect != today)
		{
			gem.SetActive(true);
			dice.SetActive(false);
		}
		else
		{
			gem.SetActive(false);
			dice.SetActive(true);
		}
	}
	
	/// <summary>
	/// Also restarts the variant timer at 3 to 5 seconds, so no variant plays the moment variants
	/// are enabled.
	/// </summary>
	public void SetAnimationVariationEnabled(bool lEnabled)
	{
		m_AnimationVariantsEnabled = lEnabled;
		m_AnimationVarientTimer = UnityEngine.Random.Range(3.0f, 5.0f);
    }
    
    public void WatchReplaysFrontend()
	{
		MetricsManager.LogEvent("Watch_Everyplay_Frontend", false, true);
		
		if (MiderelVideoRecorder.Instance != null)
		{
			MiderelVideoRecorder.Instance.WatchReplays();
		}
	}
	
	/// <summary>
	/// Fills the carousel from the Character storefront with the current character preselected by
	/// name (index 3 gives "Character03"), then hooks up the centre and drag callbacks. With a
	/// single item, the select buttons hide, the second info button shows, and the info block and
	/// the Press Start target move to their single-character positions.
	/// </summary>
	public void PopulateCharacterMenu()
	{
		m_CurrentCharacter = CharacterManager.Instance.CharacterIndex;
		
		Character.Instance.FillGrid(m_ChracterGrid, SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Character"), "Character", m_ChracterSubPanel, "Thumbnails/{0}", string.Empty, "Character"+CharacterManager.Instance.CharacterIndex.ToString("d2"), null, null);
	   
		FFGridWrap lsGridWrap = m_ChracterGrid.GetComponent<FFGridWrap>();
    	lsGridWrap.CenterOnChildCallback(Character_OnFinishCallback, Character_OnCenterCallback);
		lsGridWrap.DragCallback(Character_DragCallback, Character_DragFinishedCallback);
		
		SetupCharacterInfoWindow();
		
		// Hide select buttons when only one character is available
		if (m_CharacterSelect != null)
		{
			if (lsGridWrap.ItemCount > 1)
			{
				m_CharacterSelect.SetActive(true);
				GetButton("ManagedButton CharacterInfo2").gameObject.SetActive(false);
				m_CharacterInfoOffset.localPosition = Vector3.zero;
				m_PressStartTweenPosition.to = m_PressStartPosition_Nortmal;
			}
			else
			{
				m_CharacterSelect.SetActive(false);
				GetButton("ManagedButton CharacterInfo2").gameObject.SetActive(true);
				m_CharacterInfoOffset.localPosition = new Vector3(0, m_CharacterInfoYOffset, 0);
				m_PressStartTweenPosition.to = m_PressStartPosition_NoCharacter;
			}
		}
		
		this.InvokeFrameFF("RefreshBadges", 1, null);
		
	}
	
	/// <summary>
	/// Refreshes badge display on the MainMenu panel; PopulateCharacterMenu schedules this through
	/// InvokeFrameFF.
	/// </summary>
	public void RefreshBadges()
	{
		SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
	}
	
	private void ClearCharacterMenu()
	{
		// A transition still pending is completed, so the chosen character is applied and saved
		// before the grid is destroyed.
		if (m_CharacterTransition)
			Character_OnFinishCallback();
		
		Generic.DestroyChildren(m_ChracterGrid);
	}
	
	/// <summary>
	/// Grid items are named "Character_&lt;itemId&gt;". The id finds the store item, and that
	/// item's name without "Character" is the index: an item named "Character03" gives 3. A new
	/// index starts the transition-out animation unless a drag has already started it.
	/// </summary>
	private void Character_OnCenterCallback(GameObject lGo)
	{
		string[] lsData = lGo.name.Split('_');
		int liData = int.Parse(lsData[1]);
		var lsGiftItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID("Character", liData);
		int charIndex = int.Parse(lsGiftItem.Name.Replace("Character", string.Empty));
		
		if (charIndex != m_CurrentCharacter)
		{
			m_CurrentCharacter = charIndex;
			
			if (!m_CharacterTransition)
				this.Character_DragCallback();
		}
	}

	/// <summary>
	/// Applies the selection when the index changed or a transition is pending. It loads and saves
	/// the character, refreshes the info window, plays the transition-in clip and then FrontEnd,
	/// and re-enables variants.
	/// </summary>
	private void Character_OnFinishCallback()
	{
		if (m_CurrentCharacter != CharacterManager.Instance.CharacterIndex || m_CharacterTransition)
		{
			ChangeCharacter();
			SaveCharacter();
			SetupCharacterInfoWindow();
			
			MiderelController.Instance.PlayAnimationInstant("FrontEndTransitionIn");
			MiderelController.Instance.PlayAnimationQueued("FrontEnd");
			SetAnimationVariationEnabled(true);
			
			m_CharacterTransition = false;
			SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
		}
	}
	
	/// <summary>
	/// Only the first call in a transition plays the transition-out clip and pauses variants.
	/// </summary>
	private void Character_DragCallback()
	{
		if (!m_CharacterTransition)
		{		
			MiderelController.Instance.PlayAnimationInstant("FrontEndTransitionOut");
			SetAnimationVariationEnabled(false);
			m_CharacterTransition = true;
		}
	}
	
	private void Character_DragFinishedCallback()
	{
	}
	
	/// <summary>
	/// While the screen is active, centring the grid lets the centre and finish callbacks apply the
	/// change. While hidden, the character is changed and saved directly.
	/// </summary>
	public void Character_Force(int lCharacter)
	{
		if (lCharacter != m_CurrentCharacter)
		{
			m_CurrentCharacter = lCharacter;
			
			if (IsScreenActive)
			{
				var storeItem = CharacterManager.Instance.GetCharacterItem(lCharacter);
				m_GridWrapper.CenterOnChild("Character_"+storeItem.ItemId);
			}
			else
			{
				ChangeCharacter();
				
				MiderelController.Instance.PlayAnimationInstant("FrontEndTransitionIn");
				MiderelController.Instance.PlayAnimationQueued("FrontEnd");
				
				SaveCharacter();
			}
		}
	}

	/// <summary>
	/// Changes the character.
	/// </summary>
	private void ChangeCharacter()
	{
		// Reinitialises the character at m_CurrentCharacter and places it at the intro position
		// and rotation. If it has an animation transform, that transform is activated and variants
		// restart.
		CharacterManager.Instance.InitCharacter(m_CurrentCharacter, true);
		
		MiderelController.Instance.m_MiderelTransform.position = UiInstance.m_IntroCharacterPosition.position;
		MiderelController.Instance.m_MiderelTransform.rotation = UiInstance.m_IntroCharacterPosition.rotation;
		
		if (MiderelController.Instance.m_MiderelAnimationTransform != null)
		{
			MiderelController.Instance.m_MiderelAnimationTransform.gameObject.SetActive(true);

			// #playcharvariants
			MiderelController.Instance.PlayAnimationInstant("FrontEnd");
			SetAnimationVariationEnabled(true);
		}
		
		CharacterManager.Instance.ResetShadow();
	}

	/// <summary>
	/// Saves the character.
	/// </summary>
	private void SaveCharacter()
	{
		// Persists the index; choosing index 2 also removes the badge added by AddMiderelBadge.
		User.Instance.SetSetting("Outfit_Character", m_CurrentCharacter);
		if (null != m_MiderelBadge)
		{
			int MIDEREL_IDX = 2;
			if(m_CurrentCharacter == MIDEREL_IDX)
			{
				BadgeManager.Instance.RemoveBadgePath(m_MiderelBadge);	
			}
		}
	}
	
	/// <summary>
	/// Character_s the info window.
	/// </summary>
	public void Character_InfoWindow()
	{
		Character_DisplayInfoWindow(!GetPanel("Character InfoWindow").gameObject.activeSelf);
	}
	
	/// <summary>
	/// Targets CharacterInfo2 when the select row is hidden, which PopulateCharacterMenu does for a
	/// single character. Opening uses DisplayPanel, and closing broadcasts CloseWindow to the
	/// panel. A call matching the window's current state does nothing.
	/// </summary>
	private void Character_DisplayInfoWindow(bool lOpen)
	{
		string lsButtonName = "ManagedButton CharacterInfo";
		if (!m_CharacterSelect.activeSelf)
			lsButtonName = "ManagedButton CharacterInfo2";
		
		if (!GetPanel("Character InfoWindow").gameObject.activeSelf && lOpen)
		{
			DisplayPanel("Character InfoWindow", true);
			GetButton(lsButtonName).gameObject.SetActive(false);
		}
		else if (GetPanel("Character InfoWindow").gameObject.activeSelf && !lOpen)
		{
			GetButton(lsButtonName).gameObject.SetActive(true);
			GetPanel("Character InfoWindow").BroadcastMessage("CloseWindow", "Character InfoWindow");
		}
	}
	
	/// <summary>
	/// Fills the info window for CharacterManager's current character. Stats come from the
	/// GameStat_&lt;name&gt;_TotalDistance, _TotalCoins and _TopRun settings, and tokens are shown
	/// as, for example, "4/10". The token count is also cached for the Tokens property.
	/// </summary>
	private void SetupCharacterInfoWindow()
	{
		GetLabel("ManagedLabel CharacterInfoName").text = LocalisationManager.Instance.GetLocalisation("CharacterName" + CharacterManager.Instance.CharacterIndex.ToString());
		
		int lsData = 0;
		
		User.Instance.GetSetting("GameStat_" + CharacterManager.Instance.CharacterName + "_TotalDistance", out lsData);
		GetLabel("ManagedLabel TotalDistance").text = lsData.ToString();
		
		User.Instance.GetSetting("GameStat_" + CharacterManager.Instance.CharacterName + "_TotalCoins", out lsData);
		GetLabel("ManagedLabel TotalCoins").text = lsData.ToString();
		
		User.Instance.GetSetting("GameStat_" + CharacterManager.Instance.CharacterName + "_TopRun", out lsData);
		GetLabel("ManagedLabel TopRun").text = lsData.ToString();
		
		m_Tokens = CharacterManager.Instance.GetCharacterTokens(null);
		GetLabel("ManagedLabel TotalTokens").text = string.Format("{0}/{1}", m_Tokens.ToString(), CharacterManager.Instance.MaxTokens.ToString());
		UiInstance.SetSprite(GetSprite("ManagedSprite CharacterInfoToken"), CharacterManager.Instance.TokenGraphicName);


	}
	
	/// <summary>
	/// Doubles the coin time activation
	/// </summary>
	public void SetDoubleCoinPromoVisible(bool lEnabled)
	{
		// Acts only on a change, and flags m_LeftGrid to reposition so the column closes up; the
		// other two promo setters work the same way.
		if (m_DoubleCoinTimerTile.activeInHierarchy != lEnabled)
		{
			m_DoubleCoinTimerTile.SetActive(lEnabled);
			m_LeftGrid.repositionNow = true;
		}
	}

	public void SetStarterPackPromoVisible(bool lEnabled)
	{
		if (m_StarterPackTile.activeInHierarchy != lEnabled)
		{
			m_StarterPackTile.SetActive(lEnabled);
			m_LeftGrid.repositionNow = true;
		}
	}

	public void SetOutfitPromoVisible(bool lEnabled)
	{
		if (m_OutfitTimerTile.activeInHierarchy != lEnabled)
		{
			m_OutfitTimerTile.SetActive(lEnabled);
			m_LeftGrid.repositionNow = true;
		}
	}
	

	
	public void OpenDoublerPromoWindow()
	{
		DoubleCoinsPromoPopup.Instance.ShowMenu();
	}

	public void OpenOutfitPromoWindow()
	{
		OutfitPromoPopup.Instance.ShowMenu();
	}
	
	public void OpenFlashSale()
	{
		FlashSalePopup.Instance.ShowMenu();
	}

	public void OpenStarterPack()
	{
		StarterPackPromoPopup.Instance.ShowMenu();
	}
	
	public void OpenDailyEvent()
    {
		// Opens the goals menu at its DailyEvent target; OpenCelebrityScoop does the same for
		// CelebrityScoop.
		MultiChildMenu<GoalsMenu>.Instance.ShowMenuWithTarget("DailyEvent");
    }
	public void OpenCelebrityScoop()
	{
		MultiChildMenu<GoalsMenu>.Instance.ShowMenuWithTarget("CelebrityScoop");
	}

	public void SetCharacterToJalrania()
    {
        FFGridWrap lsGridWrap = m_ChracterGrid.GetComponent<FFGridWrap>(); 
        // Centres the carousel on a fixed grid item name, then sets up the purchase tutorial's UI.
        lsGridWrap.CenterOnChild("Character_491");
        
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
    }

	/// <summary>
	/// Hides the tutorial blackout and rewires the cloned element: a double click now advances the
	/// tutorial through NextStep, and the button's click handlers are cleared.
	/// </summary>
	public void HideBlackout()
    {
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
        UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(false);
        var obj = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponentInChildren<UIEventTrigger>();
		var btn = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponentInChildren<UIButton>();
        obj.onDoubleClick.Add(new EventDelegate(UISingletonScreen<PurchaseTutorial>.Instance,"NextStep"));
		btn.onClick.Clear();
    }

	public void ResetTime()
    {
        // Restores normal time scale and control state before advancing the tutorial.
        Time.timeScale = 1.0f;
        MiderelController.Instance.ControlState = MiderelController.eControlState.Normal;
        UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
	}

	internal void AddMiderelBadge(EvneDor.Store.Core.StoreItem item)
	{
		// Puts a badge on the character's own grid item, Character_<itemId>, and keeps it in
		// m_MiderelBadge so SaveCharacter can remove it.
		m_MiderelBadge = SingletonMonoBehaviour<BadgeManager>.Instance.AddPath("MainMenu", string.Format("Character_{0}",item.ItemId), BadgeManager.EBadgeType.BasicBadge);
		m_MiderelBadge.FinalizePath();
	}
}
