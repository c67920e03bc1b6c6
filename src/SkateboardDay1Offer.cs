/*
 * Screen offering skateboards for watching a rewarded advert, also exposed to the message manager
 * through IMessage. Each show takes the count from global config when set and labels it. The watch
 * button plays an advert for the skateboard-offer sector, and the result callback either reports
 * no ad or grants the boards, clears "Day1IncentiveValid" and hides the screen.
 */
using BrivaRo.Adverts;
using UnityEngine;

public class SkateboardDay1Offer : UISingletonScreen<SkateboardDay1Offer>, IMessage {
	protected override string m_ScreenName { get { return "SkateboardDay1Reward"; } }
	public UILabel quantity;
	public int skateboardReward = 5;

    public override void ShowMenu()
    {
        base.ShowMenu();
        MoonBug.Log("Day 1 Offer shown");
        // When the config value is null the current field value stays, e.g. the default 5.
        skateboardReward = HTR2GlobalConfig.Instance.Day1SkateboardQuantity ?? skateboardReward;
		quantity.text = string.Format("x{0}", skateboardReward);
        MetricsManager.LogEvent("Day1Incentive Shown", false, true);
    }

	public bool ReadyToDisplayMessage()
	{
		// The message manager may show this screen only while an advert for this sector is
		// available.
		return MiderelAdverts.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.SKATEBOARD_OFFER);
	}

    public void OnMessageManagerWillShow()
    {
    }

	public void OnTestMessage(out object pMessageData)
	{
		pMessageData = null;
	}

	public void MessageSetup(MessageManager.MessageData pMsg)
	{

	}

	public void WatchVideo()
	{
        MoonBug.Log("Day 1 Offer watch video pressed");
        MiderelAdverts.Instance.DisplayAdvert(MiderelAdverts.AdSector.SKATEBOARD_OFFER, VideoReward);
	}

	private void VideoReward(AdvertDisplayResult obj)
	{
		// Any result other than Watched shows the no-ad error and grants nothing.
		if (obj != AdvertDisplayResult.Watched)
		{
            Message.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Error_Title"),
				                                      SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("NoAd"));
			return;
		}
        MoonBug.Log("Day 1 Offer video complete");

		User.Instance.IncrementSetting("Boost_Skateboard", skateboardReward);
        // The prize text is filled with the count and the board name in the plural form for that
        // count.
        Message.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_Reward.ToString()),
			                                      string.Format(
				                                      SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.MysteryBox_Prize.ToString()),
				                                      skateboardReward,
				                                      SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(LocalisationEnum.MysteryBox_Board.ToString(),
				                                                                                                                 skateboardReward)));

		User.Instance.SetSetting("Day1IncentiveValid", false);
        UI.Instance.UpdateValues();
		HideMenu();
        MetricsManager.LogEvent("Day1Incentive Claimed");
	}

	bool IMessage.IsScreenActive
	{
		get { return IsScreenActive; }
	}
}
