using UnityEngine;

//! The player's sound settings, kept in User's settings: music (MusicBehaviour) and sound effects (AudioPoolClip).
public class AudioController : SingletonMonoBehaviour<AudioController>
{
	public bool musicEnabled
	{
		get { return Setting("Audio_Music"); }
		set
		{
			User.Instance.SetSetting("Audio_Music", value);
			MusicBehaviour.Instance.OnOff = value;
		}
	}

	public bool sfxEnabled
	{
		get { return Setting("Audio_Sfx"); }
		set { User.Instance.SetSetting("Audio_Sfx", value); }
	}

	//! On until the player turns it off
	private static bool Setting(string lKey)
	{
		bool on;
		return !User.Instance.GetSetting(lKey, out on) || on;
	}

	private void Start()
	{
		MusicBehaviour.Instance.OnOff = musicEnabled;
	}
}
