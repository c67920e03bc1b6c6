using UnityEngine;
using Xunit;

// First-commit MonoBehaviours run by the loop as Unity would run them.
public class EngineTests : SceneTest
{
	[Fact]
	public void PickupBobFollowsItsCurvesOverFrames()
	{
		PickupBob bob = new GameObject("Coin").AddComponent<PickupBob>();
		bob.m_YAxisCurve = AnimationCurve.Linear(0f, 0f, 1f, 2f);
		bob.m_YRotCurve = AnimationCurve.Linear(0f, 0f, 1f, 0.5f);
		// At 0.5 s the linear curves give 1 and 0.25. The rotation curve is read in turns: 0.25 ×
		// 360 = 90°.
		Wait(0.5f);
		Assert.Equal(1f, bob.transform.localPosition.y, 3);
		Assert.Equal(90f, bob.transform.localEulerAngles.y, 1);
	}

	[Fact]
	public void ParticleAutoDestructDeactivatesItsParentOnceTheParticlesDie()
	{
		GameObject parent = new GameObject("Effect");
		GameObject child = new GameObject("Particles");
		child.transform.parent = parent.transform;
		// The child stays inactive until the particle settings are in, so the system starts with
		// them. The last particles, emitted up to 1 s in and living 1 s, are gone by 2 s: still
		// there at 1.5 s, gone at 2.5 s.
		child.SetActive(false);
		child.AddComponent<ParticleAutoDestruct>().m_Parent = parent;
		ParticleSystem particles = child.GetComponent<ParticleSystem>();
		particles.loop = false;
		particles.duration = 1f;
		particles.startLifetime = 1f;
		child.SetActive(true);
		Wait(1.5f);
		Assert.True(parent.activeSelf);
		Wait(1f);
		Assert.False(parent.activeSelf);
	}
}
