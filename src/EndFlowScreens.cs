using System.Collections.Generic;
using UnityEngine;

//! The end-of-run screens that show only when the run gave them something to show (UI.SetupEndGameFlow). Each is a
//! page of the end flow: Next hides it and the page below shows.

//! The celebrity scoop (the weekly token hunt): the tokens collected in the run and the week's tokens towards its target
public class CelebrityScoopEndFlow : EndFlowPage<CelebrityScoopEndFlow>
{
	public UILabel m_TokensLabel;
	public UILabel m_WeekLabel;

	protected override string m_ScreenName { get { return "CelebrityScoopEndFlow"; } }

	public bool NeedToShow()
	{
		return (int)UI.Instance.m_Tokens > 0;
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		int week;
		User.Instance.GetSetting("HuntWeekTokens", out week);
		m_TokensLabel.text = "+" + (int)UI.Instance.m_Tokens;
		m_WeekLabel.text = string.Format("{0}/{1}", week, WeeklyHuntManager.Instance.m_WeeklyTarget);
	}
}

//! The daily challenge: the letters of the daily word collected in the run; a completed word gives today's coins
public class DailyChallengeEndScreen : EndFlowPage<DailyChallengeEndScreen>
{
	public DailyWordDisplay m_WordDisplay;
	public UILabel m_StatusLabel;

	protected override string m_ScreenName { get { return "DailyChallengeEndScreen"; } }

	public bool NeedToShow()
	{
		return LetterPickupManager.Instance.LettersThisRun > 0;
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		LetterPickupManager letters = LetterPickupManager.Instance;
		LocalisationManager text = LocalisationManager.Instance;
		m_WordDisplay.SetWord(letters.CurrentWord, letters.Progress, true, 0.5f);
		if (letters.WordActive)
		{
			m_StatusLabel.text = text.GetLocalisation(LocalisationEnum.DailyChallenge_CollectLetters);
			return;
		}
		int reward = GameController.Instance.dailyRewards[letters.DailyChallengeIndexSafe].quantity;
		letters.GiveReward();
		m_StatusLabel.text = string.Format(text.GetLocalisation(LocalisationEnum.DailyChallenge_Complete1), reward);
	}
}

//! The goals: the missions completed in the run, their points towards the next mission level (and a rare one's bonus)
//! given as they are shown
public class GoalsEndScreen : EndFlowPage<GoalsEndScreen>
{
	public UILabel m_MissionsLabel;
	public UILabel m_LevelLabel;

	protected override string m_ScreenName { get { return "GoalsEndScreen"; } }

	public bool NeedToShow()
	{
		return MissionManager.Instance.GetCompletedLastRun().Count > 0;
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		MissionManager missions = MissionManager.Instance;
		LocalisationManager text = LocalisationManager.Instance;
		List<string> lines = new List<string>();
		foreach (Mission mission in missions.GetCompletedLastRun())
		{
			string line = mission.GetMissionText();
			if (mission.m_MissionType == Mission.EMissionType.Rare)
			{
				line += " " + text.GetLocalisation(LocalisationEnum.Missions_Reward) + ": " + mission.m_BonusCount + " " + text.GetLocalisation(mission.m_Bonus.ToString());
			}
			lines.Add(line);
			missions.PostGameComplete(mission);
		}
		missions.ClearSessionList();
		m_MissionsLabel.text = string.Join("\n", lines.ToArray());
		m_LevelLabel.text = string.Format(text.GetLocalisation(LocalisationEnum.Missions_MultiplierValue), missions.CurrentLevel);
	}
}
