using System.Collections.Generic;
using UnityEngine;

//! The run's pickups: their data, upgrade levels, which pickups are on, and their events (a run's pickups come with the run).
public class PickupManager : SingletonMonoBehaviour<PickupManager>
{
	public delegate void PickupStateChanged(ePickups pPickup, bool pEnabled);

	readonly Dictionary<ePickups, PickupStateChanged> m_Delegates = new Dictionary<ePickups, PickupStateChanged>();
	readonly Dictionary<ePickups, int> m_Upgrades = new Dictionary<ePickups, int>();
	readonly HashSet<ePickups> m_EnabledPickups = new HashSet<ePickups>();

	public Pickup[] m_Pickups = new Pickup[0];

	public bool Boosting { get { return IsPickupEnabled(ePickups.Boost) || IsPickupEnabled(ePickups.BoostStart) || IsPickupEnabled(ePickups.Rocket); } }
	public bool Magnet { get { return IsPickupEnabled(ePickups.Magnet); } }

	//! The looping effect of the pickup of that name ("Pickup_Magnet"), for the menus to show
	public ParticleSystem GetPickupLoopingEffect(string pName)
	{
		Pickup pickup = System.Array.Find(m_Pickups, p => p.m_Name == pName);
		return pickup != null && pickup.m_EffectLooping != null ? pickup.m_EffectLooping.GetComponentInChildren<ParticleSystem>() : null;
	}

	//! Reads the upgrade level of each pickup from User's settings ("Upgrade_Magnet"), ready for a run
	public void PreparePickups()
	{
		for (ePickups pickup = 0; pickup < ePickups.Count; pickup++)
		{
			int level;
			User.Instance.GetSetting("Upgrade_" + pickup, out level);
			m_Upgrades[pickup] = level;
		}
	}

	//! Turns every pickup off, telling their listeners
	public void ClearPickups()
	{
		foreach (ePickups pickup in new List<ePickups>(m_EnabledPickups))
		{
			m_EnabledPickups.Remove(pickup);
			PickupStateChanged changed;
			if (m_Delegates.TryGetValue(pickup, out changed) && changed != null)
			{
				changed(pickup, false);
			}
		}
	}

	public int GetPickupUpgrade(ePickups pPickup)
	{
		int level;
		m_Upgrades.TryGetValue(pPickup, out level);
		return level;
	}

	public bool IsPickupEnabled(ePickups pPickup)
	{
		return m_EnabledPickups.Contains(pPickup);
	}

	public void AddPickupEventDelegate(ePickups pPickup, PickupStateChanged pDelegate)
	{
		PickupStateChanged current;
		m_Delegates.TryGetValue(pPickup, out current);
		m_Delegates[pPickup] = current + pDelegate;
	}

	public void RemovePickupEventDelegate(ePickups pPickup, PickupStateChanged pDelegate)
	{
		PickupStateChanged current;
		if (m_Delegates.TryGetValue(pPickup, out current))
		{
			m_Delegates[pPickup] = current - pDelegate;
		}
	}
}
