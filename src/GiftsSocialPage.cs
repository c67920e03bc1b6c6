using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.Gifting;
using UnityEngine;

//! The social menu's gift page: the gifts friends sent (the bulletins' gifts, less those collected before), a tile
//! each; collecting one gives the player its mystery-box prize, once.
public class GiftsSocialPage : SocialPageBase
{
	private List<GiftBulletin> m_Gifts = new List<GiftBulletin>();

	public void SetGifts(List<GiftBulletin> lGifts)
	{
		m_Gifts = lGifts;
		if (isActiveAndEnabled)
		{
			_SetupMenu();
		}
	}

	public static bool _Collected(GiftBulletin lGift)
	{
		string collected;
		User.Instance.GetSetting("CollectedGifts", out collected);
		return collected != null && System.Array.IndexOf(collected.Split(','), lGift.Identifier) >= 0;
	}

	protected override void OnConnected()
	{
		base.OnConnected();
		m_LoadingIndicator.SetActive(false);
		Generic.DestroyChildren(m_FFGrid.transform);
		List<GiftBulletin> gifts = m_Gifts.FindAll(g => !_Collected(g));
		if (gifts.Count == 0)
		{
			_DisplayError(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.NoGifts));
			return;
		}
		for (int i = 0; i < gifts.Count; i++)
		{
			GiftBulletin gift = gifts[i];
			GameObject tile = Instantiate(m_ListTemplate);
			tile.name = string.Format("GiftEntry_{0}", i);
			tile.GetComponent<BadgeComponent>().BadgeIdentifier = tile.name;
			tile.SetActive(true);
			Generic.ObjectAttach(tile.transform, m_FFGrid.transform);
			tile.GetComponent<GiftListTile>().Init(gift, new EventDelegate(() => _Collect(gift)));
		}
		m_ItemTable.repositionNow = true;
		BadgeManager.Instance.RefreshBadgesForScreen(GetComponent<UIPanel>());
	}

	private void _Collect(GiftBulletin lGift)
	{
		if (_Collected(lGift))
		{
			return;
		}
		string collected;
		User.Instance.GetSetting("CollectedGifts", out collected);
		User.Instance.SetSetting("CollectedGifts", string.IsNullOrEmpty(collected) ? lGift.Identifier : collected + "," + lGift.Identifier);
		MysteryBoxManager.Instance.RewardPlayerForPrize(new MysteryBoxPrizeDistribution.MysteryBoxPrize { m_Id = lGift.GiftType, quantityAwarded = lGift.Quantity });
		BulletinManager.Instance.giftList.Remove(lGift);
		MainMenuScreen.Instance.CreateGiftBadges();
		Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.GiftReceived),
			string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.GiftReceivedMessage), lGift.Sender.DisplayName, lGift.Quantity, LocalisationManager.Instance.GetLocalisationPlural(lGift.GiftType, lGift.Quantity)));
		_SetupMenu();
	}
}
