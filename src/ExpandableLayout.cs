/*
 * Fills one shop row's widgets (name, descriptions, icon, price, upgrade segment bar and buttons)
 * from a store item or from explicit values. Both Setup overloads read the item's first cost as
 * gems or coins, then call SetItem, SetCost and SetUpgradeLevel, and attach buy sounds to the
 * UIButton under the primary button through the ShopPage singleton. The plain overload hides the
 * upgrade bar and shows the short description. The upgrade overload shows the bar instead, and a
 * maxed-out item hides its price. The other public setters let callers adjust single parts of the
 * row afterwards.
 */
using UnityEngine;

using EvneDor.MiderelTrollRace2.StoreItems;

public class ExpandableLayout : MonoBehaviour
{
	// : Item labels
	[SerializeField][Header("-= Item Labels =-")] private UILabel m_NameLabel;
	[SerializeField] private UILabel m_ShortDescription;
	[SerializeField] private UILabel m_LongDescription;
	// : Item icon + cost
	[SerializeField][Header("-= Item Icon + Cost =-")] private UISprite m_IconSprite;
	[SerializeField] private UILabel m_IconCountLabel;
	[SerializeField] private PriceRewardLabel m_Cost;
	// : Upgrade bar
	[Header("-= Upgrade Bar =-")]
	[SerializeField] private GameObject m_UpgradeBar;
	[SerializeField] private GameObject[] m_UpgradeSegments;
	// : Expanded buttons
	[SerializeField][Header("-= Expanded Buttons =-")] private GameObject m_PrimaryButton;
	[SerializeField] private UILabel m_PrimaryButtonLabel;
	[SerializeField] private UISprite m_PrimaryButtonColour;
	[SerializeField] private GameObject m_SecondaryButton;
	[SerializeField] private UILabel m_SecondaryButtonLabel;
	
	public void Setup(string lName, string lShortDesc, string lLongDesc, string lSpriteName, EvneDor.Store.Core.StoreItem lStoreItem)
	{
		PriceRewardLabel.PriceRewardType pRewardType = PriceRewardLabel.PriceRewardType.Gems;
		int pCost = 0;
		
		// Only Costs[0] is read, and anything that is not a GemPackage is cast to CoinPackage.
		// Costs must therefore hold at least one entry, and that entry must be one of these two
		// types.
		if (lStoreItem.Costs[0] is GemPackage)
		{
			pRewardType = PriceRewardLabel.PriceRewardType.Gems;
			pCost = (lStoreItem.Costs[0] as GemPackage).Gems;
		}
		else
		{
			pRewardType = PriceRewardLabel.PriceRewardType.Coins;
			pCost = (lStoreItem.Costs[0] as CoinPackage).Coins;
		}
		
		SetItem(lName, lShortDesc, lLongDesc, lSpriteName);
		SetCost(pRewardType, pCost);
		// Passing false hides the upgrade bar and shows the short description again, so a row that
		// last showed an upgrade goes back to the plain layout.
		SetUpgradeLevel(false, 0);
		ShopBaseSingleton<ShopPage>.Instance.SetupBuyButtonSounds(m_PrimaryButton.GetComponentInChildren<UIButton>(), lStoreItem);
	}
	
	public void Setup(string lName, int lUpgradeLevel, string lDescription, string lSpriteName, EvneDor.Store.Core.StoreItem lStoreItem, bool lMaxedOut)
	{
		PriceRewardLabel.PriceRewardType pRewardType = PriceRewardLabel.PriceRewardType.Gems;
		int pCost = 0;
	
		if (lStoreItem.Costs[0] is GemPackage)
		{
			pRewardType = PriceRewardLabel.PriceRewardType.Gems;
			pCost = (lStoreItem.Costs[0] as GemPackage).Gems;
		}
		else
		{
			pRewardType = PriceRewardLabel.PriceRewardType.Coins;
			pCost = (lStoreItem.Costs[0] as CoinPackage).Coins;
		}
		
		// SetCost treats any negative cost as "hide the price", so a maxed-out upgrade shows no
		// cost while its bar still shows the level.
		if (lMaxedOut) pCost = -1;
		
		// The short description is emptied because SetUpgradeLevel(true, ...) hides that label and
		// shows the bar in its place.
		SetItem(lName, string.Empty, lDescription, lSpriteName);
		SetCost(pRewardType, pCost);
		SetUpgradeLevel(true, lUpgradeLevel);
		ShopBaseSingleton<ShopPage>.Instance.SetupBuyButtonSounds(m_PrimaryButton.GetComponentInChildren<UIButton>(), lStoreItem);
	}
	
	public void SetItem(string lName, string lShortDesc, string lLongDesc, string lSpriteName)
	{
		if (m_NameLabel != null) m_NameLabel.text = lName;
		SetShortDescription(lShortDesc);
		SetLongDescription(lLongDesc);
		if (m_IconSprite != null) UI.Instance.SetSprite(m_IconSprite, lSpriteName);
	}

	public void SetLongDescription(string lDescription)
	{
		if (m_LongDescription != null) m_LongDescription.text = lDescription;
	}

	public void SetShortDescription(string lDescription)
	{
		if (m_ShortDescription != null) m_ShortDescription.text = lDescription;
	}
	
	/// <summary>
	/// The secondary button and the long description are shown one at a time: enabling the button
	/// hides the long description, and disabling it shows the description again. The label text is
	/// set even when the button is hidden.
	/// </summary>
	public void SetSecondButton(bool lEnabled, string lLabel)
	{
		if (m_SecondaryButton != null)
		{
			m_SecondaryButton.SetActive(lEnabled);
			m_SecondaryButtonLabel.text = lLabel;
		}
		if (m_LongDescription != null)
		{
			m_LongDescription.gameObject.SetActive(!lEnabled);
		}
	}

	// === COST ===
	public void SetCost(PriceRewardLabel.PriceRewardType lCurrency, int lCost, string lSpriteValue = null)
	{
		// A negative cost hides the price widget, while zero and above show it. For example, 250
		// is passed to the label as "250" with the currency type and optional sprite.
		if (lCost < 0)
			m_Cost.gameObject.SetActive(false);
		else if (m_Cost != null) {
			// The price object is reactivated here when it was hidden, for instance by an earlier
			// negative cost, so reused rows show their price again.
			if (!m_Cost.gameObject.activeInHierarchy) {
				m_Cost.gameObject.SetActive(true);
			}
			m_Cost.Set(lCost.ToString(), lCurrency, lSpriteValue);
		}
	}

	// === UPGRADES ===
	public void SetUpgradeLevel(bool lVisible, int lLevel)
	{
		if (m_UpgradeBar != null)
		{
			m_UpgradeBar.SetActive(lVisible);
			if (lVisible)
			{
				m_ShortDescription.gameObject.SetActive(false);
				// Segments light from the start. With 5 segments and lLevel 3, indices 0 to 2 turn
				// on and 3 to 4 turn off. A level above the segment count lights all of them, and
				// zero or less lights none.
				for (int i = 0; i < m_UpgradeSegments.Length; i++)
				{
					m_UpgradeSegments[i].SetActive(i < lLevel);
				}
			}
			else
			{
				m_ShortDescription.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Counts segments whose own active flag is set, so the result matches the last
	/// SetUpgradeLevel(true, n), capped at the segment count. Because it uses activeSelf, the
	/// result does not change when the bar itself is hidden.
	/// </summary>
	public int GetUpgradeLevel()
	{
		int retval = 0;
		for (int i = 0; i < m_UpgradeSegments.Length; i++) 
		if (m_UpgradeSegments[i].activeSelf) retval++;
		return retval;
	}

	// === BUTTONS ===
	public void SetPrimaryButton(bool lEnabled, string lLabel)
	{
		m_PrimaryButton.SetActive(lEnabled);
		m_PrimaryButtonLabel.text = lLabel;
	}

	public void SetIconCount(string lCountString)
	{
		m_IconCountLabel.text = lCountString;
	}

	/// <summary>
	/// The comparison uses activeInHierarchy, so with an inactive parent and lVisible true, the
	/// button's own flag is still set to true.
	/// </summary>
	public void SetBuyButtonVisible(bool lVisible)
	{
		if(lVisible != m_PrimaryButton.gameObject.activeInHierarchy)
		{
			m_PrimaryButton.gameObject.SetActive(lVisible);
		}
	}
}
