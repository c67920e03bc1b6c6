/*
 * Pause screen for a game in progress. ShowMenu hides four named panels, points the back button at
 * this screen's exit handler and pauses through UiInstance. On the next frame it shows either the
 * daily word with its progress or an unavailable panel, depending on whether LetterPickupManager
 * has a current word. While the screen is active, Update refreshes the countdown label every
 * frame. Restart and quit each go through a yes/no message before acting.
 */
using UnityEngine;

public class PauseMenu : UISingletonScreen<PauseMenu> {
	
	[SerializeField] private UILabel		m_DailyTimer;
	[SerializeField] private DailyWordDisplay	m_DailyWord;
	[SerializeField] private GameObject		m_DailyAvailable;
	[SerializeField] private GameObject		m_DailyUnavailable;
	
	#region implemented abstract members of UISingletonBase

	protected override string m_ScreenName
	{
		get
		{
			return "PauseInternal";
		}
	}


	public override void ShowMenu ()
	{
		base.ShowMenu();
		
		DisplayPanel("Resume",false);
		DisplayPanel("Crack",false);
		DisplayPanel("Flash",false);
		DisplayPanel("FlashDeath",false);
		
		// Back now runs PauseMenuBackCallback, which hides this screen and undoes the Pause call
		// below.
		SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = PauseMenuBackCallback;
		UiInstance.Pause();
		
	}

	public override void ShowMenu_InvokeNextFrame ()
	{
		base.ShowMenu_InvokeNextFrame ();
		
		// Falls back to the first DailyWordDisplay among the children when the serialized
		// reference is unset.
		if (m_DailyWord == null)
		{
			m_DailyWord = GetComponentInChildren<DailyWordDisplay>();
		}
		
		// A null or empty word shows the unavailable panel and skips SetWord entirely.
		if (string.IsNullOrEmpty(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord))
		{
			m_DailyAvailable.SetActive(false);
			m_DailyUnavailable.SetActive(true);
		}

		else
		{
			m_DailyAvailable.SetActive(true);
			m_DailyUnavailable.SetActive(false);

			m_DailyWord.SetWord(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord,SingletonMonoBehaviour<LetterPickupManager>.Instance.Progress,false);
			// The timer is hidden only for this one literal word, compared ignoring case.
			if (SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord.Equals("MIDEREL",System.StringComparison.OrdinalIgnoreCase))
			{
				m_DailyTimer.gameObject.SetActive(false);
			}
			else
			{
				m_DailyTimer.gameObject.SetActive(true);
			}
		}

	}


	#endregion


	public void PauseMenuBackCallback()
	{
		Debug.Log("[AdvertTest] Pause menu Exit");
	    HideMenu();
		UiInstance.Unpause(true);
	}

	public void PauseMenuRestartCallback()
	{
	    UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
			SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Restart"),
			SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("RestartMessage"), 
			UiInstance.PauseMenuRestartYesCallback
			);
	}

	public void PauseMenuExitCallback()
	{
	    UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
			SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Quit"),
			SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("QuitMessage"), 
			UiInstance.PauseMenuExitYesCallback,
			() =>
			{
				// This second callback clears toasts and rebinds back to reopen this quit prompt.
				SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
				SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = PauseMenuExitCallback;
			});
	}

	public void PauseMenuSettingsCallback()
	{
	    UISingletonScreen<SettingsScreen>.Instance.ShowMenu();
	}

	

	public void Update()
	{
		// The null check lets the screen work without a timer label assigned.
		if (IsScreenActive && m_DailyTimer != null)
		{
			m_DailyTimer.text = SingletonMonoBehaviour<LetterPickupManager>.Instance.GetDailyChallengeTimeRemain();
		}
	}
}
