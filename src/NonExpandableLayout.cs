/*
 * Fills in a fixed-size store entry and switches it between three button modes: an in-app purchase
 * button, a single earn or reward button, or two labelled buttons. Each Setup method first calls
 * SetItem for name, description and icon, then toggles the button containers. The purchase and
 * sound wiring is handed to the ShopPage singleton.
 */
using System;
using UnityEngine;
using EvneDor.Store.Core;

public class NonExpandableLayout : MonoBehaviour
{
	public void SetupIAP(string lName, string lDesc, string lSpriteName, StoreItem lItem, string lStoreFront)
	{
		this.SetItem(lName, lDesc, lSpriteName);
		this.m_TwoButtons.SetActive(false);
		this.m_SingleButton.SetActive(true);
		this.m_SingleIAP.SetActive(true);
		this.m_SingleEarn.SetActive(false);
		// Passing true includes inactive children, so the button is found even before its
		// container becomes active. The first match is used.
		ShopBaseSingleton<ShopPage>.Instance.SetupBuyButtonFull(this.m_SingleButton.GetComponentsInChildren<UIButton>(true)[0], lItem, lStoreFront, this.m_PriceRewardLabel);
	}

	public void SetupSingleButton(string lName, string lDesc, string lSpriteName, StoreItem lItem, string lButtonSprite, int lButtonValue, Color? lButtonColour = null)
	{
		this.SetItem(lName, lDesc, lSpriteName);
		// Without a colour argument the sprite keeps whatever tint an earlier setup left on it.
		if (lButtonColour != null)
		{
			this.m_SingleColour.color = ((lButtonColour == null) ? Color.white : lButtonColour.Value);
		}
		this.m_TwoButtons.SetActive(false);
		this.m_SingleButton.SetActive(true);
		this.m_SingleIAP.SetActive(false);
		this.m_SingleEarn.SetActive(true);
		// Only the exact green mystery-box sprite selects the loot-box label type; any other
		// sprite gets PE_Progress. For example, a value of 3 with that sprite shows "3" as a
		// loot-box reward.
		this.m_PriceRewardLabel.Set(lButtonValue.ToString(), (!lButtonSprite.Equals("Icon_Graphic_MysteryBox_green")) ? PriceRewardLabel.PriceRewardType.PE_Progress : PriceRewardLabel.PriceRewardType.PE_LootBox, lButtonSprite);
		// Only sounds are attached here, and only when an item is given; the click action is not
		// set.
		if (lItem != null)
		{
			ShopBaseSingleton<ShopPage>.Instance.SetupBuyButtonSounds(this.m_SingleButton.GetComponentInChildren<UIButton>(), lItem);
		}
	}

	public void SetupDoubleButton(string lName, string lDesc, string lSpriteName, string lTopButtonString, string lBottomButtonString)
	{
		this.SetItem(lName, lDesc, lSpriteName);
		this.m_TwoButtons.SetActive(true);
		this.m_SingleButton.SetActive(false);
		this.m_TopButtonLabel.text = lTopButtonString;
		this.m_BottomButtonLabel.text = lBottomButtonString;
	}

	public void SetItem(string lName, string lDesc, string lSpriteName)
	{
		// A null or empty name switches to the untitled group. The title label and both icons
		// still receive their values, so later setups stay consistent.
		this.SetName(lName);
		this.SetDescription(lDesc);
		if (this.m_TitledStoreIcon != null)
		{
			SingletonMonoBehaviour<UI>.Instance.SetSprite(this.m_TitledStoreIcon, lSpriteName);
		}
		if (this.m_StoreIcon != null)
		{
			SingletonMonoBehaviour<UI>.Instance.SetSprite(this.m_StoreIcon, lSpriteName);
		}
	}

	public void SetName(string lName)
	{
		if (string.IsNullOrEmpty(lName))
		{
			this.m_TitledGroup.SetActive(false);
			this.m_UntitledGroup.SetActive(true);
		}
		else
		{
			this.m_TitledGroup.SetActive(true);
			this.m_UntitledGroup.SetActive(false);
		}
		if (this.m_TitleLabel != null)
		{
			this.m_TitleLabel.text = lName;
		}
	}

	public void SetDescription(string lDescription)
	{
		if (this.m_TitledDescriptionLabel != null)
		{
			this.m_TitledDescriptionLabel.text = lDescription;
		}
		if (this.m_DescriptionLabel != null)
		{
			this.m_DescriptionLabel.text = lDescription;
		}
	}

	public void SetIconCount(string lCountString)
	{
		this.m_IconCountLabel.text = lCountString;
	}

	public void SetBuyButtonVisible(bool lVisible)
	{
		// This compares against activeInHierarchy. If a parent is inactive, a request to hide sees
		// false and skips SetActive, so the button's own active flag stays on.
		if (lVisible != this.m_SingleButton.gameObject.activeInHierarchy)
		{
			this.m_SingleButton.gameObject.SetActive(lVisible);
		}
	}

	[Header("-= With Title =-")]
	[SerializeField]
	private GameObject m_TitledGroup;

	[SerializeField]
	private UISprite m_TitledStoreIcon;

	[SerializeField]
	private UILabel m_TitleLabel;

	[SerializeField]
	private UILabel m_TitledDescriptionLabel;

	[Header("-= No Title =-")]
	[SerializeField]
	private GameObject m_UntitledGroup;

	[SerializeField]
	private UISprite m_StoreIcon;

	[SerializeField]
	private UILabel m_DescriptionLabel;

	[Header("-= Buttons =-")]
	[SerializeField]
	private GameObject m_TwoButtons;

	[SerializeField]
	private GameObject m_SingleButton;

	[SerializeField]
	private GameObject m_SingleIAP;

	[SerializeField]
	private GameObject m_SingleEarn;

	[SerializeField]
	private UISprite m_SingleColour;

	/// <summary>
	/// In IAP mode ShopPage fills this label. In earn mode it is set directly.
	/// </summary>
	[SerializeField]
	private PriceRewardLabel m_PriceRewardLabel;

	[SerializeField]
	private UILabel m_TopButtonLabel;

	[SerializeField]
	private UILabel m_BottomButtonLabel;

	[Header("-= Other =-")]
	[SerializeField]
	private UILabel m_IconCountLabel;

	[SerializeField]
	private GameObject m_DiceTextureObject;
}
