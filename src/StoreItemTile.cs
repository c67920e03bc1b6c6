using EvneDor.Store.Core;
using UnityEngine;

//! A store item in a shop's grid: its name and price, and a buy button; a tap opens or closes its details.
public class StoreItemTile : MonoBehaviour
{
	public UILabel m_NameLabel;
	public PriceRewardLabel m_Price;
	public UIButton m_BuyButton;
	public GameObject m_Details;

	public StoreItem StoreItem { get; private set; }
	public bool IsOpen { get; private set; }

	public void Init(StoreItem lItem, string lStoreFront)
	{
		StoreItem = lItem;
		m_NameLabel.text = LocalisationManager.Instance.GetLocalisation("Store_" + lItem.Name);
		m_BuyButton.onClick.Clear();
		m_BuyButton.onClick.Add(new EventDelegate(() => StoreManager.Instance.ShopBuyCallback(lItem, lStoreFront)));
		m_Price.SetFromItem(lItem);
		IsOpen = true;
		Toggle();
	}

	public void Toggle()
	{
		IsOpen = !IsOpen;
		m_Details.SetActive(IsOpen);
	}
}
