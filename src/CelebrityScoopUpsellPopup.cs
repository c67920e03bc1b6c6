/*
 * Shows a popup that animates the player's weekly hunt token total toward the grand-prize amount,
 * offers the hunt's reward product as a purchase or a free unlock, and previews a character
 * wearing that reward. ShowMenu builds the state: the title, the bar's start and target,
 * scoopComplete, the button text from GetProduct, and then the character loaded from the reward's
 * item references. Update advances the bar and refreshes the timer and the character view each
 * frame while the screen is active. PurchaseProduct either equips the reward at once or subscribes
 * store and wait-panel handlers and starts a purchase; those handlers unsubscribe themselves.
 * HideMenu returns the character to its front-end state.
 */
using System;
using UnityEngine;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using System.Collections.Generic;

public class CelebrityScoopUpsellPopup : UISingletonScreen<CelebrityScoopUpsellPopup>
{
	protected override string m_ScreenName { get { return "ScoopUpsellInner"; } }


	#region Properties
	//Label + stuff to see when the upsell will end
	[Header("-= UI Elements =-")]
	public ClippedProgressBar m_overallProgressBar;
	public UILabel m_overallProgressText;
	
	public UILabel m_timeRemain;
	
	public PriceRewardLabel m_price;
	public UILabel m_TitleLabel;
	public UILabel m_PowerupLabel;
	public UILabel m_BuyLabel;
	public UILabel m_OfferLabel;

	public GameObject m_RemainingStar;

    // Update bar independent of game time.
    UIUtil.TimedFloatScoreUpdate barUpdater = new UIUtil.TimedFloatScoreUpdate(1.0f, 0.0f);
    #endregion


   #region Character/Skateboard Display
	[Header("-= Character Rendering =-")]
	[SerializeField] private bool m_ActivelySetCharacter = false;
	/// <summary>
	/// Passed to DisplayCharacterWindow when the popup opens, and to DisplayCharacterPosition every
	/// frame when m_ActivelySetCharacter is true.
	/// </summary>
	[SerializeField] private CharacterManager.WindowDisplayData m_DisplayData;
	private Transform m_CharacterAnchor = null;
	#endregion

	#region Private Variables
	/// <summary>
	/// Set by GetProduct only to fill the price label; PurchaseProduct and the equip calls use
	/// WeeklyHuntManager's RewardProduct instead.
	/// </summary>
	private StoreItem _storeItem;
	/// <summary>
	/// Set in ShowMenu once the stored total reaches the grand-prize quantity; nothing in this
	/// class sets it back to false.
	/// </summary>
	private bool scoopComplete = false;
	#endregion

	public override void ShowMenu()
	{
		base.ShowMenu();
		Debug.Log("Setting up Scoop Upsell Popup");
		//get localisation, assign to m_TitleLabel.text
		m_TitleLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.WeeklyHuntTitle_City),
			
			LocalisationManager.Instance.GetLocalisation( GameController.Instance.CurrentCity)
			);
		
		m_OfferLabel.text = WeeklyHuntManager.Instance.PrizeOfferString;

         // Bit of a hack, but override back button function, as UI just dumps back to the front end,
         // and doesn't trigger close
         GameController.Instance.BackButtonFN = HideMenu;

        MetricsManager.LogEventWithParameters("TokensCollectedThisRun", new Dictionary<string, string> { {"Tokens", UI.Instance.m_Tokens.ToString()} }, false);

        int overallHuntTokensCollected = 0;
        // HuntOverall is treated as already including this run's tokens, so the bar starts at the
        // total before this run and animates up to the current total; with a prize of 100, an
        // overall total of 95 and 10 tokens this run, the target is 0.95 and the start is 0.85.
        User.Instance.GetSetting("HuntOverall", out overallHuntTokensCollected);
        float overallBarTarget = overallHuntTokensCollected / (float) WeeklyHuntManager.Instance.WeeklyHuntGrandPrizeTokenQuantity;
        float overallBarStart = (overallHuntTokensCollected - (int)UI.Instance.m_Tokens) / (float)WeeklyHuntManager.Instance.WeeklyHuntGrandPrizeTokenQuantity;
        // Only the start is clamped; with 130 overall and 10 this run, the start becomes 1.0 but
        // the increment stays 0.1, so the value ends at 1.1, and Update clamps what the bar shows
        // back to 1.0.
        barUpdater.SetCurrentScore(Mathf.Min(overallBarStart, 1.0f));
        barUpdater.IncrementScore(overallBarTarget - overallBarStart);
        if (overallHuntTokensCollected >= WeeklyHuntManager.Instance.WeeklyHuntGrandPrizeTokenQuantity)
        {
            scoopComplete = true;
        }
		// The count is capped at the prize quantity, so a total of 110 against a prize of 100
		// reads "100 / 100".
		m_overallProgressText.text = string.Format("{0} / {1}", Mathf.Min(overallHuntTokensCollected, WeeklyHuntManager.Instance.WeeklyHuntGrandPrizeTokenQuantity), WeeklyHuntManager.Instance.WeeklyHuntGrandPrizeTokenQuantity);

		// GetProduct must run after scoopComplete is worked out above, because it picks Unlock or
		// Buy Now from that flag.
		Debug.Log("Getting Product");
		//find the matching grand prize.
        GetProduct();

		Debug.Log("Setting up Character");
		// Loads the reward outfit or board and sets the power label before DisplayCharacter shows
		// the window.
		SetupCharacterForPopup();
		//actually display the character
		Debug.Log("Displaying Character");
        DisplayCharacter(true);

	}

	/// <summary>
	/// Runs from the overridden back button, from PurchaseProduct and from the purchase-complete
	/// handler; the character is reset before the base class hides the screen.
	/// </summary>
	public override void HideMenu()
	{
		//hide this character from view 
		DisplayCharacter(false); //<--- hide and reset character
		
		base.HideMenu();
	}

	/// <summary>
	/// Runs every frame but does nothing unless this screen is active, so the bar animates only
	/// while the popup is up.
	/// </summary>
	public void Update()
	{
		if (IsScreenActive)
		{
			barUpdater.Update();
			// Clamped because the animated value can go above 1 when the stored total exceeds the
			// prize quantity.
			m_overallProgressBar.value = Mathf.Min(barUpdater.GetCurrentValue(), 1.0f);

			// The remaining time is re-formatted every frame, so the countdown text stays current
			// while the popup is open.
			m_timeRemain.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Missions_Left.ToString()), WeeklyHuntManager.Instance.GetTimeLeftAsString(-1));
			// Turns the cutscene camera flag back on any frame it is found off while the popup is
			// active.
			if(!CutsceneManager.Instance.CutsceneCameraGameObject)
				CutsceneManager.Instance.CutsceneCameraGameObject = true;
			if (m_ActivelySetCharacter)
			{
				CharacterManager.Instance.DisplayCharacterPosition(m_DisplayData);
			}
		}
	}

	/// <summary>
	/// Leads to one of three button states: no upsell hides the price and star and shows Okay; an
	/// upsell with the hunt complete shows Unlock; otherwise it shows Buy Now with the price. The
	/// item is looked up by the hunt's reward category and the current reward product name.
	/// </summary>
	private void GetProduct()
	{
        if (WeeklyHuntManager.Instance.CanUpsellReward())
        {
            _storeItem = StoreManager.Instance.FindItemName(WeeklyHuntManager.Instance.CelebrityScoopRewardProductCategory, WeeklyHuntManager.Instance.GetCurrentRewardProductName());

            m_price.SetFromItem(_storeItem);
			if (scoopComplete == true)
            {
				m_BuyLabel.text = LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Unlock.ToString());

			}
            else
            {
				m_BuyLabel.text = LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Buy_Now_Exclaim.ToString());
			}
            m_price.gameObject.SetActive(true);
			m_RemainingStar.SetActive(true);
		}
		else
        {
            m_price.gameObject.SetActive(false);
			m_RemainingStar.SetActive(false);
			m_BuyLabel.text = LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Okay.ToString());
		}
		Debug.Log ("Product acquisition complete.");

	}
	


	public void PurchaseProduct()
	{
		// Matches the Okay state set by GetProduct: when no upsell is available, the button only
		// closes the popup.
		if( !WeeklyHuntManager.Instance.CanUpsellReward() )
		{
			HideMenu();
			return;
		}

        // A completed hunt unlocks the reward with no store purchase and logs it as Unlocked.
        if (scoopComplete == true)
        {
            WeeklyHuntManager.Instance.EquipReward(WeeklyHuntManager.Instance.RewardProduct);
            MetricsManager.LogEventWithParameters("CelebrityScoopUpsellUnlocked", new Dictionary<string, string> { { "ProductName", WeeklyHuntManager.Instance.RewardProduct.Name}, { "Type","Unlocked"} }, false);            
            HideMenu();
        }
        else
        {
            Debug.Log("PurchaseProduct");
            var n = GameController.Instance.BackButtonFN;
            GameController.Instance.BackButtonFN = n;
            // Each handler is removed before it is added, so pressing the button again does not
            // subscribe it twice and each event runs it once.
            UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
            UI.Instance.OnWaitBackButtonPressed += cancelButtonCallback;
            StoreManager.Instance.PurchaseComplete -= Instance_PurchaseComplete;
            StoreManager.Instance.PurchaseComplete += Instance_PurchaseComplete;
            //set the purchase going
            StoreManager.Instance.Purchase(WeeklyHuntManager.Instance.RewardProduct, PurchaseProduct);
        }
		
	}
	
	/// <summary>
	/// Equips the item the store reports, but the metrics event names WeeklyHuntManager's
	/// RewardProduct. Both handlers are unsubscribed so that later store events do not equip again
	/// or close this popup.
	/// </summary>
	private void Instance_PurchaseComplete (object sender, StoreItem item)
	{
        WeeklyHuntManager.Instance.EquipReward(item);
        MetricsManager.LogEventWithParameters("CelebrityScoopUpsellUnlocked", new Dictionary<string, string> { { "ProductName", WeeklyHuntManager.Instance.RewardProduct.Name }, { "Type", "Purchased" } }, false);            
        Debug.Log("Instance_PurchaseComplete");
		//turn these guys off
		StoreManager.Instance.PurchaseComplete -= Instance_PurchaseComplete;
		UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
		
		//close this popup
		HideMenu();
	}

	
	/// <summary>
	/// Hides the wait panel and drops only itself; the PurchaseComplete handler stays subscribed,
	/// so a purchase that completes later still equips the reward and closes the popup.
	/// </summary>
	private void cancelButtonCallback ()
	{
		//close the wait
		Debug.Log("cancelButtonCallback");
		UI.Instance.DisplayWaitPanelWithCancelButton( false);
		UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
	}
	#region character Related Functions
	
	//helper function to display the character
	private void DisplayCharacter( bool lShow)
	{
		// Showing opens the character window with m_DisplayData and plays BoardCycle; hiding stops
		// the window, resets the character, refreshes the skateboard and plays FrontEnd.
		if( lShow)
		{
			CharacterManager.Instance.DisplayCharacterWindow( m_DisplayData);
			MiderelController.Instance.PlayAnimationInstant( "BoardCycle");
		}
		else
		{
			CharacterManager.Instance.StopDisplayCharacterWindow();
			CharacterManager.Instance.ResetCharacter();
			CharacterManager.Instance.RefreshSkateboard();

			MiderelController.Instance.PlayAnimationInstant( "FrontEnd");
		}
	}

	//this sets up the "right" hipster dude
	//with the "right" display data
	private void SetupCharacterForPopup()
	{
		// A reward with a Gear reference is shown as an outfit, with its headgear, skateboard and
		// outfit power text; a reward without one is shown as a board only, with no hat and the
		// board's power text. Any reference that is not found is passed to LoadCharacter as an
		// empty string.
		string clothingID = GetItemRefID( "Gear");
		
		string hatID = String.Empty;
		string skateboardID = String.Empty;
		
		//if there is no clothes - then there should be a board
		if( String.IsNullOrEmpty( clothingID))
		{
			//get skateboard dl
			skateboardID = GetItemRefID( "Skateboard");
			clothingID = String.Empty; //make sure this is empty, should be already but still
			
			SetBoardPowerText(skateboardID);
		}
		else
		{
			//do stuff for clothes
			hatID = GetItemRefID("Headgear");
			skateboardID = GetItemRefID( "Skateboard");

			SetClothingPowerupText( clothingID);
		}
		CharacterManager.Instance.LoadCharacter( eAvatar.Ronaldo,clothingID, hatID, skateboardID);
	}
	
	public void ResetShadow()
	{
		CharacterManager.Instance.ResetShadow();
	}

	//helper function to get the refid for a loot item in the current
	//run locnation reward system
	private string GetItemRefID( string lFromStore)
	{
		// Walks RewardProduct.Rewards in order, skips entries that are not ItemReferenceReward,
		// and returns the ItemRef of the first whose StoreRef ends with the given suffix. The
		// match is case-sensitive, and an empty string comes back when nothing matches.
		ItemReferenceReward itemRefReward = null;
		StoreItem rewardItem = WeeklyHuntManager.Instance.RewardProduct;
		for( int index = 0; index < rewardItem.Rewards.Length; ++index)
		{
			itemRefReward = rewardItem.Rewards[ index] as ItemReferenceReward;
			if( itemRefReward != null)
			{
				if( itemRefReward.StoreRef.EndsWith( lFromStore))
				{
					return itemRefReward.ItemRef;
				}
			}
		}
		return String.Empty;
	}

	/// <summary>
	/// Maps the outfit's power type to a localisation key, with LocalisationEnum.Any meaning no
	/// mapping. The chosen format string gets the New_Outfit text as its first argument and the
	/// power's value as its second.
	/// </summary>
	public void SetClothingPowerupText(string lClothingID)
	{
		//use outfit manager to get power type and the value of the buff
		OutfitPowerManager.OutfitPower op = OutfitPowerManager.Instance.GetPower(lClothingID);

		//do switch on power type
		LocalisationEnum L_powerType = LocalisationEnum.Any;
		switch (op.m_PowerType)
		{
			case eOutfitPower.SkateboardTimer:
				{
					L_powerType = LocalisationEnum.Update_Ability_Skateboard_Short;
					break;
				}
			case eOutfitPower.DoubleJumpTimer:
				{
					L_powerType = LocalisationEnum.Update_Ability_SpringBoots_Short;
					break;
				}
			case eOutfitPower.MagnetTimer:
				{
					L_powerType = LocalisationEnum.Update_Ability_Magnet_Short;
					break;
				}
			case eOutfitPower.PointsDistance:
				{
					L_powerType = LocalisationEnum.UpdateAbility_DistancePoints_Short;
					break;
				}
			case eOutfitPower.WingSuitTimer:
				{
					L_powerType = LocalisationEnum.Update_Ability_Wingsuit_Short;
					break;
				}
			case eOutfitPower.SkateboardCooldownTimer:
				{
					L_powerType = LocalisationEnum.Update_Ability_Grind_Short;
					break;
				}
			case eOutfitPower.ScoreMultiplierTimer:
				{
					L_powerType = LocalisationEnum.Update_Ability_ScoreMultiplier_Short;
					break;
				}
			case eOutfitPower.PointsDuckJump:
				{
					L_powerType = LocalisationEnum.Update_Ability_JumpPoints_Short;
					break;
				}
			default:
				break;
		}
		// Any power type without a case above lands here; it logs an error and hides the label
		// instead of showing an unformatted string.
		if (L_powerType == LocalisationEnum.Any)
        {
			Debug.LogError("Outfit has invalid powerup, unable to display powerup label");
			m_PowerupLabel.gameObject.SetActive(false);
		}
        else
        {
			m_PowerupLabel.gameObject.SetActive(true);
        	m_PowerupLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(L_powerType.ToString()), LocalisationManager.Instance.GetLocalisation( LocalisationEnum.New_Outfit.ToString()), op.m_Value);
		}
	}
	/// <summary>
	/// Follows the same pattern as SetClothingPowerupText, but reads the board's power through
	/// OutfitPromoPopup.GetDisplayableSkateboardPower and maps eSkateboardPower values.
	/// </summary>
	public void SetBoardPowerText(string lBoardID)
	{	
		//use outfit manager to get power type of the board
		OutfitPowerManager.SkateboardPower op = OutfitPromoPopup.GetDisplayableSkateboardPower(lBoardID);

		//do switch on power type
		LocalisationEnum L_powerType = LocalisationEnum.Any;
		switch (op.m_PowerType)
		{
			case eSkateboardPower.CoinMultiplier:
				{
					L_powerType = LocalisationEnum.SkateboardPower_CoinMultiplier;
					break;
				}
			case eSkateboardPower.ComboMultiplier:
				{
					L_powerType = LocalisationEnum.SkateboardPower_ComboMultiplier;
					break;
				}
			case eSkateboardPower.GrindRecharging:
				{
					L_powerType = LocalisationEnum.SkateboardPower_GrindRecharging;
					break;
				}
			case eSkateboardPower.Invincibility:
				{
					L_powerType = LocalisationEnum.SkateboardPower_Invincibility;
					break;
				}
			case eSkateboardPower.JumpHeight:
				{
					L_powerType = LocalisationEnum.SkateboardPower_JumpHeight;
					break;
				}
			case eSkateboardPower.Magnet:
				{
					L_powerType = LocalisationEnum.SkateboardPower_Magnet;
					break;
				}
			case eSkateboardPower.ScyllaTimer:
				{
					L_powerType = LocalisationEnum.SkateboardPower_ScyllaTimer;
					break;
				}
			case eSkateboardPower.SpeedBoost:
				{
					L_powerType = LocalisationEnum.SkateboardPower_SpeedBoost;
					break;
				}
			case eSkateboardPower.Teleport:
				{
					L_powerType = LocalisationEnum.SkateboardPower_Teleport;
					break;
				}
			case eSkateboardPower.TrailEffect:
				{
					L_powerType = LocalisationEnum.SkateboardPower_TrailEffect;
					break;
				}
			default:
				break;
		}
		
		// An unmapped board power hides the label, just as the outfit version does.
		if (L_powerType == LocalisationEnum.Any)
		{
			Debug.LogError("Skateboard has invalid powerup, unable to display powerup label");
			m_PowerupLabel.gameObject.SetActive(false);
		}
		else
        {
			m_PowerupLabel.gameObject.SetActive(true);
			m_PowerupLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(L_powerType.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.New_Outfit.ToString()), op.m_Value);
		}
	}

	#endregion
}
