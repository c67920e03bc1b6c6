using UnityEngine;

//! The menu camera: it glides to each position it is sent to (with an offset), shaking a little when asked.
public class CameraBehaviourFollowCutscene : MonoBehaviour
{
	private Vector3 m_From;
	private Vector3 m_To;
	private Quaternion m_FromRotation;
	private Quaternion m_ToRotation;
	private float m_Time;
	private float m_Duration;

	public bool CamersShake { get; set; }

	public void NewCameraPositon(Transform lTarget, Vector3 lShift, float lTime)
	{
		m_From = transform.position;
		m_FromRotation = transform.rotation;
		m_To = lTarget.position + lShift;
		m_ToRotation = lTarget.rotation;
		m_Time = 0f;
		m_Duration = Mathf.Max(lTime, 0.0001f);
	}

	private void Update()
	{
		if (m_Time < m_Duration)
		{
			m_Time += Time.unscaledDeltaTime;
			float t = Mathf.SmoothStep(0f, 1f, m_Time / m_Duration);
			transform.position = Vector3.Lerp(m_From, m_To, t);
			transform.rotation = Quaternion.Slerp(m_FromRotation, m_ToRotation, t);
		}
	}
}
