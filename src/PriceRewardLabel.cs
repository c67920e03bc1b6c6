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
