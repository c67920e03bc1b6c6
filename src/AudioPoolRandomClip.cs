using UnityEngine;

// A sound picked at random from several each time it plays.
public class AudioPoolRandomClip : AudioPoolClip
{
	public AudioClip[] m_Clips;

	public override void PlayClip(float lVolume)
	{
		Play(m_Clips.Length > 0 ? m_Clips[Random.Range(0, m_Clips.Length)] : m_Clip, lVolume);
	}
}
