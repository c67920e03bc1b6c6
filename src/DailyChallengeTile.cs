using UnityEngine;

//! A day of the daily word's five-day streak on the daily challenge page: its title, the coins it gives, its colour,
//! a tick once the day is done, and a marker on today.
public class DailyChallengeTile : MonoBehaviour
{
	public UILabel m_Title;
	public UILabel m_Reward;
	public UISprite m_Background;
	public GameObject m_Done;
	public GameObject m_Today;

	public void Init(string lTitle, bool lCurrent, int lQuantity, Color lColour, bool lDone, bool lToday)
	{
		m_Title.text = lTitle;
		m_Reward.text = lQuantity.ToString();
		m_Background.color = lColour;
		m_Done.SetActive(lDone);
		m_Today.SetActive(lToday);
	}
}
