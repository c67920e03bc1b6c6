/*
 * Runs the mystery-box opening screen, from showing a closed box through revealing its prize to
 * either chaining the next box or exiting. OpenMenu records the requested box type and the panels
 * to restore, then ShowMenu hands off to MysteryBoxCallback, which switches to the cutscene camera
 * and shows the box model for that type with a Collect button. MysteryBoxCollect spends a box,
 * rolls and awards a prize, swaps the box model for the prize model and starts a timed reveal.
 * Update then drives MysteryBoxUpdate each frame while mysteryBoxTarget is above zero. When the
 * timer ends the Continue button appears, and continuing opens the next stored box or restores the
 * main camera and hides the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneDor;
using EvneDor.Store.Core;
using Object = UnityEngine.Object;
using UnityEngine;

// Mystery Box
public class MysteryBoxRewardsPage : UISingletonScreen<MysteryBoxRewardsPage>
{
    /// <summary>
    /// Length of the prize reveal in seconds. It is also the divisor used to normalise elapsed time
    /// for the scale curve and the count-up, so it must not be zero.
    /// </summary>
    public float    kMysteryBoxAnimDuration = 1.0f;

    /// <summary>
    /// Sampled from 0 to 1 over the reveal; the sampled value is used directly as the prize's
    /// uniform local scale.
    /// </summary>
    public AnimationCurve   mysteryBoxScaleAnimation;
    public GameObject       prizesButton;
    public UIProgressBar    tokenProgress;
    public UILabel          tokenProgressText;
    public UITexture        tokenProgressSprite;

    [SerializeField] private GameObject     m_CollectButton;
    [SerializeField] private GameObject     m_ContinueButton;
    [SerializeField] private GameObject     m_PrizesButton;
    [SerializeField] private UILabel        m_RewardLabel;

    private List<UIPanel>   restorePanels;
    /// <summary>
    /// Quantity of the current prize. Any value above zero makes Update run the reveal, and it is
    /// set back to zero when the reveal finishes or the prize is dismissed.
    /// </summary>
    private int             mysteryBoxTarget = 0;
    /// <summary>
    /// Holds the localised prize format string rather than a box type; it is filled with the shown
    /// quantity and the pluralised prize name.
    /// </summary>
    private string          mysteryBoxType;
    /// <summary>
    /// Seconds left in the reveal; MysteryBoxUpdate counts it down and clamps it to zero at the
    /// end.
    /// </summary>
    private float           mysteryBoxAnimRemain = 0.0f;
    private Transform       mysteryBoxPrize;
    private MysteryBoxPrizeDistribution.MysteryBoxPrize mysteryBoxReward;
    /// <summary>
    /// Static so OpenMenu and SetType can set it before an instance reads it. MysteryBoxCallback
    /// and MysteryBoxCollect read it, and MysteryBoxFadeToBlackComplete overwrites it when chaining
    /// boxes.
    /// </summary>
    private static MysteryBoxManager.EMysteryBoxType    requestedType;
    /// <summary>
    /// Name of the box model's child under the cutscene box root. It is chosen in
    /// MysteryBoxCallback and looked up again in MysteryBoxCollect to hide the box.
    /// </summary>
    private string MysteryBoxObjectName;

    protected override string m_ScreenName
    {
        get { return "MysteryBoxInternal"; }
    }

    public override void ShowMenu()
    {
        Debug.Log("Showing mystery box, is popup? " + m_Popup);
        // Hides any token bar left over from an earlier token prize before the new box is shown.
        tokenProgress.gameObject.SetActive(false);

        // Turns off the main menu's animation variation while this screen is up; HideMenu turns it
        // back on.
        UISingletonScreen<MainMenuScreen>.Instance.SetAnimationVariationEnabled(false);
        base.ShowMenu();
        MysteryBoxCallback();
    }

    public override void HideMenu()
    {
        base.HideMenu();

        UISingletonScreen<MainMenuScreen>.Instance.SetAnimationVariationEnabled(true);

        // Clears the popup flag so the next showing does not inherit it.
        m_Popup = false;
    }

    /// <summary>
    /// Back acts like whichever action button is visible. During the reveal neither is visible, so
    /// Back does nothing.
    /// </summary>
    protected override void BackButton()
    {
        if ( m_CollectButton.gameObject.activeSelf )
        {
            MysteryBoxCollect();
        }
        else if ( m_ContinueButton.gameObject.activeSelf )
        {
            MysteryBoxTapToContinue();
        }
    }

    // Creates the panel.
    public static void OpenMenu( bool isResultPage = false, 
                                 MysteryBoxManager.EMysteryBoxType type = MysteryBoxManager.EMysteryBoxType.Standard )
    {
        // Set before the panel is displayed so the type is already in place when the box is set
        // up.
        requestedType = type;

        UIPanel     panel   = SingletonMonoBehaviour<UI>.Instance.DisplayPanel( "MysteryBox", true );

        MysteryBoxRewardsPage resultsPanel = panel.GetComponent<MysteryBoxRewardsPage>();
        // A normal open disables and keeps every other active panel; a result-page open leaves
        // them alone and stores an empty list.
        if ( !isResultPage )
        {
            resultsPanel.restorePanels  = SingletonMonoBehaviour<UI>.Instance.GetAndDisableActivePanels( "MysteryBox" );
        }
        else
        {
            resultsPanel.restorePanels  = new List<UIPanel>();
        }
    }

    public static void SetType( MysteryBoxManager.EMysteryBoxType lType )
    {
        requestedType = lType;
    }

    // Mystery Box
    public void MysteryBoxCallback ()
    {
        // The prize list button is offered only until the box is collected.
        m_PrizesButton.gameObject.SetActive( true );

        // Get the game object name.
        switch ( requestedType )
        {
        // Each box type maps to one child model name. A type not handled here keeps whatever name
        // was set last.
        case MysteryBoxManager.EMysteryBoxType.Standard:
            MysteryBoxObjectName = "Mystery_Box";
            break;

        case MysteryBoxManager.EMysteryBoxType.Mini:
            MysteryBoxObjectName = "Mystery_Box_Green";
            break;

        case MysteryBoxManager.EMysteryBoxType.Super:
            MysteryBoxObjectName = "Mystery_Box_Gold";
            break;
        }

        UIPanel     panel   = DisplayPanel( "MysteryBox", true );

        // Resets the label to the collect prompt, replacing the previous prize text when boxes are
        // chained.
        m_RewardLabel.text   = LocalisationManager.Instance.GetLocalisation( "MysteryBox_HitCollect" );

        // Only Collect is offered at this stage; Continue appears when the reveal ends.
        m_ContinueButton.gameObject.SetActive( false );
        m_CollectButton.gameObject.SetActive( true );

        // Disable the CurvedWorld camera and switch to the cutscene one.
        UiInstance.m_MainCameraGO.SetActive( false );
        // Stops any running cutscene before taking over its camera. A depth of 15 draws this
        // camera after cameras with a lower depth.
        CutsceneManager.Instance.StopCutscene();
        CutsceneManager.Instance.CutsceneCameraGameObject       = true;
        CutsceneManager.Instance.CutsceneCamera.depth           = 15.0f;

        // Show the appropriate box.
        MiderelController.Instance.m_CutsceneMysteryBox.SetActive( true );
        // Hides every child, including the OpenEffect particle object from a previous open, so
        // only the named box shows.
        for ( int i = 0; i < MiderelController.Instance.m_CutsceneMysteryBox.transform.childCount; i++ )
        {
            MiderelController.Instance.m_CutsceneMysteryBox.transform.GetChild( i ).gameObject.SetActive( false );
        }
        // The name must match a direct child, otherwise boxTransform is null.
        Transform   boxTransform    = MiderelController.Instance.m_CutsceneMysteryBox.transform.FindChild( MysteryBoxObjectName );
        boxTransform.gameObject.SetActive( true );

        // Enable the CurvedWorld camera's curving shader effect.
        CameraController.Instance.CurveWorld  = true;
    }

    // Mystery Box
    public void MysteryBoxCollect()
    {
        m_CollectButton.gameObject.SetActive( false );
        m_PrizesButton.gameObject.SetActive( false );

        // A super box is spent first when any are held, and the total box count is lowered by one
        // in either case.
        if ( MiderelController.Instance.SuperMysteryBoxesCollected > 0 )
        {
            MiderelController.Instance.SuperMysteryBoxesCollected--;
        }
        MiderelController.Instance.MysteryBoxesCollected--;

        // The prize is rolled for the requested type and granted at once, before any animation
        // plays.
        mysteryBoxReward    = MysteryBoxManager.Instance.GenerateRandomPrize( requestedType );
        MysteryBoxManager.Instance.RewardPlayerForPrize( mysteryBoxReward );

        Transform   boxTransform    = MiderelController.Instance.m_CutsceneMysteryBox.transform.FindChild( MysteryBoxObjectName );

        // Spawns a new copy of the prize model; MysteryBoxFadeToBlackComplete destroys it.
        GameObject  obj     = Object.Instantiate( mysteryBoxReward.m_rewardModel ) as GameObject;

        // Token prizes hold one child per character. Only the child named Token_ followed by the
        // current character name stays active.
        if ( mysteryBoxReward.m_Id == "MysteryBox_Token" )
        {
            for ( int i = 0; i < obj.transform.childCount; i++ )
            {
                Transform   child   = obj.transform.GetChild( i );
                if ( child.name == string.Format( "Token_{0}", CharacterManager.Instance.CharacterName ) )
                {
                    child.gameObject.SetActive( true );
                }
                else
                {
                    child.gameObject.SetActive( false );
                }
            }
        }

        mysteryBoxPrize = obj.transform;

        Generic.ObjectAttach( mysteryBoxPrize, MiderelController.Instance.m_CutsceneMysteryBox.transform );

        boxTransform.gameObject.SetActive( false );
        mysteryBoxPrize.gameObject.SetActive( true );

        // A positive target starts the reveal in Update, with the remaining time reset to the full
        // duration.
        mysteryBoxTarget     = mysteryBoxReward.quantityAwarded;
        mysteryBoxType       = LocalisationManager.Instance.GetLocalisation( "MysteryBox_Prize" );
        mysteryBoxAnimRemain = kMysteryBoxAnimDuration;

        // Plays the OpenEffect particle child; MysteryBoxCallback hides it again along with the
        // other children for the next box.
        Transform       effectTransform = MiderelController.Instance.m_CutsceneMysteryBox.transform.FindChild( "OpenEffect" );
        effectTransform.gameObject.SetActive( true );

        ParticleSystem  component   = effectTransform.GetComponent<ParticleSystem>(  );
        component.Play();
    }

    // Mystery Box
    public void MysteryBoxTapToContinue()
    {
        CutsceneManager.Instance.StopCutscene();

        // The fade completion is called directly here, with no fade waited on.
        MysteryBoxFadeToBlackComplete();
    }

    private void MysteryBoxFadeToBlackComplete()
    {
        Destroy( mysteryBoxPrize.gameObject );

        // Zeroing the target stops Update from calling MysteryBoxUpdate, which would otherwise use
        // the destroyed prize.
        mysteryBoxTarget = 0;

        // While boxes remain, the screen restarts with the next one: a super box if any are held,
        // otherwise a standard box. Chaining picks only these two types.
        if ( MiderelController.Instance.MysteryBoxesCollected > 0 )
        {
            tokenProgress.gameObject.SetActive( false );

            if ( MiderelController.Instance.SuperMysteryBoxesCollected > 0 )
            {
                requestedType = MysteryBoxManager.EMysteryBoxType.Super;
            }
            else
            {
                requestedType = MysteryBoxManager.EMysteryBoxType.Standard;
            }

            MysteryBoxCallback();
        }
        else
        {
            MysteryBoxExitCallback();
        }
    }

    // Mystery Box
    public void MysteryBoxExitCallback()
    {
        // Cancels any pending Invoke calls on this component before tearing down.
        CancelInvoke();

        CutsceneManager.Instance.StopCutscene();

        // Restore the active camera.
        UiInstance.m_MainCameraGO.SetActive( true );

        // Unloads assets that nothing references any more, such as those left after the prize
        // objects are destroyed.
        Resources.UnloadUnusedAssets();

        HideMenu();

        // Disable the CurvedWorld camera's curving shader effect.
        CameraController.Instance.CurveWorld  = false;
    }

    private void MysteryBoxUpdate()
    {
        // With a duration of 1 s, after 0.25 s the remaining time is 0.75, so the curve is sampled
        // at (1 - 0.75) / 1 = 0.25.
        mysteryBoxAnimRemain -= Time.deltaTime;

        // Animate the size of the prize.
        float   curveLevel  = mysteryBoxScaleAnimation.Evaluate( ( kMysteryBoxAnimDuration - mysteryBoxAnimRemain ) / kMysteryBoxAnimDuration );
        mysteryBoxPrize.localScale     = new Vector3( curveLevel, curveLevel, curveLevel );

        // On completion the label shows the full quantity. For tokens, the bar shows progress
        // toward the cheapest token item still locked.
        if ( mysteryBoxAnimRemain <= 0.0f )
        {
            mysteryBoxAnimRemain = 0.0f;
            m_RewardLabel.text   = string.Format( mysteryBoxType, mysteryBoxTarget, LocalisationManager.
                                                                                              Instance.
                                                                                              GetLocalisationPlural( mysteryBoxReward.m_Id,
                                                                                                                     mysteryBoxTarget ) );

            if ( mysteryBoxReward.m_Id == "MysteryBox_Token" )
            {
                StoreItem   nextUnlock      = NextUnlockItem();

                if ( nextUnlock != null )
                {
                    int current = 0;
                    User.Instance.GetSetting( string.Format( "Tokens_{0}", CharacterManager.Instance.CharacterName ), out current );

                    tokenProgress.gameObject.SetActive( true );
                    // Progress is the character's saved token count divided by that item's first
                    // token cost; for example, 30 of 120 gives 0.25 and the text 30/120.
                    tokenProgress.value         = (float)current / (float)( (EvneDor.MiderelTrollRace2.StoreItems.TokenPackage)nextUnlock.Costs[0] ).Tokens;
                    tokenProgressText.text      = string.Format( "{0}/{1}", current, ( (EvneDor.MiderelTrollRace2.StoreItems.TokenPackage)nextUnlock.Costs[0] ).Tokens );

                    string  texturePath         = StoreItemExtensions.GetClothingItemTexturePath( nextUnlock,
                                                                                                  CharacterManager.Instance.CharacterIndex );
                    Texture2D   icon    = Resources.Load<Texture2D>( texturePath );

                    tokenProgressSprite.mainTexture = icon;
                }
            }
            else
            {
                tokenProgress.gameObject.SetActive( false );
            }

            // Zeroing the target makes this the last reveal pass, so Update stops calling here.
            mysteryBoxTarget     = 0;

            m_ContinueButton.gameObject.SetActive( true );
        }
        else
        {
            int     current = mysteryBoxTarget;

            // Quantities up to 10 show the final number at once. Above 10 the number counts up;
            // for example, a target of 200 halfway through shows 100, truncated to an int.
            if ( mysteryBoxTarget > 10 )
            {
                current  = (int)Mathf.Lerp( 0.0f, (float)mysteryBoxTarget, 1.0f - (float)mysteryBoxAnimRemain / (float)kMysteryBoxAnimDuration );
            }

            m_RewardLabel.text   = string.Format( mysteryBoxType,
                                                  current,
                                                  LocalisationManager.Instance.
                                                                      GetLocalisationPlural( mysteryBoxReward.m_Id,
                                                                                             current ) );

            // The token bar is recomputed every frame with the same values used at completion.
            if ( mysteryBoxReward.m_Id == "MysteryBox_Token" )
            {
                StoreItem   nextUnlock      = NextUnlockItem();

                if ( nextUnlock != null )
                {
                    int     currentTokens    = 0;
                    User.Instance.GetSetting( string.Format( "Tokens_{0}", CharacterManager.Instance.CharacterName ), out currentTokens );

                    tokenProgress.gameObject.SetActive( true );
                    tokenProgress.value         = (float)( currentTokens ) /
                                                  (float)( (EvneDor.MiderelTrollRace2.StoreItems.TokenPackage)nextUnlock.Costs[0] ).
                                                  Tokens;
                    tokenProgressText.text      = string.Format( "{0}/{1}",
                                                                 ( currentTokens ),
                                                                 ( (EvneDor.MiderelTrollRace2.StoreItems.TokenPackage)nextUnlock.Costs[0] ).Tokens );

                    string  texturePath         = StoreItemExtensions.GetClothingItemTexturePath( nextUnlock,
                                                                                                  CharacterManager.Instance.CharacterIndex );
                    Texture2D   icon    = Resources.Load<Texture2D>( texturePath );

                    tokenProgressSprite.mainTexture = icon;
                }
            }
            else
            {
                tokenProgress.gameObject.SetActive( false );
            }
        }
    }

    public void OpenPrizePanel()
    {
        MysteryBoxPrizePopup.Instance.ShowMenu();
    }

    public void Update()
    {
        // Runs the reveal only while this screen is active and a prize quantity is pending.
        if ( IsScreenActive && mysteryBoxTarget > 0 )
        {
            MysteryBoxUpdate();
        }
    }

    /// <summary>
    /// Returns the enabled, token-priced item for the current character that the user has not
    /// bought and that costs the fewest tokens, or null when none qualifies. Only the first cost
    /// entry is considered.
    /// </summary>
    public StoreItem    NextUnlockItem()
    {
        // Find uncollected token sets.
        StoreItem[]     nextUnlocks     = (from lStoreFront in SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList
                                           from lItem in lStoreFront.Items
                                           where lItem.ItemEnabled &&
                                                 lItem.Costs.Length > 0 &&
                                                 lItem.Costs[0] is EvneDor.MiderelTrollRace2.StoreItems.TokenPackage &&
                                                 lItem.CheckCharacter( CharacterManager.Instance.CharacterName ) &&
                                                 !User.Instance.CheckPurchase( lItem.ItemId )
                                           orderby ((EvneDor.MiderelTrollRace2.StoreItems.TokenPackage)lItem.Costs[0]).Tokens
                                           select lItem).ToArray();

        // Return the top one.
        return nextUnlocks.FirstOrDefault();
    }
}
