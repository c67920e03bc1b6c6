using UnityEngine;

// A sound of the game, played through the audio source on its object (unless the player has turned sounds off).
public class AudioPoolClip : MonoBehaviour
{
	public AudioClip m_Clip;
	public float m_Volume = 1f;

	public virtual void PlayClip(float lVolume)
	{
		Play(m_Clip, lVolume);
	}

	protected void Play(AudioClip lClip, float lVolume)
	{
		if (AudioController.Instance != null && !AudioController.Instance.sfxEnabled)
		{
			return;
		}
		AudioSource source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
		source.clip = lClip;
		source.volume = m_Volume * lVolume;
		source.Play();
	}
}
