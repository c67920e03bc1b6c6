/*
 * Ties the base currency container to a coins key; asking to add coins opens the mini shop popup.
 */
using UnityEngine;

public class CoinsContainer : CurrencyContainerBase
{
    protected override string m_CurrencyName
    {
        get { return "Currency_Coins"; }
    }

    public override void AddCoinsCallback()
    {
        ShopBaseSingleton<MiniShopPopup>.Instance.ShowMenu();
    }
}
