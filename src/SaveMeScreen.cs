/*
 * Runs the timed "save me" screen shown when a run ends, offering a revive paid with gems, a
 * rewarded video or a store purchase of the "saveMe" item. ShowMenu logs video availability and
 * hides the buttons, and ShowMenu_InvokeNextFrame fills the side tiles, shows the purchase button,
 * picks the character framing and starts the countdown. Update drains m_saveMeTimer and runs the
 * end-game flow when it reaches zero. Each revive path pauses the countdown and then either calls
 * ResumeGame or restarts the countdown. SaveMeCount and the watched-video flag persist across
 * showings until Reset.
 */
using UnityEngine;
using EvneDor.Store.Core;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using P31RestKit.Requests;
using EvneDor.Core;
using EvneDor.Core.Requests;
using P31RestKit.Transport;
using BrivaRo.Adverts;

public class SaveMeScreen : UISingletonScreen<SaveMeScreen>
{
    [SerializeField]
    private float m_SaveMeDuration = 4f;
    [SerializeField, Header("-= General =-")] private GameObject m_GemsContainer = null;
    [SerializeField] private float m_SkipIncrement = 0f;

    [SerializeField]
    private ClippedProgressBar[] m_ProgressBars = null;

    [SerializeField, Header("-= Bottom Tiles =-")]
    private UIGrid m_BottomGrid = null;

    [SerializeField] private GameObject m_GemsButton = null;
    [SerializeField] private GameObject m_WatchVideoButton = null;
    [SerializeField] private GameObject m_ChinaButton = null;
    [SerializeField] private UILabel m_ChinaLabel = null;

    [SerializeField, Header("-= Side Tiles =-")]
    private UIGrid m_SideGrid = null;
    [SerializeField] private SaveMeTile m_TopTile = null;
    [SerializeField] private SaveMeTile m_BottomTile = null;

	[SerializeField, Header("-= Character Rendering =-")]
    private CharacterManager.WindowDisplayData m_DisplayData = null;
	[SerializeField]
    private CharacterManager.WindowDisplayData m_DisplayDataCenter = null;
	private CharacterManager.WindowDisplayData m_DisplayDataChosen = null;

	private bool m_loggedAvailabilityMetric = false;

    private float m_saveMeTimer = 4f;
    /// <summary>
    /// Set once a video revive has been attempted, even if the advert was not finished; only Reset
    /// clears it.
    /// </summary>
    private ObscuredBool m_WatchedSaveMeVideo = false;
    /// <summary>
    /// Gem price of the next revive; it doubles after each gem or purchase revive (2, 4, 8) and is
    /// restored to 2 by Reset.
    /// </summary>
    private int SaveMeCount = 2;
    /// <summary>
    /// Gates the countdown in Update; every revive path clears it so the screen cannot time out
    /// while that path is in progress.
    /// </summary>
    private bool m_saveMeActive = false;

    private Transform m_WatchVideoButtonParent = null;

	private StoreItem m_SaveMeStoreItem = null;

    /// <summary>
    /// Unsubscribes in case the object is destroyed while a purchase is still pending.
    /// </summary>
    private void OnDestroy()
    {
        StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;
    }

    protected override string m_ScreenName
    {
        get { return "SaveMeInternal"; }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();

        MusicBehaviour.Instance.PauseMusic(true);

        bool videoAvailable = MiderelAdverts.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.SAVE_ME);

        // log that we saw the save me video button ..
        if ((!m_WatchedSaveMeVideo) && (!m_loggedAvailabilityMetric))
        {
            m_loggedAvailabilityMetric = true;
            MetricsManager.LogEventWithParameters("SaveMe_VideoAvailable", new Dictionary<string, string>() { { "Available", videoAvailable.ToString() } });
        }

        m_GemsButton.SetActive(false);
        m_WatchVideoButton.SetActive(false);
        m_ChinaButton.SetActive(false);
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        bool videoAvailable = MiderelAdverts.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.SAVE_ME);

        m_GemsContainer.SetActive(false);

        // The purchase button only appears when the store has this item, and
        // SaveMeWithChinaPurchase buys it.
        m_SaveMeStoreItem = StoreManager.Instance.FindItemName("saveMe");
        if (m_SaveMeStoreItem != null)
        {
            m_ChinaButton.SetActive(true);
            // Cleared first so an old price is not shown while the asynchronous price lookup is
            // pending.
            m_ChinaLabel.text = string.Empty;
            InAppPurchaseManager.Instance.GetCostOfItem(m_SaveMeStoreItem.Costs[0] as InAppPurchaseCost, delegate(string lCost)
            {
                m_ChinaLabel.text = lCost;
            });
        }

        m_BottomGrid.Reposition();
        m_BottomGrid.repositionNow = true;

        m_saveMeActive = true;

        // Two slots are filled from candidates in priority order. Each candidate that succeeds
        // takes the front slot and removes it, so later candidates only get the slots that remain.
        // For example, if next-rank succeeds and high-score succeeds, both slots are used and the
        // later checks are skipped.
        List <SaveMeTile> lTiles = new List<SaveMeTile>()
        {
            m_TopTile,
            m_BottomTile
        };

        // Compared afterwards to detect that no tile was filled.
        int lCountStart = lTiles.Count;
        for (int i = 0; i < lTiles.Count; ++i)
        {
            lTiles[i].gameObject.SetActive(false);
        }

        // These are tehe tiles we're looking at ..
        if (lTiles.Count > 0 && SetTileAsFriendChase(lTiles[0]))
        {
            lTiles[0].gameObject.SetActive(true);
            lTiles.RemoveAt(0);
        }

        if (lTiles.Count > 0 && SetTileAsNextRank(lTiles[0]))
        {
            lTiles[0].gameObject.SetActive(true);
            lTiles.RemoveAt(0);
        }

        if (lTiles.Count > 0 && SetTileAsHighScore(lTiles[0]))
        {
            lTiles[0].gameObject.SetActive(true);
            lTiles.RemoveAt(0);
        }

        if (lTiles.Count > 0 && SetTileAsLogin(lTiles[0]))
        {
            lTiles[0].gameObject.SetActive(true);
            lTiles.RemoveAt(0);
        }

        if (lTiles.Count > 0 && SetTileAsGoOnline(lTiles[0]))
        {
            lTiles[0].gameObject.SetActive(true);
            lTiles.RemoveAt(0);
        }

        // pick the one we're using then
        if (lTiles.Count == lCountStart)
        {
            Debug.Log("Failed to populate save-me tiles");
            m_DisplayDataChosen = m_DisplayDataCenter;
        }
        else
			m_DisplayDataChosen = m_DisplayData;

        m_SideGrid.Reposition();

			// Needs m_DisplayDataChosen, which is set just above.
			DisplayCharacter(true);
    }

    private bool SetTileAsFriendChase(SaveMeTile lTile)
    {
        // Removing the "Chase a friend score" tile for demo reasons (no friends)
        return false;
    }

    private bool SetTileAsNextRank(SaveMeTile lTile)
    {
        bool lUsernameSet = false;
        lUsernameSet = !string.IsNullOrEmpty(UISingletonScreen<UsernameEntryPage>.Instance.Username);
        if (lUsernameSet && GameController.Instance.HasInternet)
        {
            // A result of zero or below means no rank gap to show, so the tile is not used.
            int scoreTillNextRank = LeaderboardHelper.GetScoreToNextRank((int)UI.Instance.m_Score);
            if (scoreTillNextRank > 0)
            {
                lTile.InitWithSprite(string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.VariableAway),scoreTillNextRank), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.FromNextRank), "GPG_leaderboards");
                return true;
            }
        }

        return false;
    }

    private bool SetTileAsHighScore(SaveMeTile lTile)
    {
        // For example, a best score of 1000 and a current score of 700 give a tile reading 300
        // away; equal or higher scores give no tile.
        int scoreTillBest = User.Instance.BestScore - (int)UI.Instance.m_Score;
        if (scoreTillBest > 0)
        {
            lTile.InitWithSprite(string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.VariableAway),scoreTillBest), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.FromYourHighscore), "GPG_achievements");
            return true;
        }

        return false;
    }

    private bool SetTileAsLogin(SaveMeTile lTile)
    {
        return false;
    }

    private bool SetTileAsGoOnline(SaveMeTile lTile)
    {
        return false;
    }

    public override void HideMenu()
    {
        // The purchase handlers are removed here so a store or back-button event arriving after
        // the screen closes does not resume the game or restart the countdown.
        DisplayCharacter(false);

        UI.Instance.OnWaitBackButtonPressed -= _CancelButtonCallback;
        StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;
        StoreManager.Instance.PurchaseFailed -= _OnPurchaseFailed;

        base.HideMenu();

        // Refills the countdown for the next showing; the resume paths also rely on this.
        ResetTime();
    }

    public void Reset()
    {
        Debug.Log("[UI] Resetting the SaveMe count to 2, and re-enabling video save me.");
        m_WatchedSaveMeVideo = false;
        m_loggedAvailabilityMetric = false;
        SaveMeCount = 2;
        LeaderboardHelper.RequestServerRanksList();
    }

    public void Update()
    {
        if (m_saveMeActive == true)
        {
            // Unscaled time keeps the countdown running even when Time.timeScale is 0.
            m_saveMeTimer -= Time.unscaledDeltaTime;

            if (m_saveMeTimer <= 0f)
            {
                m_saveMeTimer = 0f;

                // HideMenu calls ResetTime, so the progress bar update below receives
                // timer/duration = 1 rather than 0.
                HideMenu();
                UiInstance.SetupEndGameFlow();

                m_saveMeActive = false;
            }

            // For example, with a duration of 4 and 1 second left, each bar is set to 0.25.
            UpdateProgressBars(m_saveMeTimer / m_SaveMeDuration);
        }
    }

    private void UpdateProgressBars(float lValue)
    {
        if (m_ProgressBars != null)
        {
            for (int i = 0; i < m_ProgressBars.Length; ++i)
            {
                var lProgressBar = m_ProgressBars[i];
                // Inactive bars are skipped.
                if (lProgressBar.gameObject.activeInHierarchy)
                {
                    lProgressBar.SetValue(lValue);
                }
            }
        }
    }

    public void ResetTime()
    {
        UpdateProgressBars(1f);
        m_saveMeTimer = m_SaveMeDuration;
    }

    public void SaveMeSkip()
    {
        // With the default increment of 0 this has no effect; the timer may go negative, and
        // Update then clamps it and ends the screen.
        m_saveMeTimer -= m_SkipIncrement;
    }

    public void SaveMeWithGems()
    {
        // Pauses the countdown before the check; on the failure branch it stays paused until
        // ResumeTimer is called.
        m_saveMeActive = false;

        // A non-negative result of the decrement is treated as having enough gems.
        if (User.Instance.DecrementSetting("Currency_Gems", SaveMeCount) >= 0)
        {
            Debug.Log("SaveMeWithGems");

            ResumeGame();
            // The cost is doubled after the metric logs the new value, so "SaveMeCount" in the
            // event is the next price.
            SaveMeCount += SaveMeCount;

            MetricsManager.LogEventWithParameters("SaveMe_Gems", new Dictionary<string, string>() {{"SaveMeCount", SaveMeCount.ToString()}});

            MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_triggerRevivals, 1);
        }
        else
        {
            SaveMeGemsPopup.Instance.ShowMenu(SaveMeCount);
        }
    }

    public void ResumeTimer()
    {
        m_saveMeActive = true;
    }

    public void SaveMeWithVideo()
    {
        // Only one video revive is allowed until Reset.
        if (!m_WatchedSaveMeVideo)
        {
			MiderelVideoRecorder.Instance.PauseRecording();
			// Hiding first resets the countdown; the menu is shown again by the callback if the
			// advert is not watched.
			HideMenu();
            CutsceneManager.Instance.PauseCutscene();
            m_saveMeActive = false;
            
            m_WatchedSaveMeVideo = true;
            
            UI.Instance.FadeScreen(true, Color.black, null);

            MiderelAdverts.Instance.DisplayAdvert(MiderelAdverts.AdSector.SAVE_ME, WatchVideoSaveMeCallback);
        }
    }

    public void SaveMeWithChinaPurchase()
    {
        // Removing each handler before adding it keeps repeated taps from subscribing the same
        // handler twice.
        StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;
        StoreManager.Instance.PurchaseComplete += _OnPurchaseSuccess;

        StoreManager.Instance.PurchaseFailed -= _OnPurchaseFailed;
        StoreManager.Instance.PurchaseFailed += _OnPurchaseFailed;

        UI.Instance.OnWaitBackButtonPressed -= _CancelButtonCallback;
        UI.Instance.OnWaitBackButtonPressed += _CancelButtonCallback;

        GameController.Instance.SkipPauseOnNextResume();
        // The countdown stays paused while the purchase is pending, until _OnPurchaseFailed or
        // _OnPurchaseSuccess runs.
        m_saveMeActive = false;
        StoreManager.Instance.Purchase(m_SaveMeStoreItem);
    }

    /// <summary>
    /// Shared by a store failure and the back button during the purchase wait. It restarts the
    /// countdown where it stopped and removes all three handlers.
    /// </summary>
    private void _OnPurchaseFailed()
    {
        Debug.Log("SaveMeScreen _OnPurcahseFailed called.");

        m_saveMeActive = true;

        StoreManager.Instance.PurchaseFailed -= _OnPurchaseFailed;
        StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;

        UI.Instance.OnWaitBackButtonPressed -= _CancelButtonCallback;
    }

    private void _OnPurchaseSuccess(object lSender, StoreItem lStoreItem)
    {
        // Completions for other store items are ignored, and the handlers stay subscribed.
        if (lStoreItem == m_SaveMeStoreItem)
        {
            Debug.Log("SaveMeWithChinaPurchase");

            ResumeGame();
            SaveMeCount += SaveMeCount;
            m_saveMeActive = false;

            MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_triggerRevivals, 1);

            StoreManager.Instance.PurchaseFailed -= _OnPurchaseFailed;
            StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;

            UI.Instance.OnWaitBackButtonPressed -= _CancelButtonCallback;
        }
    }

    /// <summary>
    /// The screen fades back from black whatever the result. A video revive does not double
    /// SaveMeCount, unlike the gem and purchase paths.
    /// </summary>
    private void WatchVideoSaveMeCallback(AdvertDisplayResult lResult)
    {
        UI.Instance.FadeScreen(false, Color.black, null);

        if (lResult == AdvertDisplayResult.Watched)
        {
            MetricsManager.LogEventWithParameters("SaveMe_Video", new Dictionary<string, string>() { { "SaveMeCount", SaveMeCount.ToString() } });

            MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_triggerRevivals, 1);

            ResumeGame();
        }
        else
        {
            CutsceneManager.Instance.ResumeCutscene();

            // The screen is shown again with a refilled countdown.
            UISingletonScreen<SaveMeScreen>.Instance.ShowMenu();
            m_saveMeActive = true;
        }
    }    

    private void _CancelButtonCallback()
    {
        _OnPurchaseFailed();
    }

    /// <summary>
    /// The run is restored before the menu closes. Hiding the menu also resets the timer for the
    /// next time the screen is shown.
    /// </summary>
    private void ResumeGame()
    {
        CutsceneManager.Instance.StopCutscene();
        MiderelController.Instance.SaveMeResumeGame();
        MiderelController.Instance.StartMiderelRecovery();
        MiderelVideoRecorder.Instance.ResumeOrRestartRecording();
        GameController.Instance.SaveMeResume();
        MusicBehaviour.Instance.PauseMusic(false);

        HideMenu();

        DisplayPanel("FlashDeath", true);
        DisplayPanel("Resume", true);
    }

    protected override void BackButton()
    {
        // The back button shortens the countdown by m_SkipIncrement instead of closing the screen.
        SaveMeSkip();
    }

	private void DisplayCharacter(bool lShow)
	{
        if (lShow)
        {
			CharacterManager.Instance.DisplayCharacterWindow(m_DisplayDataChosen);
            var miderelController = MiderelController.Instance;
            // The prefix is set before the animation so "EndRun" is played from the Outfits set.
            miderelController.AnimationPrefix = MiderelController.eAnimationPrefix.Outfits;
            miderelController.PlayAnimationInstant("EndRun");            
		}
        else
        {
            CharacterManager.Instance.StopDisplayCharacterWindow();
		}
	}
}
