/*
 * Drives the menu store screen: a radial selector of category buttons sits above a window listing
 * store tiles, and the purchase tutorial drives the same controls step by step. Centring the
 * radial on a child such as "BoostsButton" strips "Button" to get the next tab. The first
 * off-target centre or drag closes the window and sets a transition flag, and when the radial
 * settles the tab is selected and the window reopened. A separate request flag makes the next grid
 * reposition spring to the first mystery-box tile, while the tutorial methods work on the
 * PurchaseTutorial singleton's clone, original tile and blackout object.
 */
using UnityEngine;
using System;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine.UI;

public class ShopPage : ShopBaseSingleton<ShopPage>
{
    [Header("Global")]
    public GameObject[] buyMoreButtons;
    /// <summary>
    /// Its child names, minus "Button", must match an ETabs member ignoring case, or the parse in
    /// Radial_OnFinishCallback throws.
    /// </summary>
    public FFGridWrap m_RadialGrid;
    /// <summary>
    /// Closed while the radial moves and reopened only after the new tab is selected, so the list
    /// is hidden during the change.
    /// </summary>
    public FFWindow m_Window;

    protected override string m_ScreenName { get { return "Shop"; } }

    /// <summary>
    /// Tab name from the last centred child, e.g. "ShopButton" becomes "Shop"; it is parsed into
    /// ETabs only when the radial finishes.
    /// </summary>
    string m_NextTab = string.Empty;
    /// <summary>
    /// Set by SpringToMysteryBox and cleared once a reposition finds a mystery box; OnDisable also
    /// clears it so a stale request does not fire on a later visit.
    /// </summary>
    bool springToMysetryBox = false;
    /// <summary>
    /// True from the start of a transition until the radial finishes; it keeps the window from
    /// being closed twice and tells the finish callback a tab change is pending.
    /// </summary>
    bool m_MenuTransition = false;

    private SpringPanel originalSpring;
    private SpringPanel cloneSpring;

    void Awake()
    {
        // Subscribed once for the component's lifetime; every reposition checks for a pending
        // mystery-box request.
        m_storeGrid.onReposition += OnTableRepositioned;
    }

    public void OnDisable()
    {
        springToMysetryBox = false;
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        UiInstance.DisplayPanel("Shop Window", true);
        UiInstance.DisplayPanel("Shop Menu", true);
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        m_RadialGrid.Init();
        m_RadialGrid.CenterOnChildCallback(Radial_OnFinishCallback, Radial_OnCenterCallback);
        m_RadialGrid.DragCallback(Radial_DragCallback, Radial_DragFinishCallback);
        m_RadialGrid.ResetPosition();

        if (m_RestorePanel == true)
        {
            //As we were put back in the store from a backgrounded state, restore tab
            m_RestorePanel = false;
            SelectTab(m_CurrentTab);

            return;
        }
        else
        {
            // With no store fronts there is nothing to list, so only an error message is shown and
            // no tab is centred.
            if (StoreManager.Instance.StoreFrontList == null)
            {
                Message.Instance.DisplaySimpleMessage 
                    (
                     SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                     SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString())
                    );
            }
            else
            {
            // With the tab at None, centring on "BoostsButton" gives "Boosts" != "None", so the
            // centre callback starts a transition and the finish callback then selects Boosts.
            m_CurrentTab = ETabs.None;
            m_RadialGrid.CenterOnChild("BoostsButton");
        }
        }
        // The restore branch returns before this, so the location is set only on a fresh show,
        // including when store data is missing.
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Menu_Store;


    }

    public override void HideMenu()
    {
        UiInstance.DisplayPanel("Shop Window", false);
        UiInstance.DisplayPanel("Shop Menu", false);

        base.HideMenu();
  
        //Ensure the backbutton behaviour is reset incase the message ui was showing at time of backbutton press
        GameController.Instance.BackButtonFN = UI.Instance.ExitApplicationCallback;
        // Undoes the location set when the menu was shown.
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }

    private void Radial_OnCenterCallback(GameObject lGo)
    {
        m_NextTab = lGo.name.Replace("Button", string.Empty);

        // Centring on the tab already shown, or while a transition is running, changes nothing.
        if (m_CurrentTab.ToString() != m_NextTab && m_MenuTransition == false)
        {
            //Dragging forces the list to flip to boosts, then back to the correct cat on release, so we pull it to follow the targeted tab visually even during the drag
            Radial_DragCallback();
        }
    }

    private void Radial_OnFinishCallback()
    {
        // A settle without a pending transition, such as recentring on the current tab, leaves the
        // tab and window as they are.
        if (m_MenuTransition == true)
        {
            SelectTab((ETabs)Enum.Parse(typeof(ETabs), m_NextTab, true));
            m_Window.OpenWindow();
            m_MenuTransition = false;
        }
    }

    private void Radial_DragCallback()
    {
        // Starts a transition at most once until the finish callback clears the flag.
        if (m_MenuTransition == false)
        {
            m_MenuTransition = true;
            m_Window.CloseWindow(string.Empty);
        }
    }

    private void Radial_DragFinishCallback()
    {
    }

    void OnTableRepositioned()
    {
        if (springToMysetryBox)
        {       
            
            //Scan list for mystery box, and if found spring to it
            UIScrollView scrollView = m_storeGrid.transform.parent.GetComponent<UIScrollView>();
            // Tiles are checked in child order and the first whose item name starts with
            // "MysteryBox_" wins; if none match, the flag stays set and the next reposition tries
            // again.
            for (int i = 0; i < m_storeGrid.transform.childCount; i++)
            {
                StoreItemTile tile = m_storeGrid.transform.GetChild(i).GetComponent<StoreItemTile>();
                if (tile != null && tile.StoreItem != null)
                {
                    if (tile.StoreItem.Name.StartsWith("MysteryBox_"))
                    {
                        // The scroll view's first child must carry the centring component; it is
                        // enabled here and disabled again when the spring finishes.
                        UICenterOnChild springPanel = scrollView.transform.GetChild(0).gameObject.GetComponent<UICenterOnChild>();
                        springPanel.enabled = true;
                        // The spring starts 0.3 seconds later; ScrollToItemDelayed is called by
                        // its name string, so renaming it breaks this call.
                        this.InvokeFF("ScrollToItemDelayed", 0.3f, new object[] { tile });
                        
                        springToMysetryBox = false;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Enables the scroll view's spring, centres on the tile and subscribes
    /// SpringToMysteryBoxComplete, which unsubscribes itself and disables the centring again.
    /// </summary>
    public void ScrollToItemDelayed(StoreItemTile data)
    {
        UIScrollView scrollView = m_storeGrid.transform.parent.GetComponent<UIScrollView>();
        SpringPanel panel = scrollView.GetComponent<SpringPanel>();
        panel.enabled = true;

        UICenterOnChild springPanel = scrollView.transform.GetChild(0).gameObject.GetComponent<UICenterOnChild>();
        springPanel.CenterOn(data.transform);

        springPanel.onFinished += SpringToMysteryBoxComplete;
    }

    void SpringToMysteryBoxComplete()
    {
        UIScrollView scrollView = m_storeGrid.transform.parent.GetComponent<UIScrollView>();
        UICenterOnChild springPanel = scrollView.transform.GetChild(0).gameObject.GetComponent<UICenterOnChild>();
        springPanel.onFinished -= SpringToMysteryBoxComplete;
        springPanel.enabled = false;
    }

    /// <summary>
    /// Only records the request; the scroll happens on the next grid reposition.
    /// </summary>
    public void SpringToMysteryBox()
   {
        springToMysetryBox = true;
   }

    protected override void SelectTab(ETabs tab, bool settingDefault = false, bool forceRebuild = false)
    {
        base.SelectTab(tab, settingDefault, forceRebuild);
    }

    /// <summary>
    /// Selects Shop and opens the window directly, then clears the transition flag the radial move
    /// may have set, so the later finish callback does not select the tab again.
    /// </summary>
    public void TutorialPurchaseStart()
    {
        // move the radial grid over to shop
        m_RadialGrid.CenterOnChild("ShopButton");
        SelectTab(ETabs.Shop);

        m_Window.OpenWindow();
        m_MenuTransition = false;

        PurchaseTutorial.Instance.SetupTutorialUI();

        RemoveDragScrollView();

    }

    public void Tutorial2PurchaseStart()
    {
        // move the radial grid over to boosts
        m_RadialGrid.CenterOnChild("BoostsButton");

        SelectTab(ETabs.Boosts);

        m_Window.OpenWindow();
        m_MenuTransition = false;

        PurchaseTutorial.Instance.SetupTutorialUI();

        // open second item and scroll to it
        StoreItemTile tile = PurchaseTutorial.Instance.clone.GetComponent<StoreItemTile>();
        Transform tempParent = Transform_FindInChildren.FindInChildren(tile.transform, "TopContent");
        UIButton butt = tempParent.GetComponent<UIButton>();

        // The delegates run in the order added, so a tap advances the tutorial before toggling the
        // tile; both are bound by method name strings.
        butt.onClick.Add(new EventDelegate(PurchaseTutorial.Instance, "NextStep"));
        butt.onClick.Add(new EventDelegate(tile, "Toggle"));

        // Drag removal runs 0.5 seconds later through Unity's Invoke, which finds
        // Tutorial2PurchaseDelayHack by name.
        Invoke("Tutorial2PurchaseDelayHack", 0.5f);
    }

    public void OpenPanelAndRemoveDragScrollView()
    {
        PurchaseTutorial.Instance.SetupTutorialUI();
        // open second item and scroll to it
        StoreItemTile tile = PurchaseTutorial.Instance.clone.GetComponent<StoreItemTile>();
        // Toggles only a closed tile, so a tile that is already open stays open.
        if (!tile.IsOpen)
        {
            tile.Toggle();
        }

        RemoveDragScrollView();
    }

    public void Tutorial2PurchaseDelayHack()
    {
        this.RemoveDragScrollView();
    }

    public void Tutorial3PurchaseStart()
    {
        PurchaseTutorial.Instance.SetupTutorialUI();

        // open second item and scroll to it
        StoreItemTile tile = PurchaseTutorial.Instance.clone.GetComponent<StoreItemTile>();
        Transform tempParent = Transform_FindInChildren.FindInChildren(tile.transform, "TopContent");
        UIButton butt = tempParent.GetComponent<UIButton>();

        butt.onClick.Add(new EventDelegate(PurchaseTutorial.Instance, "NextStep"));
        butt.onClick.Add(new EventDelegate(tile, "Toggle"));

        RemoveDragScrollView();
    }

    /// <summary>
    /// Destroys every drag component under the tutorial clone so its tiles no longer scroll the
    /// list, then asks the tutorial to scroll to its item.
    /// </summary>
    public void RemoveDragScrollView()
    {
        // stop store items dragging
        UIDragScrollView[] drags = PurchaseTutorial.Instance.clone.GetComponentsInChildren<UIDragScrollView>();
        for (int i = 0; i < drags.Length; i++)
        {
            UIDragScrollView.Destroy(drags[i]);
        }
        PurchaseTutorial.Instance.ScrollToItem();
    }

    public void SwipeWheelStart()
    {

        PurchaseTutorial.Instance.tapInstruction.gameObject.SetActive(false);
        // the first item open is the time boost
        PurchaseTutorial.TutorialStep boostItemStep = PurchaseTutorial.Instance.GetCurrentStep();

        // The current step's highlighted object is looked up under its panel, made active and
        // stored as the original tile.
        boostItemStep.highlightedObjectRef.GetGameObject(boostItemStep.panel.transform).SetActive(true);
        PurchaseTutorial.Instance.blackoutPrefab.SetActive(false);

        // show first tile
        PurchaseTutorial.Instance.original = boostItemStep.highlightedObjectRef.GetGameObject(boostItemStep.panel.transform);
        if (PurchaseTutorial.Instance.original != null)
        {
            GameObject guys = PurchaseTutorial.Instance.original;

            // Re-parents the blackout under that tile and copies its layer so both render
            // together; SwipeWheelLogicTick moves it back.
            Generic.ObjectAttach(PurchaseTutorial.Instance.blackoutPrefab.transform, guys.transform);
            PurchaseTutorial.Instance.blackoutPrefab.layer = guys.layer;

            PurchaseTutorial.Instance.blackoutPrefab.SetActive(true);
        }
    }

    /// <summary>
    /// Acts only while the current tab is the enum's zero value, then returns the blackout under
    /// the tutorial root with the root's layer and advances.
    /// </summary>
    public void SwipeWheelLogicTick()
    {
        // when curr tab is the home/boosts page
        if (m_CurrentTab == 0)
        {
            // re attach the blackoutPrefab into the tutorial UI
            PurchaseTutorial.Instance.blackoutPrefab.SetActive(false);
            Generic.ObjectAttach(PurchaseTutorial.Instance.blackoutPrefab.transform, PurchaseTutorial.Instance.transform);
            PurchaseTutorial.Instance.blackoutPrefab.layer = PurchaseTutorial.Instance.gameObject.layer;
            
            PurchaseTutorial.Instance.blackoutPrefab.SetActive(true);
            // move next
            PurchaseTutorial.Instance.NextStep();
        }
    }

    /// <summary>
    /// Takes the first ExpandableLayout under the original tile, inactive ones included, and raises
    /// its upgrade level by one.
    /// </summary>
    public void UpgradeButtonTapped()
    {
        // level up the item
        ExpandableLayout layout = PurchaseTutorial.Instance.original.GetComponentsInChildren<ExpandableLayout>(true)[0];

        // This is always just the speed boost
        layout.SetUpgradeLevel(true, layout.GetUpgradeLevel() + 1);

        // move next
        PurchaseTutorial.Instance.NextStep();
    }

    /// <summary>
    /// Returns the first enabled, not yet purchased item of the "BoostIAP" front in array order,
    /// skipping "SkateboardPack" and "DoubleCoins"; returns null if the front is missing or nothing
    /// qualifies. E.g. [A disabled, SkateboardPack, B bought, C] gives C.
    /// </summary>
    internal StoreItem GetActiveIAPPack()
    {
		StoreFront boostIapFront = StoreManager.Instance.FindStoreFront("BoostIAP");
		if (boostIapFront != null)
		{
			for (int i = 0; i < boostIapFront.Items.Length; i++)
			{
				if (boostIapFront.Items[i].ItemEnabled)
				{
					bool hasAlreadyBoughtThis = User.Instance.CheckPurchase(boostIapFront.Items [i].ItemId);
					if (hasAlreadyBoughtThis)
					{
						continue;
					}

					if (boostIapFront.Items [i].Name == "SkateboardPack" || boostIapFront.Items [i].Name == "DoubleCoins")
                    {
                        // skip, covered by skateboard popup
                        continue;
                    }

					return boostIapFront.Items [i];
				}
			}
		}

		return null;
    }
}
