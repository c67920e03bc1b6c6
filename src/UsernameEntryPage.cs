using System;
using UnityEngine;

//! The player's name: typed in, then kept in User's settings; whoever asked hears whether a name was given.
public class UsernameEntryPage : UISingletonScreen<UsernameEntryPage>
{
	public enum SoundType { default_button, back_button }

	public UIInput m_Input;
	public UIPlaySound m_ConfirmSound;
	public AudioClip m_DefaultSound;
	public AudioClip m_BackSound;

	private Action<bool> m_Done;

	protected override string m_ScreenName
	{
		get { return "UsernameEntry"; }
	}

	public string Username
	{
		get
		{
			string name;
			User.Instance.GetSetting("Username", out name);
			return name;
		}
	}

	public bool HasRenamedBefore
	{
		get
		{
			bool renamed;
			User.Instance.GetSetting("UsernameRenamed", out renamed);
			return renamed;
		}
		set { User.Instance.SetSetting("UsernameRenamed", value); }
	}

	public void SetConfirmSoundType(SoundType lType)
	{
		m_ConfirmSound.audioClip = lType == SoundType.back_button ? m_BackSound : m_DefaultSound;
	}

	public void ShowMenu(Action<bool> lDone)
	{
		m_Done = lDone;
		ShowMenu();
		m_Input.value = Username;
	}

	//! The input's submit: an empty name is refused
	public void OnSubmit()
	{
		string name = m_Input.value.Trim();
		if (name.Length == 0)
		{
			return;
		}
		User.Instance.SetSetting("Username", name);
		Close(true);
	}

	protected override void BackButton()
	{
		Close(false);
	}

	private void Close(bool lNamed)
	{
		HideMenu();
		Action<bool> done = m_Done;
		m_Done = null;
		if (done != null)
		{
			done(lNamed);
		}
	}
}
