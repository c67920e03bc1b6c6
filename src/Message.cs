using System;
using System.Collections.Generic;
using UnityEngine;

// The game's message box: a title and a text with OK, or with Yes and No. The button pressed runs its callback
// (the back button counts as No, or as cancel); messages asked for while one is shown wait their turn.
public class Message : UISingletonScreen<Message>
{
	private class Entry
	{
		public string title;
		public string text;
		public bool yesNo;
		public Action yes;
		public Action no;
	}

	[SerializeField] private UILabel m_TitleLabel;
	[SerializeField] private UILabel m_MessageLabel;
	[SerializeField] private UIButton m_OkButton;
	[SerializeField] private UIButton m_YesButton;
	[SerializeField] private UIButton m_NoButton;

	private readonly Queue<Entry> m_Queue = new Queue<Entry>();
	private Entry m_Current;

	protected override string m_ScreenName
	{
		get { return "Message"; }
	}

	public void DisplaySimpleMessage(string lTitle, string lMessage, Action lOkCallback = null, Action lCancelCallback = null)
	{
		Display(new Entry { title = lTitle, text = lMessage, yes = lOkCallback, no = lCancelCallback });
	}

	public void DisplayYesNoMessage(string lTitle, string lMessage, Action lYesCallback, Action lNoCallback = null)
	{
		Display(new Entry { title = lTitle, text = lMessage, yesNo = true, yes = lYesCallback, no = lNoCallback });
	}

	public void DisplayConnectionRequired(Action lOkCallback, Action lCancelCallback)
	{
		LocalisationManager text = LocalisationManager.Instance;
		DisplaySimpleMessage(text.GetLocalisation(LocalisationEnum.Error_Title), text.GetLocalisation(LocalisationEnum.Error_Connectivity), lOkCallback, lCancelCallback);
	}

	public void OkPressed() { Close(true); }
	public void YesPressed() { Close(true); }
	public void NoPressed() { Close(false); }

	protected override void BackButton()
	{
		Close(false);
	}

	private void Display(Entry lEntry)
	{
		m_Queue.Enqueue(lEntry);
		if (m_Current == null)
		{
			ShowNext();
		}
	}

	private void ShowNext()
	{
		m_Current = m_Queue.Dequeue();
		m_TitleLabel.text = m_Current.title;
		m_MessageLabel.text = m_Current.text;
		SetButton(m_OkButton, !m_Current.yesNo, LocalisationEnum.Okay);
		SetButton(m_YesButton, m_Current.yesNo, LocalisationEnum.Yes);
		SetButton(m_NoButton, m_Current.yesNo, LocalisationEnum.No);
		ShowMenu();
	}

	private static void SetButton(UIButton lButton, bool lShow, LocalisationEnum lText)
	{
		lButton.gameObject.SetActive(lShow);
		UILabel label = lButton.GetComponentInChildren<UILabel>(true);
		if (label != null)
		{
			label.text = LocalisationManager.Instance.GetLocalisation(lText);
		}
	}

	private void Close(bool lYes)
	{
		if (m_Current == null)
		{
			return;
		}
		Entry closing = m_Current;
		m_Current = null;
		HideMenu();
		Action callback = lYes ? closing.yes : closing.no;
		if (callback != null)
		{
			callback();
		}
		if (m_Current == null && m_Queue.Count > 0)
		{
			ShowNext();
		}
	}
}
