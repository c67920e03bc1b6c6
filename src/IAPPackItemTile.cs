/*
 * Shows one in-app purchase pack as a tile: product image, localised name, the objective and
 * progress of the mission tied to the pack, and one instantiated entry per reward. Init must run
 * first; it stores the item and store front, locks the buy button and padlock to mission
 * completion, and swaps the bottom panel for a tick when the pack is owned. Toggle expands or
 * collapses the tile, closing any other open tile through the shared static field.
 * BuyButtonPressed subscribes to StoreManager's PurchaseComplete before starting the purchase, and
 * OnDestroy removes that subscription.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;

public class IAPPackItemTile : MonoBehaviour
{
    /// <summary>
    /// Max of 1 open items allowed at any time
    /// </summary>
    private static IAPPackItemTile m_OpenTile;

    [SerializeField] UISprite m_ProductImage;
    [SerializeField] UILabel m_ProductName;
    [SerializeField] UIButton m_BuyButton;
    [SerializeField] GameObject m_Padlock;
    [SerializeField] UILabel m_objective;
    [SerializeField] GameObject m_rewardPrefab;
    [SerializeField] GameObject m_bottomPanel;
    [SerializeField] GameObject m_tick;
    [SerializeField] UIGrid m_rewardGrid;
    [SerializeField] BadgeComponent m_expandBadge;
    [SerializeField] BadgeComponent m_purchaseBadge;
    [SerializeField] ClippedProgressBar m_progress;

    /// <summary>
    /// These buttons respond only while the tile is open. Toggle switches each one's enabled flag
    /// and its BoxCollider2D together, so every entry needs a BoxCollider2D.
    /// </summary>
    [SerializeField] UIButton[] m_DisableIfClosed;


    /// <summary>
    /// Runs at the end of every Toggle, after IsOpen and the buttons have been updated.
    /// </summary>
    [SerializeField] List<EventDelegate> m_OnToggle;

#region Variables
    private StoreItem m_StoreItem;
    private string m_StoreFront;
    private UIDragScrollView m_DragScrollView;

#endregion

#region Get Set
    /// <summary>
    /// Gets the store item the tile represents.
    /// </summary>
    public StoreItem StoreItem { get { return m_StoreItem; } }

    /// <summary>
    /// Gets a value indicating whether this <see cref="IAPPackItemTile"/> is open.
    /// </summary>
    /// <value><c>true</c> if is open; otherwise, <c>false</c>.</value>
    public bool IsOpen { get; private set; }

    #endregion

    /// <summary>
    /// Removing the handler here stops StoreManager from calling back into a destroyed tile after
    /// BuyButtonPressed subscribed it. Removing a handler that was never added does nothing.
    /// </summary>
    void OnDestroy()
    {
        StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;
    }

    /// <summary>
    /// Initialise the specified store item and store front.
    /// </summary>
    /// <param name="lStoreItem">L store item. The store item the tile shows.</param>
    /// <param name="lStoreFront">L store front. Name of the store front being used.</param>
    public void Init(StoreItem lStoreItem, string lStoreFront, bool owned)
    {
        IsOpen = false;
        m_StoreItem = lStoreItem;
        m_StoreFront = lStoreFront;

        // Clears reward entries from any earlier Init, so entries do not pile up when a tile is
        // initialised again.
        Generic.DestroyChildren(m_rewardGrid.gameObject);

        // The mission must be found for the item. Its text, progress and completion drive the
        // objective label, the progress bar, the buy button and the padlock.
        Mission pMission = MissionManager.Instance.GetMissionFromStoreItem(lStoreItem);

        UI.Instance.SetSprite(m_ProductImage, lStoreItem.GetSpriteName());
        m_ProductName.text = LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}", m_StoreItem.Name));

        m_objective.text = pMission.GetMissionText();
        m_progress.SetValue(pMission.CurrentCounter / pMission.GetScaledTarget(), 0);

        m_BuyButton.gameObject.SetActive(pMission.IsComplete());

        // Badge identifiers come from ItemId; for example, item 12 gives "Pack_12" and
        // "Expand_12".
        m_purchaseBadge.BadgeIdentifier = string.Format("Pack_{0}", m_StoreItem.ItemId);
        m_expandBadge.BadgeIdentifier = string.Format("Expand_{0}", m_StoreItem.ItemId);

        // The padlock is the opposite of the buy button: a complete mission shows the button and
        // hides the padlock.
        m_Padlock.gameObject.SetActive(!pMission.IsComplete());

        m_bottomPanel.SetActive(!owned);
        m_tick.SetActive(owned);

        for(int i = 0; i < lStoreItem.Rewards.Length; ++i)
        {
            // ObjectTagRewardPackage rewards get no entry. Every other reward gets a prefab
            // instance with an icon and a description line.
            if (lStoreItem.Rewards [i] is ObjectTagRewardPackage)
                continue;

            GameObject pReward = Instantiate(m_rewardPrefab) as GameObject;
            UISprite iconsprite = pReward.GetComponentInChildren<UISprite>();
            UI.Instance.SetSprite(iconsprite, _GetRewardImage(lStoreItem.Rewards[i]));
            UILabel text = pReward.GetComponentInChildren<UILabel>();

            text.text = _GetRegularDescription(lStoreItem.Rewards[i]);

            Generic.ObjectAttach(pReward.transform, m_rewardGrid.transform);
            // Asks the grid to lay out its children again so each new entry takes its place.
            m_rewardGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// Only UIDragScrollViews present when this is called are updated, so reward entries created by
    /// Init are covered only if this runs after Init.
    /// </summary>
    public void SetDragControl(UIScrollView lScrollView)
    {
        UIDragScrollView[] pViews = GetComponentsInChildren<UIDragScrollView>();
        for(int i = 0; i < pViews.Length; ++i)
        {
            pViews[i].scrollView = lScrollView;
        }
    }

    #region Buy

    /// <summary>
    /// Handles the Buy button pressed action
    /// </summary>
    public void BuyButtonPressed()
    {
        // Removing before adding keeps one subscription no matter how often the button is pressed,
        // so the success handler runs once per completed purchase.
        StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;
        StoreManager.Instance.PurchaseComplete += _OnPurchaseSuccess;

        StoreManager.Instance.ShopBuyCallback(m_StoreItem, m_StoreFront);
    }

    /// <summary>
    /// The purchased item is not checked: any completed purchase while subscribed rebuilds the
    /// packs tab, clears the "ActiveIAPMission" setting and asks MissionManager to pick the next
    /// active mission.
    /// </summary>
    private void _OnPurchaseSuccess(object lSender, StoreItem lStoreItem)
	{
        ShopPage.Instance.PopulateIAPPacksTab();
        User.Instance.ClearSetting("ActiveIAPMission");
        MissionManager.Instance.FindActiveMissionForIAPPack();
	}

    private void RefreshDisplay()
    {

    }

    private int _GetRewardCount()
    {
        if (m_StoreItem != null)
        {
            for (int i = 0; i < m_StoreItem.Rewards.Length; i++)
            {
                if (m_StoreItem.Rewards[i] is GenericRewardPackage)
                {
                    return (m_StoreItem.Rewards[i] as GenericRewardPackage).Count;
                }
            }
        }
        return 0;
    }

#endregion

    private bool _HasCost(StoreItem lStoreItem)
    {
        return lStoreItem != null && lStoreItem.Costs != null && lStoreItem.Costs.Length > 0;
    }

    public void Toggle()
    {
        // Another open tile is closed first. m_OpenTile is cleared before that tile's Toggle, so
        // the nested call finds no other open tile and only flips itself closed. For example, with
        // A open and B toggled, A closes and runs its callbacks, and then B opens and becomes
        // m_OpenTile.
        if(m_OpenTile != null && m_OpenTile != this)
        {
            IAPPackItemTile openTile = m_OpenTile;
            m_OpenTile = null;
            openTile.Toggle();
        }

        IsOpen = !IsOpen;

        if(IsOpen)
        {
            m_OpenTile = this;
        }
        else if(m_OpenTile == this)
        {
            m_OpenTile = null;
        }

        for(int i = 0; i < m_DisableIfClosed.Length; ++i)
        {
            m_DisableIfClosed[i].enabled = IsOpen;
            // Each button's colour state is reset to Normal at once, so a button disabled while
            // pressed or hovered does not keep that tint.
            m_DisableIfClosed[i].SetState( UIButtonColor.State.Normal, true);
            m_DisableIfClosed[i].GetComponent<BoxCollider2D>().enabled = IsOpen;
        }

        EventDelegate.Execute(m_OnToggle);
    }

    /// <summary>
    /// Gets the description for a reward
    /// </summary>
    /// <returns>Description of a reward</returns>
    /// <param name="pReward">Package of info relating to the reward.</param>
    private string _GetRegularDescription(StoreRewardPackage pReward)
    {
        string strReturn = string.Empty;
        if (pReward is CoinRewardPackage)
        {
            CoinRewardPackage cRew = pReward as CoinRewardPackage;
            strReturn = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", cRew.Coins));
        }
        else if (pReward is GemRewardPackage)
        {
            GemRewardPackage cRew = pReward as GemRewardPackage;
            strReturn = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", cRew.Gems));
        }
        else if (pReward is SkateboardRewardPackage)
        {
            SkateboardRewardPackage cRew = pReward as SkateboardRewardPackage;
                strReturn = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", cRew.Count));
        }
        else if (pReward is BoostStartRewardPackage)
        {
            BoostStartRewardPackage cRew = pReward as BoostStartRewardPackage;
                strReturn = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", cRew.Count));
        }
        else if (pReward is ScoreMultiplierBooster)
        {
            ScoreMultiplierBooster cRew = pReward as ScoreMultiplierBooster;
                strReturn = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", cRew.Count));
        }
        else
        {
            Debug.LogError("Unexpected reward type " + pReward.GetType().ToString());
        }

        return strReturn;
    }

    /// <summary>
    /// Gets the image for a reward
    /// </summary>
    /// <returns>Path to image for a reward</returns>
    /// <param name="pReward">Package of info relating to the reward.</param>
    private string _GetRewardImage(StoreRewardPackage pReward)
    {
        if (pReward is CoinRewardPackage)
        {
            return "Icon_Graphic_Coin";
        }
        else if (pReward is GemRewardPackage)
        {
            return "Icon_Graphic_Gem";
        }
        else if (pReward is SkateboardRewardPackage)
        {
            return "Icon_Graphic_Skateboard";
        }
        else if (pReward is BoostStartRewardPackage)
        {
            return "Icon_Graphic_BoostStart";
        }
        else if (pReward is ScoreMultiplierBooster)
        {
            return "Icon_Graphic_ScoreBoost";
        }
        else
        {
            Debug.LogError("Unexpected reward type " + pReward.GetType().ToString());
        }

        return string.Empty;
    }

    /// <summary>
    /// Lets callers override the buy button visibility that Init sets from mission completion.
    /// </summary>
    public void SetBuyButtonVisible(bool lVisible)
    {
        m_BuyButton.gameObject.SetActive(lVisible);
    }
}
