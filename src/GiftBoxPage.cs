using UnityEngine;

//! The end of a run that found a gift box: a mystery-box prize to give to a friend. Gift opens the friend list
//! (GiftBoxGive); once the gift is sent the page closes and the end flow goes on.
public class GiftBoxPage : EndFlowPage<GiftBoxPage>
{
	public UILabel m_PrizeLabel;

	private MysteryBoxPrizeDistribution.MysteryBoxPrize m_Prize;

	protected override string m_ScreenName { get { return "GiftBoxPage"; } }

	public override void ShowMenu()
	{
		base.ShowMenu();
		m_Prize = MysteryBoxManager.Instance.GenerateRandomPrize(MysteryBoxManager.EMysteryBoxType.Standard);
		m_PrizeLabel.text = m_Prize == null ? string.Empty : m_Prize.quantityAwarded + " " + LocalisationManager.Instance.GetLocalisationPlural(m_Prize.m_Id, m_Prize.quantityAwarded);
	}

	public void GiftPressed()
	{
		if (m_Prize == null)
		{
			return;
		}
		GiftBoxGive.Instance.SetGiftingCallback(lSent =>
		{
			if (lSent)
			{
				Next();
			}
		});
		GiftBoxGive.Instance.Display(m_Prize);
	}
}
