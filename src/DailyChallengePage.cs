/*
 * Shows the daily challenge menu from LetterPickupManager state. When no word is set it shows an
 * unavailable panel; otherwise it switches between the active-word and completed views, then sets
 * up five day tiles. SetupDailyChallengeMenu runs on each enable, so the tiles reflect the state
 * at the moment the page opens. Update only refreshes the countdown label.
 */
using System;
using UnityEngine;

public class DailyChallengePage : MonoBehaviour
{
	[SerializeField]
	private bool m_SetWordDisplay = true;
	[SerializeField]
	private GameObject m_wordActive;
	[SerializeField]
	private GameObject m_wordComplete;
	[SerializeField]
	private DailyWordDisplay m_WordDisplay;
	[SerializeField]
	private UILabel m_MenuTimer;
	[SerializeField]
	private GameObject m_Unavailable;
	public Color m_CurrentDayColour;
	public Color m_RegularDayColour;
	private DateTime _targetTime;
	private bool m_RepositionWord;
	
	// Lifecycle Methods: OnEnable:

	private void OnEnable()
	{
		SetupDailyChallengeMenu();
		m_RepositionWord = true;
	}

	// Public Methods: SetupDailyChallengeMenu:

	public void SetupDailyChallengeMenu()
	{
		// When the current word is null or empty and the unavailable panel is wired, the panel is
		// shown and the early return skips the word views and the day tiles; with no panel wired
		// the method carries on.
		if (m_Unavailable != null && string.IsNullOrEmpty(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord))
		{
			m_Unavailable.SetActive(true);
			return;
		}
		if (m_Unavailable != null)
		{
			m_Unavailable.SetActive(false);
		}
		// The reward flag picks the view: before the reward is given the active word and its
		// progress are shown, afterwards only the completed panel.
		if (!SingletonMonoBehaviour<LetterPickupManager>.Instance.HasRewardBeenGiven)
		{
			m_wordComplete.SetActive(false);
			m_wordActive.SetActive(true);
			if (m_SetWordDisplay)
			{
				m_WordDisplay.SetWord(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord, SingletonMonoBehaviour<LetterPickupManager>.Instance.Progress, true, 0.5f);
			}
		}
		else
		{
			m_wordComplete.SetActive(true);
			m_wordActive.SetActive(false);
		}
		// Tiles are looked up by the names "Day1 Block" to "Day5 Block", so each must exist with a
		// DailyChallengeTile, and dailyRewards needs at least five entries.
		for (int i = 0; i < 5; i++)
		{
			Transform child = Transform_FindInChildren.FindInChildren(base.transform, string.Format("Day{0} Block", i + 1));
			DailyChallengeTile component = child.GetComponent<DailyChallengeTile>();
			// The tile at DailyChallengeIndexSafe is today: it gets the current colour and the
			// "Today" title, and the others get the Day_X format filled with the 1-based day.
			Color colour = (SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe == i) ? m_CurrentDayColour : m_RegularDayColour;
			string title = (SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe != i) ? string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Day_X"), i + 1) : SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Today");
			// Example: with index 2, tiles 0 and 1 are active, tile 2 only while WordActive is
			// false, and tiles 3 and 4 are inactive.
			bool buttonActive = i < SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe || (i == SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe && !SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive);
			bool buttonToday = i == SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe;
			component.Init(title, SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe == i, SingletonMonoBehaviour<GameController>.Instance.dailyRewards[i].quantity, colour, buttonActive, buttonToday);
		}
	}

	// Lifecycle Methods: Update:

	public void Update()
	{
		// The timer label is optional, and its text is recomputed every frame.
		if (m_MenuTimer != null)
		{
			m_MenuTimer.text = SingletonMonoBehaviour<LetterPickupManager>.Instance.GetDailyChallengeTimeRemain();
		}
	}
}
