using System;
using System.Collections.Generic;
using UnityEngine;

//! A goal for the player (collect coins, grind a combo ...): its counter moves with what happens in a run, and it is
//! complete when the counter reaches its target. Timed goals count the seconds while their condition holds.
[Serializable]
public class Mission
{
	public enum EMissionType { Easy, Medium, Hard, Rare }
	public enum EMissionBonus { Coins, Gems }
	//! A run's goal starts again each run; a lifetime goal keeps its counter
	public enum EMissionLength { Run, Lifetime }
	public enum EObjectiveType
	{
		k_boostStart,
		k_collectSpeficicPickup,
		k_skateboardNoCrash,
		k_noCoinsDistance,
		k_grindCombo,
		k_runInSameLane,
		k_spendCoins,
		k_collectCoins,
		k_coinMagnet,
		k_collectPoints,
		k_triggerRevivals,
		k_sendGifts,
	}

	public string m_Name = string.Empty;
	//! The text (a localisation key, with {0} for the target)
	public string m_Description = string.Empty;
	public bool m_ChinaSafe = true;
	public EMissionType m_MissionType;
	public EObjectiveType m_ObjectiveType;
	public EMissionLength m_MissionLength;
	public EMissionBonus m_Bonus;
	public int m_BonusCount;
	public float m_Target = 1f;
	//! The pickup a k_collectSpeficicPickup goal counts
	public ePickups m_Pickup;

	private float m_Counter;
	private bool m_Timing;
	private bool m_Complete;

	public float CurrentCounter
	{
		get { return m_Counter; }
	}

	public float GetScaledTarget()
	{
		return m_Target;
	}

	public bool IsComplete()
	{
		return m_Complete || m_Counter >= GetScaledTarget();
	}

	public void ForceComplete()
	{
		m_Complete = true;
	}

	//! The points a completed goal adds to the player's mission level
	public int GetPoints()
	{
		return (int)m_MissionType + 1;
	}

	//! The goal's text: {0} is its target, {1} the pickup it counts
	public string GetMissionText()
	{
		LocalisationManager text = LocalisationManager.Instance;
		return string.Format(text.GetLocalisation(m_Description), GetScaledTarget(), text.GetLocalisation(m_Pickup.ToString()));
	}

	//! How far the goal is: "12/100"
	public string GetProgressText()
	{
		return string.Format("{0}/{1}", Mathf.FloorToInt(Mathf.Min(m_Counter, GetScaledTarget())), GetScaledTarget());
	}

	public void ResetMission()
	{
		m_Complete = false;
		m_Timing = false;
		m_Counter = 0f;
	}

	public void ResetProgress()
	{
		m_Counter = 0f;
	}

	public void IncrementMissionScore(int lAmount)
	{
		m_Counter += lAmount;
	}

	public void UsedPickup(ePickups lPickup, int lAmount)
	{
		if (lPickup == m_Pickup)
		{
			m_Counter += lAmount;
		}
	}

	//! A grind combo goal keeps the best combo
	public void SetGrindComboMax(int lCombo)
	{
		m_Counter = Mathf.Max(m_Counter, lCombo);
	}

	//! The skateboard goal counts the seconds on a board without a crash
	public void StartSkateboard()
	{
		StartTimedMission();
	}

	public void CancelSkateboard()
	{
		ResetTimedMission();
		StopTimedMission();
	}

	public void StartTimedMission()
	{
		m_Timing = true;
	}

	public void StopTimedMission()
	{
		m_Timing = false;
	}

	public void ResetTimedMission()
	{
		m_Counter = 0f;
	}

	public void UpdateTimedMission()
	{
		if (m_Timing && !IsComplete())
		{
			m_Counter += Time.deltaTime;
		}
	}

	public void PushToast()
	{
		string text = GetMissionText() + " " + GetProgressText();
		ToastManager.Instance.QueueToast(ToastMessageData.CreateMessage(text, IsComplete() ? "Icon_Graphic_Tick" : "Icon_Graphic_Missions"));
	}

	public Mission Clone()
	{
		return (Mission)MemberwiseClone();
	}

	public void ParametersToJSON(JSONBuilder lBuilder)
	{
		lBuilder.BeginObject();
		lBuilder.AppendValue("m_Name", m_Name);
		lBuilder.AppendValue("m_MissionType", (int)m_MissionType);
		lBuilder.AppendValue("m_Counter", m_Counter);
		lBuilder.AppendValue("m_Complete", m_Complete ? 1 : 0);
		lBuilder.EndObject();
	}

	public void RestoreFromJSON(Dictionary<string, object> lJson)
	{
		m_Name = lJson["m_Name"] as string;
		m_MissionType = (EMissionType)Convert.ToInt32(lJson["m_MissionType"]);
		m_Counter = Convert.ToSingle(lJson["m_Counter"]);
		m_Complete = Convert.ToInt32(lJson["m_Complete"]) == 1;
	}
}
