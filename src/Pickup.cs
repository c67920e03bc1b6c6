/*
 * Serializable, inspector-edited settings for one pickup kind: type and flags, gameplay values,
 * and pickup audio and effects.
 */
using System;
using UnityEngine;

[Serializable]
public class Pickup
{
	[Flags]
	public enum eFlags
	{
		PlaceholderPickup = 1,
		SkateboardPowerup = 2
	}

	[Header("~ Meta ~")]
	public string m_Name;

	public ePickups m_Type;

	[EnumFlags(typeof(eFlags))]
	public eFlags m_Flags;

	[Header("~ Gameplay ~")]
	public int m_Value;

	public bool m_Collect;

	public float m_Duration;

	public float m_UpgradeDuration;

	public float m_CoolDown;

	public bool m_AddTime;

	public PlaceholderPickupMgr.PickupData m_PlaceholderPickupData;

	[Header("~ Effects ~")]
	public bool m_PitchChange;

	public AudioPoolClip m_AudioOnPickedUp;

	public AudioPoolClip m_AudioLoop;

	public GameObject m_EffectOnPickedUp;

	public GameObject m_EffectLooping;

	public bool HasFlags(eFlags lFlags)
	{
		// True only if every bit in lFlags is set, so passing both flags needs both; passing zero
		// always yields true.
		return (m_Flags & lFlags) == lFlags;
	}
}
