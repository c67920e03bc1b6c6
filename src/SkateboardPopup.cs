/*
 * Popup for buying one skateboard with coins or gems. The store item is looked up on first show,
 * and its first cost fills the price label and icon. Each show refreshes the remaining count and
 * marks the store location as Popup until the popup is hidden. A purchase that succeeds dispatches
 * the reward and refreshes both the popup count and the main-menu board count.
 */
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;
using EvneDor;

public class SkateboardPopup : UISingletonScreen<SkateboardPopup> {
	protected override string m_ScreenName
	{
		get { return "SkateboardPopup"; }
	}

	public UILabel quantityRemain;
	public UILabel priceTag;
	public UISprite priceIcon;
	/// <summary>
	/// Cached after the first lookup, so later shows reuse it and its price text.
	/// </summary>
	StoreItem _storeItem =  null;

	public override void ShowMenu()
	{
		base.ShowMenu();

		if (_storeItem == null)
		{
			GetPriceFromStore();
		}

        quantityRemain.text = UI.Instance.m_Skateboards.ToString();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }

    public override void HideMenu()
    {
        base.HideMenu();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }

    void GetPriceFromStore()
	{
		_storeItem = StoreManager.Instance.FindItemName("Boosts", "Skateboard_1");

		// Only the first cost is read, and a cost of any other type leaves the label and icon
		// unchanged.
		if (_storeItem.Costs[0] is CoinPackage)
		{
			priceTag.text = ((CoinPackage)_storeItem.Costs[0]).Coins.ToString();
            priceIcon.spriteName = "Icon_Graphic_Coin";
		}
		else if(_storeItem.Costs[0] is GemPackage)
		{
			priceTag.text = ((GemPackage)_storeItem.Costs[0]).Gems.ToString();
            priceIcon.spriteName = "Icon_Graphic_Gem";
        }
	}

	public void PurchaseProduct()
	{
        // The reward and label refresh happen only when Purchase returns true.
        if (StoreManager.Instance.Purchase(_storeItem, PurchaseProduct))
        {
            StoreManager.Instance.RewardDispatch("Boosts", _storeItem);

            quantityRemain.text = UI.Instance.m_Skateboards.ToString();

            GetLabel("ManagedLabel MainMenuBoards").text = UiInstance.m_Skateboards.ToString();
        }
	}
}
