using System;
using UnityEngine;

//! Something on the track the runner picks up by touching it. A coin (m_CoinPickup set) is counted by PickupManager;
//! any other pickup tells PickupManager its name when picked up. It can be picked up while it is shown, once.
public class PickupBase : MonoBehaviour
{
	[Flags]
	public enum eBehaviour
	{
		None = 0,
		//! Not picked up, nor pulled by the magnet (a ring's coins until the ring is picked up)
		IgnoredByPickup = 1,
	}

	//! The pickup of PickupManager's list it gives ("Pickup_Magnet")
	public string m_PickupName;

	[NonSerialized] public CoinPickup m_CoinPickup;
	[NonSerialized] public eBehaviour m_BehaviourFlags;
	[NonSerialized] public Transform m_Transform;

	public bool IsCollectable { get; private set; }

	public virtual void Awake()
	{
		m_Transform = transform;
	}

	public virtual void OnEnable()
	{
		IsCollectable = true;
	}

	public virtual void OnDisable()
	{
		IsCollectable = false;
	}

	public virtual void OnDestroy()
	{
	}

	//! A pickup of PickupManager's list starts; one without (a ring of coins) only lets its coins be picked up
	public virtual void OnPickup()
	{
		if (!string.IsNullOrEmpty(m_PickupName))
		{
			PickupManager.Instance.OnPickup(this, m_PickupName, true);
		}
	}

	//! Moves towards the target, pStrength metres a second (the magnet's pull)
	public void Attract(Vector3 pTarget, float pStrength)
	{
		m_Transform.position = Vector3.MoveTowards(m_Transform.position, pTarget, pStrength * Time.deltaTime);
	}
}
