/*
 * Shows a popup when the player lacks enough coins or gems. It states the shortfall and offers one
 * currency pack from the Currency store front. DisplayPanel fills the texts, picks the pack,
 * subscribes OnPurchaseComplete to the store's PurchaseComplete event and then shows the menu,
 * which marks the store location as Popup. A completed purchase unsubscribes, hides the popup,
 * logs a metric and, if a retry callback is kept, calls it. HideMenu also unsubscribes and resets
 * the store location.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NeedMorePopup : UISingletonScreen<NeedMorePopup>
{
    public enum ECurrencyType
    {
        Coins,
        Gems,
    }


    /* ===== Editor Fields ===== */


    public UISprite m_dialogIcon;
    public UILabel m_title;
    public UILabel m_msg;
    private string _purchaseID;
    public StoreItemTile m_ItemTile; 

    /* ===== Member Fields ===== */ 
    
    Action _retryPurchaseCallback;                          

    string _currentButtonName;

    protected override string m_ScreenName
    {
        get { return "NeedMorePopup"; }
    }

    public override void ShowMenu ()
    {
        base.ShowMenu ();

        // Purchases made while this popup is open are attributed to the Popup location; HideMenu
        // sets it back to Unknown.
        SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }

    public override void HideMenu ()
    {               
        base.HideMenu ();          		        
        // Detaching here stops a later purchase made elsewhere from closing this popup or calling
        // the retry callback.
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;

        SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }

    public void DisplayPanel ( ECurrencyType pType, int required, Action retryPurchaseCallback )
    {		
        var currencyName= string.Empty;
        var currencyIcon = string.Empty;
        var currencyLookup = string.Empty;

        switch (pType) {
            case ECurrencyType.Coins:
			    currencyName = "Coins";
			    currencyIcon = "Icon_Graphic_Coin";
            currencyLookup = "Currency_Coins";
            break;
            case ECurrencyType.Gems:
                currencyName = "Gems";
                currencyIcon = "Icon_Graphic_Gem";
                currencyLookup = "Currency_Gems";
            break;
        }
        _retryPurchaseCallback = retryPurchaseCallback;
        int currentBalance;
        User.Instance.GetSetting(currencyLookup, out currentBalance);
        m_title.text = string.Format(LocalisationManager.Instance.GetLocalisation("Need_More_Title"), LocalisationManager.Instance.GetLocalisation(currencyName));
        // The shortfall is the required amount minus the current balance; for example, needing 500
        // coins with 320 held shows 180.
        m_msg.text = string.Format ( LocalisationManager.Instance.GetLocalisation ( "Need_More_Msg" ), LocalisationManager.Instance.GetLocalisation (currencyName), required - currentBalance );
        m_dialogIcon.spriteName = currencyIcon;

        // The main pick is the smallest pack that exceeds the shortfall; the fallback is the
        // largest pack of that currency.
        EvneDor.Store.Core.StoreItem maintileItem = null;
        int MaintitleMax = int.MaxValue;

        EvneDor.Store.Core.StoreItem fallBackItem = null;
        int fallBackTitleMax = 0;

        var storeFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Currency");

        // Only enabled items whose first reward matches the requested currency are considered.
        for (int i = 0; i < storeFront.Items.Length; i++)
        {
            if (storeFront.Items[i].ItemEnabled)
            {
                var item = storeFront.Items[i];
                if (pType == ECurrencyType.Gems && item.Rewards[0] is EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage)
                {
                    EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage gemItem = item.Rewards[0] as EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage;
                    // With a shortfall of 180 and packs of 100, 250 and 1000, the 250 pack becomes
                    // the main pick and the 1000 pack the fallback. A pack exactly equal to the
                    // shortfall is never the main pick, because the test is strictly greater.
                    if (gemItem.Gems > required - currentBalance && gemItem.Gems < MaintitleMax)
                    {
                        MaintitleMax = gemItem.Gems;
                        maintileItem = item;
                    }
                    if (gemItem.Gems > fallBackTitleMax)
                    {
                        fallBackTitleMax = gemItem.Gems;
                        fallBackItem = item;
                    }
                }
                else if (pType == ECurrencyType.Coins && item.Rewards[0] is EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage)
                {
                    EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage coinItem = item.Rewards[0] as EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage;
                    if (coinItem.Coins > required - currentBalance && coinItem.Coins < MaintitleMax)
                    {
                        MaintitleMax = coinItem.Coins;
                        maintileItem = item;
                    }
                    if (coinItem.Coins > fallBackTitleMax)
                    {
                        fallBackTitleMax = coinItem.Coins;
                        fallBackItem = item;
                    }
                }
            }
        }

        
        // If no pack exceeds the shortfall, the largest pack is offered and the retry callback is
        // dropped, because that pack alone would not cover the original purchase.
        if (maintileItem == null)
        {            
            maintileItem = fallBackItem;
            _retryPurchaseCallback = null;
        }
                    
        // If no pack matches at all, the tile is left as it was and no handler is attached.
        if (maintileItem != null)
        {            
            m_ItemTile.Init(maintileItem, "Currency");
            // Removing the handler before adding it keeps exactly one subscription when
            // DisplayPanel runs again while the popup is open.
            SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
            SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += OnPurchaseComplete;
        }

        ShowMenu();
    }

	private void OnPurchaseComplete (object sender, EvneDor.Store.Core.StoreItem item)
	{        
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
		HideMenu();

		// Metric - NeedMore purchase
        MetricsManager.LogEventWithParameters( "NeedMorePurchase", new Dictionary<string, string> { { "Item", _purchaseID } }, false );

        // Retries the original purchase now that the balance has been topped up.
        if (_retryPurchaseCallback != null) {          
			_retryPurchaseCallback();
        }
	}
}
