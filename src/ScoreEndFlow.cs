/*
 * Runs the end-of-run results screen, moving through the State values in order: intro, score
 * count-up, optional high-score celebration, bottom-panel tween, complete. StartCounting, the
 * count-up callback, the _HighScoreTrigger coroutine and BottomTweenComplete each advance
 * m_CurrentState, and Next lets the player skip to the end of the current stage. ShowMenu also
 * calls ResultInitCallbackOld, which records the run in leaderboards, achievements, saved stats
 * and metrics. The m_Awarded flag, cleared by HideMenu and set by ShowMenu after that call, lets
 * those awards run only once per showing. The bottom panel offers sharing a screenshot taken
 * during the celebration, doubling the run's coins through a video advert, and continuing back to
 * the main menu.
 */
using UnityEngine;
using System.Collections;
using System;
using EvneDor;
using System.Collections.Generic;
using System.IO;
using EvneDor.MiderelTrollRace2;
using Leaderboard = EvneDor.MiderelTrollRace2.Leaderboard;
using LeaderboardOverride = EvneDor.MiderelTrollRace2.LeaderboardOverride;
using DalsaZo;
using DalsaZo.ExtensionMethods;
using MySDKCaller;
using DalsaZo.Analytics;

public class ScoreEndFlow : EndFlowPage<ScoreEndFlow>
{
    /// <summary>
    /// Stages of the results sequence, in the order they are entered; Next uses the current value
    /// to decide which stage to finish early.
    /// </summary>
    private enum State {
        InitialIntro,
        Counting,
        HighScore,
        BottomTween,
        Complete
    }

    /// <summary>
    /// File name passed to the screenshot capture. SharePressed and _CaptureScreenshot both look
    /// for this name under persistentDataPath.
    /// </summary>
    private const string SCREENSHOT_NAME = "SuperStarsShare.png";

    [SerializeField]
    [Header("-= Score Group =-")]
    private GameObject m_ScoreGroup;
    [SerializeField]
    private BlurCounter m_ScoreLabel;
    [SerializeField]
    private TweenPosition m_InitialScoreTween;
    [SerializeField]
    private GameObject m_HighScoreBanner;
    [SerializeField]
    private float m_CountingTime;

    /// <summary>
    /// Gathered from children, inactive ones included, on each ShowMenu; _InitialiseTiles fills the
    /// first one or two and hides the rest.
    /// </summary>
    private SaveMeTile [] m_SaveMeTiles;
    private TweenScale m_ScoreScaleTween;
    private TweenPosition m_ScorePositionTween;

    [Header ("-= Bottom Group =-")]
    [SerializeField]
    private TweenPosition m_BottomIntroTween;
    [SerializeField]
    private GameObject m_TileGroup;
    [SerializeField]
    private UIGrid m_TileGrid;
    [SerializeField]
    private BlurCounter m_GoldLabel;
    [SerializeField]
    private GameObject m_DoubleButton;
    [SerializeField]
    private GameObject m_ShareButton;
    [SerializeField]
    private UIGrid m_ButtonGrid;

    protected override string m_ScreenName {
        get {
            return "ScoreEndFlowInner";
        }
    }

    [Header("-= Character Rendering =-")]
    [SerializeField]
    private Transform m_FocalControllerRonaldo;
    [SerializeField]
    private Transform m_FocalControllerMiderel;
    /// <summary>
    /// Set to the Ronaldo or Miderel controller in ShowMenu according to the selected character.
    /// Its position, scale and yaw place the rendered character, and the high-score particles are
    /// parented to it.
    /// </summary>
    private Transform m_FocalController;
    private TweenPosition m_FocalPositionTween;
    private TweenScale m_FocalScaleTween;

    [Header("-= Particles =-")]
    [SerializeField]
    private float m_HighScoreDuration;
    [SerializeField]
    private float m_ParticleDelayStep;
    [SerializeField]
    private ParticleSystem[] m_HighScoreParticles;

    [Header("-= Audio =-")]
    [SerializeField]
    private AudioSource m_HighScoreAudio;

    [Header("-= China Specific =-")]
    [SerializeField]
    private TweenPosition m_ChinaLogo;

    private bool m_Awarded;
    private State m_CurrentState;
    /// <summary>
    /// Stored best score minus this run's score. A negative value means the run beat the best, e.g.
    /// best 1200 and score 1500 give -300.
    /// </summary>
    private int m_HighScoreDiff;

    /// <summary>
    /// Set by StartTutorialStep so the purchase tutorial UI waits until the bottom tweens have
    /// finished.
    /// </summary>
    private bool tutorialWaitingForButtonTween = false;
    private float m_Timer;
    /// <summary>
    /// Counts time toward re-queuing the idle animation in Update. _HighScoreTrigger can make it
    /// negative to delay that re-queue.
    /// </summary>
    private float m_AnimTimer;

    /// <summary>
    /// False until _CaptureScreenshot finds the new file on disk; SharePressed shows an error while
    /// it is false.
    /// </summary>
    private bool m_HasScreenshot;
    private Texture2D m_Screenshot;

    public override void ShowMenu() {
        // Park the logo at its tween start with the tween off, so it only slides in when
        // _HighScoreComplete plays it.
        m_ChinaLogo.enabled = false;
        m_ChinaLogo.transform.localPosition = m_ChinaLogo.from;
        m_ChinaLogo.gameObject.SetActive( true );
        base.ShowMenu();
        m_CurrentState = State.InitialIntro;

        m_ShareButton.SetActive(true);
        m_ButtonGrid.Reposition();
        m_ButtonGrid.repositionNow = true;

        // Read before ResultInitCallbackOld runs further down, so the difference is measured
        // against the best score as it stood before this showing.
        m_HighScoreDiff = User.Instance.BestScore - (int)UI.Instance.m_Score;
        m_HighScoreBanner.SetActive(false);
        m_GoldLabel.ShowValue ((int)UI.Instance.m_Coins);
        m_SaveMeTiles = GetComponentsInChildren<SaveMeTile> (true);
        // The double-coins button appears only when the video advert sector is available and the
        // run earned at least one coin.
        m_DoubleButton.SetActive (MiderelAdverts.Instance.IsAdSectorAvailable (MiderelAdverts.AdSector.DOUBLE_VIDEO) && (int)UI.Instance.m_Coins > 0);
        _InitialiseTiles ();

        m_ScoreLabel.ShowValue( 0 );

        m_ScoreScaleTween = m_ScoreGroup.GetComponent<TweenScale>();
        m_ScoreScaleTween.ResetToBeginning();
        m_ScoreScaleTween.enabled = false;

        m_ScorePositionTween = m_ScoreGroup.GetComponent<TweenPosition>();
        m_ScorePositionTween.ResetToBeginning();
        m_ScorePositionTween.enabled = false;

        // Must come before m_Awarded is set to true, because the awarding blocks inside it run
        // only while the flag is false.
        ResultInitCallbackOld();

        if (GameController.Instance.tutorialComplete)
        {
            User.Instance.SetSetting("FirstRunComplete", true);
        }

        m_Awarded = true;

        // Character index 1 uses the Ronaldo focal controller; every other index uses the Miderel
        // one.
        m_FocalController = (CharacterManager.Instance.CharacterIndex == 1 ? m_FocalControllerRonaldo : m_FocalControllerMiderel);
        m_FocalPositionTween = m_FocalController.GetComponent<TweenPosition>();
        m_FocalScaleTween = m_FocalController.GetComponent<TweenScale>();

        // The focal tweens stay off until _HighScoreComplete plays them, so the character holds
        // its start pose during counting.
        m_FocalPositionTween.enabled = false;
        m_FocalScaleTween.enabled = false;

        DisplayCharacter( true );
        MiderelController.Instance.AnimationPrefix = MiderelController.eAnimationPrefix.Outfits;
        MiderelController.Instance.PlayAnimationInstant( "HighscoreIdle" );
        m_AnimTimer = 0f;

        m_HighScoreAudio.gameObject.SetActive( false );

        for( int i = 0; i < m_HighScoreParticles.Length; i++ ) {
            m_HighScoreParticles[ i ].Stop();
            m_HighScoreParticles[ i ].gameObject.SetActive( false );

            // Re-parenting the particles to the chosen focal controller makes them move with the
            // character as its tweens play.
            m_HighScoreParticles[ i ].transform.parent = m_FocalController;
        }
    }

    public override void ShowMenu_InvokeNextFrame() {
        m_ChinaLogo.ResetToBeginning();
        m_ChinaLogo.enabled = false;

        // Moves the Ronaldo tween's start to y = 75 and snaps the transform there, so the tween
        // starts from that height whichever character is shown.
        TweenPosition lRonaldoPositionTween = m_FocalControllerRonaldo.GetComponent<TweenPosition>();
        Vector3 endPos = lRonaldoPositionTween.from;
        endPos.y = 75;
        lRonaldoPositionTween.from = endPos;
        lRonaldoPositionTween.ResetToBeginning();
        lRonaldoPositionTween.transform.localPosition = endPos;
    }

    public override void HideMenu() {
        base.HideMenu();
        m_BottomIntroTween.ResetToBeginning();
        m_TileGroup.gameObject.SetActive( false );

        m_Awarded = false;

        // Puts the character back at its tween start, so the next ShowMenu begins from the same
        // pose.
        m_FocalController.localPosition = m_FocalPositionTween.from;
        m_FocalController.localScale = m_FocalScaleTween.from;

        DisplayCharacter( false );
    }

    // This update is called every frame the player is on the high score screen
    void Update() {
        // Keeps the character render in step with the focal controller while it tweens. Once
        // m_AnimTimer reaches the idle clip's length, it restarts the count and queues the idle
        // animation again to loop it.
        if (IsScreenActive) {
            //Call display character
            CharacterManager.Instance.DisplayCharacterPosition(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);
            m_AnimTimer += Time.deltaTime;
            if (m_AnimTimer >= MiderelController.Instance.AnimationTime("HighscoreIdle"))
            {
                m_AnimTimer = 0;
                MiderelController.Instance.PlayAnimationQueued("HighscoreIdle");
            }
        }
    }

    /// <summary>
    /// Fills tiles from the front: first a new-rank tile, but only when a username is set and the
    /// score reaches a new rank, then one high-score tile. With three tiles and a new rank, tiles 0
    /// and 1 show and tile 2 is hidden. With no tiles at all, nothing is filled.
    /// </summary>
    private void _InitialiseTiles() {
        int tileCounter = 0;
        bool saveMe = false;

        saveMe = !string.IsNullOrEmpty(UsernameEntryPage.Instance.Username);

        if (saveMe && tileCounter < m_SaveMeTiles.Length && LeaderboardHelper.IsNewRank((int)UI.Instance.m_Score)) {
            m_SaveMeTiles [tileCounter].InitWithSprite (LocalisationManager.Instance.GetLocalisation (LocalisationEnum.NewRank), LeaderboardHelper.GetRankName ((int)UI.Instance.m_Score), "GPG_leaderboards");
            ++tileCounter;
        }

        if (tileCounter < m_SaveMeTiles.Length) {
            // A negative difference means a new high score and shows the congratulations text.
            // Otherwise the localised text is formatted with the gap, e.g. best 2000 and score
            // 1500 give 500.
            if (m_HighScoreDiff < 0) {
                m_SaveMeTiles [tileCounter].InitWithSprite (LocalisationManager.Instance.GetLocalisation (LocalisationEnum.Magazine_HiScore), LocalisationManager.Instance.GetLocalisation (LocalisationEnum.Congratulations), "GPG_achievements");
            } else {
                m_SaveMeTiles [tileCounter].InitWithSprite (String.Format(LocalisationManager.Instance.GetLocalisation (LocalisationEnum.VariableAway),m_HighScoreDiff),LocalisationManager.Instance.GetLocalisation (LocalisationEnum.FromYourHighscore), "GPG_achievements");
            }

            ++tileCounter;
        }

        for (int i = 0; i < m_SaveMeTiles.Length; ++i) {
            m_SaveMeTiles [i].gameObject.SetActive (i < tileCounter);
        }

        StartCoroutine (_NextFrameGridReposition ());
    }

    private IEnumerator _NextFrameGridReposition() {
        //Wait a frame so the tiles get their sprites set!
        yield return null;
        // hideInactive makes the grid lay out only the tiles activated above, so the visible ones
        // pack together.
        m_TileGrid.hideInactive = true;
        m_TileGrid.Reposition ();
        m_TileGrid.repositionNow = true;
    }

    /// <summary>
    /// Entered from InitialIntro. It snaps the intro tween to its end in case it is still running,
    /// then counts the label from 0 to the run score over m_CountingTime. When the count-up
    /// finishes it calls ShowCompleteScore.
    /// </summary>
    public void StartCounting() {
        m_InitialScoreTween.enabled = false;
        m_InitialScoreTween.transform.localPosition = m_InitialScoreTween.to;

        m_CurrentState = State.Counting;
        
        StopAllCoroutines();
        m_ScoreLabel.CountUp( 0, (int)UI.Instance.m_Score, m_CountingTime, ShowCompleteScore );
    }

    /// <summary>
    /// Reached either from the count-up callback or from Next when skipping. Both paths snap the
    /// label to its final value and start the high-score stage.
    /// </summary>
    private void ShowCompleteScore() {
        StopAllCoroutines();
        m_ScoreLabel.CompleteCountInstant( false );
        m_CurrentState = State.HighScore;
        // Started by name so _HighScoreComplete can stop it by name if the player skips the
        // celebration.
        StartCoroutine( "_HighScoreTrigger" );
    }

    /// <summary>
    /// Queues the twitch animation, and for a new best score adds the banner, audio and staggered
    /// particles before handing on to _HighScoreComplete. A screenshot capture starts on both
    /// branches, after the banner has been activated when there is one.
    /// </summary>
    private IEnumerator _HighScoreTrigger() {
        MiderelController.Instance.PlayAnimationQueued("HighscoreTwitch");
        m_AnimTimer = MiderelController.Instance.AnimationTime("HighscoreTwitch");
        if( m_HighScoreDiff < 0 ) {
            m_HighScoreBanner.SetActive( true );

            StartCoroutine(_CaptureScreenshot());

            yield return null;

            MiderelController.Instance.PlayAnimationQueued("Highscore");
            m_AnimTimer += MiderelController.Instance.AnimationTime("Highscore");

            if( m_HighScoreAudio != null ) {
                m_HighScoreAudio.Play();
                m_HighScoreAudio.gameObject.SetActive( true );
            }

            // Particles start one step apart. Any time left in m_HighScoreDuration is then waited
            // out, e.g. 4 particles, a 0.25 step and a duration of 2 give 1 s of staggering plus 1
            // s extra. A duration shorter than the staggering adds no extra wait.
            float lParticleDelayTotal = m_HighScoreParticles.Length * m_ParticleDelayStep;
            float lExtraDelay = Mathf.Max( m_HighScoreDuration - lParticleDelayTotal, 0 );

            for( int i = 0; i < m_HighScoreParticles.Length; i++ ) {
                m_HighScoreParticles[ i ].gameObject.SetActive( true );
                m_HighScoreParticles[ i ].Play();
                yield return new WaitForSeconds( m_ParticleDelayStep );
            }

            yield return new WaitForSeconds( lExtraDelay );
        } else {
            StartCoroutine(_CaptureScreenshot());
            yield return null;
        }

        // Making the accumulated clip time negative means Update's timer must first climb back
        // through it before it reaches the idle length again, so the idle is not re-queued over
        // the queued clips.
        m_AnimTimer *= -1; //invert and play again as a loop where possible:
        MiderelController.Instance.PlayAnimationQueued("HighscoreIdle");

        _HighScoreComplete();
    }

    /// <summary>
    /// Plays the score, bottom panel, character and logo tweens forward from their start. When
    /// reached through Next it also stops the celebration coroutine partway through.
    /// </summary>
    private void _HighScoreComplete() {
        StopCoroutine( "_HighScoreTrigger" );

        m_ScoreScaleTween.ResetToBeginning();
        m_ScoreScaleTween.PlayForward();

        m_ScorePositionTween.ResetToBeginning();
        m_ScorePositionTween.PlayForward();

        m_TileGroup.SetActive( true );
        m_BottomIntroTween.ResetToBeginning();
        m_BottomIntroTween.PlayForward();

        m_FocalPositionTween.ResetToBeginning();
        m_FocalPositionTween.PlayForward();

        m_FocalScaleTween.ResetToBeginning();
        m_FocalScaleTween.PlayForward();

        m_ChinaLogo.ResetToBeginning();
        m_ChinaLogo.PlayForward();

        m_CurrentState = State.BottomTween;
        // The button grid is laid out a frame later, after the tile group has been activated.
        StartCoroutine( "_BottomTween_NextFrame" );
    }

    private IEnumerator _BottomTween_NextFrame() {
        yield return null;
        m_ButtonGrid.Reposition();
        m_ButtonGrid.repositionNow = true;
    }

    /// <summary>
    /// Snaps every bottom-stage tween to its end value and marks the sequence complete, whether the
    /// tweens finished on their own or the player skipped through Next. A tutorial step waiting on
    /// this moment is set up here and its flag cleared.
    /// </summary>
    public void BottomTweenComplete() {
        m_BottomIntroTween.enabled = false;
        m_BottomIntroTween.transform.localPosition = m_BottomIntroTween.to;

        m_ScoreScaleTween.enabled = false;
        m_ScoreScaleTween.transform.localScale = m_ScoreScaleTween.to;

        m_ScorePositionTween.enabled = false;
        m_ScorePositionTween.transform.localPosition = m_ScorePositionTween.to;

        m_FocalScaleTween.enabled = false;
        m_FocalScaleTween.transform.localScale = m_FocalScaleTween.to;

        m_FocalPositionTween.enabled = false;
        m_FocalPositionTween.transform.localPosition = m_FocalPositionTween.to;

        m_CurrentState = State.Complete;

        if (tutorialWaitingForButtonTween)
        {
            PurchaseTutorial.Instance.SetupTutorialUI();
            tutorialWaitingForButtonTween = false;
        }
    }

    public override void Next() {
        switch( m_CurrentState ) {
            case State.InitialIntro: {
                //Not skippable
                break;
            }
            case State.Counting: {
                ShowCompleteScore();
                break;
            }
            case State.HighScore: {
                _HighScoreComplete();
                break;
            }
            case State.BottomTween: {
                BottomTweenComplete();
                break;
            }
            case State.Complete: {
                break;
            }
        }
    }
    public void SharePressed() {
        if (m_HasScreenshot) {
            // Builds the same file location that _CaptureScreenshot polls for, so sharing only
            // uses a capture from this showing.
            string path = Application.persistentDataPath + "/" + SCREENSHOT_NAME;
            Features.Instance.SocialSharing("Superstars description", path);
        } else {
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_SharingScore));
        }
    }
    public void ContinuePressed() {
        // The menu is torn down and the game exited only inside the fade callback, after the
        // screen has faded to black.
        UI.Instance.FadeScreen(true, Color.black, delegate{
            HideMenu ();
            PickupManager.Instance.ClearPickups();
            MiderelController.Instance.EndGame();
            GameController.Instance.ExitGame(UI.Instance.EndGameCompleteRestartMainMenu);
        });
    }
    public void DoubleNowPressed() {
        MiderelAdverts.Instance.DisplayAdvert (MiderelAdverts.AdSector.DOUBLE_VIDEO, _DoubleVideoCallback);
    }

    /// <summary>
    /// A watched advert counts the gold label up from the run's coins to double over one second. It
    /// then adds the run's coins to the saved currency a second time, since the first share was
    /// added when the run was awarded. Hiding the button keeps the bonus to one per showing. Any
    /// other result shows a no-advert message.
    /// </summary>
    private void _DoubleVideoCallback(BrivaRo.Adverts.AdvertDisplayResult lResult) {
        if (lResult == BrivaRo.Adverts.AdvertDisplayResult.Watched) {
            m_GoldLabel.CountUp ((int)UI.Instance.m_Coins, (int)UI.Instance.m_Coins * 2, 1.0f);
            User.Instance.IncrementSetting ("Currency_Coins", (int)UiInstance.m_Coins);
            m_DoubleButton.SetActive(false);
        } else {
            Message.Instance.DisplaySimpleMessage (LocalisationManager.Instance.GetLocalisation("Error_Title"), LocalisationManager.Instance.GetLocalisation("NoAd"));
        }
    }

    /// <summary>
    /// Runs on each ShowMenu. It stops cutscenes and recording and switches to menu music, then,
    /// only while m_Awarded is false, submits bests, completes achievements, adds cumulative stats
    /// and logs metrics for the run.
    /// </summary>
    public void ResultInitCallbackOld() {
        LetterPickupManager.Instance.GetWordFromServer();

        CutsceneManager.Instance.StopCutscene ();
        MiderelVideoRecorder.Instance.StopRecording(null);

        MusicBehaviour.Instance.playing = MusicBehaviour.Music.Menu;
        MusicBehaviour.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Theatre;

        if ( !m_Awarded ) {
            List<SelnoRelRequest> leaderboardRequests = new List<SelnoRelRequest>();

            // Each check returns true only for a new personal best. The matching challenge is then
            // completed for character 0 or 1; other character indexes complete none.
            if(CheckBestsAndSubmitToServer(Leaderboard.LeaderboardType.BestScore, (int)UiInstance.m_Score, leaderboardRequests)) {
                switch(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex) {
                    case(0):
                        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("TravelledTroll",(int)UiInstance.m_Score);
                    break;
                    case(1):
                        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("FlyingFootballer",(int)UiInstance.m_Score);
                    break;
                }
            }
            
            if(CheckBestsAndSubmitToServer(Leaderboard.LeaderboardType.BestDistance, UiInstance.m_Distance, leaderboardRequests)) {
                switch(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex) {
                    case(0):
                        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("RunMiderelRun",UiInstance.m_Distance);
                    break;
                    case(1):
                        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("RunRonaldoRun",UiInstance.m_Distance);
                    break;
                }
            }
            
            if(CheckBestsAndSubmitToServer(Leaderboard.LeaderboardType.BestCoins, (int)UiInstance.m_Coins, leaderboardRequests)) {
                switch(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex) {
                    case(0):
                        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("HugosFortune",(int)UiInstance.m_Coins);
                    break;
                    case(1):
                        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("RonaldosFortune",(int)UiInstance.m_Coins);
                    break;
                }
            }

            // Counted only in the awarding block, so the run total goes up once per showing.
            GameController.Instance.RunCount++;

            // Only the BestScore check adds a request, and only when a username is set, so in
            // practice this sends just when there is a username and a connection.
            if( GameController.Instance.HasInternet && leaderboardRequests.Count > 0 ) {
                GameController.Instance.selnoRelter.Send( leaderboardRequests.ToArray(), new BasicSelnoRelter.Options() { errorMode = BasicSelnoRelter.ErrorMode.REPORT_ERROR } );
            }

            MetricsManager.LogEventWithParameters("Run_Stats", new Dictionary<string, string>()
            {
                {"Run_Coins", UiInstance.m_Coins.ToString()},
                {"Run_Distance", UiInstance.m_Distance.ToString()},
                {"Run_Score", UiInstance.m_Score.ToString()},
                {"Run_SkateboardsUsed", UiInstance.UsedSkateboards.ToString()},
                {"Run_MaxGrindCombo", MiderelController.Instance.GrindComboSessionMax.ToString()}
            }, false);

            MetricsManager.LogEvent(string.Format("Run_Complete_{0}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), false, true);

            //Achievements
            User.Instance.IncrementSetting("Currency_Coins", (int)UiInstance.m_Coins);
            // Each IncrementSetting result is passed as the challenge's progress value, so these
            // challenges track lifetime totals across runs rather than single-run values.
            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("Millionaire",User.Instance.IncrementSetting("Stat_Coins", (int)UiInstance.m_Coins));
            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("Dynamo",User.Instance.IncrementSetting("Stat_Score", (int)UiInstance.m_Score));
            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("FallingWithStyle",User.Instance.IncrementSetting("Stat_AirTime", MiderelController.Instance.AirTime));
            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("Boardslider",User.Instance.IncrementSetting("Stat_GrindTime", MiderelController.Instance.GrindTime));
            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("FastMoney",User.Instance.IncrementSetting("Stat_BoostCoins", (int)UiInstance.BoostCoins));
            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("MagneticPersonality",User.Instance.IncrementSetting("Stat_MagneticCoins", (int)UiInstance.MagnetCoins));
            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("GreatResponsibility",User.Instance.IncrementSetting("Stat_Pickups", (int)UiInstance.PickupCounter));
            
            //NEW RESULTS - AT THE END OF A RUN:     
            MetricsManager.LogEventWithParameters("Results", new Dictionary<string, string>()
            {
                {"Game", "1"},
                {"Score", (((int)UiInstance.m_Score / 100) * 100 + 100).ToString()},
                {"Distance", ((UiInstance.m_Distance / 100) * 100 + 100).ToString()},
                {"Coins", (((int)UiInstance.m_Coins / 100) * 100 + 100).ToString()},
                {"Skateboards", UiInstance.UsedSkateboards.ToString()},
                {"MaxGrindCombo", MiderelController.Instance.GrindComboSessionMax.ToString()}
            }, false);

            //NEW EQUIPPED - FOR EACH CHARACTER ON EACH RUN:
            string hat = "Unknown";
            string torso = "Unknown";
            string legs = "Unknown";
            string feet = "Unknown";
            string accessory = "Unknown";
            string skateboard = "Unknown";
            // The character name forms part of each outfit setting key and of the logged event
            // name.
            string character = CharacterManager.Instance.CharacterName;

            User.Instance.GetSetting(string.Format("Outfit_{0}_Hat", character), out hat);
            User.Instance.GetSetting(string.Format("Outfit_{0}_Torso", character), out torso);
            User.Instance.GetSetting(string.Format("Outfit_{0}_Legs", character), out legs);
            User.Instance.GetSetting(string.Format("Outfit_{0}_Feet", character), out feet);
            User.Instance.GetSetting(string.Format("Outfit_{0}_Accessory", character), out accessory);
            User.Instance.GetSetting(string.Format("Outfit_{0}_Skateboard", character), out skateboard);

            MetricsManager.LogEventWithParameters(string.Format("Run_Equiped_{0}", character),new Dictionary<string, string>()
            {
                {"Hat", hat},
                {"Torso", torso},
                {"Legs", legs},
                {"Feet", feet},
                {"Accessory", accessory},
                {"Skateboard", skateboard}
            }, false);


            // Stats are added only when challenge rewards can be shown and stats exist. Each key
            // is the goal type joined to an underscore and the current character, so every
            // character builds its own totals.
            if ( ChallengeManager.Instance.m_CanShowRewards && ChallengeManager.Instance.Stats != null ) {
                Debug.Log( "Adding challenge stats for character: " + GameController.Instance.CurrentCharacter );
                string characterSuffix = "_" + GameController.Instance.CurrentCharacter;
                ChallengeManager.Instance.Stats.AddToStats( ChallengeManager.ChallengeGoalType.Coins + characterSuffix, (int)UiInstance.m_Coins );
                ChallengeManager.Instance.Stats.AddToStats( ChallengeManager.ChallengeGoalType.Distance + characterSuffix, UiInstance.m_Distance );
                ChallengeManager.Instance.Stats.AddToStats( ChallengeManager.ChallengeGoalType.Grind + characterSuffix, UiInstance.m_GrindDistance );
                ChallengeManager.Instance.Stats.AddToStats( ChallengeManager.ChallengeGoalType.Score + characterSuffix, (int)UiInstance.m_Score );
                
                ChallengeManager.Instance.CheckStatsForRewards();
            }
        }

        if ( !m_Awarded ) {
            User.Instance.IncrementSetting(string.Format("GameStat_{0}_TotalDistance", CharacterManager.Instance.CharacterName), UiInstance.m_Distance);
            User.Instance.IncrementSetting(string.Format("GameStat_{0}_TotalCoins", CharacterManager.Instance.CharacterName), (int)UiInstance.m_Coins);

            // The stored top run is replaced only by a strictly higher score.
            int topRun = 0;
            User.Instance.GetSetting(string.Format("GameStat_{0}_TopRun", CharacterManager.Instance.CharacterName), out topRun);
            if ( (int)UiInstance.m_Score > topRun ) {
                User.Instance.SetSetting(string.Format("GameStat_{0}_TopRun", CharacterManager.Instance.CharacterName), (int)UiInstance.m_Score);
            }
        }
    }

    /// <summary>
    /// For BestScore with a username set, a request for the "BestScore_China" key is queued for the
    /// server. Every type updates the achievement-manager leaderboard and is then checked against
    /// the locally saved best, using the type's name as the setting key.
    /// </summary>
    private bool CheckBestsAndSubmitToServer(Leaderboard.LeaderboardType lLeaderboardType, int lScore, List<SelnoRelRequest> lLeaderboardRequests) {
        //Override for China only:
        if (lLeaderboardType == Leaderboard.LeaderboardType.BestScore && !string.IsNullOrEmpty(UsernameEntryPage.Instance.Username)) {
            string key = "BestScore_China";        
            lLeaderboardRequests.Add(new LeaderboardOverride.SubmitScore () { LeaderboardKey=key, Score=lScore  });
        }
        SingletonMonoBehaviour<FFAchievementManager>.Instance.UpdateLeaderboard(lLeaderboardType.ToString(), lScore);

        return CheckBests(lLeaderboardType.ToString(), lScore);
    }

    /// <summary>
    /// Saves and returns true only when the new value is strictly greater, e.g. a best of 1000 is
    /// kept for 1000 and replaced by 1001.
    /// </summary>
    private bool CheckBests(string lName, int lNewScore) {
        int currentBest;
        User.Instance.GetSetting( lName, out currentBest );
        if( lNewScore > currentBest ) {
            User.Instance.SetSetting( lName, lNewScore );
            return true;
        }
        return false;
    }

    public void StartTutorialStep()
    {
        tutorialWaitingForButtonTween = true;
    }

    /// <summary>
    /// Showing opens the character window at the focal controller's position, x scale and yaw.
    /// Hiding plays the FrontEnd animation before closing the window.
    /// </summary>
    private void DisplayCharacter( bool lShow ) {
        if ( lShow ) {
            CharacterManager.Instance.DisplayCharacterWindow( new Vector2( m_FocalController.localPosition.x, m_FocalController.localPosition.y ), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y );
        } else {
            MiderelController.Instance.PlayAnimationInstant( "FrontEnd" );
            CharacterManager.Instance.StopDisplayCharacterWindow();
        }
    }

    /// <summary>
    /// Deletes any earlier file first so the existence poll can only succeed on this capture. It
    /// then checks once per frame for up to five seconds of frame time and sets m_HasScreenshot
    /// only if the file appeared in that time.
    /// </summary>
    private IEnumerator _CaptureScreenshot() {
        // Capture the screen as a screenshot.
        m_HasScreenshot = false;
        string path = Path.Combine(Application.persistentDataPath, SCREENSHOT_NAME);
        if (File.Exists(path)) {
            File.Delete(path);
        }
        string pathScaled = Path.Combine(Application.persistentDataPath, "Scaled_" + SCREENSHOT_NAME);
        
        // Only a file name is passed here, while the poll below looks for that name under
        // persistentDataPath.
        Application.CaptureScreenshot(SCREENSHOT_NAME);

        // This is hacky, but there's no other way to tell when the screenshot has been taken!
        float timeout = 5.0f;
        while (!File.Exists(path) && timeout > 0.0f) {
            timeout -= Time.deltaTime;
            yield return null;
        }

        // A capture that never appears leaves m_HasScreenshot false, so sharing falls back to the
        // error message.
        if (timeout > 0.0f) {
            Debug.Log("Found screenshot.");
            m_HasScreenshot = true;
        } else {
            Debug.Log("Failed to locate screenshot in time, bailing.");
        }
    }
}
