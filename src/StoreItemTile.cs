using System;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;

//! A store item in a shop's grid. A boost shows how many the player has, an upgrade its level and the price of the
//! next level (the tile stands for the whole chain of levels), a currency pack or a real-money item its price; the
//! buy button pays and gives the item. A tap on the top of the tile opens or closes its details.
public class StoreItemTile : MonoBehaviour
{
	public ExpandableLayout m_Expandable;
	public NonExpandableLayout m_NonExpandable;
	public UIButton m_BuyButton;
	public GameObject m_Details;

	public StoreItem StoreItem { get; private set; }
	public bool IsOpen { get; private set; }

	public void Init(StoreItem lItem, string lStoreFront)
	{
		StoreItem = lItem;
		LocalisationManager text = LocalisationManager.Instance;
		string name = text.GetLocalisation("Store_" + lItem.Name);
		string description = text.GetLocalisation("Store_" + lItem.Name + "_Desc");
		bool priced = lItem.Costs.Length > 0 && (lItem.Costs[0] is CoinPackage || lItem.Costs[0] is GemPackage);
		m_NonExpandable.gameObject.SetActive(!priced || lStoreFront == "Currency");
		m_Expandable.gameObject.SetActive(!m_NonExpandable.gameObject.activeSelf);
		GenericUpgrade upgrade = Array.Find(lItem.Rewards, r => r is GenericUpgrade && r.GetType() != typeof(GenericUpgrade)) as GenericUpgrade;
		if (m_NonExpandable.gameObject.activeSelf)
		{
			m_NonExpandable.SetupIAP(name, description, lItem.GetSpriteName(), lItem, lStoreFront);
		}
		else if (upgrade != null)
		{
			int level, top = 0;
			User.Instance.GetSetting(UpgradeSetting(upgrade), out level);
			StoreItem next = null;
			foreach (StoreItem item in StoreManager.Instance.FindStoreFront(lStoreFront).Items)
			{
				GenericUpgrade other = Array.Find(item.Rewards, r => r.GetType() == upgrade.GetType()) as GenericUpgrade;
				if (item.ItemEnabled && other != null)
				{
					top = Mathf.Max(top, other.Level);
					next = other.Level == level + 1 ? item : next;
				}
			}
			StoreItem = next ?? lItem;
			name = text.GetLocalisation("Store_" + upgrade.GetType().Name);
			m_Expandable.Setup(name, level, text.GetLocalisation("Store_" + upgrade.GetType().Name + "_Desc"), lItem.GetSpriteName(), StoreItem, next == null);
			m_Expandable.SetIconCount(string.Format(text.GetLocalisation("Store_Level"), level, top));
			m_Expandable.SetBuyButtonVisible(next != null);
		}
		else
		{
			m_Expandable.Setup(name, description, description, lItem.GetSpriteName(), lItem);
			string owned = OwnedSetting(lItem);
			int count;
			User.Instance.GetSetting(owned ?? string.Empty, out count);
			m_Expandable.SetIconCount(owned == null ? string.Empty : "x" + count);
		}
		if (m_Expandable.gameObject.activeSelf)
		{
			StoreItem buy = StoreItem;
			m_BuyButton.onClick.Clear();
			m_BuyButton.onClick.Add(new EventDelegate(() => StoreManager.Instance.ShopBuyCallback(buy, lStoreFront)));
		}
		IsOpen = true;
		Toggle();
	}

	public void Toggle()
	{
		IsOpen = !IsOpen;
		m_Details.SetActive(IsOpen);
	}

	//! Where User keeps the level of an upgrade ("Upgrade_Magnet"), as the run reads it
	private static string UpgradeSetting(GenericUpgrade lUpgrade)
	{
		return "Upgrade_" + lUpgrade.GetType().Name.Replace("Upgrade", string.Empty);
	}

	//! Where User keeps how many of the boost the player has, if the item gives one
	private static string OwnedSetting(StoreItem lItem)
	{
		foreach (StoreRewardPackage reward in lItem.Rewards)
		{
			if (reward is SkateboardRewardPackage || reward is BoostStartRewardPackage || reward is ScoreMultiplierBooster)
			{
				return reward is SkateboardRewardPackage ? "Boost_Skateboard" : reward is BoostStartRewardPackage ? "Boost_BoostStart" : "Boost_ScoreBoost";
			}
		}
		return null;
	}
}
