using System;
using UnityEngine;

//! A number on a label that counts up to its value over a time, in steps.
public class BlurCounter : MonoBehaviour
{
	public UILabel m_Label;

	private int m_From;
	private int m_To;
	private int m_Step = 1;
	private float m_Time;
	private float m_Duration;
	private Action m_Done;

	public void ShowValue(int lValue)
	{
		m_Done = null;
		m_From = m_To = lValue;
		m_Duration = 0f;
		m_Label.text = lValue.ToString();
	}

	public void CountUp(int lFrom, int lTo, float lSeconds, Action lDone = null, int lStep = 1)
	{
		m_From = lFrom;
		m_To = lTo;
		m_Step = Mathf.Max(1, lStep);
		m_Time = 0f;
		m_Duration = lSeconds;
		m_Done = lDone;
		m_Label.text = lFrom.ToString();
	}

	//! Shows the end value at once; the count's callback runs when asked
	public void CompleteCountInstant(bool lRunCallback)
	{
		Action done = m_Done;
		ShowValue(m_To);
		if (lRunCallback && done != null)
		{
			done();
		}
	}

	private void Update()
	{
		if (m_Duration <= 0f)
		{
			return;
		}
		m_Time += Time.unscaledDeltaTime;
		if (m_Time >= m_Duration)
		{
			CompleteCountInstant(true);
			return;
		}
		int value = m_From + (int)((m_To - m_From) * (m_Time / m_Duration));
		m_Label.text = (value - (value - m_From) % m_Step).ToString();
	}
}
