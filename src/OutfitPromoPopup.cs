/*
 * Drives a timed outfit sale popup. ProcessBulletins narrows the server sale bulletins down to one
 * BulletinData: an unowned item, an enabled and unlocked character, a live time window and the
 * lowest Priority value. SetBulletins stores it in m_Data. ShowMenu fills the price, powerup text
 * and thumbnails from that data, records a per-item first-show time in user settings, and poses
 * the character model half a second later. Update counts down to endTime and hides the popup once
 * that time passes, while ReadyToDisplayMessage, IsTimerValid and InitialMainMenuTrigger decide
 * whether the message and the main menu tile may appear. Buying runs through PurchasePressed,
 * PurchaseProduct and OnPurchaseComplete, which writes the granted outfit pieces to user settings
 * and closes the popup.
 */
using System;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;

public class OutfitPromoPopup : UISingletonScreen<OutfitPromoPopup>, IMessage
{
    /// <summary>
    /// Per-sale state built by ProcessBulletins. startTime and endTime are local times converted
    /// from millisecond epoch stamps, and endTime already reflects any per-user TimeWindow.
    /// </summary>
    public class BulletinData
    {
        public OutfitSaleBulletin bulletin;
        public eAvatar character;
        /// <summary>
        /// Keyed by "Gear", "Skateboard" and "Headgear". ProcessBulletins always adds all three,
        /// with an empty string for a slot the bulletin does not grant, so SetupCharacterForPopup
        /// can index them without checks.
        /// </summary>
        public Dictionary<string, string> clothingIds;
        /// <summary>
        /// Store item for the first non-empty slot in the order Gear, Skateboard, Headgear. It
        /// drives the thumbnail, the title and the powerup text.
        /// </summary>
        public EvneDor.Store.Core.StoreItem chosenItem;
        public DateTime startTime;
        public DateTime endTime;
    }

    [Serializable()]
    public class CharacterInfo
    {
        [SerializeField]
        private string _debugName;
        public CharacterManager.WindowDisplayData displayData;
    }

    /// <summary>
    /// Indexes m_CharacterInfo by the numeric value of the chosen eAvatar, so the inspector array
    /// needs an entry at every value that can be picked. It also requires m_Data to be set.
    /// </summary>
    public CharacterInfo CurrentCharacterInfo
    {
        get
        {
            return m_CharacterInfo[(int)m_Data.character];
        }
    }

    public static bool DidJustShow
    {
        get
        {
            return m_DidJustShow;
        }
    }

    private PopupCharacterHandler m_CharacterHandler = new PopupCharacterHandler();

    protected override string m_ScreenName { get { return "OutfitPromo"; } }

    /// <summary>
    /// Set to true once a price is shown. It stays false when an in-app price lookup returns empty
    /// or "ERROR", and in that case PurchasePressed shows the connectivity error instead of buying.
    /// </summary>
    private bool m_IsValidPrice;
    private static string m_PriceString = string.Empty;

    /// <summary>
    /// Setting keys are these prefixes followed by the reward item's ItemId, so each sale item
    /// keeps its own shown flag and its own first-show timestamp.
    /// </summary>
    private const string POPUP_SHOWN = "OutfitPromoHasFirstShown_ItemV2";
    private const string FIRST_SHOW_TIME = "OutfitPromoFirstShowTime_ItemV2";
    private const bool USE_FALLBACK = false;

    [Header("-= Popup Specific =-")]
    [SerializeField]
    private UILabel m_TimerLabel;
    [SerializeField]
    private PriceRewardLabel m_PriceLabel;       
    [SerializeField]
    private UILabel m_OfferLabel;
    [SerializeField]
    private GameObject m_BuyButton;
    [SerializeField]
    private UILabel m_TitleLabel;

    [Header("-= Thumbnails =-")]
    [SerializeField]
    private UITexture m_ItemThumbnail;
    [SerializeField]
    private UITexture m_ItemWhiteFadeThumbnail;

    [Header("-= Character Specific =-")]
    [SerializeField]
    private CharacterInfo[] m_CharacterInfo;
    public Transform m_CharacterAnchor;

    FFWindow m_Window;

    BulletinData m_Data;
    static bool m_DidJustShow = false;

    bool m_PrevCutsceneCamera;

    /// <summary>
    /// Localised time-left text plus a space. It is set in ShowMenu and put in front of the
    /// countdown by Update on every frame.
    /// </summary>
    string m_Prefix;

    Camera m_UICamera;

    /// <summary>
    /// When ticked in the inspector, Update repositions the character every frame through the
    /// handler.
    /// </summary>
    public bool m_TestCharacterPosition;

    /// <summary>
    /// Bulletin JSON that OnTestMessage uses when no server bulletin is held.
    /// </summary>
    [Multiline()]
    [SerializeField]
    String debugOutfitSaleBulletinJSON;

    #region PopupSetup

    public override void Awake()
    {
        base.Awake();

        // Takes the first FFWindow found among the children, inactive ones included.
        m_Window = GetComponentsInChildren<FFWindow>(true)[0];
        // Looks the UI camera up by its scene object name.
        m_UICamera = GameObject.Find("_UICamera Fore").GetComponent<Camera>();

        if (m_UICamera == null)
        {
            Debug.LogError("[OutfitPromoPopup] Expected to find a UICamera!");
        }

    }

    public override void ShowMenu()
    {
        base.ShowMenu();

        // Nothing can be shown without a chosen bulletin, so the screen closes straight away.
        if (m_Data == null)
        {
            HideMenu();
            return;
        }        

        // Only the first entry of Costs sets the price. Gem and coin costs are shown at once. Any
        // other cost is treated as an in-app purchase cost, and its localised price arrives later
        // through a callback.
        if (m_Data.bulletin.RewardItem.Costs[0] is GemPackage)
        {
            GemPackage gemPackage = m_Data.bulletin.RewardItem.Costs[0] as GemPackage;
            m_BuyButton.SetActive(true);
            m_PriceLabel.Set(gemPackage.Gems.ToString(), PriceRewardLabel.PriceRewardType.Gems, null);
            m_IsValidPrice = true;
        }
        else if (m_Data.bulletin.RewardItem.Costs[0] is CoinPackage)
        {
            CoinPackage coinPackage = m_Data.bulletin.RewardItem.Costs[0] as CoinPackage;
            m_BuyButton.SetActive(true);
            m_PriceLabel.Set(coinPackage.Coins.ToString(), PriceRewardLabel.PriceRewardType.Coins, null);
            m_IsValidPrice = true;
        }
        else
        {
            // The callback may run after ShowMenu returns. Until it runs, m_IsValidPrice keeps
            // whatever value it held before.
            InAppPurchaseManager.Instance.GetCostOfItem((EvneDor.Store.Core.InAppPurchaseCost)m_Data.bulletin.RewardItem.Costs[0], (string costString) =>
            {
                m_BuyButton.SetActive(true);

                // An empty or "ERROR" result shows the generic Buy label and makes PurchasePressed
                // refuse the purchase.
                if (string.IsNullOrEmpty(costString) || costString.Equals("ERROR"))
                {
                    m_PriceLabel.Set(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()), PriceRewardLabel.PriceRewardType.IAP, null);
                    m_IsValidPrice = false;
                }
                else
                {
                    m_PriceLabel.Set(costString, PriceRewardLabel.PriceRewardType.IAP, null);
                    m_IsValidPrice = true;
                }
            });
        }

        string toSet = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Update_Ability_SpringBoots.ToString());
        toSet = string.Format(toSet, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.New_Outfit.ToString()), 25);
        m_OfferLabel.text = toSet;

        //Stops this promo from triggering again
        SingletonMonoBehaviour<User>.Instance.SetSetting(POPUP_SHOWN + m_Data.bulletin.RewardItem.ItemId, true);

        
        // The first-show time is written only once per item, as UTC milliseconds since 1970.
        // RecalcTimeForActive then rebuilds endTime so that a TimeWindow sale counts from this
        // moment. For example, a TimeWindow of 86400000 with a first show at T gives an end one
        // day after T.
        string key = FIRST_SHOW_TIME + m_Data.bulletin.RewardItem.ItemId;
        long firstTime = 0;

        if (!SingletonMonoBehaviour<User>.Instance.GetSetting(key, out firstTime))
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting(FIRST_SHOW_TIME + m_Data.bulletin.RewardItem.ItemId, (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds);
            RecalcTimeForActive(m_Data);
        }

        // Both thumbnails load the same Resources texture, whose path depends on the item and the
        // character index.
        m_ItemThumbnail.mainTexture = Resources.Load<Texture2D>(m_Data.chosenItem.GetClothingItemTexturePath((int)m_Data.character));
        m_ItemWhiteFadeThumbnail.mainTexture = Resources.Load<Texture2D>(m_Data.chosenItem.GetClothingItemTexturePath((int)m_Data.character));

        m_TitleLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_Data.chosenItem.GetLocaleId());

        LocalisationEnum powerupLocaliseEnum = LocalisationEnum.Any;
        string powerupValue = string.Empty;
        string powerupDuration = string.Empty;

        // The label stays hidden until a powerup localisation key is found below. An outfit whose
        // power maps to no key shows no offer line.
        m_OfferLabel.gameObject.SetActive(false);

        // Items whose names start with "Skateboard" take their power from upgrade entries. Any
        // other item uses its outfit power, whose m_Value fills the power value argument.
        if (m_Data.chosenItem.Name.StartsWith("Skateboard"))
        {
            //Its a skateboard
            OutfitPowerManager.SkateboardPower skateboardPower = GetDisplayableSkateboardPower(m_Data.chosenItem.Name);

            // A null result, or a TrailEffect power, leaves the key at Any. That later logs an
            // error and keeps the offer label hidden.
            if (skateboardPower != null)
            {
                switch (skateboardPower.m_PowerType)
                {
                    case eSkateboardPower.TrailEffect:
                        break;
                    case eSkateboardPower.SpeedBoost:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_Speed;  
                        break;
                    case eSkateboardPower.Magnet:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_ShortMagnet;
                        break;
                    case eSkateboardPower.Invincibility:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_Invulverability;
                        break;
                    case eSkateboardPower.ComboMultiplier:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_Combo;
                        break;
                    case eSkateboardPower.GrindRecharging:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_GrindRecharge;
                        break;
                    case eSkateboardPower.JumpHeight:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_JumpHeight;
                        break;
                    case eSkateboardPower.CoinMultiplier:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_CoinMultiplier;
                        break;
                    case eSkateboardPower.Teleport:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_Teleport;
                        break;
                    default:
                        break;
                }
            }
        }
        else
        {
            //Its like gear or something that has additional powerups
            OutfitPowerManager.OutfitPower outfitPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(m_Data.chosenItem.Name);

            if (outfitPower != null)
            {
                powerupValue = outfitPower.m_Value.ToString();

                switch (outfitPower.m_PowerType)
                {
                    case eOutfitPower.SkateboardTimer:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_Skateboard_Short;
                        break;
                    case eOutfitPower.DoubleJumpTimer:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_SpringBoots_Short;
                        break;
                    case eOutfitPower.MagnetTimer:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_Magnet_Short;
                        break;
                    case eOutfitPower.PointsDistance:
                        powerupLocaliseEnum = LocalisationEnum.UpdateAbility_DistancePoints_Short;
                        break;
                    case eOutfitPower.WingSuitTimer:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_Wingsuit_Short;
                        break;
                    case eOutfitPower.SkateboardCooldownTimer:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_Grind_Short;
                        break;
                    case eOutfitPower.ScoreMultiplierTimer:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_ScoreMultiplier_Short;
                        break;
                    case eOutfitPower.PointsDuckJump:
                        powerupLocaliseEnum = LocalisationEnum.Update_Ability_JumpPoints_Short;
                        break;
                    default:
                        break;
                }
            }


        }

        // Any serves as the not-found marker. The localised string receives the New_Outfit text as
        // {0}, the power value as {1} and an empty duration as {2}.
        if(powerupLocaliseEnum == LocalisationEnum.Any)
        {
            Debug.LogError("Outfit has invlaid powerup, unable to display powerup label");
        }
        else
        {
            m_OfferLabel.gameObject.SetActive(true);
            m_OfferLabel.text = string.Format(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(powerupLocaliseEnum.ToString()),      //Base Ability Text
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.New_Outfit.ToString()),              
                powerupValue,
                powerupDuration);                                     //Duration
        }
           
        // Refreshes the main menu tile, which now sees the shown flag set above.
        InitialMainMenuTrigger();
        m_Prefix = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " ";

        // Tags purchases as coming from the popup. HideMenu sets the location back to Unknown.
        SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;

        // Character setup is delayed by half a second. HideMenu cancels the pending call, so a
        // popup closed quickly does not pose the character afterwards.
        Invoke("SetupCharacterForPopup", 0.5f);
    }

    public void SetupCharacterForPopup()
    {       
        // Needs m_Data. It passes all three slot ids to the handler, empty ones included.
        m_CharacterHandler.SetupCharacterForPopup(CurrentCharacterInfo.displayData, m_Data.character, m_Data.clothingIds["Gear"], m_Data.clothingIds["Headgear"], m_Data.clothingIds["Skateboard"]);
    }

    /// <summary>
    /// Undoes what ShowMenu and PurchaseProduct set up: the pending character call, the purchase
    /// and back-button handlers, the store location and the posed character.
    /// </summary>
    public override void HideMenu()
    {
        CancelInvoke("SetupCharacterForPopup");

        base.HideMenu();
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= CancelButtonCallback;
        SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;

        m_CharacterHandler.ResetCharacter();
    }

    #endregion


    /// <summary>
    /// Runs every frame but does nothing while the screen is inactive.
    /// </summary>
    public void Update()
    {
        if (!IsScreenActive)
            return;

        if (!HasBulletinData)
        {
            Debug.LogError("Was not expecting this");
            HideMenu();
            return;
        }

        if (m_TestCharacterPosition)
        {
            m_CharacterHandler.UpdateCharacterPosition();
        }

        // endTime is a local time, so it is compared against DateTime.Now rather than UtcNow.
        if (DateTime.Now > m_Data.endTime)
        {
            HideMenu();
        }
        else
        {

            m_TimerLabel.text = m_Prefix + GetTimeRemainingAsString();
        }
    }

    #region message manager

    /// <summary>
    /// Message system hooks with no work to do here. The popup reads its own m_Data instead.
    /// </summary>
    public void MessageSetup(MessageManager.MessageData pMsg)
    {

    }

    public void OnMessageManagerWillShow()
    {

    }

    /// <summary>
    /// Builds a test message to try trigger the message via the UI or test button. Just make sure that the above methods mark it as able to display otherwise MMenu will not show it
    /// </summary>
    public void OnTestMessage(out object pMessageData)
    {
        // if there's no bulletin saved, use the local (fallback local json) to create one.
        if (!HasBulletinData)
        {
            //The info should not be popup time specific as you should be able to see when the message has changed
            object obj = MiniJSON.Json.Deserialize(debugOutfitSaleBulletinJSON);

            OutfitSaleBulletin serializedBulletin = new OutfitSaleBulletin();
            serializedBulletin.Deserialise((Dictionary<string, object>)obj);

            // A bulletin whose reward item did not parse cannot be shown, so no data is built from
            // it.
            if (serializedBulletin.RewardItem == null)
            {
                Debug.LogError("[OutfitPromo] Test message cannot be created because the reward item cannot be parsed. This is probably because it is a SelnoRelReference object which gets converted by the server. Catch the bulletin data using fiddler and copy that instead of copying JSON directly from the AdminPanel AFTER it has been processed", gameObject);
                pMessageData = null;
                return;
            }

            // The start is moved twelve hours into the past so the test sale is already live
            // whatever stamp the JSON holds. After that, only the end stamp or the TimeWindow
            // limits it.
            serializedBulletin.StartTimestamp = SelnoRelTime.DateTimeToEpoch(DateTime.Now - new TimeSpan(12,0,0), false);

            // Clearing the first-show time restarts any TimeWindow countdown, so repeated tests
            // are not filtered out as expired by ProcessBulletins.
            SingletonMonoBehaviour<User>.Instance.ClearSetting(FIRST_SHOW_TIME + serializedBulletin.RewardItem.ItemId);

            List<OutfitSaleBulletin> bulletins = new List<OutfitSaleBulletin>();
            bulletins.Add(serializedBulletin);

            // Goes through the same filtering as server bulletins, so an owned item or a locked
            // character still yields no data.
            SetBulletins(bulletins);


            Debug.LogWarning("[OutfitPromo] No bulletin received so creating test message data from local JSON");
        }
        else
        {
            Debug.Log("[OutfitPromo] Using server bulletin for test message. Disable internet on startup to trigger local JSON message instead.");
            SingletonMonoBehaviour<User>.Instance.ClearSetting(FIRST_SHOW_TIME + m_Data.bulletin.RewardItem.ItemId);
        }

        // No payload is handed back in either branch.
        pMessageData = null;
    }

    /// <summary>
    /// Gate used by the message system. It returns false when there is no data, when either the
    /// reward bundle or the chosen piece is owned, when local time lies outside start and end, or
    /// when a TimeWindow sale was first shown longer ago than the window.
    /// </summary>
    public bool ReadyToDisplayMessage()
    {
        if (!HasBulletinData)
            return false;

        if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_Data.bulletin.RewardItem.ItemId)
            || SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_Data.chosenItem.ItemId))
            return false;

        if (DateTime.Now < m_Data.startTime || DateTime.Now > m_Data.endTime)
        {
            DebugLog("Invalid time");
            return false;
        }

        //Timer for how long they have after the first lanch of start sale
        if (m_Data.bulletin.TimeWindow > 0)
        {
            string key = FIRST_SHOW_TIME + m_Data.bulletin.RewardItem.ItemId;
            long firstTime = 0;
            long timeNow = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds; ;

            if (!SingletonMonoBehaviour<User>.Instance.GetSetting(key, out firstTime))
            {
                firstTime = 0;
            }

            // A first-show time of zero means the sale was never shown, so its window has not
            // started. For example, a window of 3600000 with a first show 4000000 ms ago gives
            // 4000000 > 3600000, and the message is refused.
            if (firstTime != 0 && timeNow - firstTime > m_Data.bulletin.TimeWindow)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true only when the reward bundle itself is recorded as bought. The chosen piece is
    /// not checked here.
    /// </summary>
    public bool ItemsPurchased()
    {
        if (HasBulletinData && m_Data.bulletin.RewardItem != null && m_Data.bulletin.RewardItem != null)
        {
            if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_Data.bulletin.RewardItem.ItemId))
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    public bool HasBulletinData
    {
        get
        {
            return m_Data != null;
        }
    }

    /// <summary>
    /// Used for the main menu tile. It needs data, an unlocked sale character and time left above
    /// zero. A remaining time longer than a positive TimeWindow also counts as invalid.
    /// </summary>
    public bool IsTimerValid()
    {
        if (!HasBulletinData)
            return false;

        //character not unlocked yet - so dont say sale is valid to show
        if (!SingletonMonoBehaviour<CharacterManager>.Instance.IsCharacterUnlocked((int)m_Data.character))
        {
            DebugLog(m_Data.character + " not unlocked");
            return false;
        }

        TimeSpan? timeRemaining = GetTimeRemaining();

        //If less than 0, this has run out early
        if (timeRemaining != null && (timeRemaining.Value.TotalSeconds <= 0 || (m_Data.bulletin.TimeWindow > 0 && timeRemaining.Value.TotalMilliseconds > m_Data.bulletin.TimeWindow)))
        {
            DebugLog("Timer invalid for sale.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null when no bulletin is held. Otherwise the result turns negative once endTime has
    /// passed.
    /// </summary>
    TimeSpan? GetTimeRemaining()
    {
        if (HasBulletinData)
        {
            return m_Data.endTime - DateTime.Now;            
        }
        else
            return null;
    }

    public string GetTimeRemainingAsString()
    {
        // Falls back to zero when there is no data.
        TimeSpan ts = GetTimeRemaining() == null ? new TimeSpan(0, 0, 0) : GetTimeRemaining().Value;

        return ts.ToReadableStringWithDays();
    }

    /// <summary>
    /// Sets the tile texture whenever data exists. The tile button becomes visible only when the
    /// popup has already been shown for this item, the timer is valid and the bundle is unowned.
    /// </summary>
    public void InitialMainMenuTrigger()
    {
        MainMenuScreen mainMenu = MainMenuScreen.Instance;
        if (HasBulletinData)
        {
            bool firstShown;
            // A missing setting counts as never shown.
            if(!SingletonMonoBehaviour<User>.Instance.GetSetting(POPUP_SHOWN + m_Data.bulletin.RewardItem.ItemId, out firstShown))
            {
                firstShown = false;
            }
            
            bool timerValid = IsTimerValid();
            bool purchased = ItemsPurchased();

            DebugLog("Outfit Promo Coins Tile Requset: FirstShown (" + firstShown + ")  TimerValid(" + timerValid + ")  ItemPurchased(" + purchased + ")");

            SingletonMonoBehaviour<UI>.Instance.GetTexture("ManagedTexture OutfitTile").gameObject.SetActive(true);

            SingletonMonoBehaviour<UI>.Instance.GetTexture("ManagedTexture OutfitTile").mainTexture = Resources.Load<Texture>(m_Data.chosenItem.GetClothingItemTexturePath((int)m_Data.character));

            //Set Button visibility
            mainMenu.SetOutfitPromoVisible(firstShown && timerValid && !purchased);
        }
        else
        {
            mainMenu.SetOutfitPromoVisible(false);
        }
    }

    /// <summary>
    /// Queues this popup through the message system, under the same name as m_ScreenName, when a
    /// MessageManager exists.
    /// </summary>
    public static void CreateMessage()
    {
        if(SingletonMonoBehaviour<MessageManager>.Instance != null)
        {
            SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("OutfitPromo");
        }
    }

    #region Helpers
    /// <summary>
    /// Tries "&lt;base&gt;_Upgrade0" through "&lt;base&gt;_Upgrade2" in order and returns the first
    /// power that is neither None nor TrailEffect, or null when all three fail. For example, if
    /// Upgrade0 is a trail and Upgrade1 a magnet, the Upgrade1 power is returned.
    /// </summary>
    public static OutfitPowerManager.SkateboardPower GetDisplayableSkateboardPower(string lSkateboardBaseName)
    {
        for (int i = 0; i < 3; i++)
        {
            string skateboardName = string.Format("{0}_Upgrade{1}", lSkateboardBaseName, i.ToString());
            OutfitPowerManager.SkateboardPower power = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(skateboardName);

            if (power.m_PowerType != eSkateboardPower.None && power.m_PowerType != eSkateboardPower.TrailEffect)
            {
                return power;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the ItemRef of the first item reference reward whose StoreRef ends with the slot
    /// name, compared case-sensitively. When none matches it returns an empty string, which is how
    /// ProcessBulletins tells that a slot is absent.
    /// </summary>
    static String GetClothingID(OutfitSaleBulletin lBulletin, string lFromStore)
    {
        ItemReferenceReward isReference = null;

        for (int i = 0; i < lBulletin.RewardItem.Rewards.Length; i++)
        {
            isReference = lBulletin.RewardItem.Rewards[i] as ItemReferenceReward;

            if (isReference != null && isReference.StoreRef.EndsWith(lFromStore))
            {
                return isReference.ItemRef;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Rebuilds start and end from the bulletin, so a first-show time stored after the data was
    /// built is taken into account.
    /// </summary>
    static void RecalcTimeForActive(BulletinData lData)
    {
        if (lData != null)
        {
            lData.startTime = UnixTimeStampToDateTime(lData.bulletin.StartTimestamp);
            lData.endTime = _CalculateEndTime(lData.bulletin);
        }
    }

    /// <summary>
    /// With a positive TimeWindow and a stored first-show time, the end is that time plus the
    /// window. Otherwise it is the bulletin's EndTimestamp. Both values are milliseconds since 1970
    /// and come back as local time.
    /// </summary>
    static DateTime _CalculateEndTime(OutfitSaleBulletin lBulletin)
    {
        DateTime endTime;

        if (lBulletin.TimeWindow > 0)
        {
            string key = FIRST_SHOW_TIME + lBulletin.RewardItem.ItemId;
            long firstTime = 0;
            long timeNow = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds; ;

            if (!SingletonMonoBehaviour<User>.Instance.GetSetting(key, out firstTime))
            {
                firstTime = 0;
            }

            Debug.Log("Calculated original show time as: " + firstTime);

            //If its been shown, can use the preference
            if (firstTime > 0)
            {                
                endTime = UnixTimeStampToDateTime(firstTime + lBulletin.TimeWindow);
                DebugLog("First show has occured, calculate based on that time: " + endTime);
                return endTime;
            }
        }

        endTime = UnixTimeStampToDateTime(lBulletin.EndTimestamp);
        DebugLog("Fallback to calculation with standard end time stamp: " + endTime);

        return endTime;
    }

    /// <summary>
    /// Replaces the held sale with whatever ProcessBulletins picks, which may be null. The main
    /// menu tile is refreshed at once only when data exists and the main menu is showing.
    /// </summary>
    public void SetBulletins(List<OutfitSaleBulletin> lBulletins)
    {
        m_Data = ProcessBulletins(lBulletins);

        if (m_Data != null && MainMenuScreen.Instance.IsScreenActive)
        {
            InitialMainMenuTrigger();
        }
    }

    /// <summary>
    /// Drops a bulletin when it is null, not yet started or already ended, owned, past its
    /// TimeWindow, grants no Gear, Skateboard or Headgear, has an owned chosen piece, or has no
    /// enabled and unlocked sale character. The survivor with the smallest Priority value is
    /// returned, or null when none survive.
    /// </summary>
    public static BulletinData ProcessBulletins(List<OutfitSaleBulletin> lBulletins)
    {
        // if there's no bulletins, don't bother searching.
        if (lBulletins == null || lBulletins.Count == 0)
            return null;

        List<BulletinData> dataList = new List<BulletinData>();

        // One UTC millisecond stamp is taken for the whole pass and used only by the TimeWindow
        // check.
        DateTime utcNow = DateTime.UtcNow;

        TimeSpan diff = utcNow.Subtract(new DateTime(1970, 1, 1));

        long timeNow = (long)diff.TotalMilliseconds;

        // Walks the list from the end, so dataList holds the bulletins in reverse input order.
        for (int i = lBulletins.Count - 1; i >= 0; i--)
        {
            if (lBulletins[i] == null || lBulletins[i].RewardItem == null)
                continue;

            BulletinData data = new BulletinData();

            data.bulletin = lBulletins[i];
            data.startTime = UnixTimeStampToDateTime(lBulletins[i].StartTimestamp);
            data.endTime = _CalculateEndTime(lBulletins[i]);


            // check validity against the local time.
            if (data.startTime > DateTime.Now || data.endTime < DateTime.Now)
                continue;

            //skip rewards the user already owns
            if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lBulletins[i].RewardItem.ItemId))
                continue;

            //Check if its outside of the time window
            if (lBulletins[i].TimeWindow > 0)
            {
                string key = FIRST_SHOW_TIME + lBulletins[i].RewardItem.ItemId;
                long firstTime = 0;

                if (!SingletonMonoBehaviour<User>.Instance.GetSetting(key, out firstTime))
                {
                    firstTime = 0;
                }

                if (firstTime != 0 && timeNow - firstTime > lBulletins[i].TimeWindow)
                {
                    continue;
                }
            }

            
            
            data.clothingIds = new Dictionary<string, string>()
            {
                { "Gear",   GetClothingID(data.bulletin, "Gear")},
                { "Skateboard",   GetClothingID(data.bulletin, "Skateboard")},
                { "Headgear",   GetClothingID(data.bulletin, "Headgear")}
            };

            string chosenClothingName = null;
            // Slot order decides the chosen piece: Gear first, then Skateboard, then Headgear.
            if (data.clothingIds["Gear"].Length > 0)
            {
                chosenClothingName = "Gear";
            }
            else if(data.clothingIds["Skateboard"].Length > 0)
            {
                chosenClothingName = "Skateboard";
            }
            else if(data.clothingIds["Headgear"].Length > 0)
            { 
                chosenClothingName = "Headgear";
            }
            else
            {
                Debug.LogError("[OutfitPromo] Invalid bulletin. Expected some Gear, Skateboard or HeadGear in OutfitPromoBulletin");
                continue;
            }

            data.chosenItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(
                        chosenClothingName,
                        data.clothingIds[chosenClothingName]);

            // Owning only the chosen piece is enough to drop the sale.
            if(SingletonMonoBehaviour<User>.Instance.CheckPurchase(data.chosenItem.ItemId))
            {
                //Cant purchase it already has
                continue;
            }

            //Characters the outfit can be sold for
            eAvatar[] sellingChars = data.bulletin.RewardItem.GetCharacters();

            // Index into sellingChars, where -1 means no character qualified. For example, with
            // three sale characters of which the first and third are enabled and unlocked, and
            // neither is the preferred one, the loop ends at 2 and the third character is chosen.
            int priority = -1;

            //Pick the last character that is enabled and unlocked, unless the preferred character is found first
            for (int n = 0; n < sellingChars.Length; n++)
            {
                //check if character is unlocked and selected
                if (SingletonMonoBehaviour<CharacterManager>.Instance.IsCharacterEnabled((int)sellingChars[n]) && SingletonMonoBehaviour<CharacterManager>.Instance.IsCharacterUnlocked((int)sellingChars[n]))
                {
                    priority = n;

                    //The preferred character takes precedence, so stop looking
                    if (sellingChars[n] == eAvatar.Ronaldo)
                        break;
                }
            }

            //Character cant be selected
            if (priority == -1)
                continue;

            data.character = sellingChars[priority];

            if (data.character == eAvatar.None)
                continue;

            // Recomputes the same times as above, now that all checks have passed.
            RecalcTimeForActive(data);

            dataList.Add(data);
        }

        if(dataList.Count == 0)
        {
            Debug.Log("[OutfitPromo] All bulletins dismissed");
            return null;
        }

        // The strict less-than below keeps the earlier entry on a tie. After the reversed walk,
        // that is the bulletin that came later in the input list.
        BulletinData chosenData = null;

        //Retrieve next active promo
        for (int i = 0; i < dataList.Count; i++)
        {
            //retain the "winner", which is the one with the lowest priority value
            if (chosenData == null || dataList[i].bulletin.Priority < chosenData.bulletin.Priority)
            {
                chosenData = dataList[i];
            }
        }

        return chosenData;
    }

    /// <summary>
    /// Convert Unix time value to a DateTime object.
    /// </summary>
    /// <param name="unixTimeStamp">The Unix time stamp you want to convert to DateTime.</param>
    /// <returns>Returns a DateTime object that represents value of the Unix time.</returns>
    private static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        // Unix timestamp is milliseconds past epoch
        DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        // The value is read as milliseconds, not seconds, and returned in the device's local time
        // zone.
        dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
        return dtDateTime;
    }
    #endregion

    #region purchase

    /// <summary>
    /// The purchase goes ahead only with internet access and a price that loaded. Otherwise a
    /// localised connectivity error is shown.
    /// </summary>
    public void PurchasePressed()
    {
        //if player tries to purchase an IAP when they seem to have lost internet connection alert
        if (!SingletonMonoBehaviour<GameController>.Instance.HasInternet || !m_IsValidPrice)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                                                                        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()),
                                                                        null,
                                                                        null);
        }
        else
        {
            PurchaseProduct();
        }
    }

    /// <summary>
    /// Removing each handler before adding it keeps a single subscription even if the button is
    /// pressed again. The method passes itself to StoreManager.Purchase as a callback, and a true
    /// result is handled as an immediate completion.
    /// </summary>
    public void PurchaseProduct()
    {

        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= CancelButtonCallback;
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += CancelButtonCallback;

        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += OnPurchaseComplete;
        if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_Data.bulletin.RewardItem, PurchaseProduct))
        {
            OnPurchaseComplete(this, m_Data.bulletin.RewardItem);
        }
    }

    /// <summary>
    /// Ignores completions for other items. Otherwise it detaches itself, records each granted
    /// outfit piece and closes the popup.
    /// </summary>
    private void OnPurchaseComplete(object sender, EvneDor.Store.Core.StoreItem item)
    {
        if (item.ItemId != m_Data.bulletin.RewardItem.ItemId)
            return;

        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;

        DebugLog("OnPurchaseComplete");

        // Settings are written for the first character in the reward's character list.
        eAvatar character = m_Data.bulletin.RewardItem.GetCharacters()[0];

        EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward reference = null;
        EvneDor.Store.Core.StoreFront storeFront = null;
        EvneDor.Store.Core.StoreItem storeItem = null;

        for (int i = 0; i < item.Rewards.Length; i++)
        {
            //If it is an item, set it as purchased for the given character
            if (item.Rewards[i] is EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward)
            {
                reference = item.Rewards[i] as EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward;
                storeFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(reference.StoreRef);
                storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemFromReference(item.Rewards[i] as EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward);

                // Writes the setting "Outfit_<character name>_<store front name>" with the granted
                // item's name. References whose store front is not found are skipped.
                if (storeFront != null)
                {
                    SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Outfit_{0}_{1}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames[(int)character], storeFront.Name), storeItem.Name);
                }
            }
            else
            {
                //assume to be power, it gives additional powers so it needs to save them into the user data - but theres nothing to save here
            }
        }

        // Resets the game's character before HideMenu resets the popup's own character handler.
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter();

        HideMenu();
    }

    /// <summary>
    /// Hooked to the wait panel's back button while a purchase runs. It hides that panel and closes
    /// the popup, and HideMenu then unhooks it.
    /// </summary>
    public void CancelButtonCallback()
    {
        DebugLog("CancelButtonCallback");
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        HideMenu();
    }
    #endregion

    /// <summary>
    /// The body is empty, so DebugLog calls have no effect.
    /// </summary>
    static void DebugLog(string lMessage)
    {
    }

    /// <summary>
    /// Explicit interface member that forwards to the screen's own IsScreenActive.
    /// </summary>
    bool IMessage.IsScreenActive
    {
        get
        {
            return IsScreenActive;
        }
    }
}
