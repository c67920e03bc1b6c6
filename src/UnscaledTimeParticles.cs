/*
 * Advances every child particle system, inactive ones included, by unscaled frame time times
 * speed, so effects keep playing when Time.timeScale is slowed or zero.
 */
using UnityEngine;

public class UnscaledTimeParticles : MonoBehaviour
{
	private ParticleSystem[] systems;

	public float speed = 1f;

	private void Awake()
	{
		this.systems = base.GetComponentsInChildren<ParticleSystem>(true);
	}

	private void Update()
	{
		for (int i = 0; i < this.systems.Length; i++)
		{
			this.systems[i].Simulate(Time.unscaledDeltaTime * this.speed, false, false);
		}
	}
}
