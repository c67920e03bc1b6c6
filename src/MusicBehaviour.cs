using UnityEngine;

//! The music and the ambient sound: the track playing, each on its own source, paused or switched off as asked.
public class MusicBehaviour : SingletonMonoBehaviour<MusicBehaviour>
{
	public enum Music { None, Menu }
	public enum eAmbient { None, Theatre }

	//! The clips by Music and eAmbient value
	public AudioClip[] m_MusicClips = new AudioClip[0];
	public AudioClip[] m_AmbientClips = new AudioClip[0];

	private AudioSource m_Music;
	private AudioSource m_Ambient;
	private Music m_Playing;
	private eAmbient m_PlayingAmbient;
	private bool m_On = true;
	private bool m_Paused;

	public override void Awake()
	{
		base.Awake();
		m_Music = gameObject.AddComponent<AudioSource>();
		m_Ambient = gameObject.AddComponent<AudioSource>();
		m_Music.loop = m_Ambient.loop = true;
	}

	public Music playing
	{
		get { return m_Playing; }
		set
		{
			m_Playing = value;
			Play(m_Music, value == Music.None ? null : Clip(m_MusicClips, (int)value));
		}
	}

	public eAmbient PlayingAmbient
	{
		get { return m_PlayingAmbient; }
		set
		{
			m_PlayingAmbient = value;
			Play(m_Ambient, value == eAmbient.None ? null : Clip(m_AmbientClips, (int)value));
		}
	}

	public bool OnOff
	{
		get { return m_On; }
		set
		{
			m_On = value;
			m_Music.mute = m_Ambient.mute = !value;
		}
	}

	public void PauseMusic(bool lPause)
	{
		m_Paused = lPause;
		if (lPause)
		{
			m_Music.Pause();
		}
		else if (m_Music.clip != null)
		{
			m_Music.UnPause();
		}
	}

	private static AudioClip Clip(AudioClip[] lClips, int lIndex)
	{
		if (lIndex < lClips.Length && lClips[lIndex] != null)
		{
			return lClips[lIndex];
		}
		return new AudioClip { name = "Music" + lIndex, length = 60f };
	}

	private void Play(AudioSource lSource, AudioClip lClip)
	{
		lSource.clip = lClip;
		if (lClip == null)
		{
			lSource.Stop();
		}
		else if (!m_Paused)
		{
			lSource.Play();
		}
	}
}
