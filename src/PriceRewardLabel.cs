using UnityEngine;

// A price or a reward: the amount on a label beside the icon of its currency (a real-money price has none).
public class PriceRewardLabel : MonoBehaviour
{
	public enum PriceRewardType
	{
		Gems,
		Coins,
		IAP,
		PE_Progress,
		PE_LootBox,
	}

	[SerializeField] private UILabel m_Label;
	[SerializeField] private UISprite m_Icon;

	//! The item's price: coins, gems, or the platform's real-money price
	public void SetFromItem(EvneDor.Store.Core.StoreItem lItem)
	{
		EvneDor.Store.Core.StoreCostPackage cost = lItem.Costs.Length > 0 ? lItem.Costs[0] : null;
		if (cost is EvneDor.MiderelTrollRace2.StoreItems.CoinPackage)
		{
			Set(((EvneDor.MiderelTrollRace2.StoreItems.CoinPackage)cost).Coins.ToString(), PriceRewardType.Coins);
		}
		else if (cost is EvneDor.MiderelTrollRace2.StoreItems.GemPackage)
		{
			Set(((EvneDor.MiderelTrollRace2.StoreItems.GemPackage)cost).Gems.ToString(), PriceRewardType.Gems);
		}
		else if (cost is EvneDor.Store.Core.InAppPurchaseCost)
		{
			InAppPurchaseManager.Instance.GetCostOfItem((EvneDor.Store.Core.InAppPurchaseCost)cost, price => Set(price, PriceRewardType.IAP));
		}
	}

	public void Set(string lValue, PriceRewardType lType, string lSprite = null)
	{
		m_Label.text = lValue;
		m_Icon.gameObject.SetActive(lType != PriceRewardType.IAP);
		if (lSprite != null)
		{
			m_Icon.spriteName = lSprite;
		}
		else if (lType == PriceRewardType.Gems || lType == PriceRewardType.Coins)
		{
			m_Icon.spriteName = lType == PriceRewardType.Gems ? "Icon_Graphic_Gem" : "Icon_Graphic_Coin";
		}
	}
}
