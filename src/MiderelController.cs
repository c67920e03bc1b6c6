using UnityEngine;

//! The runner: here only what the track asks of it. It runs forward at CurrentVelocity (the track controller sets it
//! from the speed curve while a track is laid), counting the distance run.
public class MiderelController : SingletonMonoBehaviour<MiderelController>
{
	public float m_MinVelocity = 15f;
	public float m_MaxVelocity = 30f;
	//! Half the width of the pipe the runner can lean across
	public float m_PipeTiltMax = 4f;
	public float m_PipeRadius = 6f;

	public float Distance { get; private set; }
	public float DistanceUnscaled { get; private set; }
	public float CurrentVelocity { get; set; }
	public float DrivingVelocity { get { return CurrentVelocity; } }

	public static MiderelController GetInstanceOrPrefab()
	{
		return Instance;
	}

	public Vector3 GetMiderelCollisionFront()
	{
		return transform.position;
	}

	//! The point at pOffsetX across the pipe, on a circle of radius m_PipeRadius that rises to the sides, and its lean
	public void PipeCurve(float pOffsetX, out Vector3 pPos, out Quaternion pRot)
	{
		float angle = pOffsetX / m_PipeRadius;
		pPos = new Vector3(Mathf.Sin(angle), 1f - Mathf.Cos(angle), 0f) * m_PipeRadius;
		pRot = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
	}

	void Update()
	{
		float step = CurrentVelocity * Time.deltaTime;
		Distance += step;
		DistanceUnscaled += step;
		transform.position += transform.forward * step;
	}
}
