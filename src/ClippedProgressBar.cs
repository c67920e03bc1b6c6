using UnityEngine;

// A progress bar whose foreground is clipped to its value; a new value is reached over a short animation.
public class ClippedProgressBar : UIProgressBar
{
	public float m_AnimationTime = 0.5f;

	private float m_From;
	private float m_Target;
	private float m_Time;
	private float m_Duration;

	public void SetValue(float lValue)
	{
		SetValue(lValue, m_AnimationTime);
	}

	public void SetValue(float lValue, float lTime)
	{
		m_From = value;
		m_Target = Mathf.Clamp01(lValue);
		m_Time = 0f;
		m_Duration = lTime;
		if (lTime <= 0f)
		{
			ForceAnimationEnd();
		}
	}

	public void ForceAnimationEnd()
	{
		m_Duration = 0f;
		value = m_Target;
	}

	private void Update()
	{
		if (m_Duration > 0f)
		{
			m_Time += Time.unscaledDeltaTime;
			value = Mathf.Lerp(m_From, m_Target, m_Time / m_Duration);
			if (m_Time >= m_Duration)
			{
				m_Duration = 0f;
			}
		}
	}
}
