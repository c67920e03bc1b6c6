/*
 * Drives the character customisation screen: three scrolling wheels for skateboards, gear and
 * headgear, each filled from a store front and tied to the character preview, plus one info window
 * per wheel showing price, upgrade slots and a buy button. Opening runs ShowMenu, then
 * ShowMenu_InvokeNextFrame, which builds the wheels and opens the start panel. Centring a wheel
 * item fires a callback that swaps the preview item, rebuilds that wheel's info window and equips
 * owned or free items by writing a user setting. Buy callbacks go through StoreManager.Purchase;
 * on success, Purchase records metrics and achievements and the window content is rebuilt. Shared
 * state includes the current and previous item per wheel, the name of the single open info window,
 * tooltip state and the elapsed time shared by the two carpet coroutines.
 */
using UnityEngine;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using System;
using System.Collections;


/// <summary>
/// Screen state is held in instance fields; Init and HideMenu reset only part of it, so current
/// items, tooltip state and carpet timing carry over between openings.
/// </summary>
public class Character : UISingletonScreen<Character>
{
    /// <summary>
    /// The numeric value of each panel indexes m_ItemGrids, m_ItemPenels and m_SubCameraPosition,
    /// so those inspector arrays must keep this order; Screen_PreviewItem also parses store front
    /// names into these values by name, ignoring case.
    /// </summary>
    private enum eCustomisationPanels
    { 
        Skateboard,     //0
        Gear,           //1
        Headgear,       //2
        None,           //3
    }

    /// <summary>
    /// Each category string is at once the store front name, the prefix of every wheel panel name,
    /// the last part of the saved setting key and the category passed to
    /// CharacterManager.ChangeItem; GetStoreItem splits panel names on '_', so a category must not
    /// contain an underscore.
    /// </summary>
    private const string m_OutfitCatagory = "Gear";
    private const string m_AccessoryCatagory = "Headgear";
    private const string m_SkateboardCatagory = "Skateboard";

    /// <summary>
    /// Top speed the carpet animator reaches; the ramp coroutines set speed = pCarpetSpeed ×
    /// elapsed / pCarpetTransitionTime, so 0.5 s into a ramp the speed is 0.75.
    /// </summary>
    [SerializeField]
    private const float pCarpetSpeed = 1.5f;

    /// <summary>
    /// Length of a full carpet ramp, up or down, and the limit the speed-up loop counts to.
    /// </summary>
    [SerializeField]
    private const float pCarpetTransitionTime = 1f;

    public UIPanel m_ButtonsScreen;
    public TweenPosition m_ButtonTweenTop;
    public TweenPosition m_ButtonTweenRight;
    public TweenPosition m_ButtonTweenBottom;
    /// <summary>
    /// Wheel roots indexed by the enum value; each one must carry an FFGridWrap, which
    /// SetupRadialMenu and FillGrid fetch from it.
    /// </summary>
    public Transform[] m_ItemGrids;
    /// <summary>
    /// Panel prefab cloned once per listed item into the grid of the same index; PrepareOutfitItem
    /// and Purchase look up its children Sprite Locked, Sprite DailyEvent and Label Discount by
    /// name, and FillGrid needs a UITexture on it or below it.
    /// </summary>
    public GameObject[] m_ItemPenels;
    public float m_FocalScale;
    public float m_FocalRotation;
    public Animation m_GrindRailPower;
    /// <summary>
    /// Camera targets per panel type, again indexed by the enum value; the None case uses the base
    /// screen's m_CameraPosition instead.
    /// </summary>
    public Transform[] m_SubCameraPosition;
    /// <summary>
    /// Sticker tint per ownership state: index 0 not owned, 1 owned, 2 fully upgraded, as set by
    /// the three InfoWindowContent methods.
    /// </summary>
    public Color[] m_StickerColorList;
    public UISprite m_Sticker_Gear;
    public UISprite m_Sticker_Headgear;
    public UISprite m_Sticker_Skateboard;
    /// <summary>
    /// Tooltip tweens for the headgear and gear windows; whichever of those windows opened last is
    /// copied into m_TooltipGO.
    /// </summary>
    public TweenPosition m_Headgear_ToolTip;
    public TweenPosition m_Gear_ToolTip;

    /// <summary>
    /// Previous items mark what each info window was last built for; the content methods skip a
    /// rebuild while the window is visible and previous equals current, so setting previous to null
    /// forces the next rebuild.
    /// </summary>
    private StoreItem m_PreviousSkateboardItem = null;
    private StoreItem m_CurrentSkateboardItem = null;
    private StoreItem m_PreviousOutfitItem = null;
    private StoreItem m_CurrentOutfitItem = null;
    private StoreItem m_PreviousAccessoryItem = null;
    private StoreItem m_CurrentAccessoryItem = null;
    /// <summary>
    /// Upgrade that the buy button currently sells for each wheel; set during a content rebuild and
    /// set back to null once everything is owned, which makes the upgrade buy callbacks do nothing.
    /// </summary>
    private StoreItem m_CurrentSkateboardUpgrade = null;
    private StoreItem m_CurrentOutfitUpgrade = null;
    private StoreItem m_CurrentAccessoryUpgrade = null;
    /// <summary>
    /// Panel transform last centred on each wheel; a buy callback copies the matching one into
    /// m_ThumbnailTransform so Purchase can hide that panel's lock, discount and daily event
    /// markers.
    /// </summary>
    private Transform m_ThumbnailTransformSkateboard = null;
    private Transform m_ThumbnailTransformOutfit = null;
    private Transform m_ThumbnailTransformAccessory = null;
    private Transform m_ThumbnailTransform = null;
    /// <summary>
    /// True while the skateboard window is open; gates the board switch animation on centring and
    /// the trail attachment in DoSkateboardUpgrade.
    /// </summary>
    private bool m_SkateboardInfoWindowOpen = false;
    /// <summary>
    /// Looping pickup effect being previewed; SetParticleSystem replaces it and
    /// DisableParticleSystem clears it three seconds after ActivateParticleSystem plays it.
    /// </summary>
    private ParticleSystem m_activeParticleSystem;
    /// <summary>
    /// Panel chosen by the last nav button; OpenUpgradeDescription uses it to decide which tooltip
    /// text to fill.
    /// </summary>
    private eCustomisationPanels m_CurrentScreenType = eCustomisationPanels.None;
    /// <summary>
    /// Preview request from Screen_PreviewItem: SetupRadialMenu selects this item name instead of
    /// the saved one on the matching wheel; Init clears both fields.
    /// </summary>
    private eCustomisationPanels m_ItemOverrideType = eCustomisationPanels.None;
    private string m_ItemOverride = string.Empty;
    /// <summary>
    /// Idle clip the character loops in the current state, FrontEnd normally and BoardCycle while
    /// the skateboard window is open; PlayActionAnimation only fires while this clip plays and
    /// queues it again afterwards.
    /// </summary>
    private string m_DefaultIdle = "FrontEnd";
    /// <summary>
    /// Panel name of the one info window shown, or empty when none is; DisplayInfoWindow compares
    /// against it to decide between opening and closing.
    /// </summary>
    private string m_OpenInforWindow = string.Empty;
    /// <summary>
    /// Sprite names indexed by casting eOutfitPower to int in OutfitPowerGraphic, so entries must
    /// keep the enum's order, and an enum value beyond the last entry would throw
    /// IndexOutOfRangeException.
    /// </summary>
    private string[] m_OutfitPowerNames = new string[]
    {
        string.Empty,                       // eOutfitPower.None                //0
        "Icon_Graphic_Magnet",              // eOutfitPower.Magnet              //1
        "Icon_Graphic_DoubleJump",          // eOutfitPower.DoubleJump          //2
        "Icon_Graphic_ScoreMultiplier",     // eOutfitPower.PointsMultiplier    //3
        "Icon_Graphic_CoinMultiplier",      // eOutfitPower.CoinMultiplier      //4
        "Icon_Graphic_Rocket",              // eOutfitPower.JetPack             //5
        "Icon_Graphic_Skateboard",          // eOutfitPower.DashSpeed           //6
        "Icon_Graphic_Grind",               // eOutfitPower.Grind               //7
        string.Empty,                       // eOutfitPower.PowerUpTimerIncrease//8
        "Icon_Graphic_100m",                // eOutfitPower.PointsDistance      //9
        "Icon_Graphic_Jump",                // eOutfitPower.PointsDuckJump      //10
        string.Empty                        // eOutfitPower.TokenPoints         //11
    };

    /// <summary>
    /// Gear upgrade categories; the array index is both the upgrade slot number (Upgrade_0 to
    /// Upgrade_2) and the tooltip index, and each name forms the lookup {item}_{category}.
    /// </summary>
    private string[] m_OutfitCatagorys = new string[]
    {
        "Feet",
        "Legs",
        "Torso"
    };

    /// <summary>
    /// Board switch clips drawn each time a board is centred while the skateboard window is open.
    /// </summary>
    private ShuffleBag<string> m_SkateboardSwitchAnimations = new ShuffleBag<string>(new string[]
    {
        "BoardSwitch01",
        "BoardSwitch02",
    });

    /// <summary>
    /// Twitch clips drawn by Skateboard_Twitch; each name is listed twice in the bag.
    /// </summary>
    private ShuffleBag<string> m_SkateboardTwitchAnimations = new ShuffleBag<string>(new string[]
    {
        "BoardTwitch01",
        "BoardTwitch02",
        "BoardTwitch01",
        "BoardTwitch02",
    });

    public Vector2 m_FocalPosition = Vector2.zero;

    /// <summary>
    /// Signature of the three info window toggles, stored so the screen can close or open a window
    /// without knowing which one it is.
    /// </summary>
    private delegate void InfoWindow();
    /// <summary>
    /// Toggle of the last opened info window; calling it while that window is still the open one
    /// closes it, which is how CLoseLastWindow shuts the previous panel before a nav button opens
    /// another.
    /// </summary>
    private InfoWindow m_LastWindow;
    /// <summary>
    /// Nav action that ShowMenu_InvokeNextFrame runs to open the first panel; ShowMenu defaults it
    /// to the skateboard panel and Screen_PreviewItem can replace it.
    /// </summary>
    private InfoWindow m_StartWindow;

    /// <summary>
    /// Tooltip state: m_TooltipStatus is true while a tooltip shows, m_TooltipIndex holds the slot
    /// to show (-1 for none) and m_TooltipPosition where to put it, letting a close tween finish
    /// and reopen on another slot through DisplayEndTween.
    /// </summary>
    private bool m_TooltipStatus = false;
    private Vector3 m_TooltipPosition = Vector3.zero;
    private TweenPosition m_TooltipGO = null;
    private int m_TooltipIndex = -1;

    /// <summary>
    /// True while SwipeTopWheelStart has raised the tutorial popup panels by 50 depth; the wheel
    /// tick methods lower them by 50 once and clear the flag, so the depth returns to where it
    /// started.
    /// </summary>
    private bool m_TutorialPush = false;

    /// <summary>
    /// Screen name used when loading and unloading the screen
    /// </summary>
    protected override string m_ScreenName { get { return "CharacterHeader"; } }

    #region UIScreen abstract METHODS (IMPLEMENTATION)

    /// <summary>
    /// Show the menu.
    /// </summary>
    public override void ShowMenu()
    {
        // Reset to the skateboard panel on every open; a Screen_PreviewItem call made after
        // ShowMenu and before ShowMenu_InvokeNextFrame takes effect, while one made earlier is
        // overwritten here and cleared by Init.
        m_StartWindow = NavButton_Bottom;
        FFWindow[] windows = gameObject.GetComponentsInChildren<FFWindow>(true);
        // Puts every FFWindow under this screen, inactive ones included, back to its start state
        // before anything is shown.
        for (int i = 0; i < windows.Length; i++) { windows[i].ResetToStart(); }
        Init();
        base.ShowMenu();
    }

    /// <summary>
    /// Show the menu after the UI has been loaded. Useful for initialising data once the object has been properly loaded.
    /// </summary>
    public override void ShowMenu_InvokeNextFrame()
    {
        // Runs a frame after loading: slides the nav buttons in, builds all three wheels for the
        // current character, then opens the start panel through its nav action.
        ShowNavigationButton();
        SetupRadialMenus(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName);
        // Falls back to the skateboard panel when no start window was set.
        if (m_StartWindow == null) { m_StartWindow = NavButton_Bottom; }
        m_StartWindow();
    }

    /// <summary>
    /// Hide the menu
    /// </summary>
    public override void HideMenu()
    {
        // Closes the open info window through its own toggle first, so window-specific teardown
        // such as the skateboard animations and carpet slowdown runs before the panels hide.
        CLoseLastWindow();
        base.HideMenu();
        DisplayPanel("CharacterScreenLeft", false);
        DisplayPanel("CharacterScreenRight", false);
        DisplayPanel("CharacterScreenTop", false);
        DisplayPanel("CharacterScreenBottom", false);
        HideNavigationButtons();
        // remove content in grid
        Generic.DestroyChildren(m_ItemGrids[2]);
        Generic.DestroyChildren(m_ItemGrids[1]);
        Generic.DestroyChildren(m_ItemGrids[0]);
        //if we have a window still open make sure we close it before leaving
        if (!string.IsNullOrEmpty(m_OpenInforWindow))
        {
            DisplayPanel(m_OpenInforWindow, false);
            // Both null and empty count as no window for the IsNullOrEmpty checks and for
            // DisplayInfoWindow's name comparison.
            m_OpenInforWindow = null;
        }
        // Centring wheel items changed the preview through ChangeItem, even for items never
        // bought, so CharacterManager is asked to refresh the character and the board on exit.
        SingletonMonoBehaviour<CharacterManager>.Instance.RefreshCharacter();
        SingletonMonoBehaviour<CharacterManager>.Instance.RefreshSkateboard();

        // Eases the carpet down to a stop instead of cutting its speed.
        _CarpetStop();
    }

    #endregion

    /// <summary>
    /// Lets another screen preselect an item: the item's store front name picks the wheel and start
    /// panel, and the item name overrides the saved selection when the wheels are built. Enum.Parse
    /// throws ArgumentException if the store front name matches no panel name; a null store front
    /// leaves everything unchanged.
    /// </summary>
    public void Screen_PreviewItem(StoreItem lItem)
    {
        StoreFront tSF = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(lItem.ItemId);
        if (tSF != null)
        {
            m_ItemOverrideType = (eCustomisationPanels)Enum.Parse(typeof(eCustomisationPanels), tSF.Name, true);
            m_ItemOverride = lItem.Name;
            switch (m_ItemOverrideType)
            {
                case eCustomisationPanels.Headgear:
                    m_StartWindow = NavButton_Top;
                    break;
                case eCustomisationPanels.Gear:
                    m_StartWindow = NavButton_Right;
                    break;
                case eCustomisationPanels.Skateboard:
                    m_StartWindow = NavButton_Bottom;
                    break;
            }
        }
    }

    /// <summary>
    /// Coroutine that waits lWait seconds, then switches to the character at lCharacterIndex, moves
    /// it to the intro mark, plays the front end entry clip queued into the FrontEnd idle, and
    /// rebuilds the screen for that character without running a start window.
    /// </summary>
    private IEnumerator CharacterIn(float lWait,int lCharacterIndex)
    {
        yield return new WaitForSeconds(lWait);
        UISingletonScreen<MainMenuScreen>.Instance.Character_Force(lCharacterIndex);
        SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position = UiInstance.m_IntroCharacterPosition.position;
        SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation = UiInstance.m_IntroCharacterPosition.rotation;
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("FrontEndTransitionIn");
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("FrontEnd");
        // Init runs before the wheels are rebuilt, so any pending preview override is cleared and
        // the saved selections are used.
        Init();
        ShowNavigationButton();
        SetupRadialMenus(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames[lCharacterIndex]);
    }

    /// <summary>
    /// Shows the left panel always, but the right, top and bottom panels holding the three wheels
    /// only when store data has loaded; otherwise a localised error message is shown.
    /// </summary>
    private void Init()
    {
        DisplayPanel("CharacterScreenLeft", true);

        if (SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList == null)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString()),
            null,
            null);
        }
        else
        {
            DisplayPanel("CharacterScreenRight", true);
            DisplayPanel("CharacterScreenTop", true);
            DisplayPanel("CharacterScreenBottom", true);
        }
        // Clears per-visit state, including the last window, so CLoseLastWindow does nothing until
        // a panel has opened.
        m_ItemOverrideType = eCustomisationPanels.None;
        m_ItemOverride = string.Empty;
        m_SkateboardInfoWindowOpen = false;
        m_LastWindow = null;
    }

    /// <summary>
    /// Builds all three wheels for lCharacterName and stores the item each one centres on as the
    /// current item; a wheel with no matching item stores null. Badges are then refreshed for every
    /// active UIPanel under this screen.
    /// </summary>
    public void SetupRadialMenus(string lCharacterName)
    {
        m_CurrentSkateboardItem = SetupRadialMenu(eCustomisationPanels.Skateboard, "Outfit_{0}_Skateboard", m_SkateboardCatagory, "Thumbnails/{0}",
                                                new SpringPanel.OnFinished(Skateboard_OnFinishCallback),
                                                new UICenterOnChild.OnCenterCallback(Skateboard_OnCenterCallback),
                                                new EventDelegate.Callback(Skateboard_OnDoubleClick),
                                                new UIScrollView.OnDragNotification(Skateboard_OnDragCallback),
                                                lCharacterName);
        m_CurrentOutfitItem = SetupRadialMenu(eCustomisationPanels.Gear, "Outfit_{0}_Gear", m_OutfitCatagory, string.Empty,
                                                new SpringPanel.OnFinished(Outfit_OnFinishCallback),
                                                new UICenterOnChild.OnCenterCallback(Outfit_OnCenterCallback),
                                                new EventDelegate.Callback(Outfit_OnDoubleClick),
                                                new UIScrollView.OnDragNotification(Outfit_OnDragCallback),
                                                lCharacterName);
        m_CurrentAccessoryItem = SetupRadialMenu(eCustomisationPanels.Headgear, "Outfit_{0}_Headgear", m_AccessoryCatagory, string.Empty,
                                                new SpringPanel.OnFinished(Accessory_OnFinishCallback),
                                                new UICenterOnChild.OnCenterCallback(Accessory_OnCenterCallback),
                                                new EventDelegate.Callback(Accessory_OnDoubleClick),
                                                new UIScrollView.OnDragNotification(Accessory_OnDragCallback),
                                                lCharacterName);

        UIPanel[] tPanels = GetComponentsInChildren<UIPanel>();
        for (int i = 0; i < tPanels.Length; i++)
        {
            SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(tPanels[i]);
        }
    }

    /// <summary>
    /// Shared setup for one wheel: picks the item name to select, fills the grid from the store
    /// front named lCatagory and hooks the centre and finish callbacks on the grid's FFGridWrap.
    /// </summary>
    private StoreItem SetupRadialMenu(eCustomisationPanels lType, string lSettingsPrefix, string lCatagory, string lThumbnailPath,
                                        SpringPanel.OnFinished lOnFinishedCallback,
                                        UICenterOnChild.OnCenterCallback lOnCenterCallback,
                                        EventDelegate.Callback lOnDoubleTapCallback,
                                        UIScrollView.OnDragNotification lOnDragStartCallback,
                                        string lCharacterName)
    {
        string tSelect = string.Empty;
        // The preview override wins only on the wheel whose type it names; for example a Gear
        // override leaves the skateboard and headgear wheels on their saved items.
        if (m_ItemOverrideType == lType && !string.IsNullOrEmpty(m_ItemOverride))
        {
            tSelect = m_ItemOverride;
        }
        else
        {
            // Reads the saved choice, e.g. key Outfit_Monkey_Skateboard for a character named
            // Monkey; the equip callbacks write the same keys.
            SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format(lSettingsPrefix, lCharacterName), out tSelect);
        }

        // The enum value picks both the grid and the panel prefab for this wheel.
        StoreItem tReturn = FillGrid(m_ItemGrids[(int)lType], SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(lCatagory), lCatagory, m_ItemPenels[(int)lType], lThumbnailPath, lCharacterName, tSelect, lOnDoubleTapCallback, lOnDragStartCallback);
        FFGridWrap tGrid = m_ItemGrids[(int)lType].GetComponent<FFGridWrap>();
        // The centre callback receives the centred panel's GameObject, whose name GetStoreItem
        // turns back into a store item.
        tGrid.CenterOnChildCallback(lOnFinishedCallback, lOnCenterCallback);
        return tReturn;
    }

    /// <summary>
    /// Rebuilds lGrid from scratch with one panel per base item the character may use, and returns
    /// the item named lSelectName, or null if no listed item has that name. A null lStoreFront
    /// yields an empty grid.
    /// </summary>
    public StoreItem FillGrid(Transform lGrid,
                                StoreFront lStoreFront, string lCurrentCatagory, GameObject lItemPanel, string lThumbnailPath,
                                string lCharacterName, string lSelectName,
                                EventDelegate.Callback lOnDoubleTapCallback,
                                UIScrollView.OnDragNotification lOnDragStartCallback)
    {
        GameObject tPanelGameObject = null;
        StoreItem tStoreItem;
        StoreItem tSelectedStoreItem = null;
        Transform tPanel;
        string tThumbnailPath = string.Empty;
        string tSelected = string.Empty;
        Vector3 tPosition = Vector3.zero;
        Generic.DestroyChildren(lGrid);
        Transform tSelectedTransform = null;
        UITexture tTexture = null;
        // Position of the character in CharacterManager.CharacterNames, used for clothing
        // thumbnails; Array.IndexOf gives -1 if the name is not listed.
        int tCharacterIndex = Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, lCharacterName);
        FFGridWrap tGridWrap = lGrid.GetComponent<FFGridWrap>();


        // The store front null check sits in the loop condition, so a missing store front skips
        // the loop but the grid is still cleared and initialised.
        for (int i = 0; lStoreFront != null && i < lStoreFront.Items.Length; i++)
        {
            tStoreItem = lStoreFront.Items[i];

            // An item is listed only if it is enabled, allowed for this character, not hidden,
            // passes the performance check and is a base item: GetUpgrade returns 0 only for items
            // without a GenericUpgrade reward or with one at level 0, so upgrades never get their
            // own panel.
            if (tStoreItem.ItemEnabled && tStoreItem.CheckCharacter(lCharacterName) && !CharacterManager.CheckHidden(tStoreItem) && tStoreItem.CheckPerformance() && GetUpgrade(tStoreItem) == 0)
            {
                tPanelGameObject = NGUITools.AddChild(lGrid.gameObject, lItemPanel);
                tPanel = tPanelGameObject.transform;
                // Name format {category}_{itemId}, e.g. Gear_57; GetStoreItem later parses the id
                // back out of it, and the badge uses it as its identifier.
                tPanelGameObject.name = string.Format("{0}_{1}", lCurrentCatagory, tStoreItem.ItemId.ToString());
                tPanel.localPosition = tPosition;
                BadgeComponent tBadgeComponent = tPanelGameObject.GetComponent<BadgeComponent>();
                if (tBadgeComponent != null)
                {
                    tBadgeComponent.BadgeIdentifier = tPanelGameObject.name;
                }


                // Skateboards pass a thumbnail template, e.g. Thumbnails/{0} with item name BoardA
                // gives Thumbnails/BoardA; gear and headgear pass an empty template and get a
                // per-character clothing texture instead.
                if (!string.IsNullOrEmpty(lThumbnailPath))
                {
                    tThumbnailPath = string.Format(lThumbnailPath, tStoreItem.Name);
                }
                else
                {
                    tThumbnailPath = tStoreItem.GetClothingItemTexturePath(tCharacterIndex);
                }
                tTexture = tPanel.GetComponent<UITexture>();
                // The UITexture may sit on the panel root or on a child.
                if (tTexture == null) { tTexture = tPanel.GetComponentInChildren<UITexture>(); }
                // Resources.Load returns null for a missing path, which leaves the panel without a
                // picture.
                tTexture.mainTexture = (Texture2D)Resources.Load(tThumbnailPath, typeof(Texture2D));
                PrepareOutfitItem(tPanel, tStoreItem, lCurrentCatagory, tSelected == tStoreItem.Name);
                // If several listed items share the selected name, the last one wins.
                if (lSelectName == tStoreItem.Name)
                {
                    tSelectedTransform = tPanel;
                    tSelectedStoreItem = tStoreItem;
                }

                //alter the position for the next item
                if (tGridWrap.ScrollView.movement == UIScrollView.Movement.Vertical)
                {
                    // Items are laid out along the scroll axis at 0, itemSize, 2 × itemSize and so
                    // on; filtered-out items leave no gap.
                    tPosition.y += tGridWrap.itemSize;
                } else
                {
                    tPosition.x += tGridWrap.itemSize;
                }
                // Each panel gets its own UIEventTrigger whose click runs the wheel's tap
                // callback.
                if (lOnDoubleTapCallback != null)
                {
                    UIEventTrigger tOnDoubleTapEvent = tPanelGameObject.AddComponent<UIEventTrigger>();
                    tOnDoubleTapEvent.onClick.Add(new EventDelegate(lOnDoubleTapCallback));
                }
                // Assigned inside the loop, so a grid with no listed items keeps whatever drag
                // handler it had before.
                tGridWrap.ScrollView.onDragStarted = lOnDragStartCallback;
            }
        }
        // The wrapper is initialised once every panel is in place.
        tGridWrap.Init();

        if (tSelectedTransform != null)
        {
            // Centres on the saved or overridden item; with no match the wheel stays where Init
            // leaves it.
            tGridWrap.CenterOnChild(tSelectedTransform);
        }

        return tSelectedStoreItem;
    }

    /// <summary>
    /// Turns on the status markers of one panel: a lock when unbought and priced, the daily event
    /// marker, and a percentage label for discounts. Markers are only switched on here; Purchase
    /// switches them off after a buy.
    /// </summary>
    private void PrepareOutfitItem(Transform lOutfitItem, StoreItem lStoreItem, string lCurrentCatagory, bool Selected)
    {
        lOutfitItem.gameObject.name = string.Format("{0}_{1}", lCurrentCatagory, lStoreItem.ItemId.ToString());
        Transform tLock = null;
        // Items with no costs count as free and never show the lock.
        if (!SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreItem.ItemId) && lStoreItem.Costs.Length > 0)
        {
            tLock = lOutfitItem.FindChild("Sprite Locked");
            if (tLock != null) { tLock.gameObject.SetActive(true); }
        }
        if (SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent != null && SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent.IsDailyEventItem(lStoreItem.ItemId))
        {
            tLock = lOutfitItem.FindChild("Sprite DailyEvent");
            if (tLock != null) { tLock.gameObject.SetActive(true); }
        }

        if (lStoreItem.IsDiscounted)
        {
            tLock = lOutfitItem.FindChild("Label Discount");
            if (tLock != null)
            {
                // Takes the first UILabel under Label Discount, inactive ones included.
                UILabel tLabelDiscount = tLock.GetComponentsInChildren<UILabel>(true)[0];
                // A coin discount strictly between 0 and 1 takes precedence over a gem discount;
                // e.g. coinDiscount 0.25 puts 25 into the localised percentage-off text, and 0.333
                // rounds to 33. A value of 0, or of 1 and above, shows nothing.
                if (lStoreItem.coinDiscount > 0f && lStoreItem.coinDiscount < 1)
                {
                    tLabelDiscount.gameObject.SetActive(true);
                    var percentOff = 100 * lStoreItem.coinDiscount;
                    tLabelDiscount.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CharacterMenu_PercentageOff.ToString()), Mathf.RoundToInt((float)percentOff));
                }
                else if (lStoreItem.gemDiscount > 0f && lStoreItem.gemDiscount < 1)
                {
                    tLabelDiscount.gameObject.SetActive(true);
                    var percentOff = 100 * lStoreItem.gemDiscount;
                    tLabelDiscount.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CharacterMenu_PercentageOff.ToString()), Mathf.RoundToInt((float)percentOff));
                }
            }
        }
    }

    /// <summary>
    /// Returns the Level of the first GenericUpgrade among the item's rewards, or 0 when there are
    /// no rewards or none is a GenericUpgrade; FillGrid treats 0 as a base item.
    /// </summary>
    private int GetUpgrade(StoreItem lItem)
    {
        if (lItem.Rewards == null || lItem.Rewards.Length == 0) { return 0; }
        for (int i = 0; i < lItem.Rewards.Length; i++)
        {
            GenericUpgrade tUpgrade = lItem.Rewards[i] as GenericUpgrade;
            if (tUpgrade != null)
            {
                return tUpgrade.Level;
            }
        }
        return 0;
    }

    /// <summary>
    /// Parks the three slide-in wheel panels at their start and then plays the three nav buttons
    /// in. The right panel's tween sits one level deeper than the top and bottom ones, hence the
    /// extra GetChild(0).
    /// </summary>
    public void ShowNavigationButton()
    {
        TweenPosition tPotionTop = GetPanel("CharacterScreenTop").transform.GetChild(0).GetComponent<TweenPosition>();
        TweenPosition tPotionRight = GetPanel("CharacterScreenRight").transform.GetChild(0).GetChild(0).GetComponent<TweenPosition>();
        TweenPosition tPotionBottom = GetPanel("CharacterScreenBottom").transform.GetChild(0).GetComponent<TweenPosition>();
        SetTweenStartPause(tPotionTop);
        SetTweenStartPause(tPotionRight);
        SetTweenStartPause(tPotionBottom);
        m_ButtonsScreen.gameObject.SetActive(true);
        m_ButtonTweenTop.PlayForward();
        m_ButtonTweenRight.PlayForward();
        m_ButtonTweenBottom.PlayForward();

    }

    /// <summary>
    /// Parks both the nav buttons and the wheel panels at their start poses, then hides the button
    /// screen, so the next ShowNavigationButton plays from a known state.
    /// </summary>
    public void HideNavigationButtons()
    {
        SetTweenStartPause(m_ButtonTweenTop);
        SetTweenStartPause(m_ButtonTweenRight);
        SetTweenStartPause(m_ButtonTweenBottom);
        TweenPosition tPotionTop = GetPanel("CharacterScreenTop").transform.GetChild(0).GetComponent<TweenPosition>();
        TweenPosition tPotionRight = GetPanel("CharacterScreenRight").transform.GetChild(0).GetChild(0).GetComponent<TweenPosition>();
        TweenPosition tPotionBottom = GetPanel("CharacterScreenBottom").transform.GetChild(0).GetComponent<TweenPosition>();
        SetTweenStartPause(tPotionTop);
        SetTweenStartPause(tPotionRight);
        SetTweenStartPause(tPotionBottom);
        m_ButtonsScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// PlayForward first sets the forward direction, so ResetToBeginning snaps to the tween's start
    /// pose; disabling afterwards keeps it still until something plays it. Null tweens are ignored.
    /// </summary>
    private void SetTweenStartPause(UITweener lTween)
    {
        if (lTween != null)
        {
            lTween.PlayForward();
            lTween.ResetToBeginning();
            lTween.enabled = false;
        }

    }

    /// <summary>
    /// Switches to the headgear panel: closes the previous info window, slides the top nav button
    /// out and its wheel panel in, and opens the headgear window.
    /// </summary>
    public void NavButton_Top()
    {
        CLoseLastWindow();
        m_CurrentScreenType = eCustomisationPanels.Headgear;
        m_ButtonTweenTop.PlayReverse();
        TweenPosition tPotionTween = GetPanel("CharacterScreenTop").transform.GetChild(0).GetComponent<TweenPosition>();
        tPotionTween.PlayForward();
        Accessory_InfoWindow();
        // Tooltip state is set to closed directly, and the tooltip tween is parked at its start
        // rather than played back.
        m_TooltipStatus = false;
        SetTweenStartPause(m_Headgear_ToolTip.GetComponentInChildren<TweenPosition>());
    }

    public void NavButton_Right()
    {
        CLoseLastWindow();
        m_CurrentScreenType = eCustomisationPanels.Gear;
        m_ButtonTweenRight.PlayReverse();
        TweenPosition tPotionTween = GetPanel("CharacterScreenRight").transform.GetChild(0).GetChild(0).GetComponent<TweenPosition>();
        tPotionTween.PlayForward();
        Outfit_InfoWindow();
        m_TooltipStatus = false;
        SetTweenStartPause(m_Gear_ToolTip.GetComponentInChildren<TweenPosition>());
    }

    /// <summary>
    /// The skateboard panel has no tooltip, so unlike the other two nav actions no tooltip is reset
    /// here.
    /// </summary>
    public void NavButton_Bottom()
    {
        CLoseLastWindow();
        m_CurrentScreenType = eCustomisationPanels.Skateboard;
        m_ButtonTweenBottom.PlayReverse();
        TweenPosition tPotionTween = GetPanel("CharacterScreenBottom").transform.GetChild(0).GetComponent<TweenPosition>();
        tPotionTween.PlayForward();
        Skateboard_InfoWindow();
    }

    /// <summary>
    /// Does nothing right after Init, which clears m_LastWindow.
    /// </summary>
    private void CLoseLastWindow()
    {
        if (m_LastWindow != null) { m_LastWindow(); }
    }

    #region Outfit Panel Specific Methods

    private void Outfit_OnCenterCallback(GameObject lGo)
    {
        // The old current item is saved as previous before switching, so Outfit_InfoWindowContent
        // sees a change and rebuilds; re-centring the same item leaves both equal and skips the
        // rebuild while the window is open.
        m_PreviousOutfitItem = m_CurrentOutfitItem;
        m_CurrentOutfitItem = GetStoreItem(lGo.name, m_OutfitCatagory);
        m_ThumbnailTransformOutfit = lGo.transform;
        SingletonMonoBehaviour<CharacterManager>.Instance.RenderAvatar();
        SingletonMonoBehaviour<CharacterManager>.Instance.ChangeItem(m_OutfitCatagory, m_CurrentOutfitItem.Name);
        
        Outfit_InfoWindowContent();

        // Owned or free gear is equipped as soon as it is centred; priced gear not yet bought is
        // only previewed.
        if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_CurrentOutfitItem.ItemId) || m_CurrentOutfitItem.Costs.Length == 0) { Outfit_EquipCallback(); }

        // we need to update this radion only as we need to turn the new badge off
        BadgeComponent tBadgeComponent = lGo.GetComponent<BadgeComponent>();
        tBadgeComponent.OnClick();
    }

    /// <summary>
    /// Tap, drag and finish hooks that SetupRadialMenu takes for the gear wheel; they do nothing.
    /// </summary>
    private void Outfit_OnDoubleClick() { }
    private void Outfit_OnDragCallback() { }
    private void Outfit_OnFinishCallback() { }

    /// <summary>
    /// Shows the Outfit Information Window
    /// </summary>
    private void Outfit_InfoWindow()
    {
        // Works as a toggle: opening records it as the last window, points the tooltip at the gear
        // tooltip, fills the content and moves the camera; closing hides any tooltip, slides the
        // nav button back in and the wheel panel out.
        if (DisplayInfoWindow("Outfit InfoWindow"))
        {
            m_LastWindow = Outfit_InfoWindow;
            m_TooltipGO = m_Gear_ToolTip;
            Outfit_InfoWindowContent();
            ChangeCamera(eCustomisationPanels.Gear);
        } else
        {
            CloseUpgradeDescription(true);
            m_ButtonTweenRight.PlayForward();
            TweenPosition tPotionTween = GetPanel("CharacterScreenRight").transform.GetChild(0).GetChild(0).GetComponent<TweenPosition>();
            tPotionTween.PlayReverse();
        }
    }
    private void Outfit_InfoWindowContent()
    {
        // Skipped while visible and already built for this item; callers force a rebuild by
        // setting m_PreviousOutfitItem to null.
        if (GetPanel("Outfit InfoWindow").gameObject.activeSelf && m_PreviousOutfitItem == m_CurrentOutfitItem) { return; }
        CloseUpgradeDescription(true);
        m_PreviousOutfitItem = m_CurrentOutfitItem;

        Transform tBuyPanel = GetButton("ManagedButton GearBuyUpgrade").transform;
        ClearBuyPannels(tBuyPanel.parent);
        // The localisation key is the item name with _Gear removed.
        GetLabel("ManagedLabel GearName").text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_CurrentOutfitItem.Name.Replace("_Gear", string.Empty));
        //attempt to setup the buy panel...if true the item is already owned or free
        bool tOutfitProcess = SetButtonDetails(tBuyPanel, m_CurrentOutfitItem, Outfit_BuyCallback);
        SetButtonLable(tBuyPanel, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()));
        if (tOutfitProcess) { m_Sticker_Gear.color = m_StickerColorList[1]; } else { m_Sticker_Gear.color = m_StickerColorList[0]; }

        Transform tUpgrades = GetPanel("Outfit InfoWindow").transform;
        // Walks Feet, Legs, Torso in order while everything so far is owned; each upgrade found
        // takes over the buy button, and the first unowned one ends the chain. E.g. base owned,
        // Feet upgrade owned, Legs not: after Legs the button sells Legs with the Upgrade label
        // and Torso is never offered.
        for (int i = 0; i < m_OutfitCatagorys.Length; i++)
        {
            //attempt to setup the upgrade panel if we already own the item
            if (tOutfitProcess)
            {
                m_CurrentOutfitUpgrade = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_OutfitCatagorys[i], string.Format("{0}_{1}", m_CurrentOutfitItem.Name, m_OutfitCatagorys[i]));
                if (m_CurrentOutfitUpgrade != null)
                {
                    // SetButtonDetails returns true only for owned or free items, so
                    // tOutfitProcess stays true only while every upgrade met so far is owned.
                    tOutfitProcess = SetButtonDetails(tBuyPanel, m_CurrentOutfitUpgrade, Outfit_UpgradeBuyCallback);
                    SetButtonLable(tBuyPanel, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Upgrade.ToString()));
                }
            }
            // Each slot is drawn whatever the chain state; DoOutfitUpgrade decides its visibility
            // and green fill on its own.
            DoOutfitUpgrade(tUpgrades, i, m_CurrentOutfitItem.Name, m_OutfitCatagorys[i], tOutfitProcess, "Outfit");
        }

        // Still true here only when the base item and every upgrade found are owned, so the window
        // shows FullyUpgraded with sticker colour 2 and the upgrade buy callback has nothing to
        // buy.
        if (tOutfitProcess) {
            m_CurrentOutfitUpgrade = null;
            tBuyPanel.parent.FindChild("FullyUpgraded").gameObject.SetActive(true);
            m_Sticker_Gear.color = m_StickerColorList[2];
        }
    }

    /// <summary>
    /// Buys the centred gear, passing itself to StoreManager.Purchase as the callback handed to the
    /// store; only when Purchase returns true does it record the buy, rebuild, equip and play the
    /// purchase clip.
    /// </summary>
    public void Outfit_BuyCallback()
    {
        // Marks the centred panel so Purchase can clear its lock markers.
        m_ThumbnailTransform = m_ThumbnailTransformOutfit;
        if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentOutfitItem, Outfit_BuyCallback))
        {
            Purchase(m_CurrentOutfitItem, m_OutfitCatagory, false);
            // Forces the rebuild that the window-open check would otherwise skip.
            m_PreviousOutfitItem = null;
            Outfit_InfoWindowContent();
            Outfit_EquipCallback();
            PlayActionAnimation("FrontEndPurchase");
        }
    }

    /// <summary>
    /// Buys m_CurrentOutfitUpgrade; for a free upgrade the Costs check short-circuits and
    /// StoreManager.Purchase is never called. Purchase gets lUpgrade true, so nothing is equipped.
    /// </summary>
    public void Outfit_UpgradeBuyCallback()
    {
        if (m_CurrentOutfitUpgrade != null)
        {
            if (m_CurrentOutfitUpgrade.Costs.Length == 0 || SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentOutfitUpgrade, Outfit_UpgradeBuyCallback))
            {
                Purchase(m_CurrentOutfitUpgrade, m_OutfitCatagory, true);
                m_PreviousOutfitItem = null;
                Outfit_InfoWindowContent();
                PlayActionAnimation("FrontEndPurchase");
            }
        }
    }

    public void Outfit_EquipCallback()
    {
        // Saves under the key SetupRadialMenu reads for the gear wheel, then logs a Cosmetic_Equip
        // metric mapping the category to the item id.
        SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Outfit_{0}_{1}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName, m_OutfitCatagory), m_CurrentOutfitItem.Name);

        string eventName = "Cosmetic_Equip";
        var dict = new System.Collections.Generic.Dictionary<string, string>();
        dict.Add(m_OutfitCatagory, m_CurrentOutfitItem.ItemId.ToString());
        MetricsManager.LogEventWithParameters(eventName, dict, false);
    }

    /// <summary>
    /// Shows or hides upgrade slot lIndex of an info window and returns true only when the slot
    /// exists and its store item has a power other than None.
    /// </summary>
    private bool DoOutfitUpgrade(Transform lRoot, int lIndex, string lOutfitName, string lCatagory, bool lOwned, string lType)
    {
        // The slot may sit directly under the window root or under an Anchor child, so both paths
        // are tried.
        string tTransformName = "Window/Upgrades/UpgradesWidget/Upgrade_" + lIndex.ToString();
        Transform tUpgrade = lRoot.FindChild(tTransformName);
        if (tUpgrade == null)
        {
            tUpgrade = lRoot.FindChild("Anchor/" + tTransformName);
        }
        if (tUpgrade != null)
        {
            tTransformName = string.Format("{0}_{1}", lOutfitName, lCatagory);
            //we should have stuck to the same naming convention, but now we cannot due to the database rules.
            StoreItem tUpgradeStoreItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lCatagory, tTransformName);
            if (tUpgradeStoreItem == null)
            {
                // The name lookup falls back in order: {outfit}_{category}, then
                // {outfit}_Upgrade{index}, then the outfit name itself; e.g. outfit X, category
                // Legs, slot 1 tries X_Legs, X_Upgrade1, X. tTransformName ends as the name that
                // matched, and that name keys the power lookup.
                tTransformName = string.Format("{0}_Upgrade{1}", lOutfitName, lIndex.ToString());
                tUpgradeStoreItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lCatagory, tTransformName);
                if (tUpgradeStoreItem == null)
                {
                    tTransformName = lOutfitName;
                    tUpgradeStoreItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lCatagory, tTransformName);
                }
            }
            if (tUpgradeStoreItem != null)
            {
                OutfitPowerManager.OutfitPower tPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(tTransformName);
                if (tPower != null && tPower.m_PowerType != eOutfitPower.None)
                {
                    // The green fill marks an owned or free upgrade.
                    if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(tUpgradeStoreItem.ItemId) || tUpgradeStoreItem.Costs.Length == 0) {
                        tUpgrade.FindChild("UpgradePoint_GreenFill").gameObject.SetActive(true);
                    } else {
                        tUpgrade.FindChild("UpgradePoint_GreenFill").gameObject.SetActive(false);
                    }
                    // Flat point powers show +value without the timer icon; every other power
                    // shows +value% with the timer, e.g. m_Value 10 gives +10 or +10%.
                    if (tPower.m_PowerType == eOutfitPower.PointsDistance || tPower.m_PowerType == eOutfitPower.PointsDuckJump)
                    {
                        tUpgrade.FindChild("UpgradePoint_Timer").gameObject.SetActive(false);
                        OutfitPowerGraphic(tUpgrade.FindChild("UpgradePoint_SpritePower"), tPower, string.Format("+{0}", tPower.m_Value.ToString()));
                    } else
                    {
                        tUpgrade.FindChild("UpgradePoint_Timer").gameObject.SetActive(true);
                        OutfitPowerGraphic(tUpgrade.FindChild("UpgradePoint_SpritePower"), tPower, string.Format("+{0}%", tPower.m_Value.ToString()));
                    }

                    tUpgrade.gameObject.SetActive(true);
                    return true;
                }
            }
            tUpgrade.gameObject.SetActive(false);
        }
        return false;
    }

    /// <summary>
    /// Sets the power icon from m_OutfitPowerNames and the amount label, which is a sibling of the
    /// icon.
    /// </summary>
    private void OutfitPowerGraphic(Transform lTransform, OutfitPowerManager.OutfitPower lOutfitPower, string lText)
    {
        UiInstance.SetSprite(lTransform.GetComponent<UISprite>(), m_OutfitPowerNames[(int)lOutfitPower.m_PowerType]);
        lTransform.parent.FindChild("UpgradePoint_AmountLabel").GetComponent<UILabel>().text = lText;
    }

#endregion

#region Skateboard Panel Specific Methods

    /// <summary>
    /// Unlike the gear callback it does not copy current to previous; Skateboard_InfoWindowContent
    /// does that itself after the equip step.
    /// </summary>
    private void Skateboard_OnCenterCallback(GameObject lGo)
    {        
        m_CurrentSkateboardItem = GetStoreItem(lGo.name, m_SkateboardCatagory);
        m_ThumbnailTransformSkateboard = lGo.transform;
        SingletonMonoBehaviour<CharacterManager>.Instance.ChangeItem(m_SkateboardCatagory, m_CurrentSkateboardItem.Name);

        // The board switch clip plays only while the skateboard window is open, and
        // PlayActionAnimation further requires the board idle to be playing.
        if (m_SkateboardInfoWindowOpen) { PlayActionAnimation(m_SkateboardSwitchAnimations.Next()); }
        if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_CurrentSkateboardItem.ItemId) || m_CurrentSkateboardItem.Costs.Length == 0) { Skateboard_EquipCallback(); }
        Skateboard_InfoWindowContent();
    }

    private void Skateboard_OnDoubleClick() { }
    private void Skateboard_OnDragCallback() { }

    /// <summary>
    /// Once the wheel's spring settles, badges on the bottom panel are refreshed.
    /// </summary>
    private void Skateboard_OnFinishCallback()
    {
        SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("CharacterScreenBottom"));
    }

    /// <summary>
    /// Shows the Skateboard Information Window
    /// </summary>
    private void Skateboard_InfoWindow()
    {
        // Toggle for the skateboard window; opening also starts the board animations and carpet,
        // closing undoes them.
        if (DisplayInfoWindow("Skateboard InfoWindow"))
        {
            //setup default call back on close
            m_LastWindow = Skateboard_InfoWindow;
            // Nulling previous forces a full rebuild, and setting the open flag before that
            // rebuild lets DoSkateboardUpgrade attach an owned trail.
            m_PreviousSkateboardItem = null;
            m_SkateboardInfoWindowOpen = true;
            Skateboard_InfoWindowContent();
            // Starts the board idle and the twitch timer.
            InvokeSkateboardIn();
            SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("Skateboard InfoWindow"));

            ChangeCamera(eCustomisationPanels.Skateboard);
            // Elapsed carpet time is zeroed so every opening ramps from standstill to full speed;
            // a running carpet coroutine is stopped first so two never write the speed at once.
            pCurrrentCarpetTime = 0;
            if (pCarpetAnimation != null) { StopCoroutine(pCarpetAnimation); }
            pCarpetAnimation = StartCoroutine(_CarpetSpeedUp());

            
        } else
        {
            // Closing slides the nav button and panel back, returns the idle to FrontEnd via the
            // board-out clip, stops twitches, eases the carpet down, ends pending grind and trail
            // previews at once, and stops and removes any trail.
            m_ButtonTweenBottom.PlayForward();
            TweenPosition tPotionTween = GetPanel("CharacterScreenBottom").transform.GetChild(0).GetComponent<TweenPosition>();
            tPotionTween.PlayReverse();
            m_DefaultIdle = "FrontEnd";
            SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("BoardTransitionOut");
            SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued(m_DefaultIdle);
            m_SkateboardInfoWindowOpen = false;
            CancelInvoke("Skateboard_Twitch");
            _CarpetStop();
            EndGrindPreview();
            EndTrailPreview();
            if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter != null)
            {
                SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.Stop();
                SingletonMonoBehaviour<CharacterManager>.Instance.RemoveSkateboardTrail();
            }

        }

    }

    /// <summary>
    /// Switches the idle to BoardCycle, plays the board-in clip queued into it, and schedules the
    /// first twitch.
    /// </summary>
    public void InvokeSkateboardIn()
    {
        m_DefaultIdle = "BoardCycle";
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("BoardTransitionIn");
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued(m_DefaultIdle);
        // Random.Range with int arguments excludes the maximum, so the first twitch comes after 3
        // or 4 seconds.
        Invoke("Skateboard_Twitch", UnityEngine.Random.Range(3, 5));
    }

    public void Skateboard_InfoWindowContent()
    {
        // Same skip rule as the gear window: no rebuild while visible and built for this board.
        if (GetPanel("Skateboard InfoWindow").gameObject.activeSelf && m_PreviousSkateboardItem == m_CurrentSkateboardItem) { return; }
        m_PreviousSkateboardItem = m_CurrentSkateboardItem;

        Transform tBuyPanel = GetButton("ManagedButton SkateboardBuyUpgrade").transform;
        ClearBuyPannels(tBuyPanel.parent);
        GetLabel("ManagedLable SkateboardName").text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_CurrentSkateboardItem.Name);
        //attempt to setup the buy panel...if true the item is already owned or free
        bool tSkateboardProcess = SetButtonDetails(tBuyPanel, m_CurrentSkateboardItem, Skateboard_BuyCallback);
        SetButtonLable(tBuyPanel, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()));
        if (tSkateboardProcess) { m_Sticker_Skateboard.color = m_StickerColorList[1]; } else { m_Sticker_Skateboard.color = m_StickerColorList[0]; }

        Transform tUpgrades = GetPanel("Skateboard InfoWindow").transform;
        // Boards have up to three upgrades, {board}_Upgrade0 to {board}_Upgrade2; an upgrade joins
        // the buy chain only if it exists and has a skateboard power other than None, otherwise it
        // is passed over and the chain moves on to the next index.
        for (int i = 0; i < 3; i++)
        {
            if (tSkateboardProcess) {
                m_CurrentSkateboardUpgrade = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_SkateboardCatagory, string.Format("{0}_Upgrade{1}", m_CurrentSkateboardItem.Name, i.ToString()));
                if (m_CurrentSkateboardUpgrade != null)
                {
                    OutfitPowerManager.SkateboardPower tPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(m_CurrentSkateboardUpgrade.Name);
                    if (tPower != null && tPower.m_PowerType != eSkateboardPower.None)
                    {
                        tSkateboardProcess = SetButtonDetails(tBuyPanel, m_CurrentSkateboardUpgrade, Skateboard_UpgradeBuyCallback);
                        SetButtonLable(tBuyPanel, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Upgrade.ToString()));
                    }
                }
            }

            // Every slot is drawn whatever the chain state.
            DoSkateboardUpgrade(tUpgrades, i, m_CurrentSkateboardItem.Name, tSkateboardProcess);
        }

        // True only when the board and every qualifying upgrade are owned: FullyUpgraded is shown
        // with sticker colour 2.
        if (tSkateboardProcess) {
            m_CurrentSkateboardUpgrade = null;
            tBuyPanel.parent.FindChild("FullyUpgraded").gameObject.SetActive(true);
            m_Sticker_Skateboard.color = m_StickerColorList[2];
        }
    }

    private bool DoSkateboardUpgrade(Transform lRoot, int lIndex, string lSkateboardName, bool lOwned)
    {
        // lRoot is replaced by the slot named Upgrade_{index} found under the window.
        lRoot = lRoot.FindInChildren("Upgrade_" + lIndex.ToString());
        StoreItem tUpgrade = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_SkateboardCatagory, string.Format("{0}_Upgrade{1}", lSkateboardName, lIndex.ToString()));
        if (tUpgrade != null)
        {
            OutfitPowerManager.SkateboardPower tPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(tUpgrade.Name);
            if (tPower != null && tPower.m_PowerType != eSkateboardPower.None)
            {
                if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(tUpgrade.ItemId) || tUpgrade.Costs.Length == 0) {
                    lRoot.FindChild("UpgradePoint_GreenFill").gameObject.SetActive(true);
                    // While the window is open, an owned trail upgrade is attached to the board
                    // and its emitter started ten frames later through InvokeSkateboardEffect.
                    if (m_SkateboardInfoWindowOpen && tPower.m_PowerType == eSkateboardPower.TrailEffect)
                    {
                        SingletonMonoBehaviour<CharacterManager>.Instance.AttachSkateboardTrail(tPower.m_Particles);
                        this.InvokeFrameFF("InvokeSkateboardEffect", 10);
                    }
                } else {
                    lRoot.FindChild("UpgradePoint_GreenFill").gameObject.SetActive(false);
                }
                // The icon sprite is boardpower_ plus the power type name, e.g. boardpower_Magnet.
                SetButtonIcon(lRoot, "UpgradePoint_SpritePower", string.Format("boardpower_{0}", tPower.m_PowerType.ToString()));
                lRoot.gameObject.SetActive(true);
                return true;
            }
        }
        lRoot.gameObject.SetActive(false);
        return false;
    }

    /// <summary>
    /// Starts the trail emitter if one exists; called after the frame delay set in
    /// DoSkateboardUpgrade.
    /// </summary>
    public void InvokeSkateboardEffect()
    {
        if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter != null) { SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.Play(); }
    }

    public void Skateboard_EquipCallback()
    {
        // Writes the key SetupRadialMenu reads for the skateboard wheel; unlike gear and headgear
        // no metric is logged.
        SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Outfit_{0}_Skateboard", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), m_CurrentSkateboardItem.Name);
    }

    /// <summary>
    /// Same flow as the gear buy: on a successful Purchase the buy is recorded, the window rebuilt
    /// and the board equipped.
    /// </summary>
    public void Skateboard_BuyCallback()
    {
        m_ThumbnailTransform = m_ThumbnailTransformSkateboard;
        if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentSkateboardItem, Skateboard_BuyCallback))
        {
            Purchase(m_CurrentSkateboardItem, m_SkateboardCatagory, false);
            m_PreviousSkateboardItem = null;
            Skateboard_InfoWindowContent();
            Skateboard_EquipCallback();
            // Plays a board switch clip instead of the shared purchase clip.
            PlayActionAnimation("BoardSwitch03");
        }
    }

    public void Skateboard_UpgradeBuyCallback()
    {
        if (m_CurrentSkateboardUpgrade != null)
        {
            if (m_CurrentSkateboardUpgrade.Costs.Length == 0 || SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentSkateboardUpgrade, Skateboard_UpgradeBuyCallback))
            {
                Purchase(m_CurrentSkateboardUpgrade, m_SkateboardCatagory, true);
                // Previews the newly bought upgrade's power; the index 0 is ignored because the
                // store item itself is passed.
                DisplaySkateboardPower(0, m_CurrentSkateboardUpgrade, false);
                m_PreviousSkateboardItem = null;
                Skateboard_InfoWindowContent();
            }
        }
    }

    /// <summary>
    /// Self-rescheduling twitch loop: with the board idle playing it plays the next twitch and
    /// waits its length plus 3 to 5 seconds, e.g. a 2 s clip puts the next check 5 to 7 s later;
    /// otherwise it retries after 3 to 5 s. Closing the window cancels it.
    /// </summary>
    private void Skateboard_Twitch()
    {
        if (SingletonMonoBehaviour<MiderelController>.Instance.IsAnimationPlaying("BoardCycle"))
        {
            string tAnimationName = m_SkateboardTwitchAnimations.Next();
            PlayActionAnimation(tAnimationName);
            Invoke("Skateboard_Twitch", SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime(tAnimationName) + UnityEngine.Random.Range(3f, 5f));
        } else
        {
            Invoke("Skateboard_Twitch", UnityEngine.Random.Range(3f, 5f));
        }
    }

    private void DisplaySkateboardPower(int lUpgradeIndex, StoreItem lStoreItem, bool lPreview)
    {
        // With no store item given, looks up upgrade lUpgradeIndex of the current board, e.g.
        // index 2 gives {board}_Upgrade2.
        if (lStoreItem == null) { lStoreItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_SkateboardCatagory, string.Format("{0}_Upgrade{1}", m_CurrentSkateboardItem.Name, lUpgradeIndex.ToString())); }

        OutfitPowerManager.SkateboardPower tPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(lStoreItem.Name);
        // The action clip is Board plus the power type name, followed by the board idle.
        string tActionName = string.Format("Board{0}", tPower.m_PowerType.ToString());
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimation(tActionName);
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("BoardCycle");
        // Any preview still pending from an earlier tap is ended at once so two previews never
        // overlap.
        EndTrailPreview();
        EndGrindPreview();
        switch (tPower.m_PowerType)
        {
            case eSkateboardPower.GrindRecharging:
            case eSkateboardPower.ComboMultiplier:
                m_GrindRailPower.gameObject.SetActive(true);
                // The grind rail clip name uses the character name with Monkey replaced by
                // Miderel, e.g. Monkey gives Miderel_BoardGrindrail; the rail hides again after
                // the action clip's length.
                m_GrindRailPower.Play(string.Format("{0}_BoardGrindrail", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName.Replace("Monkey", "Miderel")));
                this.InvokeFF("GrindrailPreview", SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime(tActionName));
                // RegisterSkateboard's result is passed on to ChangeSkateboardUpgrade for the
                // current board.
                bool tUp = SingletonMonoBehaviour<OutfitPowerManager>.Instance.RegisterSkateboard(m_CurrentSkateboardItem.Name);
                SingletonMonoBehaviour<CharacterManager>.Instance.ChangeSkateboardUpgrade(m_CurrentSkateboardItem.Name, tUp);
                break;
            // Magnet and invincibility reuse the pickup looping effects, which
            // ActivateParticleSystem then plays for three seconds.
            case eSkateboardPower.Magnet:
                ParticleSystem tParticles1 = SingletonMonoBehaviour<PickupManager>.Instance.GetPickupLoopingEffect("Pickup_Magnet");
                SetParticleSystem(tParticles1);
                break;
            case eSkateboardPower.Invincibility:
                ParticleSystem tParticles2 = SingletonMonoBehaviour<PickupManager>.Instance.GetPickupLoopingEffect("Pickup_Invincibility");
                SetParticleSystem(tParticles2);
                break;
            case eSkateboardPower.TrailEffect:
                // A trail is attached and started only when none is running, and in preview mode
                // its removal is scheduled for after the action clip; if a trail is already
                // playing, a pending removal is cancelled so it keeps running.
                if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter == null || !SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.isPlaying)
                {
                    if (lPreview) { this.InvokeFF("SkateboardTrailPreview", SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime(tActionName)); }
                    SingletonMonoBehaviour<CharacterManager>.Instance.AttachSkateboardTrail(tPower.m_Particles);
                    SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.Play();
                } else { this.CancelInvokeFF("SkateboardTrailPreview"); }
                break;
            case eSkateboardPower.CoinMultiplier:
            case eSkateboardPower.SpeedBoost:
                bool tDown = SingletonMonoBehaviour<OutfitPowerManager>.Instance.RegisterSkateboard(m_CurrentSkateboardItem.Name);
                SingletonMonoBehaviour<CharacterManager>.Instance.ChangeSkateboardUpgrade(m_CurrentSkateboardItem.Name, tDown);
                break;
        }
        
        // Plays the effect picked above, if any.
        ActivateParticleSystem();
    }

    /// <summary>
    /// If a trail preview is pending, cancels its timer and removes the trail now instead of later.
    /// </summary>
    private void EndTrailPreview()
    {
        if (this.CheckInvokeFF("SkateboardTrailPreview"))
        {
            this.CancelInvokeFF("SkateboardTrailPreview");
            SkateboardTrailPreview();
        }
    }

    /// <summary>
    /// If a grind preview is pending, hides the rail now and cancels its timer.
    /// </summary>
    private void EndGrindPreview()
    {
        if (this.CheckInvokeFF("GrindrailPreview"))
        {
            GrindrailPreview();
            this.CancelInvokeFF("GrindrailPreview");
        }
    }

    /// <summary>
    /// Stops and removes the board trail; this is the scheduled end of a trail preview.
    /// </summary>
    public void SkateboardTrailPreview()
    {
        if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter != null)
        {
            SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.Stop();
            SingletonMonoBehaviour<CharacterManager>.Instance.RemoveSkateboardTrail();
        }
    }

    /// <summary>
    /// Hides the grind rail; this is the scheduled end of a grind preview.
    /// </summary>
    public void GrindrailPreview() { m_GrindRailPower.gameObject.SetActive(false); }

    /// <summary>
    /// Stops the effect already playing and cancels its pending disable before taking the new one,
    /// so an older timer cannot stop the new effect early.
    /// </summary>
    private void SetParticleSystem(ParticleSystem particle)
    {
        if (m_activeParticleSystem != null)
        {
            CancelInvoke("DisableParticleSystem");
            m_activeParticleSystem.Stop();
        }
        m_activeParticleSystem = particle;
    }

    private void ActivateParticleSystem()
    {
        if (m_activeParticleSystem != null)
        {
            m_activeParticleSystem.Play();
            // DisableParticleSystem stops it three seconds later.
            Invoke("DisableParticleSystem", 3.0f);
        }
    }

    /// <summary>
    /// Clearing the reference means ActivateParticleSystem will not replay this effect.
    /// </summary>
    private void DisableParticleSystem()
    {
        if (m_activeParticleSystem != null)
        {
            m_activeParticleSystem.Stop();
            m_activeParticleSystem = null;
        }
    }

    /// <summary>
    /// Button entry point: the slot index comes from the clicked button's name, e.g. Upgrade_1
    /// gives 1, and preview mode makes a trail go away after the clip.
    /// </summary>
    public void SkateboardPreviewCallback() { DisplaySkateboardPower(UpgradeIndex(), null, true); }

#endregion

#region Headgear Panel Specific Methods

    /// <summary>
    /// Like the gear callback but without the previous-item copy; Accessory_InfoWindowContent
    /// compares against the previous value it stores itself.
    /// </summary>
    private void Accessory_OnCenterCallback(GameObject lGo)
    {
        m_CurrentAccessoryItem = GetStoreItem(lGo.name, m_AccessoryCatagory);
        m_ThumbnailTransformAccessory = lGo.transform;
        SingletonMonoBehaviour<CharacterManager>.Instance.ChangeItem(m_AccessoryCatagory, m_CurrentAccessoryItem.Name);
        SingletonMonoBehaviour<CharacterManager>.Instance.RenderAvatar();
        Accessory_InfoWindowContent();
        if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_CurrentAccessoryItem.ItemId) || m_CurrentAccessoryItem.Costs.Length == 0) { Accessory_EquipCallback(); }
    }

    /// <summary>
    /// Tap, drag and finish hooks for the headgear wheel; they do nothing.
    /// </summary>
    private void Accessory_OnDoubleClick() { }
    private void Accessory_OnDragCallback() { }
    private void Accessory_OnFinishCallback() { }

    /// <summary>
    /// Shows the Accessory Information Window
    /// </summary>
    private void Accessory_InfoWindow()
    {
        // Toggle for the headgear window, mirroring Outfit_InfoWindow with the headgear tooltip,
        // top nav button and top panel.
        if (DisplayInfoWindow("Accessory InfoWindow"))
        {
            m_LastWindow = Accessory_InfoWindow;
            m_TooltipGO = m_Headgear_ToolTip;
            Accessory_InfoWindowContent();
            ChangeCamera(eCustomisationPanels.Headgear);
        } else
        {
            CloseUpgradeDescription(true);
            m_ButtonTweenTop.PlayForward();
            TweenPosition tPotionTween = GetPanel("CharacterScreenTop").transform.GetChild(0).GetComponent<TweenPosition>();
            tPotionTween.PlayReverse();
        }
    }

    public void Accessory_InfoWindowContent()
    {
        // Same skip rule as the other windows: no rebuild while visible and built for this item.
        if (GetPanel("Accessory InfoWindow").gameObject.activeSelf && m_PreviousAccessoryItem == m_CurrentAccessoryItem) { return; }
        CloseUpgradeDescription(true);
        m_PreviousAccessoryItem = m_CurrentAccessoryItem;

        Transform tBuyPanel = GetButton("ManagedButton HeadGearBuyUpgrade").transform;
        ClearBuyPannels(tBuyPanel.parent);
        // The localisation key is the item name with _Headgear removed.
        GetLabel("ManagedLabel HeadGearName").text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_CurrentAccessoryItem.Name.Replace("_Headgear", string.Empty));
        //attempt to setup the buy panel...if true the item is already owned or free
        bool tAccessoryProcess = SetButtonDetails(tBuyPanel, m_CurrentAccessoryItem, Accessory_BuyCallback);
        SetButtonLable(tBuyPanel, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()));

        Transform tUpgrades = GetPanel("Accessory InfoWindow").transform;
        //attempt to setup the upgrade panel if we already own the item
        if (tAccessoryProcess)
        {
            // Headgear has a single upgrade, {item}_Upgrade1; an owned item with no such upgrade
            // ends with tAccessoryProcess false, so FullyUpgraded is never shown for it.
            m_Sticker_Headgear.color = m_StickerColorList[1];
            m_CurrentAccessoryUpgrade = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_AccessoryCatagory, string.Format("{0}_{1}", m_CurrentAccessoryItem.Name, "Upgrade1"));
            if (m_CurrentAccessoryUpgrade != null)
            {
                tAccessoryProcess = SetButtonDetails(tBuyPanel, m_CurrentAccessoryUpgrade, Accessory_UpgradeBuyCallback);
                SetButtonLable(tBuyPanel, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Upgrade.ToString()));
            } else { tAccessoryProcess = false; }
        } else { m_Sticker_Headgear.color = m_StickerColorList[0]; }

        // Slot 1 is the only headgear slot, and its result chooses between NoUpgrades and
        // FullyUpgraded; e.g. an owned hat whose upgrade is also owned shows the slot with process
        // true, giving FullyUpgraded and sticker colour 2.
        bool tHasOutfitUpgrade = DoOutfitUpgrade(tUpgrades, 1, m_CurrentAccessoryItem.Name, m_AccessoryCatagory, tAccessoryProcess, "Accessory");
        if (!tHasOutfitUpgrade)
        {
            // No visible slot: NoUpgrades is shown and the upgrade buy callback is given nothing
            // to buy.
            m_CurrentAccessoryUpgrade = null;
            tBuyPanel.parent.FindChild("NoUpgrades").gameObject.SetActive(true);
        } else if (tAccessoryProcess) {
            m_CurrentAccessoryUpgrade = null;
            tBuyPanel.parent.FindChild("FullyUpgraded").gameObject.SetActive(true);
            m_Sticker_Headgear.color = m_StickerColorList[2];
        }
    }

    /// <summary>
    /// Same flow as the gear buy, for the centred headgear item.
    /// </summary>
    public void Accessory_BuyCallback()
    {
        m_ThumbnailTransform = m_ThumbnailTransformAccessory;
        if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentAccessoryItem, Accessory_BuyCallback))
        {
            Purchase(m_CurrentAccessoryItem, m_AccessoryCatagory, false);
            m_PreviousAccessoryItem = null;
            Accessory_InfoWindowContent();
            Accessory_EquipCallback();
            PlayActionAnimation("FrontEndPurchase");
        }
    }

    /// <summary>
    /// Same flow as the gear upgrade buy: free upgrades skip StoreManager.Purchase, and nothing is
    /// equipped.
    /// </summary>
    public void Accessory_UpgradeBuyCallback()
    {
        if (m_CurrentAccessoryUpgrade != null)
        {
            if (m_CurrentAccessoryUpgrade.Costs.Length == 0 || SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentAccessoryUpgrade, Accessory_UpgradeBuyCallback))
            {
                Purchase(m_CurrentAccessoryUpgrade, m_AccessoryCatagory, true);
                m_PreviousAccessoryItem = null;
                Accessory_InfoWindowContent();
                PlayActionAnimation("FrontEndPurchase");
            }
        }
    }

    public void Accessory_EquipCallback()
    {
        // Saves under the key SetupRadialMenu reads for the headgear wheel, then logs a
        // Cosmetic_Equip metric mapping the category to the item id.
        SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Outfit_{0}_{1}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName, m_AccessoryCatagory), m_CurrentAccessoryItem.Name);


        string eventName = "Cosmetic_Equip";
        var dict = new System.Collections.Generic.Dictionary<string, string>();
        dict.Add(m_AccessoryCatagory, m_CurrentAccessoryItem.ItemId.ToString());
        MetricsManager.LogEventWithParameters(eventName, dict, false);
    }

#endregion

#region Helper Methods

    /// <summary>
    /// Hides the three status children of a buy area; every content rebuild starts here so only the
    /// state chosen for the new item shows. All three children must exist.
    /// </summary>
    private void ClearBuyPannels(Transform lRoot)
    {
        lRoot.FindChild("FullyUpgraded").gameObject.SetActive(false);
        lRoot.FindChild("Tokens").gameObject.SetActive(false);
        lRoot.FindChild("NoUpgrades").gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets up the buy button with the correct callback, currency dialogs and cost labels
    /// </summary>
    /// <param name="lButtonTransform"></param>
    /// <param name="lStoreItem"></param>
    /// <param name="lBuyCallback"></param>
    /// <returns>
    /// true = the item is already owned or free, the button is hidden.
    /// false = the item still has to be bought.
    /// </returns>
    private bool SetButtonDetails(Transform lButtonTransform, StoreItem lStoreItem, EventDelegate.Callback lBuyCallback)
    {
        // Only the early exit returns true; every path past it returns false, including a gift
        // whose Collect button is shown.
        bool tReturn = false;
        // Costs.Length is tested before Costs[0], so items without costs never index the array. A
        // first cost of FacebookPackage counts as owned once the player has ever logged in.
        if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreItem.ItemId) ||
            lStoreItem.Costs.Length == 0 ||
            (lStoreItem.Costs[0] is FacebookPackage && SingletonMonoBehaviour<GameController>.Instance.hasFBLoggedInEver)
            )
        {
            lButtonTransform.gameObject.SetActive(false);
            return true;
        }

        // The PriceInfo children are reset through HideChildren so only the label chosen below is
        // turned on.
        Transform tBuyPanel = lButtonTransform.FindInChildren("PriceInfo");
        tBuyPanel.HideChildren(false);

        // Gifts show Collect and keep the button live with lBuyCallback; trial items show Trial
        // but leave the button hidden.
        if (SingletonMonoBehaviour<CharacterManager>.Instance.CheckGift(lStoreItem))
        {
            tBuyPanel.FindChild("Label Collect").gameObject.SetActive(true);
            tReturn = true;
        } else if (SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent != null && SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent.IsItemTrial(lStoreItem.ItemId))
        {
            tBuyPanel.FindChild("Label Trial").gameObject.SetActive(true);
        } else
        {
            if (lStoreItem.Costs[0] is CoinPackage)
            {
                // A coin price of 0 shows the free label; otherwise the amount goes into the
                // normal or discounted cost label with the coin icon. Gems below follow the same
                // pattern.
                if (((CoinPackage)lStoreItem.Costs[0]).Coins == 0) {
                    tBuyPanel.FindChild("LabelFree").gameObject.SetActive(true);
                } else {
                    SetOutfitCost(tBuyPanel, ((CoinPackage)lStoreItem.Costs[0]).Coins.ToString(), lStoreItem.IsDiscounted);
                    SetButtonIcon(tBuyPanel, "Icon_Graphic_Coin");
                }
                tReturn = true;
            } else if (lStoreItem.Costs[0] is GemPackage)
            {
                if (((GemPackage)lStoreItem.Costs[0]).Gems == 0) {
                    tBuyPanel.FindChild("LabelFree").gameObject.SetActive(true);
                } else {
                    SetOutfitCost(tBuyPanel, ((GemPackage)lStoreItem.Costs[0]).Gems.ToString(), lStoreItem.IsDiscounted);
                    SetButtonIcon(tBuyPanel, "Icon_Graphic_Gem");
                }
                tReturn = true;
            } else if (lStoreItem.Costs[0] is TokenPackage)
            {
                // Token prices use the sibling Tokens area instead of the button, showing
                // held/needed, e.g. 3/10 with 3 tokens held and 10 required; the buy button stays
                // hidden.
                tBuyPanel = lButtonTransform.parent.FindInChildren("Tokens");
                SetButtonLable(tBuyPanel, "Label Tokens", string.Format("{0}/{1}", UISingletonScreen<MainMenuScreen>.Instance.Tokens.ToString(), ((TokenPackage)lStoreItem.Costs[0]).Tokens.ToString()));
                SetButtonIcon(tBuyPanel, SingletonMonoBehaviour<CharacterManager>.Instance.TokenGraphicName);
                tBuyPanel.gameObject.SetActive(true);
            }
            else if (lStoreItem.Costs[0] is FacebookPackage)
            {
                // Reached only when the player has never logged in; shows Label Free while the
                // button stays hidden.
                tBuyPanel.FindChild("Label Free").gameObject.SetActive(true);
            }
        }

        if (tReturn)
        {
            UIButton tButton = lButtonTransform.GetComponent<UIButton>();
            if (tButton != null)
            {
                // Replaces the click list instead of adding to it, so rebuilding the window for
                // another item never leaves an older buy callback attached.
                tButton.onClick = new System.Collections.Generic.List<EventDelegate>() { new EventDelegate(lBuyCallback) };
            }
            lButtonTransform.gameObject.SetActive(true);
        }
        else { lButtonTransform.gameObject.SetActive(false); }


        return false;
    }

    /// <summary>
    /// The default icon child is named Sprite Icon.
    /// </summary>
    private void SetButtonIcon(Transform lRoot, string lIconName) { SetButtonIcon(lRoot, "Sprite Icon", lIconName); }

    private void SetButtonIcon(Transform lRoot, string lSpriteName, string lIconName)
    {
        Transform tIcon = lRoot.FindChild(lSpriteName);
        UiInstance.SetSprite(tIcon.GetComponent<UISprite>(), lIconName);
        tIcon.gameObject.SetActive(true);
    }

    /// <summary>
    /// A missing label child is skipped without error.
    /// </summary>
    private void SetButtonLable(Transform lRoot, string lLabelName, string lContent)
    {
        Transform tLabel = lRoot.FindChild(lLabelName);
        if (tLabel != null)
        {
            tLabel.GetComponent<UILabel>().text = lContent;
            tLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Discounted prices go into Label DiscountCost, all others into Label Cost.
    /// </summary>
    private void SetOutfitCost(Transform lRoot, string pCost, bool pIsDiscount)
    {
        if (pIsDiscount)
        {
            SetButtonLable(lRoot, "Label DiscountCost", pCost);
        }
        else
        {
            SetButtonLable(lRoot, "Label Cost", pCost);
        }
    }

    /// <summary>
    /// Plays an action clip only while the current idle is playing, so transitions and other
    /// actions are never interrupted, then queues the idle to follow.
    /// </summary>
    private void PlayActionAnimation(string lAnimationName) {
        if (SingletonMonoBehaviour<MiderelController>.Instance.IsAnimationPlaying(m_DefaultIdle))
        {
            SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimation(lAnimationName);
            SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued(m_DefaultIdle);
        }
    }

    /// <summary>
    /// Toggle for the single open info window: asking for the open one closes it with a CloseWindow
    /// broadcast and returns false; asking for another closes the current one the same way, shows
    /// the new panel and returns true. Callers use the result to pick their open or close branch.
    /// </summary>
    private bool DisplayInfoWindow(string lPanelName)
    {
        if (m_OpenInforWindow == lPanelName)
        {
            GetPanel(m_OpenInforWindow).BroadcastMessage("CloseWindow", m_OpenInforWindow);
            m_OpenInforWindow = string.Empty;
            return false;
        } else {
            if (!string.IsNullOrEmpty(m_OpenInforWindow) && m_OpenInforWindow != lPanelName)
            {
                GetPanel(m_OpenInforWindow).BroadcastMessage("CloseWindow", m_OpenInforWindow);
            }
            m_OpenInforWindow = lPanelName;
            DisplayPanel(m_OpenInforWindow, true);
            return true;
        }
    }

    /// <summary>
    /// Parses the id from a panel name built by FillGrid, e.g. Gear_57 gives 57, and looks it up in
    /// the category; int.Parse throws FormatException if the second part is not a number.
    /// </summary>
    private StoreItem GetStoreItem(string lName, string lCurrentCatagory)
    {
        string[] split = lName.Split('_');
        int tId = int.Parse(split[1]);
        return SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(lCurrentCatagory, tId);

    }
    
    //This clears up the assets that are no longer being showcased and will take a little bit of time on slower devices.
    public void ClearUpAssets()
    {
        // Schedules the unload one frame later unless one is already pending, so several calls in
        // the same frame cause a single Resources.UnloadUnusedAssets.
        if (!this.CheckInvokeFF("ClearUpInvoke")) { this.InvokeFrameFF("ClearUpInvoke", 1); }
    }
    public void ClearUpInvoke() { UnityEngine.Resources.UnloadUnusedAssets(); }


    /// <summary>
    /// Records a successful buy: logs a Purchase event, equips base items and updates outfit
    /// achievements.
    /// </summary>
    private void Purchase(StoreItem lStoreItem, string lCurrentCatagory, bool lUpgrade)
    {
        MetricsManager.LogGoogleEvent("Purchase", lCurrentCatagory, lStoreItem.Name, lStoreItem.ItemId);
        // Only base items are equipped on purchase and have their panel markers cleared; upgrades
        // skip both.
        if (!lUpgrade)
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Outfit_{0}_{1}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName, lCurrentCatagory), lStoreItem.Name);
            // m_ThumbnailTransform is set by the buy callback and cleared after use, so one buy
            // clears the markers of one panel at most once.
            if (m_ThumbnailTransform != null)
            {
                m_ThumbnailTransform.FindChild("Sprite Locked").gameObject.SetActive(false);
                m_ThumbnailTransform.FindChild("Label Discount").gameObject.SetActive(false);
                m_ThumbnailTransform.FindChild("Sprite DailyEvent").gameObject.SetActive(false);
                m_ThumbnailTransform = null;
            }
        }

        // The count of fully owned outfits for the current character drives the achievements: the
        // first challenge fires when the count is exactly 1, the second receives the count as its
        // progress value; characters 0 and 1 each have their own pair and other characters get
        // none.
        int tNumOwnedOutfits = SingletonMonoBehaviour<CharacterManager>.Instance.FindFullOwnedOutfits((eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex, 2, true).Length;
        if (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex == 0)
        {
            if (tNumOwnedOutfits == 1)
                SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("FancyPants");

            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("FlashMiderel", tNumOwnedOutfits);
        }
        if (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex == 1)
        {
            if (tNumOwnedOutfits == 1)
                SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("SuitedAndBooted");

            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("DressedToImpress", tNumOwnedOutfits);
        }
    }

    private int UpgradeIndex()
    {
        // Index after the first underscore of the button being clicked, e.g. Upgrade_2 gives 2;
        // only valid during a UIButton click, while UIButton.current is set.
        string[] tSplit = UIButton.current.name.Split('_');
        return int.Parse(tSplit[1]);
    }

    /// <summary>
    /// Moves the UI camera with the same 0.5 value for every panel; None returns to the screen's
    /// main camera position.
    /// </summary>
    private void ChangeCamera(eCustomisationPanels lPanel)
    {
        if (lPanel == eCustomisationPanels.None)
        {
            UiInstance.NewCameraPosition(m_CameraPosition, 0.5f);
        } else { UiInstance.NewCameraPosition(m_SubCameraPosition[(int)lPanel], 0.5f); }
    }

    /// <summary>
    /// Handler for an upgrade slot tap: opens the tooltip when none shows, otherwise closes it.
    /// </summary>
    public void DisplayUpgradeDescription()
    {
        if (!m_TooltipStatus)
        {
            OpenUpgradeDescription(false);
        } else
        {
            CloseUpgradeDescription(false);
        }
    }

    public void OpenUpgradeDescription(bool lForce)
    {
        // A forced open reuses the stored slot and position, as DisplayEndTween does; a tap reads
        // them from the clicked button.
        if (!lForce)
        {
            m_TooltipIndex = UpgradeIndex();
            m_TooltipPosition = UIButton.current.transform.position;
        }
        if (m_TooltipGO != null)
        {
            // Restarts the tooltip tween forward from its start.
            m_TooltipGO.PlayForward();
            m_TooltipGO.ResetToBeginning();
            m_TooltipGO.enabled = true;
            m_TooltipStatus = true;
            switch (m_CurrentScreenType)
            {
                case eCustomisationPanels.Gear:
                    // Only the gear tooltip is moved to the tapped slot; the headgear tooltip
                    // keeps its place.
                    m_TooltipGO.transform.parent.position = m_TooltipPosition;
                    // Same three-step name fallback as DoOutfitUpgrade, with the slot index as the
                    // category index: slot 0 Feet, 1 Legs, 2 Torso.
                    StoreItem tOutfitItemPower = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_OutfitCatagorys[m_TooltipIndex], string.Format("{0}_{1}", m_CurrentOutfitItem.Name, m_OutfitCatagorys[m_TooltipIndex]));
                    if (tOutfitItemPower == null) { tOutfitItemPower = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_OutfitCatagorys[m_TooltipIndex], string.Format("{0}_Upgrade{1}", m_CurrentOutfitItem.Name, m_TooltipIndex.ToString())); }
                    if (tOutfitItemPower == null) { tOutfitItemPower = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_OutfitCatagorys[m_TooltipIndex], m_CurrentOutfitItem.Name); }
                    OutfitPowerManager.OutfitPower tOutfitPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(tOutfitItemPower.Name);
                    // The text is the localised OutfitPower_{type} format filled with the power
                    // value.
                    GetLabel("ManagedLabel GearTooltip").text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("OutfitPower_" + tOutfitPower.m_PowerType.ToString()), tOutfitPower.m_Value.ToString());
                    break;
                case eCustomisationPanels.Headgear:
                    // Headgear always describes its single Upgrade1 item.
                    StoreItem tAccessoryItemPower = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_AccessoryCatagory, string.Format("{0}_{1}", m_CurrentAccessoryItem.Name, "Upgrade1"));
                    OutfitPowerManager.OutfitPower tAccessoryPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(tAccessoryItemPower.Name);
                    GetLabel("ManagedLabel HeadGearTooltip").text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("OutfitPower_" + tAccessoryPower.m_PowerType.ToString()), tAccessoryPower.m_Value.ToString());
                    break;
            }
        }
    }

    /// <summary>
    /// Closes a shown tooltip; a forced close forgets the slot, while a tap decides whether another
    /// slot should open once the close tween ends.
    /// </summary>
    public void CloseUpgradeDescription(bool lForce)
    {
        if (m_TooltipStatus)
        {
            if (lForce)
            {
                m_TooltipIndex = -1;
            } else
            {
                // On a tap, a different slot is remembered with its position so DisplayEndTween
                // can reopen there; tapping the shown slot again clears the index so it just
                // closes. E.g. open on slot 0, tap slot 2: the tooltip closes and 2 is stored.
                int tIndex = UpgradeIndex();
                if (m_TooltipIndex != tIndex)
                {
                    m_TooltipIndex = tIndex;
                    m_TooltipPosition = UIButton.current.transform.position;
                } else
                {
                    m_TooltipIndex = -1;
                }
            }
            m_TooltipStatus = false;
            // PlayReverse sets the backward direction, so ResetToBeginning starts the tween from
            // its open pose and it plays closed.
            m_TooltipGO.PlayReverse();
            m_TooltipGO.ResetToBeginning();
            m_TooltipGO.enabled = true;
        }
    }

    /// <summary>
    /// Reopens the tooltip when it is closed but a slot is still stored, which happens after
    /// tapping a different slot; otherwise does nothing.
    /// </summary>
    public void DisplayEndTween()
    {
        if (!m_TooltipStatus && m_TooltipIndex != -1) {
            OpenUpgradeDescription(true);
        }
    }

    /// <summary>
    /// Badge predicate: true only when both items exist and share an item id.
    /// </summary>
    public bool BadgeActiveHandler_CurrentSkateboardItem(StoreItem lStoreItem)
    {
        if (lStoreItem != null && m_CurrentSkateboardItem != null) { return (lStoreItem.ItemId == m_CurrentSkateboardItem.ItemId); }
        return false;
    }

    public bool BadgeActiveHandler_CurrentAccessoryItem(StoreItem lStoreItem)
    {
        if (lStoreItem != null && m_CurrentAccessoryItem != null) { return (lStoreItem.ItemId == m_CurrentAccessoryItem.ItemId); }
        return false;
    }

    /// <summary>
    /// A null name matches any character.
    /// </summary>
    public bool BadgeActiveHandler_CharacterIs(string pCharacterName) {
        return (pCharacterName == null || pCharacterName == SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName);
    }
#endregion

    public void ShowMiniStore()
    {
        ShopBaseSingleton<MiniShopPopup>.Instance.ShowMenu();
    }

    /// <summary>
    /// Tutorial step: hides the tap hint, starts the shop wheel swipe and raises the current
    /// tutorial popup's panels by 50 depth, recorded in m_TutorialPush.
    /// </summary>
    public void SwipeTopWheelStart()
    {
        UISingletonScreen<PurchaseTutorial>.Instance.tapInstruction.gameObject.SetActive(false);
        ShopBaseSingleton<ShopPage>.Instance.SwipeWheelStart();
        PurchaseTutorial.TutorialStep tCurrentPopup = UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep();
        UIUtil.SetDepthRecursiveOnPanels(tCurrentPopup.panel, 50);
        m_TutorialPush = true;
    }

    public void SwipTopeWheelTick()
    {
        // Advances the tutorial only once the headgear wheel has centred on this item id, the same
        // id whose panel SpinToTutorialHat centres on.
        if (m_CurrentAccessoryItem != null && m_CurrentAccessoryItem.ItemId == 1000200)
        {
            // Undoes the raise from SwipeTopWheelStart exactly once.
            if (m_TutorialPush)
            {
                PurchaseTutorial.TutorialStep tCurrentPopup = UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep();
                UIUtil.SetDepthRecursiveOnPanels(tCurrentPopup.panel, -50);
                m_TutorialPush = false;
            }
            UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(false);
            // The blackout is deactivated while it is reattached to the tutorial screen and given
            // that screen's layer, then shown again.
            Generic.ObjectAttach(UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.transform, UISingletonScreen<PurchaseTutorial>.Instance.transform);
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.layer = UISingletonScreen<PurchaseTutorial>.Instance.gameObject.layer;
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(true);

        }
    }

    public void SpinToTutorialHat()
    {
        // Grid 2 is the headgear wheel; the child name follows FillGrid's {category}_{id} format.
        FFGridWrap tWrap = m_ItemGrids[2].GetComponent<FFGridWrap>();
        tWrap.CenterOnChild("Headgear_1000200");
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
    }

    /// <summary>
    /// Same as SwipTopeWheelTick, for the skateboard wheel and its own item id.
    /// </summary>
    public void SwipeBottomWheelTick()
    {
        if (m_CurrentSkateboardItem != null && m_CurrentSkateboardItem.ItemId == 426)
        {
            if (m_TutorialPush)
            {
                PurchaseTutorial.TutorialStep tCurrentPopup = UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep();
                UIUtil.SetDepthRecursiveOnPanels(tCurrentPopup.panel, -50);
                m_TutorialPush = false;
            }
            UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(false);
            Generic.ObjectAttach(UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.transform, UISingletonScreen<PurchaseTutorial>.Instance.transform);
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.layer = UISingletonScreen<PurchaseTutorial>.Instance.gameObject.layer;
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(true);
        }
    }

    /// <summary>
    /// Handle of whichever carpet coroutine is running, so a new one can stop it first.
    /// </summary>
    private Coroutine pCarpetAnimation;
    /// <summary>
    /// Elapsed ramp time shared by both carpet coroutines; speed-up counts it up toward
    /// pCarpetTransitionTime and slow-down counts the same value down, so stopping mid-ramp eases
    /// down from the speed reached. E.g. stopped at 0.4 s (speed 0.6), it takes 0.4 s to reach 0.
    /// </summary>
    private float pCurrrentCarpetTime;

    IEnumerator _CarpetSpeedUp()
    {
        // Runs only if the intro controller has both a carpet position and an animator; otherwise
        // it ends at once and the speed is left as it was.
        if (SingletonMonoBehaviour<GameController>.Instance.introController.peteCarpetPosition != null
            && SingletonMonoBehaviour<GameController>.Instance.introController.carpetAnimator != null)
        {
            while (pCurrrentCarpetTime < pCarpetTransitionTime)
            {
                pCurrrentCarpetTime += Time.deltaTime;
                Mathf.Clamp(pCurrrentCarpetTime, 0f, pCarpetTransitionTime);
                // Mathf.Lerp clamps its fraction to 0..1, so the last frame, which may push the
                // time past the limit, still gives exactly pCarpetSpeed.
                float speed = Mathf.Lerp(0, pCarpetSpeed, pCurrrentCarpetTime / pCarpetTransitionTime);
                if (SingletonMonoBehaviour<GameController>.Instance.introController != null)
                    SingletonMonoBehaviour<GameController>.Instance.introController.carpetAnimator.speed = new Vector2(0, speed);
                // Updates once per frame, at the end of the frame.
                yield return new WaitForEndOfFrame();
            }
        }
    }

    IEnumerator _CarpetSpeedDown()
    {
        // Counts the shared time down; the final step can go below 0, which Lerp clamps to speed
        // 0. If the time is already 0, the speed is not touched.
        while(pCurrrentCarpetTime > 0f)
        {
            pCurrrentCarpetTime -= Time.deltaTime;
            Mathf.Clamp(pCurrrentCarpetTime, 0f, pCarpetTransitionTime);
            float speed = Mathf.Lerp(0, pCarpetSpeed, pCurrrentCarpetTime / pCarpetTransitionTime);
            if (SingletonMonoBehaviour<GameController>.Instance.introController != null)
                SingletonMonoBehaviour<GameController>.Instance.introController.carpetAnimator.speed = new Vector2(0, speed);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Stops the running carpet coroutine and sets the speed to zero at once, without easing.
    /// </summary>
    public void StopAllAnimation()
    {
        if (pCarpetAnimation != null)
            StopCoroutine(pCarpetAnimation);

        if (SingletonMonoBehaviour<GameController>.Instance.introController != null)
            SingletonMonoBehaviour<GameController>.Instance.introController.carpetAnimator.speed = Vector2.zero;
    }

    /// <summary>
    /// Replaces any running ramp with the slow-down, which continues from the shared elapsed time.
    /// </summary>
    void _CarpetStop()
    {
        if (pCarpetAnimation != null)
            StopCoroutine(pCarpetAnimation);
        pCarpetAnimation = StartCoroutine(_CarpetSpeedDown());
    }
}
