using UnityEngine;

//! The end-of-run screens that show only when the run gave them something to show (UI.SetupEndGameFlow).

//! The celebrity scoop (the weekly token hunt): tokens were collected in the run
public class CelebrityScoopEndFlow : UISingletonScreen<CelebrityScoopEndFlow>
{
	protected override string m_ScreenName { get { return "CelebrityScoopEndFlow"; } }

	public bool NeedToShow()
	{
		return (int)UI.Instance.m_Tokens > 0;
	}
}

//! The daily challenge: a letter of the daily word was collected in the run
public class DailyChallengeEndScreen : UISingletonScreen<DailyChallengeEndScreen>
{
	protected override string m_ScreenName { get { return "DailyChallengeEndScreen"; } }

	public bool NeedToShow()
	{
		return LetterPickupManager.Instance.LettersThisRun > 0;
	}
}

//! The goals: missions were completed in the run
public class GoalsEndScreen : UISingletonScreen<GoalsEndScreen>
{
	protected override string m_ScreenName { get { return "GoalsEndScreen"; } }

	public bool NeedToShow()
	{
		return MissionManager.Instance.GetCompletedLastRun().Count > 0;
	}
}
