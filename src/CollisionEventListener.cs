using System;
using UnityEngine;

//! Passes its collider's collision and trigger messages on to whoever listens (e.g. the object's BreakableObjectCollision)
public class CollisionEventListener : MonoBehaviour
{
	public event Action<Collision> CollisionEnter;
	public event Action<Collider> TriggerEnter;

	void OnCollisionEnter(Collision pCollision)
	{
		if (CollisionEnter != null)
		{
			CollisionEnter(pCollision);
		}
	}

	void OnTriggerEnter(Collider pOther)
	{
		if (TriggerEnter != null)
		{
			TriggerEnter(pOther);
		}
	}
}
