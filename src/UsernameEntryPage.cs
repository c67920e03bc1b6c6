using System;
using EvneDor.SignIn.Request;
using UnityEngine;

//! The player's name: typed in, refused when empty or on the naughty list, else kept in User's settings and sent to the
//! game's server (a sign-in under that name); whoever asked hears whether a name was given.
public class UsernameEntryPage : UISingletonScreen<UsernameEntryPage>
{
	public enum SoundType { default_button, back_button, Regular }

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

	//! The input's submit: an empty or rude name is refused with a message, the page stays open
	public void OnSubmit()
	{
		string name = m_Input.value.Trim();
		if (name.Length == 0 || NaughtyListHelper.Instance.IsOnNaughtyList(name))
		{
			Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Username), LocalisationManager.Instance.GetLocalisation("UsernameRefused"));
			return;
		}
		User.Instance.SetSetting("Username", name);
		SendToServer(name);
		Close(true);
	}

	//! The server knows the player by the identifier kept at sign-in; signing in again under the name renames them
	private static void SendToServer(string lName)
	{
		string identifier;
		User.Instance.GetSetting("SelnoRelIdentifier", out identifier);
		AnonymousSignIn signIn = new AnonymousSignIn { Identifier = identifier, DisplayName = lName };
		signIn.selnorelRequestCompleteCallback = answer =>
		{
			AnonymousSignInResponse response = answer.selnorelResponse as AnonymousSignInResponse;
			if (response != null)
			{
				GameController.Instance.selnoRelter.Session = response.Session;
			}
		};
		GameController.Instance.selnoRelter.Send(signIn);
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
