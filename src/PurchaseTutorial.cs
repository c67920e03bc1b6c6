/*
 * Runs a purchase tutorial made of several tutorials, each a sequence of steps, and saves the
 * tutorial and step indices to user settings whenever they change. While this screen is enabled,
 * every panel the UI enables goes to CheckActivePage. When that panel matches the current step,
 * the step is marked activated and SetupPageTutorial runs after a short delay. That setup darkens
 * the screen, clones the highlighted object under this screen and wires the clone's button to
 * advance. Update keeps the clone over the original. NextStep removes the clone and moves on, and
 * after the last tutorial the screen deactivates itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchaseTutorial : UISingletonScreen<PurchaseTutorial>
{
    /// <summary>
    /// Refers to a UI object either directly or by name under a parent. A name-only reference is
    /// resolved on the first GetGameObject call and then cached in highlightedObject.
    /// </summary>
    [System.Serializable]
    public class TutorialUIRef
    {
        [SerializeField] private GameObject highlightedObject;
        [SerializeField] private string highlightedObjectName;
        [SerializeField] private Transform highlightedObjectParent;

        public TutorialUIRef()
        {
        }

        public TutorialUIRef(GameObject inObj)
        {
            highlightedObject = inObj;
            highlightedObjectName = null;
        }

        public TutorialUIRef(string inName, Transform parent)
        {
            highlightedObject = null;
            highlightedObjectName = inName;
            highlightedObjectParent = parent;
        }

        /// <summary>
        /// The name is checked before the object, so log messages show what was searched for even
        /// when the lookup failed.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(highlightedObjectName))
            {
                return highlightedObjectName;
            }
            if (highlightedObject != null)
            {
                return highlightedObject.name;
            }

            return "No name or object set";
        }

        /// <summary>
        /// The parent argument is used only when no parent is set yet. Once found, the object is
        /// cached, and later calls return it without searching, even if they pass a different
        /// parent. With neither object nor name set, the result is null.
        /// </summary>
        public GameObject GetGameObject(Transform parent)
        {
            if (highlightedObject == null && !string.IsNullOrEmpty(highlightedObjectName))
            {
                if (highlightedObjectParent == null)
                {
                    highlightedObjectParent = parent;
                }
                // Any exception from the lookup is logged and turned into a null result. Nothing
                // is cached, so the next call searches again.
                try
                {
                    highlightedObject = highlightedObjectParent.FindInChildren(highlightedObjectName).gameObject;
                }
                catch
                {
                    MoonBug.LogError($"[PurchaseTutorial] Unable to find object {ToString()} in parent {highlightedObjectParent.name}");
                    return null;
                }
            }

            return highlightedObject;
        }

        /// <summary>
        /// Sets the parent without triggering a lookup, and never replaces a parent already set.
        /// </summary>
        internal void SetFallbackParent(Transform transform)
        {
            if (highlightedObjectParent == null)
            {
                highlightedObjectParent = transform;
            }
        }
    }

    public GameObject blackoutPrefab;
    /// <summary>
    /// Each assignment through this property also writes the UITutorialStep setting, so progress
    /// survives a restart. Start reads into the backing field, which does not write back.
    /// </summary>
    private int currentStep 
    {
        get
        {
            return _currentStep;
        }
        set
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting("UITutorialStep", value);
            _currentStep = value;
        }
    }
    /// <summary>
    /// Persisted to UITutorialValue on each assignment, in the same way as currentStep.
    /// </summary>
    private int currentTutorial 
    {
        get
        {
            return _currentTutorial;
        }
        set
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting("UITutorialValue", value);
            _currentTutorial = value;
        }
    }
    public Tutorial[] Tutorials;

    public UIPanel tapInstruction;

    private int _currentStep;
    /// <summary>
    /// This default of 3 is replaced in Start, because GetSetting's out parameter always assigns
    /// _currentTutorial.
    /// </summary>
    private int _currentTutorial = 3;

    [HideInInspector] public GameObject original = null;
    [HideInInspector] public GameObject clone = null;
    public UIButton button;

    string[] characterMenus = { "CharacterHeader", "CharacterScreenLeft", "CharacterScreenRight", "CharacterScreenTop", "CharacterScreenBottom", "Outfit InfoWindow", "Skateboard InfoWindow", "Accessory InfoWindow", "MenuButtons" };
    string[] shopMenus = { "Shop Window", "Shop", "Shop Menu" };

    public override void Start()
    {
        base.Start();


        SingletonMonoBehaviour<User>.Instance.GetSetting("UITutorialStep", out _currentStep);
        SingletonMonoBehaviour<User>.Instance.GetSetting("UITutorialValue", out _currentTutorial);

        // A nonzero saved step means the game stopped partway through a tutorial. That tutorial is
        // logged as quit and abandoned by moving to the next tutorial at step 0.
        if (currentStep != 0)
        {
            LogMetrics("Game Quit During Tutorial", currentTutorial, currentStep);
            currentTutorial += 1;
            currentStep = 0;
        }

        // Removing before adding leaves a single ApplicationPause subscription from this instance,
        // even if Start runs again.
        SingletonMonoBehaviour<GameController>.Instance.PauseCallback -= ApplicationPause;
        SingletonMonoBehaviour<GameController>.Instance.PauseCallback += ApplicationPause;
    }

    /// <summary>
    /// The parameters shadow the same-named properties, so the values passed in are logged. Each
    /// call sends one Purchase_Tutorial event with the event text, tutorial index and step index.
    /// </summary>
    private void LogMetrics(string p, int currentTutorial, int currentStep)
    {
        string key = "Purchase_Tutorial";
        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            { "event", p },
            { "Tutorial", currentTutorial.ToString() },
            { "Step", currentStep.ToString() }
        };
        MetricsManager.LogEventWithParameters(key, parameters);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // These subscriptions follow the enable state, so panel changes drive tutorial progress
        // only while this screen is active.
        SingletonMonoBehaviour<UI>.Instance.OnPanelDisabled += Instance_OnPanelDisabled;
        SingletonMonoBehaviour<UI>.Instance.OnPanelEnabled += Instance_OnPanelEnabled;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        SingletonMonoBehaviour<UI>.Instance.OnPanelDisabled -= Instance_OnPanelDisabled;
        SingletonMonoBehaviour<UI>.Instance.OnPanelEnabled -= Instance_OnPanelEnabled;
    }

    public void ApplicationPause(bool lPaused)
    {
        // This applies only when tutorials remain, the app is pausing and a step is showing. If
        // that step is flagged ignorePause, the game controller is asked to skip its pause on the
        // next resume.
        if (IsTutorialComplete() == false && lPaused && IsTutorialActive()) // We've got tutorials left and start being displayed
        {
            TutorialStep currentStepData = GetCurrentStep();
            if (currentStepData.ignorePause)
            {
                SingletonMonoBehaviour<GameController>.Instance.SkipPauseOnNextResume(true);
            }
        }
    }

    public override void ShowMenu()
    {
        gameObject.SetActive(true);
    }

    public override void HideMenu()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Restarts at the first tutorial and clears every step's activated flag, so CheckActivePage
    /// can trigger each step again. Both counters are saved through their setters.
    /// </summary>
    public void ResetTutorial()
    {
        LogMetrics("Tutorial Reset", currentTutorial, currentStep);
        currentStep = 0;
        currentTutorial = 0;
        foreach (Tutorial tutorial in Tutorials)
        {
            foreach (TutorialStep step in tutorial.Steps)
            {
                step.stepActivated = false;
            }
        }
    }

    public bool IsTutorialActive()
    {
        // A step counts as active when the blackout overlay is showing or the current step has
        // been triggered. The bound check on currentTutorial comes first, so GetCurrentStep is
        // reached only for a tutorial in range.
        return (blackoutPrefab != null && blackoutPrefab.activeInHierarchy) || (currentTutorial < Tutorials.Length && GetCurrentStep().stepActivated);
    }

    public bool IsTutorialComplete()
    {
        if (currentTutorial >= Tutorials.Length)
        {
            // We've finished all the tutorials
            return true;
        }

        return false;
    }


    /// <summary>
    /// There is no bounds check, so callers must keep both indices in range or the array access
    /// throws.
    /// </summary>
    public TutorialStep GetCurrentStep()
    {
        return Tutorials[currentTutorial].Steps[currentStep];
    }

    public bool IsPurchaseFree()
    {
        if (currentTutorial >= Tutorials.Length)
        {
            // We've finished all the tutorials
            return false;
        }
        if (currentStep >= Tutorials[currentTutorial].Steps.Length)
        {
            // There are no more steps in this tutorial
            return false;
        }

        // The previous step's flag also counts. At step 2, a flag on step 2 or step 1 makes
        // purchases free. At step 0, Mathf.Max keeps the second index at 0, so only step 0 is
        // checked.
        return Tutorials[currentTutorial].Steps[currentStep].purchasesAreFree ||
            Tutorials[currentTutorial].Steps[Mathf.Max(0, currentStep - 1)].purchasesAreFree;
    }

    #region UI Panel Related

    private void Instance_OnPanelEnabled(UIPanel pPanel)
    {
        CheckActivePage(pPanel);
    }

    /// <summary>
    /// Decides whether the panel just enabled is the one the current step waits for. A match marks
    /// the step activated and schedules SetupPageTutorial through InvokeFrameFF with a count of 2.
    /// NextStep also calls this with the current top panel.
    /// </summary>
    private void CheckActivePage(UIPanel pPanel)
    {
        MoonBug.Log($"[PurchaseTutorial] CheckActivePage Tutorial {currentTutorial} Step {currentStep}");
        if (currentTutorial >= Tutorials.Length)
        {
            // We've finished all the tutorials
            return;
        }
        if (currentStep >= Tutorials[currentTutorial].Steps.Length)
        {
            // There are no more steps in this tutorial
            return;
        }
        if (Tutorials[currentTutorial].Steps[currentStep].stepActivated)
        {
            // If the current step is already activated, don't do it again
            return;
        }

        MoonBug.Log($"[PurchaseTutorial] CheckActivePage pPanel={pPanel.name} looking for {Tutorials[currentTutorial].Steps[currentStep].panel.name}");
        // A match is the exact panel, or both panels named within the same character-menu group or
        // shop-menu group. This lets any screen of a group start a step configured for another
        // screen in that group.
        if (pPanel == Tutorials[currentTutorial].Steps[currentStep].panel ||
            IsValidCharacterMenu(pPanel, Tutorials[currentTutorial].Steps[currentStep].panel) || IsValidShopMenu(pPanel, Tutorials[currentTutorial].Steps[currentStep].panel))
        {
            // A valid tutorialIsValid callback runs once, before the first match of its tutorial.
            // It is cleared before the recursive call, so the rerun does not execute it a second
            // time.
            if (Tutorials[currentTutorial].tutorialIsValid != null && Tutorials[currentTutorial].tutorialIsValid.isValid)
            {
                Tutorial cachedTutorial = Tutorials[currentTutorial];
                cachedTutorial.tutorialIsValid.Execute();
                cachedTutorial.tutorialIsValid = null;
                CheckActivePage(pPanel); // We've fiddled with the tutorial progression - start again
                return;
            }

            // Only the first step of a tutorial logs a start event.
            if (currentStep == 0)
            {
                LogMetrics("Tutorial Started", currentTutorial, currentStep);
            }
            // The flag is set before the delayed setup runs, so further panel events for the same
            // step return early instead of scheduling it twice.
            Tutorials[currentTutorial].Steps[currentStep].stepActivated = true;

            this.InvokeFrameFF("SetupPageTutorial", 2);
        }
    }

    /// <summary>
    /// An instantSkip step advances at once. Otherwise a valid stepStartCallback replaces the
    /// default highlight setup, and panelToDisplay is shown in either case.
    /// </summary>
    public void SetupPageTutorial()
    {
        MoonBug.Log("[PurchaseTutorial] SetupPageTutorial");

        if (Tutorials[currentTutorial].Steps[currentStep].instantSkip)
        {
            NextStep();
        }
        else
        {
            if (Tutorials[currentTutorial].Steps[currentStep].stepStartCallback != null && Tutorials[currentTutorial].Steps[currentStep].stepStartCallback.isValid)
            {
                Tutorials[currentTutorial].Steps[currentStep].stepStartCallback.Execute();
            }
            else
            {
                SetupTutorialUI();
            }

            if (Tutorials[currentTutorial].Steps[currentStep].panelToDisplay != null)
            {
                Tutorials[currentTutorial].Steps[currentStep].panelToDisplay.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Turns on the blackout and resolves the highlighted object under the step's panel. A copy of
    /// it is placed on this screen's layer and under its transform, with the original's position,
    /// rotation and scale, and EnableClone then hides the original.
    /// </summary>
    public void SetupTutorialUI()
    {
        MoonBug.Log("[PurchaseTutorial] SetupTutorialUI");
        blackoutPrefab.SetActive(true);
        TutorialStep thisStep = Tutorials[currentTutorial].Steps[currentStep];

        original = thisStep.highlightedObjectRef.GetGameObject(thisStep.panel.transform);
        if (original == null)
        {
            MoonBug.LogError($"[PurchaseTutorial] Unable to find object {thisStep.highlightedObjectRef}");
            return;
        }

        if (original != null)
        {
            tapInstruction.gameObject.SetActive(true);

            clone = Object.Instantiate(original);
            // Instantiate appends (Clone) to the name. Removing it keeps the clone's root name
            // equal to the original's.
            clone.name = clone.name.Replace("(Clone)", string.Empty);

            UIUtil.SetLayerRecursive(clone, gameObject.layer);
            clone.transform.ObjectAttach(transform);
            clone.transform.position = original.transform.position;
            clone.transform.rotation = original.transform.rotation;
            clone.transform.localScale = original.transform.localScale;
            // buttonRef is resolved inside the clone, so the button found is the clone's copy
            // rather than the original.
            GameObject temp_button = thisStep.buttonRef.GetGameObject(clone.transform);
            if (temp_button != null)
            {
                button = temp_button.GetComponentInChildren<UIButton>();

                // Both lists hold only active buttons, gathered from matching hierarchies, so
                // index i pairs each original button with its copy. The chosen button is rewired,
                // and every other clone button loses all its handlers.
                UIButton[] originalButtons = original.GetComponentsInChildren<UIButton>(false);
                UIButton[] cloneButtons = clone.GetComponentsInChildren<UIButton>(false);

                for (int i = 0; i < originalButtons.Length; i++)
                {
                    if (cloneButtons[i] == button)
                    {
                        // Handlers are cleared and the advance action is added first, then the
                        // original's handlers are appended. NGUI runs onClick in list order, so
                        // the step advances before the original button's own action.
                        cloneButtons[i].onClick.Clear();

                        if (thisStep.stepCompleteCallback != null && thisStep.stepCompleteCallback.isValid)
                        {
                            cloneButtons[i].onClick.Add(thisStep.stepCompleteCallback);
                        }
                        else
                        {
                            // The EventDelegate finds NextStep by its string name, so renaming
                            // that method breaks this link; the same holds in the branch below.
                            cloneButtons[i].onClick.Add(new EventDelegate(this, "NextStep"));
                        }
                        
                        for (int j = 0; j < originalButtons[i].onClick.Count; j++)
                        {
                            cloneButtons[i].onClick.Add(originalButtons[i].onClick[j]);
                        }
                    }
                    else
                    {
                        cloneButtons[i].onClick.Clear();
                    }
                }

                if (button != null)
                {
                    PositionTapInstruction();
                }
            }
            else
            {
                // Is top level button - has no labels or anything nested below it
                UIButton[] originalButtons = original.GetComponentsInChildren<UIButton>(false);
                UIButton[] cloneButtons = clone.GetComponentsInChildren<UIButton>(false);
                // Without a buttonRef, every active button in the clone is wired to advance the
                // step. The button field ends up holding the last of them, and that is where the
                // tap hint is placed.
                for (int i = 0; i < originalButtons.Length; i++)
                {
                    button = cloneButtons[i];
                    cloneButtons[i].onClick.Clear();

                    if (thisStep.stepCompleteCallback != null && thisStep.stepCompleteCallback.isValid)
                    {
                        cloneButtons[i].onClick.Add(thisStep.stepCompleteCallback);
                    }
                    else
                    {
                        cloneButtons[i].onClick.Add(new EventDelegate(this, "NextStep"));
                    }

                    for (int j = 0; j < originalButtons[i].onClick.Count; j++)
                    {
                        cloneButtons[i].onClick.Add(originalButtons[i].onClick[j]);
                    }
                }

                if (originalButtons.Length == 0)
                {
                    // Highlight only, no button-based continue
                    tapInstruction.gameObject.SetActive(false);
                }
                else
                {
                    PositionTapInstruction();
                }
            }
            EnableClone();
        }
        else
        {
            tapInstruction.gameObject.SetActive(false);
        }

        // if we have a label for the purchase button, change it for the tutorial

        string originalText = null;
        UILabel outLabel = null;

        // The price label is resolved inside the clone, so only the highlighted copy shows the
        // tutorial text. buttonText is a localisation key, and an empty key leaves the label
        // unchanged.
        GameObject tutorialPriceObject = thisStep.priceLabelRef.GetGameObject(clone.transform);
        if (tutorialPriceObject != null)
        {
            outLabel = tutorialPriceObject.GetComponent<UILabel>();
            if (outLabel != null && !string.IsNullOrEmpty(thisStep.buttonText))
            {
                originalText = outLabel.text;
                outLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(thisStep.buttonText);
                outLabel.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Moves each child of tapInstruction over the first UIWidget under the button, then offsets it
    /// by the step's tapLocation using the widget's size. For a 200x80 widget, Below moves the
    /// child 100 right and 40 down, because &gt;&gt; 1 halves the int size. Above moves it 50 left,
    /// since &gt;&gt; 2 quarters the width, and 60 up, and rotates it 180 degrees. Center has no
    /// case, so the child stays overlaid.
    /// </summary>
    void PositionTapInstruction()
    {
        if (button != null)
        {
            UIWidget widget = button.GetComponentInChildren<UIWidget>();
            if (widget != null)
            {
                for (int i = 0; i < tapInstruction.transform.childCount; i++)
                {
                    Transform child = tapInstruction.transform.GetChild(i);

                    NGUIMath.OverlayPosition(child, widget.transform);

                    UISprite sprite = child.GetComponent<UISprite>();
                    // Flip and rotation are reset on every call because Update calls this each
                    // frame, and the Above and Left cases change them.
                    sprite.flip = UIBasicSprite.Flip.Nothing;
                    sprite.transform.rotation = Quaternion.Euler(0, 0, 0);

                    switch (Tutorials[currentTutorial].Steps[currentStep].tapLocation)
                    {
                        case TutorialStep.ETapLocation.Above:
                            sprite.transform.rotation = Quaternion.Euler(0, 0, 180);
                            child.localPosition = new Vector3(child.localPosition.x - (widget.width >> 2), child.localPosition.y + (widget.height * 0.75f), child.localPosition.z);
                            break;
                        case TutorialStep.ETapLocation.Below:
                            child.localPosition = new Vector3(child.localPosition.x + (widget.width >> 1), child.localPosition.y - (widget.height >> 1), child.localPosition.z);
                            break;
                        case TutorialStep.ETapLocation.Right:
                            if (sprite != null)
                            {
                                sprite.flip = UIBasicSprite.Flip.Nothing;
                            }
                            child.localPosition = new Vector3(child.localPosition.x + (widget.width * 0.75f), child.localPosition.y - (widget.height >> 1), child.localPosition.z);
                            break;
                        case TutorialStep.ETapLocation.Left:
                            if (sprite != null)
                            {
                                sprite.flip = UIBasicSprite.Flip.Horizontally;
                            }
                            child.localPosition = new Vector3(child.localPosition.x - (widget.width >> 2), child.localPosition.y - (widget.height >> 1), child.localPosition.z);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when both panel names are in characterMenus. Matching is by exact name, and
    /// position in the list does not matter.
    /// </summary>
    bool IsValidCharacterMenu(UIPanel topPanel, UIPanel targetPanel)
    {
        if (System.Array.IndexOf(characterMenus, targetPanel.name) != -1 && System.Array.IndexOf(characterMenus, topPanel.name) != -1)
            return true;

        return false;
    }

    /// <summary>
    /// Same name-group test as IsValidCharacterMenu, using shopMenus.
    /// </summary>
    bool IsValidShopMenu(UIPanel topPanel, UIPanel targetPanel)
    {
        if (System.Array.IndexOf(shopMenus, targetPanel.name) != -1 && System.Array.IndexOf(shopMenus, topPanel.name) != -1)
            return true;

        return false;
    }

    private void Instance_OnPanelDisabled(UIPanel pPanel)
    {
    }

    #endregion

    #region Button Related

    /// <summary>
    /// Advances only when the step's highlighted object cannot be resolved. A step whose highlight
    /// resolves has to be advanced through its wired button instead.
    /// </summary>
    public void EmptyStepTapped()
    {
        MoonBug.Log("[PurchaseTutorial] EmptyStepTapped");
        TutorialStep thisStep = Tutorials[currentTutorial].Steps[currentStep];

        if (thisStep.highlightedObjectRef.GetGameObject(thisStep.panel.transform) == null)
        {
            NextStep();
        }
    }

    /// <summary>
    /// Cancels any pending setup and turns off centring on the original's scroll view. It then
    /// restores the original, destroys the clone and hides panelToDisplay before moving on. After
    /// the last step the blackout is hidden and the next tutorial begins; otherwise the current top
    /// panel is checked against the new step.
    /// </summary>
    public void NextStep()
    {
        MoonBug.Log("[PurchaseTutorial] NextStep");
        this.CancelInvokeFF("SetupPageTutorial");

        tapInstruction.gameObject.SetActive(false);
        if (original != null)
        {
            UIScrollView theOriginalsScrollView = original.GetComponentInParent<UIScrollView>();
            if (theOriginalsScrollView != null)
            {
                // Only the scroll view's first child is checked for UICenterOnChild, the same
                // child that ScrollToItem enables.
                UICenterOnChild child = theOriginalsScrollView.transform.GetChild(0).GetComponent<UICenterOnChild>();
                if (child != null)
                    child.enabled = false;
            }
        }

        if (clone != null)
        {
            // EnableOriginal runs before Destroy, so the original is shown and its grid
            // repositioned while the clone reference still points at a live object.
            EnableOriginal();

            Destroy(clone);
            original = null;
        }

        // This reads the step that is ending, before currentStep is incremented.
        if (Tutorials[currentTutorial].Steps[currentStep].panelToDisplay != null)
        {
            Tutorials[currentTutorial].Steps[currentStep].panelToDisplay.SetActive(false);
        }

        currentStep++;
        if (currentStep >= Tutorials[currentTutorial].Steps.Length)
        {
            // Done all steps
            blackoutPrefab.SetActive(false);
            MoveToNextTutorialStep();
        }
        else
        {
            // We've got more steps to do
            CheckActivePage(SingletonMonoBehaviour<UI>.Instance.GetTopPanel());
        }
    }

    #endregion

    #region Update

    public void Update()
    {
        // Unlike the tutorial index, currentStep is not range-checked here. NextStep and
        // MoveToNextTutorialStep reset it to 0 whenever it reaches the step count.
        if (currentTutorial < 0 || currentTutorial >= Tutorials.Length)
        {
            return;
        }
        if (!Tutorials[currentTutorial].Steps[currentStep].stepActivated)
        {
            return;
        }


        // The manual override callback runs every frame while the step is activated, not once.
        if (Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback != null && Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback.isValid)
        {
            Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback.Execute();
        }

        // The clone copies the original's pose each frame, so it follows scrolling or grid
        // repositioning of the hidden original.
        if (clone != null && original != null)
        {
            UIWidget widget;
            if (!original.TryGetComponent<UIWidget>(out widget))
            {
                clone.transform.position = original.transform.position;
            }
            else
            {
                clone.transform.position = original.transform.position;
            }
            clone.transform.rotation = original.transform.rotation;
            clone.transform.localScale = original.transform.localScale;
            PositionTapInstruction();
        }
    }

    /// <summary>
    /// Returns the largest width and the largest height across all tapInstruction widgets, inactive
    /// ones included. The two values can come from different widgets: widgets of 40x100 and 120x30
    /// give (120, 100).
    /// </summary>
    Vector2 GetTapBounds()
    {
        UIWidget[] allWidgets = tapInstruction.GetComponentsInChildren<UIWidget>(true);
        float maxWidth = 0.0f;
        float maxHeight = 0.0f;
        for (int i = 0; i < allWidgets.Length; i++)
        {
            maxWidth = Mathf.Max(maxWidth, allWidgets[i].width);
            maxHeight = Mathf.Max(maxHeight, allWidgets[i].height);
        }

        var b = new Vector2();
        b.x = maxWidth;
        b.y = maxHeight;


        return b;
    }

    /// <summary>
    /// Enables the SpringPanel and UICenterOnChild of the original's scroll view and centres on the
    /// original. It requires original to be set, a parent scroll view carrying a SpringPanel, and a
    /// first child with UICenterOnChild. NextStep later turns the centring off again.
    /// </summary>
    public void ScrollToItem()
    {
        UIScrollView theOriginalsScrollView = original.GetComponentInParent<UIScrollView>();
        SpringPanel theOriginalSpringPanel = theOriginalsScrollView.GetComponent<SpringPanel>();
        theOriginalSpringPanel.enabled = true;
        UICenterOnChild child = theOriginalsScrollView.transform.GetChild(0).GetComponent<UICenterOnChild>();
        child.enabled = true;

        child.CenterOn(original.transform);
    }

    /// <summary>
    /// Shows the original and hides the clone. The parent grid, if any, is set to skip inactive
    /// children and is repositioned immediately.
    /// </summary>
    public void EnableOriginal()
    {
        tapInstruction.gameObject.SetActive(false);

        if (clone != null)
        {
            clone.SetActive(false);
        }

        if (original != null)
        {
            original.SetActive(true);
            if (original.transform.parent != null)
            {
                UIGrid theOriginalsGrid = original.transform.parent.GetComponent<UIGrid>();
                if (theOriginalsGrid != null)
                {
                    theOriginalsGrid.hideInactive = true;
                    theOriginalsGrid.Reposition();
                }
            }
        }
    }

    /// <summary>
    /// The reverse of EnableOriginal, and it requires both clone and original to be set. The grid
    /// keeps counting the now hidden original, and repositionNow asks for a layout pass instead of
    /// repositioning immediately.
    /// </summary>
    public void EnableClone()
    {
        if (button != null)
        {
            tapInstruction.gameObject.SetActive(true);
        }
        clone.SetActive(true);
        original.SetActive(false);

        if (original.transform.parent != null)
        {
            UIGrid theOriginalsGrid = original.transform.parent.GetComponent<UIGrid>();
            if (theOriginalsGrid != null)
            {
                theOriginalsGrid.hideInactive = false;
                theOriginalsGrid.repositionNow = true;
            }
        }
    }

    private void scrollToItemDone()
    {
    }

    #endregion


    #region Rocket Related

    /// <summary>
    /// Ends the whole current tutorial, skipping any remaining steps, once the Upgrade_Rocket
    /// setting is nonzero. Before that it does nothing, so repeated calls are harmless.
    /// </summary>
    public void checkUpgradeTutorialCanContinue()
    {
        int upgrade;
        SingletonMonoBehaviour<User>.Instance.GetSetting("Upgrade_Rocket", out upgrade);
        if (upgrade != 0)
        {
            if (clone != null)
            {
                EnableOriginal();
                Destroy(clone);
                original = null;
            }
            blackoutPrefab.SetActive(false);
            tapInstruction.gameObject.SetActive(false);
            MoveToNextTutorialStep();
        }
    }
    #endregion

    #region Clothing Related

    /// <summary>
    /// Ends the current tutorial once either of the two named store items has been purchased.
    /// Unlike the rocket check, it leaves any clone and original as they are.
    /// </summary>
    public void checkClothingTutorialCanContinue()
    {
        EvneDor.Store.Core.StoreItem froks = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", "JalraniaCharacter_Skateboard00_Upgrade0");
        EvneDor.Store.Core.StoreItem hood = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Headgear", "RonCharacter_Normal_Headgear");
        if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(froks.ItemId) || SingletonMonoBehaviour<User>.Instance.CheckPurchase(hood.ItemId))
        {
            blackoutPrefab.SetActive(false);
            tapInstruction.gameObject.SetActive(false);
            MoveToNextTutorialStep();
        }
    }
    #endregion

    /// <summary>
    /// Advances to the next tutorial, not the next step. It logs completion with the step index
    /// reached and resets the step to 0. After the last tutorial it deactivates this screen, and
    /// the OnDisable that follows removes the panel subscriptions.
    /// </summary>
    private void MoveToNextTutorialStep()
    {
        LogMetrics("Tutorial Complete", currentTutorial, currentStep);
        currentTutorial += 1;
        currentStep = 0;

        if (currentTutorial >= Tutorials.Length)
        {
            // We've finished all the tutorials
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Inspector data for one step. stepActivated is runtime state, hidden from the inspector, set
    /// by CheckActivePage and cleared only by ResetTutorial.
    /// </summary>
    [System.Serializable]
    public class TutorialStep : ISerializationCallbackReceiver
    {
        public enum ETapLocation
        {
            Above,
            Below,
            Right,
            Left,
            Center,
        }

        public UIPanel panel;
        /// <summary>
        /// These references start empty, so a step without them resolves to null rather than
        /// failing on a null reference.
        /// </summary>
        public TutorialUIRef highlightedObjectRef = new TutorialUIRef();
        public TutorialUIRef buttonRef = new TutorialUIRef();
        public TutorialUIRef priceLabelRef = new TutorialUIRef();

        public EventDelegate stepStartCallback;
        public EventDelegate tutorialStepManualOverrideCallback;
        public EventDelegate stepCompleteCallback;

        [Tooltip("While this step is active, all store items are free")]
        public bool purchasesAreFree;
        [Tooltip("This step is immediately skipped")]
        public bool instantSkip;
        [UILocalisation]
        public string buttonText;
        [HideInInspector]
        public bool stepActivated;
        public bool ignorePause;
        public ETapLocation tapLocation;
        public GameObject panelToDisplay;

        public void OnAfterDeserialize()
        {
        }

        public void OnBeforeSerialize()
        {

        }
    }
    /// <summary>
    /// A sequence of steps, plus an optional tutorialIsValid callback that CheckActivePage runs
    /// once before the tutorial's first matching step.
    /// </summary>
    [System.Serializable]
    public class Tutorial
    {
        public EventDelegate tutorialIsValid;
        public TutorialStep[] Steps;
    }

    /// <summary>
    /// Unity's Invoke finds SetupTutorialUI by name and runs it after 0.7 seconds, so this can
    /// serve as a stepStartCallback that delays the highlight.
    /// </summary>
    public void WaitASecondBeforeShow()
    {
        Invoke("SetupTutorialUI", 0.7f);
    }
}
