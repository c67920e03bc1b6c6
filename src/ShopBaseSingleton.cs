using System;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;

//! A shop screen: tabs of store fronts, each shown as a grid of store tiles with their buy buttons.
public class ShopBaseSingleton<T> : UISingletonScreen<T> where T : class
{
	//! The tabs, named as their buttons on the shop's wheel ("BoostsButton")
	public enum ETabs { Boosts, Shop, IAPPacks, None }

	private static readonly string[] k_TabFronts = { "Boosts", "Currency", "BoostIAP" };

	public UIGrid m_storeGrid;
	public GameObject m_TilePrefab;
	public AudioClip m_CoinSound;
	public AudioClip m_GemSound;
	[NonSerialized] public ETabs m_CurrentTab = ETabs.None;
	[NonSerialized] public bool m_RestorePanel;

	//! Shows the tab's items (again when asked, or when it is not the tab shown)
	protected virtual void SelectTab(ETabs tab, bool settingDefault = false, bool forceRebuild = false)
	{
		if (tab == m_CurrentTab && !forceRebuild)
		{
			return;
		}
		m_CurrentTab = tab;
		Generic.DestroyChildren(m_storeGrid.transform);
		StoreFront front = tab == ETabs.None ? null : StoreManager.Instance.FindStoreFront(k_TabFronts[(int)tab]);
		if (front != null)
		{
			foreach (StoreItem item in front.Items)
			{
				if (item.ItemEnabled && !(tab == ETabs.IAPPacks && User.Instance.CheckPurchase(item.ItemId)))
				{
					GameObject tile = NGUITools.AddChild(m_storeGrid.gameObject, m_TilePrefab);
					tile.name = "Tile_" + item.ItemId;
					tile.GetComponent<StoreItemTile>().Init(item, front.Name);
				}
			}
		}
		m_storeGrid.repositionNow = true;
	}

	public void PopulateIAPPacksTab()
	{
		SelectTab(ETabs.IAPPacks, false, true);
	}

	//! The button pays for the item and gives it
	public void SetupBuyButtonFull(UIButton lButton, StoreItem lItem, string lStoreFront, PriceRewardLabel lPrice)
	{
		lButton.onClick.Clear();
		lButton.onClick.Add(new EventDelegate(() => StoreManager.Instance.ShopBuyCallback(lItem, lStoreFront)));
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
