using System;
using UnityEngine;

//! The goals menu's page of missions: the top mission of each group with its progress and the coins to skip it, and
//! the mission level (the score multiplier) with the points towards the next.
public class MissionsPage : MonoBehaviour
{
	[Serializable]
	public class MissionRow
	{
		public UILabel m_Text;
		public UILabel m_Progress;
		public UILabel m_SkipCost;
		public UIButton m_Skip;
	}

	public MissionRow[] m_Rows;
	public UILabel m_LevelLabel;
	public UILabel m_PointsLabel;

	//! The page follows the missions as they move (a timed mission counts its seconds) and as they are replaced
	void Update()
	{
		MissionManager missions = MissionManager.Instance;
		LocalisationManager text = LocalisationManager.Instance;
		MissionGroup[] groups = missions.GetActiveMissions();
		for (int i = 0; i < m_Rows.Length; i++)
		{
			Mission mission = groups != null && i < groups.Length ? groups[i].TopMission : null;
			m_Rows[i].m_Text.text = mission != null ? mission.GetMissionText() : string.Empty;
			m_Rows[i].m_Progress.text = mission != null ? mission.GetProgressText() : string.Empty;
			m_Rows[i].m_SkipCost.text = string.Format(text.GetLocalisation(LocalisationEnum.Missions_SkipMission), missions.CurrentCost);
			m_Rows[i].m_Skip.gameObject.SetActive(mission != null);
		}
		m_LevelLabel.text = string.Format(text.GetLocalisation(LocalisationEnum.Missions_MultiplierValue), missions.CurrentLevel);
		m_PointsLabel.text = string.Format(text.GetLocalisation(LocalisationEnum.CompleteGoalsToIncreaseMultipler), missions.CurrentScore, missions.PointsForCurrentLevel);
	}

	//! A row's skip button: its mission is replaced for coins, or the need-more popup offers coins, then tries again.
	public void OnSkipPressed()
	{
		int row = Array.FindIndex(m_Rows, r => r.m_Skip == UIButton.current);
		if (row >= 0)
		{
			Skip(row);
		}
	}

	void Skip(int lRow)
	{
		MissionManager.Instance.SkipMission(MissionManager.Instance.GetActiveMissions()[lRow].TopMission, () => Skip(lRow));
	}
}
