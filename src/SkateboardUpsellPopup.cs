/*
 * Paid upsell popup for a skateboard pack, shown over gameplay. ShowMenuWhenReady looks the item
 * up on first use and shows the popup only after the platform store returns a price string; later
 * calls show it at once. Showing pauses the game and loads the current character's skateboard
 * thumbnail, and one frame later asks the controller to skip the pause on the next resume. Hiding
 * unpauses or returns to the pause menu and withdraws that request. A purchase subscribes to the
 * store's completion event, whose handler hides the popup, unsubscribes and notifies the
 * controller.
 */
using System;
using System.Collections;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;

public class SkateboardUpsellPopup : UISingletonScreen<SkateboardUpsellPopup> {
	[SerializeField]
	UITexture m_SkateboardTexture;
	[SerializeField]
	UILabel m_PriceLabel;
	[SerializeField]
	public UILabel m_QuantityLabel;
	StoreItem _storeItem = null;

	protected override string m_ScreenName
	{
		get { return "SkateboardUpsell"; }
	}

    /// <summary>
    /// Static, so the pause hook is added once for the class and not on every show; the hook checks
    /// activeInHierarchy, so it does nothing while the popup is hidden.
    /// </summary>
    static bool m_PauseHookSet = false;
    float lastTimeScale;
    public override void ShowMenu()
    {
        base.ShowMenu();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
        UI.Instance.Pause();

        string skateboardName = string.Empty;
        // Miderel reads its own outfit setting, and every other character index reads the Ronaldo
        // one.
        if (CharacterManager.Instance.CharacterIndex == (int)CharacterManager.TCharacter.Miderel)
        {
            User.Instance.GetSetting("Outfit_Miderel_Skateboard", out skateboardName);
        }
        else
        {
            User.Instance.GetSetting("Outfit_Ronaldo_Skateboard", out skateboardName);
        }

        m_SkateboardTexture.mainTexture = Resources.Load<Texture2D>("Thumbnails/" + skateboardName);

        StartCoroutine(_Delay());

        if (!m_PauseHookSet)
        {
            GameController.Instance.PauseCallback +=
                delegate(bool lPaused)
                {
                    if (!lPaused && gameObject.activeInHierarchy)
                    {
                        StartCoroutine(_Delay());
                    }
                };
            m_PauseHookSet = true;
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();

        // If the pause menu is open underneath, control goes back to it and the game stays paused.
        if (!UISingletonScreen<PauseMenu>.Instance.IsScreenActive)
        {
            UI.Instance.Unpause(true);
        }
        else
        {
            UISingletonScreen<PauseMenu>.Instance.PauseMenuBackCallback();
        }

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;

        GameController.Instance.SkipPauseOnNextResume(false);
    }
    
    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();
    }

    /// <summary>
    /// Waits one frame before asking the controller to skip the pause on the next resume; the pause
    /// hook reruns it after each unpause while the popup is active.
    /// </summary>
    IEnumerator _Delay()
    {
        yield return null;
        GameController.Instance.SkipPauseOnNextResume(true);
    }

    public void ShowMenuWhenReady()
	{
		// call show based on whether we already have the product or not
		if (_storeItem == null)
		{
			GetPriceFromStore();
		}
		else
		{
			ShowMenu();
		}
	}

	void GetPriceFromStore()
	{
		_storeItem = StoreManager.Instance.FindItemName("StandaloneIAP", "SkateboardPack");

        Debug.Log("[STOREBASE] Looking up cost");
		// The popup is shown only when the cost string is not "ERROR". The item stays cached
		// either way, so a later ShowMenuWhenReady shows it at once with whatever the price label
		// already holds.
		InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)_storeItem.Costs[0], delegate(string costString)
		{
			if (costString != "ERROR")
			{
				m_PriceLabel.text = costString;
				ShowMenu();
			}
		});

        // Note that this only works with Packages that have a single Boost Reward
        SkateboardRewardPackage aPackage = _storeItem.Rewards[0] as SkateboardRewardPackage;
        // E.g. a first reward with count 3 gives "x3".
        m_QuantityLabel.text = string.Format("x{0}", aPackage.Count);

     }

	public void PurchaseProduct()
	{
        Debug.Log("PurchaseProduct");
        GameController.backButtonDelegate currentBackButton = GameController.Instance.BackButtonFN;
        GameController.Instance.BackButtonFN = currentBackButton;
        // The cancel handler hides the wait panel and then unsubscribes itself.
        UI.Instance.OnWaitBackButtonPressed += cancelButtonCallback;

        // Subscribed before Purchase, so a completion raised during the call still reaches the
        // handler.
        StoreManager.Instance.PurchaseComplete += Instance_PurchaseComplete;
		StoreManager.Instance.Purchase(_storeItem, PurchaseProduct);
	}

    public void cancelButtonCallback()
    {
        Debug.Log("cancelButtonCallback");
        UI.Instance.DisplayWaitPanelWithCancelButton(false);
        UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
    }

    /// <summary>
    /// Runs for any completion the store raises while subscribed, because the handler does not
    /// check which item was bought.
    /// </summary>
    void Instance_PurchaseComplete(object sender, StoreItem item)
    {
        Debug.Log("Instance_PurchaseComplete");
        HideMenu();
        StoreManager.Instance.PurchaseComplete -= Instance_PurchaseComplete;
        UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        MiderelController.Instance.SetSkateboardCallback();
    }
}
