using System;
using BrivaRo.Adverts;
using UnityEngine;

//! The game's video adverts, one placement per place in the game that offers one. The game waits (time and music
//! stop) while the video plays, then the caller hears how it ended.
public class MiderelAdverts : SingletonMonoBehaviour<MiderelAdverts>
{
	public enum AdSector { MENU_OFFERS, START_BOOST, DOUBLE_VIDEO, SAVE_ME, SKATEBOARD_OFFER }

	private bool m_Showing;

	public bool IsAdSectorAvailable(AdSector lSector)
	{
		return !m_Showing && Adverts.IsVideoReady(lSector.ToString());
	}

	public void DisplayAdvert(AdSector lSector, Action<AdvertDisplayResult> lOnClosed)
	{
		if (!IsAdSectorAvailable(lSector))
		{
			lOnClosed(AdvertDisplayResult.NotAvailable);
			return;
		}
		m_Showing = true;
		float timeScale = Time.timeScale;
		Time.timeScale = 0f;
		MusicBehaviour.Instance.PauseMusic(true);
		MetricsManager.LogEvent("Advert_" + lSector);
		Adverts.ShowVideo(lSector.ToString(), result =>
		{
			m_Showing = false;
			Time.timeScale = timeScale;
			MusicBehaviour.Instance.PauseMusic(false);
			lOnClosed(result);
		});
	}
}
