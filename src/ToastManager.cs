using System.Collections.Generic;
using UnityEngine;

// Short notices with an icon, shown one after another on the toast for a few seconds each.
public class ToastManager : SingletonMonoBehaviour<ToastManager>
{
	[SerializeField] private GameObject m_Toast;
	[SerializeField] private UILabel m_Label;
	[SerializeField] private UISprite m_Icon;
	[SerializeField] private float m_DisplayTime = 3f;

	private readonly Queue<ToastMessageData> m_Queue = new Queue<ToastMessageData>();
	private float m_TimeLeft;

	public void QueueToast(ToastMessageData lToast)
	{
		m_Queue.Enqueue(lToast);
	}

	public void ClearAllToasts()
	{
		m_Queue.Clear();
		m_TimeLeft = 0f;
		m_Toast.SetActive(false);
	}

	private void Update()
	{
		if (m_TimeLeft > 0f)
		{
			m_TimeLeft -= Time.unscaledDeltaTime;
			if (m_TimeLeft <= 0f)
			{
				m_Toast.SetActive(false);
			}
		}
		else if (m_Queue.Count > 0)
		{
			ToastMessageData toast = m_Queue.Dequeue();
			m_Label.text = toast.text;
			m_Icon.spriteName = toast.sprite;
			m_Toast.SetActive(true);
			m_TimeLeft = m_DisplayTime;
		}
	}
}

public class ToastMessageData
{
	public string text;
	public string sprite;

	public static ToastMessageData CreateMessage(string lText, string lSprite)
	{
		return new ToastMessageData { text = lText, sprite = lSprite };
	}
}
