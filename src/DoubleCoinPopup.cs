/*
 * Shows a popup that offers the DoubleCoins boost purchase. On first show it looks up the store
 * item, sets a localised Buy placeholder, and swaps in the price once the cost callback returns.
 * Showing and hiding also set the store's active location. PurchaseProduct subscribes to purchase
 * completion and to the wait-panel cancel before it starts the purchase, and each handler removes
 * itself.
 */
using System;
using EvneDor.Store.Core;
using UnityEngine;

public class DoubleCoinPopup : UISingletonScreen<DoubleCoinPopup>
{
	public Action<DoubleCoinPopup> OnHidden;
	public UILabel priceTag;
	private StoreItem _storeItem;

	protected override string m_ScreenName
	{
		get
		{
			return "DoubleCoinsPopup";
		}
	}

	// Public Methods: ShowMenu, HideMenu:

	public override void ShowMenu()
	{
		base.ShowMenu();
		// The lookup happens once, so later shows reuse the cached item and the price text.
		if (_storeItem == null)
		{
			GetPriceFromStore();
		}
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
	}

	public override void HideMenu()
	{
		base.HideMenu();
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
		// OnHidden lets the opener react after the hide, and it receives this popup.
		if (OnHidden != null)
		{
			OnHidden(this);
		}
	}

	// Private Methods: GetPriceFromStore:

	private void GetPriceFromStore()
	{
		_storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("BoostIAP", "DoubleCoins");
		priceTag.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
		// Only the first cost entry is priced; the label keeps the Buy text until the callback
		// fires.
		InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)_storeItem.Costs[0], delegate(string costString)
		{
			priceTag.text = costString;
		});
	}

	// Public Methods: PurchaseProduct, cancelButtonCallback:

	public void PurchaseProduct()
	{
		Debug.Log("PurchaseProduct");
		GameController.backButtonDelegate fN = SingletonMonoBehaviour<GameController>.Instance.BackButtonFN;
		SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = fN;
		SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += cancelButtonCallback;
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += Instance_PurchaseComplete;
		SingletonMonoBehaviour<StoreManager>.Instance.Purchase(_storeItem, delegate
		{
			PurchaseProduct();
		});
	}

	private void Instance_PurchaseComplete(object sender, StoreItem item)
	{
		Debug.Log("Instance_PurchaseComplete");
		// Hiding also resets the store location and raises OnHidden.
		HideMenu();
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= Instance_PurchaseComplete;
		SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
	}

	public void cancelButtonCallback()
	{
		Debug.Log("cancelButtonCallback");
		SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
		SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
	}
}
