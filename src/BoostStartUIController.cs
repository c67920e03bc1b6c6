/*
 * Drives the boost panel shown at the start of an endless run. It is a three-state machine
 * (Inactive, Active, Boosting): game-state changes set the state, and each frame it checks whether
 * the BoostStart pickup is enabled. Entering Active loads boost and score-boost counts from user
 * settings and opens a five-second window to spend them. A boost is paid for either from inventory
 * or by watching an advert, and both routes end in TriggerBoost, which fires the pickup through
 * PickupManager and moves to Boosting. Update shows or hides the boost, score-boost, video-button
 * and gauge objects, asks the table layout to reposition when visibility changes, and hides all
 * panels while time is stopped.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using BrivaRo.Adverts;
using System;
using UnityEngine;

public class BoostStartUIController : SingletonMonoBehaviour<BoostStartUIController>
{
	public enum PanelState : int
	{
		Inactive = 0,
		Active = 1,
		Boosting = 2,
	}

	/// <summary>
	/// While Boosting, the panel stays offered only while the active BoostStart handler has more
	/// than this many seconds left.
	/// </summary>
	[SerializeField] private float repeatMinTimeLeft = 2f;
	public UITable m_tableLayout;
	private GameObject m_StartBoostPanel;
	private GameObject m_StartBoostPanelGauge;
	private GameObject m_ScoreBoost;
	private GameObject m_WatchVideoButton;
	private GameObject m_LabelBoostStarts;

	private PanelState panelState;
	private float m_SelectabilityCountdown;     //! The time that the boost can be active before despawning.
	private int m_BoostsUsedThisRun;
	private int m_ScoreBoostsUsedThisRun;
	/// <summary>
	/// Copied from the "Boost_BoostStart" and "Boost_ScoreBoost" settings when the panel goes
	/// Active; the boost count is decremented here and in the stored setting together.
	/// </summary>
	private ObscuredInt m_BoostInventory = 0;
	private ObscuredInt m_ScoreBoostInventory = 0;
	private ObscuredBool m_WatchedVideoThisRun;
	[SerializeField] private GameObject[] m_BoostStartGuages;   // Index 0 is 10, index 1 is 50, index 2 is 100.
	/// <summary>
	/// Set by the advert callback; Update resumes the game on the following frame if time is still
	/// stopped, then clears the flag.
	/// </summary>
	private bool m_UnpauseNextFrame;


	void Start()
	{
		// Panel objects are found by name once and cached for SetState and Update.
		m_StartBoostPanel = Transform_FindInChildren.FindInChildren( this.transform, "BoostStart" ).gameObject;
		m_StartBoostPanelGauge = UI.Instance.GetPanel( "BoostStartGauge" ).gameObject;
		m_ScoreBoost = Transform_FindInChildren.FindInChildren( this.transform, "ScoreBoost" ).gameObject;
		m_WatchVideoButton = Transform_FindInChildren.FindInChildren( m_StartBoostPanel.transform, "WatchVideo" ).gameObject;
		m_LabelBoostStarts = Transform_FindInChildren.FindInChildren( m_StartBoostPanel.transform, "Label BoostStarts" ).gameObject;

		SetState( PanelState.Inactive );

		m_tableLayout.repositionNow = true;

		SingletonMonoBehaviour<GameController>.Instance.OnDidBeginState += OnGameStateChanged;
		// Passing the current state as both old and new applies the right panel state if the game
		// is already in Endless when this starts.
		OnGameStateChanged( SingletonMonoBehaviour<GameController>.Instance.state, SingletonMonoBehaviour<GameController>.Instance.state );
	}

    /// <summary>
    /// Only Active and Inactive have side effects; Boosting just records the state and leaves
    /// visibility to Update. Active resets the per-run counters and the five-second countdown and
    /// reloads inventory, while Inactive hides all three panels.
    /// </summary>
    public void SetState( PanelState pNewState )
    {
        switch( pNewState )
        {
			case PanelState.Active:
                m_SelectabilityCountdown = 5;
				m_BoostsUsedThisRun = 0;
				m_ScoreBoostsUsedThisRun = 0;
				m_WatchedVideoThisRun = false;

				int boostInventory;
				User.Instance.GetSetting( "Boost_BoostStart", out boostInventory );
				int scoreInventory;
				User.Instance.GetSetting( "Boost_ScoreBoost", out scoreInventory );
				m_BoostInventory = boostInventory;
				m_ScoreBoostInventory = scoreInventory;

				UI.Instance.m_BoostStarts = m_BoostInventory;
				UI.Instance.m_ScoreBoosts = m_ScoreBoostInventory;
				break;
			case PanelState.Inactive:
				m_StartBoostPanel.SetActive(false);
				m_StartBoostPanelGauge.SetActive(false);
				m_ScoreBoost.SetActive(false);

				m_tableLayout.repositionNow = true;
				break;
		}
		panelState = pNewState;
	}




	/// <summary>
	/// Counts the use and bumps the mission objective, refreshes the gauge for the new count, fires
	/// the BoostStart pickup, then switches to Boosting.
	/// </summary>
	private void TriggerBoost()
	{
		m_BoostsUsedThisRun++;
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_boostStart, 1);

		UpdateStartBoostPanelGauge();
		PickupManager.Instance.OnPickup( null, "Pickup_BoostStart", true );
		SetState( PanelState.Boosting );
	}
	private void UpdateStartBoostPanelGauge()
	{
		// Gauge slots 1 to 3 map to array indices 0 to 2. The slot equal to the use count is shown
		// with its scale tween restarted, slots above it are hidden, and slots below are left as
		// they were. For example, after the second boost slot 2 animates in, slot 3 hides and slot
		// 1 stays visible.
		for(int lBoostGaugeCount = 1; lBoostGaugeCount <= 3; ++lBoostGaugeCount)
		{
			if(lBoostGaugeCount == m_BoostsUsedThisRun)
			{
				TweenScale lTweenScale = m_BoostStartGuages[lBoostGaugeCount-1].transform.GetChild( 0 ).GetComponent<TweenScale>();

				lTweenScale.ResetToBeginning();
				lTweenScale.enabled = true;

				//If you haven't used up this pickup then show the relevant disabled sprites Otherwise hide
				m_BoostStartGuages[lBoostGaugeCount-1].SetActive( lBoostGaugeCount == m_BoostsUsedThisRun );

			}else if(lBoostGaugeCount > m_BoostsUsedThisRun)
			{
				//If you haven't used up this pickup then show the relevant disabled sprites Otherwise hide
				m_BoostStartGuages[lBoostGaugeCount-1].SetActive( false );
			}
		}
	}


	private void Update()
	{
		if ( panelState == PanelState.Inactive ) return;

		// This runs one frame after the advert callback, and it unpauses only if the time scale is
		// still zero or less.
		if(m_UnpauseNextFrame)
		{
			if(Time.timeScale <= 0)
			{
				UI.Instance.Unpause(true);
			}
			m_UnpauseNextFrame = false;
		}

		switch( panelState )
		{
		case PanelState.Active:
			// If BoostStart is already enabled the panel moves to Boosting. Otherwise the
			// five-second window counts down and the panel closes when it runs out.
			if( PickupManager.Instance.IsPickupEnabled( ePickups.BoostStart ) )
			{
				SetState( PanelState.Boosting );
			} else
			{
				m_SelectabilityCountdown -= Time.deltaTime;
				if( m_SelectabilityCountdown <= 0 ) // Give up on Boosting, maybe try again next time
				{
					SetState( PanelState.Inactive );
					return;
				}
			}
			break;
		case PanelState.Boosting:
			// Once the BoostStart pickup ends, the panel closes until a later Endless state change
			// makes it Active again.
			if( !PickupManager.Instance.IsPickupEnabled( ePickups.BoostStart ) )
			{
				SetState( PanelState.Inactive );
				return;
			}
			break;
		}

		if ( Time.timeScale <= 0 ) // Anti Abuse - Revival/Boost Screens during death popup
        {
			m_StartBoostPanel.SetActive(false);
			m_StartBoostPanelGauge.SetActive(false);
			m_ScoreBoost.SetActive(false);
			m_tableLayout.repositionNow = true;
        }
		else
        {
        // The video option needs no video watched yet this run, an available START_BOOST advert
        // and a completed tutorial.
        bool videoAvailable = !m_WatchedVideoThisRun.GetDecrypted() && MiderelAdverts.Instance.IsAdSectorAvailable( MiderelAdverts.AdSector.START_BOOST ) && SingletonMonoBehaviour<GameController>.Instance.tutorialComplete;
		// The panel shows while Active, or while Boosting with more than repeatMinTimeLeft seconds
		// of boost left.
		bool shouldShow = panelState == PanelState.Active || PickupManager.Instance.GetActivePickupHandler( ePickups.BoostStart ).TimeLeft > repeatMinTimeLeft;
		if( shouldShow)
		{
			// The boost panel appears only while fewer than three boosts have been used and either
			// a video or inventory can pay for one.
			if(m_BoostsUsedThisRun < 3 && (videoAvailable || m_BoostInventory > 0))
				{
				m_StartBoostPanel.SetActive(true);

				// The video button replaces the inventory label only when inventory is empty. The
				// activeInHierarchy checks keep the objects from being toggled every frame.
				if( videoAvailable && m_BoostInventory <= 0 )
					{

						if(!m_WatchVideoButton.activeInHierarchy)
						{
							m_WatchVideoButton.SetActive(true);
							m_LabelBoostStarts.SetActive(false);
						}

					} else
						{
							if( m_WatchVideoButton.activeInHierarchy)
							{
								m_WatchVideoButton.SetActive(false);
								m_LabelBoostStarts.SetActive(true);
							}
					}

					m_tableLayout.repositionNow = true;
				} else if ( m_StartBoostPanel.activeInHierarchy )
				{
					m_StartBoostPanel.SetActive(false);

				m_tableLayout.repositionNow = true;
				}

				// The score boost is offered at most once per run, and only while score-boost
				// inventory remains.
				if(m_ScoreBoostInventory > 0 && m_ScoreBoostsUsedThisRun < 1)
            {
					if(!m_ScoreBoost.activeInHierarchy)
            {
						m_ScoreBoost.SetActive(true);
					m_tableLayout.repositionNow = true;
					}
				} else if ( m_ScoreBoost.activeInHierarchy )
            {
					m_ScoreBoost.SetActive(false);
				m_tableLayout.repositionNow = true;
				}
		} else if ( m_StartBoostPanel.activeInHierarchy ) // When no longer active, hide.
		{
				m_StartBoostPanel.SetActive( false );
				m_ScoreBoost.SetActive( false );
				m_tableLayout.repositionNow = true;
			}

			// Gauge visibility simply follows whether BoostStart is enabled.
			bool gauge = PickupManager.Instance.IsPickupEnabled(ePickups.BoostStart);
			if( m_StartBoostPanelGauge.activeInHierarchy != gauge )
			{
				m_StartBoostPanelGauge.SetActive(gauge);
			}
		}
	}

	/// <summary>
	/// Inventory is used before video. Unlike the check in Update, this one does not require the
	/// tutorial to be complete.
	/// </summary>
	public void IntroCutsceneBoost1Callback()
	{
		bool videoAvailable = !m_WatchedVideoThisRun.GetDecrypted() && MiderelAdverts.Instance.IsAdSectorAvailable( MiderelAdverts.AdSector.START_BOOST );

		if ( m_BoostInventory > 0 )
		{
			OnButtonBoostInventory();
		} else if ( videoAvailable )
		{
				OnButtonBoostVideo();
		}
	}

	/// <summary>
	/// Goes straight to the video, whatever the inventory or earlier viewing.
	/// </summary>
	public void IntroCutsceneBoost2Callback()
	{
		OnButtonBoostVideo();
	}

	/// <summary>
	/// Decrements the stored setting and adds 5 to the HUD score multiplier. Within the run, the
	/// used counter alone keeps the score boost from being offered again.
	/// </summary>
	public void ActivateScoreBoost()
	{
		m_ScoreBoostsUsedThisRun++;
		User.Instance.DecrementSetting( "Boost_ScoreBoost", 1 );
		m_ScoreBoost.SetActive( false );
		m_tableLayout.repositionNow = true;
		UI.Instance.GetHUDEndlessPage.AddToScoreMultiplier(5);
	}




	private void OnGameStateChanged( GameController.State pPrev, GameController.State pNewState )
	{
		switch( pNewState )
		{
		case GameController.State.Endless:
			if( pPrev == GameController.State.Death )
			{
				SetState( PanelState.Inactive ); // Anti Abuse
			} else if ( SingletonMonoBehaviour<GameController>.Instance.tutorialComplete )
			{
				SetState( PanelState.Active );
			} else
			{
				SetState( PanelState.Inactive ); // Cannot be active during video cutscene (if active, it breaks)
			}
			break;
		// Any state other than Endless closes the panel.
		default:
			if( panelState != PanelState.Inactive )
				SetState( PanelState.Inactive );
			break;
		}
	}

	/// <summary>
	/// Does nothing when inventory is empty. Otherwise it reduces the stored setting, the local
	/// count and the UI count by one each before triggering the boost.
	/// </summary>
	public void OnButtonBoostInventory()
	{
		if( m_BoostInventory > 0 )
		{
			User.Instance.DecrementSetting("Boost_BoostStart", 1);
			m_BoostInventory--;

			UI.Instance.m_BoostStarts--;
			TriggerBoost();
		}
	}

	/// <summary>
	/// Pauses the game before the advert; the game resumes through m_UnpauseNextFrame after
	/// OnVideoWatched runs.
	/// </summary>
	public void OnButtonBoostVideo()
	{
		UI.Instance.Pause();
		SingletonMonoBehaviour<GameController>.Instance.SkipPauseOnNextResume( true );   // Bug Fix for '2 Pauses during video ad cutscene'

		MiderelAdverts.Instance.DisplayAdvert( MiderelAdverts.AdSector.START_BOOST, OnVideoWatched );
	}
	/// <summary>
	/// Any result other than Watched shows a no-advert message, and closing it sets time scale back
	/// to 1. In both cases Update unpauses one frame later. m_WatchedVideoThisRun is set only for a
	/// watched video, so a failed advert can be tried again.
	/// </summary>
	public void OnVideoWatched( AdvertDisplayResult pResult )
    {
        m_UnpauseNextFrame = true;

        if (pResult == AdvertDisplayResult.Watched)
        {
            // The Pause() is handled by MiderelAdverts internally now.
            Time.timeScale = 1;
            MetricsManager.LogEvent("BoostStart_Video", false, true);
            m_WatchedVideoThisRun = true;
            TriggerBoost();
        }
        else
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NoAd),
                () =>
                {
                    Time.timeScale = 1;
                });
        }
    }
}
