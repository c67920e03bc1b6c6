using System.Collections.Generic;

//! The run's pickups: here only what the track asks of it (upgrade levels, which pickups are on, and their events).
public class PickupManager : SingletonMonoBehaviour<PickupManager>
{
	public delegate void PickupStateChanged(ePickups pPickup, bool pEnabled);

	readonly Dictionary<ePickups, PickupStateChanged> m_Delegates = new Dictionary<ePickups, PickupStateChanged>();
	readonly Dictionary<ePickups, int> m_Upgrades = new Dictionary<ePickups, int>();
	readonly HashSet<ePickups> m_EnabledPickups = new HashSet<ePickups>();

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
