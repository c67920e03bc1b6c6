using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;

//! A shop screen: tabs of store fronts (boosts and upgrades, currency packs, the packs that a mission unlocks), each
//! shown as a grid of tiles with their buy buttons; the tab is built again when a purchase completes.
public class ShopBaseSingleton<T> : UISingletonScreen<T> where T : class
{
	//! The tabs, named as their buttons on the shop's wheel ("BoostsButton")
	public enum ETabs { Boosts, Shop, IAPPacks, None }

	private static readonly string[] k_TabFronts = { "Boosts", "Currency", "BoostIAP" };
	private static T s_Shop;

	public UIGrid m_storeGrid;
	public GameObject m_TilePrefab;
	public GameObject m_IAPPackPrefab;
	public AudioClip m_CoinSound;
	public AudioClip m_GemSound;
	[NonSerialized] public ETabs m_CurrentTab = ETabs.None;
	[NonSerialized] public bool m_RestorePanel;

	//! ShopPage hides the screen's Awake, so a shop is known from the time it is enabled
	public static new T Instance
	{
		get { return s_Shop ?? UISingletonScreen<T>.Instance; }
	}

	public override void OnEnable()
	{
		base.OnEnable();
		s_Shop = this as T;
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		StoreManager.Instance.PurchaseComplete -= OnPurchaseComplete;
		StoreManager.Instance.PurchaseComplete += OnPurchaseComplete;
	}

	public override void HideMenu()
	{
		StoreManager.Instance.PurchaseComplete -= OnPurchaseComplete;
		base.HideMenu();
	}

	private void OnPurchaseComplete(object lSender, StoreItem lItem)
	{
		if (m_CurrentTab != ETabs.None)
		{
			SelectTab(m_CurrentTab, false, true);
		}
	}

	//! Shows the tab's items (again when asked, or when it is not the tab shown); a tab the player chose is counted
	protected virtual void SelectTab(ETabs tab, bool settingDefault = false, bool forceRebuild = false)
	{
		if (tab == m_CurrentTab && !forceRebuild)
		{
			return;
		}
		m_CurrentTab = tab;
		if (!settingDefault)
		{
			MetricsManager.LogEvent("Shop_Tab_" + tab);
		}
		Generic.DestroyChildren(m_storeGrid.transform);
		StoreFront front = tab == ETabs.None ? null : StoreManager.Instance.FindStoreFront(k_TabFronts[(int)tab]);
		List<Type> chains = new List<Type>();
		for (int i = 0; front != null && i < front.Items.Length; i++)
		{
			StoreItem item = front.Items[i];
			StoreRewardPackage upgrade = Array.Find(item.Rewards, r => r is GenericUpgrade);
			if (!item.ItemEnabled || tab == ETabs.IAPPacks || (upgrade != null && chains.Contains(upgrade.GetType())))
			{
				continue;
			}
			if (upgrade != null)
			{
				chains.Add(upgrade.GetType());
			}
			GameObject tile = NGUITools.AddChild(m_storeGrid.gameObject, m_TilePrefab);
			tile.name = "Tile_" + item.ItemId;
			tile.GetComponent<StoreItemTile>().Init(item, front.Name);
		}
		if (tab == ETabs.IAPPacks && front != null)
		{
			AddIAPPacks(front);
			BadgeManager.Instance.RefreshBadgesForScreen(GetPanel("Shop Window"));
		}
		m_storeGrid.repositionNow = true;
	}

	//! The packs a mission unlocks (the double coins and the skateboard pack have popups of their own), bought or not
	private void AddIAPPacks(StoreFront lFront)
	{
		foreach (StoreItem item in lFront.Items)
		{
			if (!item.ItemEnabled || item.Name == "SkateboardPack" || item.Name == "DoubleCoins" || MissionManager.Instance.GetMissionFromStoreItem(item) == null)
			{
				continue;
			}
			GameObject pack = NGUITools.AddChild(m_storeGrid.gameObject, m_IAPPackPrefab);
			pack.name = "Pack_" + item.ItemId;
			IAPPackItemTile tile = pack.GetComponent<IAPPackItemTile>();
			tile.Init(item, lFront.Name, User.Instance.CheckPurchase(item.ItemId));
			tile.SetDragControl(m_storeGrid.GetComponentInParent<UIScrollView>());
			pack.GetComponentInChildren<PriceRewardLabel>(true).SetFromItem(item);
		}
	}

	public void PopulateIAPPacksTab()
	{
		SelectTab(ETabs.IAPPacks, true, true);
	}

	//! The button pays for the item and gives it (a new list: a click that sets up this button again does not run it)
	public void SetupBuyButtonFull(UIButton lButton, StoreItem lItem, string lStoreFront, PriceRewardLabel lPrice)
	{
		lButton.onClick = new List<EventDelegate> { new EventDelegate(() => StoreManager.Instance.ShopBuyCallback(lItem, lStoreFront)) };
		lPrice.SetFromItem(lItem);
		SetupBuyButtonSounds(lButton, lItem);
	}

	//! The coin or gem sound of the item's price
	public void SetupBuyButtonSounds(UIButton lButton, StoreItem lItem)
	{
		UIPlaySound sound = lButton.GetComponent<UIPlaySound>() ?? lButton.gameObject.AddComponent<UIPlaySound>();
		sound.audioClip = lItem.Costs.Length > 0 && lItem.Costs[0] is GemPackage ? m_GemSound : m_CoinSound;
	}
}

//! The small shop that opens from the "+" of the coin counter: the currency packs
public class MiniShopPopup : ShopBaseSingleton<MiniShopPopup>
{
	protected override string m_ScreenName
	{
		get { return "MiniShop"; }
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		SelectTab(ETabs.Shop, true, true);
	}
}
