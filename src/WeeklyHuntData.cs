/*
 * Serializable settings for one weekly hunt entry: the token and reward counts, sprite and reward
 * model.
 */
using UnityEngine;
using System;

[Serializable]
public class WeeklyHuntData {
	public string m_Id = "_Platform";
	public int m_tokenQuantity = 20;
	public int m_rewardQuantity = 5;
	public string m_atlasSprite;
	public GameObject m_rewardModel;
	public string m_RewardProductOverride;
}
