/*
 * Builds a settings list with one panel per entry in AllSettings, each shown as either a toggle or
 * a plain button, and keeps those panels up to date. ShowMenu clears the one-shot flags. The
 * panels are built a frame later, and HideMenu destroys them. Click handlers, the Facebook logout
 * and the achievement sign-in set m_UpdatePanelPending, and Update then refreshes the existing
 * panels in place while the screen is active. The remaining public methods are the onClick targets
 * for the individual settings: Facebook, sound and music, purchase restore, tutorial reset,
 * achievement sign-in and username changes. Update also polls the iOS restore status while
 * m_RestoringiOSTransactions is set.
 */
using System.Collections.Generic;
using Standalone;
using EvneDor;
using EvneDor.SelnoRel;
using LitJson;
using UnityEngine;
using AchievmentManager;
using Facebook;

public class SettingsScreen : UISingletonScreen<SettingsScreen>
{
  public GameObject m_settingPrefab;
  public UITable m_table;
  public Color m_enabledColour;
  public Color m_disabledColour;
  public Color m_toggleColour;
  private UILabel m_facebookSetting;

  [System.Serializable]
  public class SettingInfo
  {
    public string iconName;
    public bool iconIsSnug = false;
    [UILocalisation]
    public string settingName;
    [UILocalisation]
    public string buttonNameEnabled;
    [UILocalisation]
    public string buttonNameDisabled;
    public bool oneShot = false;
    public EventDelegate onClick;
    public PropertyReference currentValue;
    public bool availableInPause = false;
    public bool m_ChinaBuild;
    public bool m_ChinaOnly = false;

    /// <summary>
    /// Cleared on every ShowMenu. While it is true, the button is disabled, drawn at half alpha and
    /// marked with a tick.
    /// </summary>
    [HideInInspector] public bool oneShotActivated = false;
  }

  public SettingInfo[] AllSettings;
  [SerializeField]
  UILabel m_VersionLabel;
  
  List<UIPanel> restorePanels = null;
  /// <summary>
  /// Set by SettingChanged, by a successful Facebook logout and by FFAchievementManagerCallback.
  /// Update reads it and calls UpdateSettingsPanels(false), which refreshes the panels without
  /// rebuilding them.
  /// </summary>
  bool m_UpdatePanelPending = false;
  /// <summary>
  /// Polled in Update, which clears it once the iOS restore reports either completion or failure.
  /// </summary>
  public bool m_RestoringiOSTransactions = false;

  protected override string m_ScreenName
  {
    get { return "Settings"; }
  }

  public override void ShowMenu()
  {

    // The flags are reset before base.ShowMenu, so buttons that were used last time are enabled
    // and untinted again when the screen reopens.
    for(var i = 0; i < AllSettings.Length; i++)
    {
      var setting = AllSettings[i];
      setting.oneShotActivated = false;
    }
    
    base.ShowMenu();
  }

  public override void ShowMenu_InvokeNextFrame()
  {
    base.ShowMenu_InvokeNextFrame();
    //-this was showing off the screen so it's moved into InvokeNextFrame
    UpdateSettingsPanels(true);
    this.m_table.Reposition();

    // ResetScroll is looked up by its name one frame after the table repositions, so renaming that
    // method breaks this call.
    this.InvokeFrameFF("ResetScroll", 1);
  }

  public void ResetScroll()
  {
    this.m_table.GetComponent<FFGrid>().ResetPosition();
  }

  public override void HideMenu()
  {
    base.HideMenu();

    // After this runs the table has no children, so the next UpdateSettingsPanels sees a count
    // mismatch and rebuilds from scratch.
    Generic.DestroyChildren(m_table.gameObject);
  }

  /// <summary>
  /// Without a rebuild, the i-th table child is assumed to belong to AllSettings[i], so the child
  /// order must match the array order. A rebuild is forced whenever the counts differ. For example,
  /// after HideMenu there are 0 children against 6 settings, so 6 new panels are created.
  /// </summary>
  public void UpdateSettingsPanels(bool rebuild)
  {
    if (m_table.transform.childCount != AllSettings.Length)
    {
      rebuild = true;
    }

    if (rebuild)
    {
      Generic.DestroyChildren(m_table.gameObject);
    }

    for(var i = 0; i < AllSettings.Length; i++)
    {
      var setting = AllSettings[i];

      GameObject settingsObject;

      if (rebuild)
      {
        settingsObject = Instantiate(m_settingPrefab) as GameObject;
        Generic.ObjectAttach(settingsObject.transform, m_table.transform);
      }
      else
      {
        settingsObject = m_table.transform.GetChild(i).gameObject;
      }

      // The checks below can only clear this flag. A row is shown only if it is on the main menu
      // or marked availableInPause, has m_ChinaBuild set, and is not the edit-username row while
      // no username exists.
      bool showOption = true;

      // If we are not on the main menu, hide the settings that don't need to be displayed.
      if (
        SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.MainMenu 
        && setting.availableInPause == false
      )
      {
        showOption = false;
      }

      // If we are on a China only build, hide the settings that don't need to be displayed.
      if (setting.m_ChinaBuild == false)
      {
        showOption = false;
      }

      //If we haven't been given a username, hide edit username button
      if(
          setting.settingName.Equals(LocalisationEnum.EditUsername.ToString()) 
          && string.IsNullOrEmpty(UISingletonScreen<UsernameEntryPage>.Instance.Username)
        )
      {
        showOption = false;
      }

      //Override icons/descriptions for game center/google play
      if(
        setting.iconName == "##GAMECENTER##"
        || setting.iconName == "ButtonIcon_GooglePlayBadge"
        || setting.iconName == "ButtonIcon_GameCenter"
      )
      {
        // This writes into the shared SettingInfo inside AllSettings, so the change persists.
        // Later passes still match through the badge name. settingName becomes "LogOut" or
        // "Login", and that value is then used as the localisation key.
        setting.iconName = "ButtonIcon_GooglePlayBadge";
        if(SingletonMonoBehaviour<FFAchievementManager>.Instance.LoggedIn)
        {
          setting.settingName = "LogOut";
        }
        else
        {
          setting.settingName = "Login";
        }
      }

      // Hidden rows are deactivated rather than skipped, so the child count stays equal to
      // AllSettings.Length and the index mapping used by in-place refreshes still holds.
      settingsObject.SetActive(showOption);

      SettingsPanel panel = settingsObject.GetComponent<SettingsPanel>();

      panel.name.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(setting.settingName);
      SingletonMonoBehaviour<UI>.Instance.SetSprite(panel.icon, setting.iconName);
      SingletonMonoBehaviour<UI>.Instance.SetSprite(panel.iconSnug, setting.iconName); //For large sprites, we need to use a special spritetype to make it fill the circle, rather than scale to it

      panel.icon.gameObject.SetActive(!setting.iconIsSnug);
      panel.iconSnug.gameObject.SetActive(setting.iconIsSnug);

      //Set up callback to force settings refresh
      EventDelegate settingChanged = new EventDelegate(this, "SettingChanged");
      // The EventDelegate finds SettingChanged by name, and the first parameter is bound to this
      // row's SettingInfo.
      settingChanged.parameters[0].value = setting;

      // Panels are reused on in-place refreshes, so without these clears every refresh would add
      // another copy of each handler.
      panel.toggle.onClick.Clear();
      panel.button.onClick.Clear();

      //Set up buttons
      //If this is a toggle setting, it must have different names for off/on states
      if (setting.buttonNameDisabled != setting.buttonNameEnabled)
      {
        if (setting.currentValue == null)
        {
          Debug.LogError("Setting doesn't have currentValue setup to get and set it's current state. Setting:" + setting.settingName);
        }
        
        panel.button.gameObject.SetActive(false);
        panel.toggle.gameObject.SetActive(true);
        // The setting's own handler is added before settingChanged, so the value has already
        // changed when the refresh is flagged for the next Update.
        panel.toggle.onClick.Add(setting.onClick);
        panel.toggle.onClick.Add(settingChanged);
      }//Otherwise it's a normal button
      else
      {
        panel.button.gameObject.SetActive(true);
        panel.toggle.gameObject.SetActive(false);
        panel.button.onClick.Add(setting.onClick);
        panel.button.onClick.Add(settingChanged);
        panel.button.enabled = !setting.oneShotActivated; //Disable button after use
      }

      panel.buttonAlpha.alpha = setting.oneShotActivated ? 0.5f : 1f; //Gray out after use
      panel.tick.gameObject.SetActive(setting.oneShotActivated); //Add checkmark after use

      //Set setting button states for on/off
      if (setting.currentValue.isValid && (bool)setting.currentValue.Get())
      {
        //On Colours
        Color panelColour = m_enabledColour;
        // This branch runs only when currentValue is valid and its value, cast to bool, is true.
        // Every other case, including an invalid reference, takes the off branch.
        panel.buttonBG.color = panelColour;     //Colour for button state
        panel.mainBG.color = panelColour;       //Colour for darker text BG

        panel.buttonText.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(setting.buttonNameEnabled);

        panel.toggleRootOn.gameObject.SetActive(true);
        panel.toggleRootOff.gameObject.SetActive(false);
      }
      else
      {
        //Off colours
        Color panelColour = m_disabledColour;
        panel.buttonBG.color = panelColour;     //Colour for button state
        panel.mainBG.color = panelColour;       //Colour for darker text BG

        //Set special text for username button
        if(setting.settingName.Equals(LocalisationEnum.EditUsername.ToString()))
        {
          if(UISingletonScreen<UsernameEntryPage>.Instance.HasRenamedBefore)
          {
            EvneDor.Store.Core.StoreItem renameCost = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Misc", "UsernameChange");
            if(renameCost != null)
            {
              // The price comes from the item's first cost, which is cast to a gem package. For
              // example, a cost of 50 shows as "50" followed by the plural form of the gem word.
              // If the store item is not found, the button text keeps whatever it showed before.
              int gemCost = (renameCost.Costs[0] as EvneDor.MiderelTrollRace2.StoreItems.GemPackage).Gems;
              panel.buttonText.text = gemCost + " " + SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(LocalisationEnum.Gem, gemCost);
            }
          }
          else
          {
            panel.buttonText.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(setting.buttonNameDisabled);
          }
        }
        else
        {
          panel.buttonText.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(setting.buttonNameDisabled);
        }

        panel.toggleRootOn.gameObject.SetActive(false);
        panel.toggleRootOff.gameObject.SetActive(true);
      }

      // One-shot rows and rows without a valid currentValue replace the colours chosen above. The
      // main background always uses the enabled colour and the button uses the toggle colour,
      // whatever the state.
      if (setting.oneShot || !setting.currentValue.isValid)
      {
        //Colours
        Color panelColour = m_enabledColour;
        panel.mainBG.color = panelColour;        //Colour for darker text BG

        //Colours
        panelColour = m_toggleColour;
        panel.buttonBG.color = panelColour;     //Colour for button state
      }
    }

    if (m_VersionLabel != null)
    {
      // The version label is hidden on every pass, both after rebuilds and after in-place
      // refreshes.
      m_VersionLabel.gameObject.SetActive(false);
    }
  }

  void SettingChanged(SettingInfo setting)
  {
    // Only the flag is set here. The panel refresh runs in Update, after all click handlers on the
    // panel have finished.
    m_UpdatePanelPending = true;
  }

  public bool SignedInToFacebook
  {
    get
    {
      // True only when the connectivity monitor reports online and the Facebook manager reports a
      // login.
      return
        ConnectivityMonitor.Primary.CurrentlyOnline
        && FacebookLoginManager.Singleton.IsLoggedIn();
    }
  }

  public void SettingsFacebookCallback()
  {
    // Logged out: starts a sign-in, and refreshes the panels directly if the request comes back
    // without an error. Logged in: disconnects, and on success flags a refresh, shows a
    // confirmation and tells ChallengeManager. On failure it shows an error message.
    if (!FacebookLoginManager.Singleton.IsLoggedIn())
    {
      //Sign in
      MetricsManager.LogEvent("Settings_Facebook_Login", false, true);

      UiInstance.MainMenuFacebookCallback((EvneDor.Facebook.SignIn.ConnectFacebook lConnectFacebookRequest) =>
      {
        if (lConnectFacebookRequest.selnorelError == null)
        {
          UpdateSettingsPanels(false);

          MetricsManager.LogEvent("Settings_Facebook_LoggedIn", false, true);
        }
      });
    }
    else
    {
      //Sign out
      MetricsManager.LogEvent("Settings_Facebook_Logout", false, true);
      FacebookLoginManager.Singleton.DisconnectFacebook(SingletonMonoBehaviour<GameController>.Instance.selnoRelter, delegate(bool success)
      {
        if (success)
        {
          MetricsManager.LogEvent("Settings_Facebook_LoggedOut", false, true);
          m_UpdatePanelPending = true;
          UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Facebook.ToString()),
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.LoggedOut.ToString())
            );

          SingletonMonoBehaviour<ChallengeManager>.Instance.RespondToFacebookLogout();
        }
        else
        {
          UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString())
            );
        }
      }
      );
    }
  }

  public void SettingsSoundCallback()
  {
    // Inverts the stored flag. A toggle row bound to this value through currentValue shows the new
    // state once the refresh flagged by SettingChanged runs.
    SingletonMonoBehaviour<AudioController>.Instance.sfxEnabled = !SingletonMonoBehaviour<AudioController>.Instance.sfxEnabled;
  }

  public void SettingsMusicCallback()
  {
    SingletonMonoBehaviour<AudioController>.Instance.musicEnabled = !SingletonMonoBehaviour<AudioController>.Instance.musicEnabled;
  }

  public void SettingsRestoreCallback()
  {
    //Display wait panel with cancel button
    SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(true);
    // Both subscriptions are paired. Whichever comes first, the restore result or the cancel
    // button, removes both handlers and hides the wait panel. After a cancel, a late restore
    // result is therefore not shown, and repeated taps do not stack handlers.
    SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += p_CancelButtonCallback;

    //Restore purchases
    Unibiller.onTransactionsRestored += p_RestorePurchaseCallback;
    Unibiller.restoreTransactions();
  }

  void p_RestorePurchaseCallback(bool lResult)
  {
    Unibiller.onTransactionsRestored -= p_RestorePurchaseCallback;
    SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
    SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= p_CancelButtonCallback;

    // The result only chooses between the success and failure messages. Both messages use the same
    // title.
    if( lResult )
    {
      UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()),
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Restore_Successful.ToString())
      );
    }
    else
    {
      UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()),
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Restore_Failed.ToString())
      );
    }
  }

  void p_CancelButtonCallback()
  {
    // Unsubscribing from the restore event means that a result arriving after the cancel shows no
    // message.
    Unibiller.onTransactionsRestored -= p_RestorePurchaseCallback;
    SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
    SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= p_CancelButtonCallback;
  }

  void Update()
  {
    // While the screen is inactive, a pending refresh and the iOS restore polling both wait until
    // it is active again.
    if (!IsScreenActive)
    {
      return;
    }

    if(m_UpdatePanelPending)
    {
      UpdateSettingsPanels(false);
    }

    if( m_RestoringiOSTransactions )
    {
      // Checked every frame. Completion and failure each clear the polling flag, show a message
      // and hide the "Wait" panel.
      if( FFInAppPurchaseIOS.HasRestorePurchasesCompleted() )
      {
        m_RestoringiOSTransactions = false;
        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
          SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()),
          SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Finished.ToString())
          );

        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", false);
      }
      else if( FFInAppPurchaseIOS.HasRestorePurchasesFailed() )
      {
        m_RestoringiOSTransactions = false;
        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
          SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error.ToString()),
          SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NeedConnection.ToString())
          );

        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", false);
      }
    }
  }

  public void SettingsCreditsCallback()
  {
  }

  public void SettingsSuggestionCallback()
  {
   
  }

  public void SettingsTutorialCallback()
  {
    // Runs only once the tutorial is complete. If it is not, tapping does nothing.
    if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
    {
      SingletonMonoBehaviour<User>.Instance.SetSetting("Tutorial_Tilt", 0);
      SingletonMonoBehaviour<GameController>.Instance.ResetTutorial();

      UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TutorialTitle.ToString()),
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TutorialReset.ToString())
        );

      UiInstance.FrontendCharacterUpdate(); //Fire the character update to force it to play the drum swipe pose
    }
  }

  public void SettingsStatsCallback()
  {
    // Signs in when logged out and signs out otherwise. Only the sign-in path passes a callback
    // that flags a panel refresh.
    if(!SingletonMonoBehaviour<FFAchievementManager>.Instance.LoggedIn)
    {
      SingletonMonoBehaviour<FFAchievementManager>.Instance.SignIn(FFAchievementManagerCallback);
    }
    else
    {
      SingletonMonoBehaviour<FFAchievementManager>.Instance.SignOut();
    }
  }

  public void FFAchievementManagerCallback(bool Result)
  {
    Debug.Log("FFAchievementManagerCallback = " + Result.ToString());
    // Runs on both success and failure, so the row relabels itself to "Login" or "LogOut" from the
    // current LoggedIn state.
    m_UpdatePanelPending = true;
  }

  public void SettingsLanguageCallback()
  {
    UISingletonScreen<UIScreen>.Instance.ShowMenu();
  }

  public void SettingsDebugCallback()
  {
    MoonBug.Show();
  }

  public void ButtonOpenRedeemCode()
  {
    UISingletonScreen<RedeemCodePanel>.Instance.ShowMenu();
  }

  public void ResetUserName()
  {
    //Make sure we're online and connected so we can see the cost of the change
    if( SingletonMonoBehaviour<GameController>.Instance.HasInternet && Application.internetReachability != NetworkReachability.NotReachable )
    {
      if (!UISingletonScreen<UsernameEntryPage>.Instance.HasRenamedBefore)
      {
        // The first rename is free and is passed no cost.
        _TriggerRename(null);
        return;
      }
      else
      {
        EvneDor.Store.Core.StoreItem renameCost = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Misc", "UsernameChange");
        if (renameCost != null)
        {
          int gemCost = (renameCost.Costs[0] as EvneDor.MiderelTrollRace2.StoreItems.GemPackage).Gems;

          int userGems = 0;
          SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Gems", out userGems);

          // For example, with a cost of 50, a balance of 60 opens the rename with the cost
          // attached. A balance of 30 goes straight to Purchase instead.
          if (userGems >= gemCost)
          {
            _TriggerRename( renameCost ); //Game has free renames disabled
          }
          else  //The store item will show the 'You need more gems' message
          {
              SingletonMonoBehaviour<StoreManager>.Instance.Purchase(renameCost, null);
          }
          return;
        }
      }
    }

    UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
      SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title),
      SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity)
      );
  }

  void _TriggerRename(EvneDor.Store.Core.StoreItem lCost = null)
  {
    // Gems are spent only after a successful rename, and only after HasRenamedBefore is set.
    // Cancelling the entry page therefore costs nothing, and it leaves later renames on the paid
    // path only once one rename has succeeded.
    UISingletonScreen<UsernameEntryPage>.Instance.SetConfirmSoundType(lCost == null ? UsernameEntryPage.SoundType.default_button : UsernameEntryPage.SoundType.back_button);
    UISingletonScreen<UsernameEntryPage>.Instance.ShowMenu((bool lSuccess) =>
    {
      if( lSuccess ) //We got a valid username, let the user know
      {
        UISingletonScreen<UsernameEntryPage>.Instance.HasRenamedBefore = true;
        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
          SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Username),
          SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.UsernameChangeSucess)
          );

        if( lCost != null )
        {
          SingletonMonoBehaviour<StoreManager>.Instance.Purchase(lCost, null); //Spend the gems to pay for the rename
        }
      }
    });
  }
}
