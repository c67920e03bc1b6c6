using System.Collections.Generic;
using UnityEngine;

// Queues the game's popups (IMessage screens, named by their panel or class) and shows them one at a time over the
// main menu, each when no other is shown and it says it is ready. A message (a popup and its data) is shown once until the trigger is
// reset (on the main menu).
public class MessageManager : SingletonMonoBehaviour<MessageManager>
{
	public class MessageData
	{
		public string type;
		public object messageData;
	}

	private readonly List<MessageData> m_Queue = new List<MessageData>();
	private readonly List<MessageData> m_Shown = new List<MessageData>();

	public void CreateMessage(string lType)
	{
		CreateMessage(lType, null);
	}

	public void CreateMessage(string lType, object lData)
	{
		if (!m_Shown.Exists(m => m.type == lType && m.messageData == lData) && !m_Queue.Exists(m => m.type == lType))
		{
			m_Queue.Add(new MessageData { type = lType, messageData = lData });
		}
	}

	public void ResetTriggerEvent()
	{
		m_Shown.Clear();
	}

	// No popup interrupts a run.
	public void OnNewRunStarted()
	{
		m_Queue.Clear();
	}

	private void Update()
	{
		if (m_Queue.Count == 0 || !(UIScreen.TopScreen is MainMenuScreen))
		{
			return;
		}
		UIScreen[] screens = FindObjectsOfType<UIScreen>();
		foreach (UIScreen screen in screens)
		{
			if (screen is IMessage && screen.IsScreenActive)
			{
				return;
			}
		}
		foreach (MessageData data in m_Queue.ToArray())
		{
			UIScreen screen = System.Array.Find(screens, s => s is IMessage && (s.ScreenName == data.type || s.GetType().Name == data.type));
			if (screen == null)
			{
				Debug.LogWarning("[MessageManager] No popup for message " + data.type);
				m_Queue.Remove(data);
				continue;
			}
			IMessage message = (IMessage)screen;
			message.MessageSetup(data);
			if (message.ReadyToDisplayMessage())
			{
				m_Queue.Remove(data);
				m_Shown.Add(data);
				message.OnMessageManagerWillShow();
				screen.ShowMenu();
				return;
			}
		}
	}
}
