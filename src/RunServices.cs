using System;
using System.Collections.Generic;
using UnityEngine;

//! Turns a finger drawn across the screen into a swipe (left, right, up, down) for the runner.
public class SwipeInterpreter : SingletonMonoBehaviour<SwipeInterpreter>
{
	public float m_MinimumDistance = 50f;
	public event Action<Vector2> OnSwipe;

	private Vector2? m_Start;

	//! Forgets a swipe begun (after a pause, a finger already down starts nothing)
	public void Reset()
	{
		m_Start = null;
	}

	private void Update()
	{
		if (Input.touchCount == 0)
		{
			return;
		}
		Touch touch = Input.GetTouch(0);
		if (touch.phase == TouchPhase.Began)
		{
			m_Start = touch.position;
		}
		else if (m_Start.HasValue && (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Ended))
		{
			Vector2 drawn = touch.position - m_Start.Value;
			if (drawn.magnitude >= m_MinimumDistance)
			{
				m_Start = null;
				if (OnSwipe != null)
				{
					OnSwipe(Mathf.Abs(drawn.x) > Mathf.Abs(drawn.y) ? new Vector2(Mathf.Sign(drawn.x), 0f) : new Vector2(0f, Mathf.Sign(drawn.y)));
				}
			}
		}
	}
}

//! Scylla, the beast that chases the runner: after a stumble it runs close behind (its sub-part shown) for a while;
//! a second stumble then is the end of the run.
public class Scylla : SingletonMonoBehaviour<Scylla>
{
	public Transform m_ScyllaSub;
	public float m_ChaseTime = 5f;
	public float m_ChaseDistance = 4f;

	private Vector3 m_Start;
	private float m_ChaseLeft;

	public bool IsChasing { get { return m_ChaseLeft > 0f; } }

	private void Start()
	{
		m_Start = transform.localPosition;
	}

	public void ResetScylla()
	{
		m_ChaseLeft = 0f;
		transform.localPosition = m_Start;
	}

	public void Chase()
	{
		m_ChaseLeft = m_ChaseTime;
		m_ScyllaSub.gameObject.SetActive(true);
	}

	private void Update()
	{
		if (!IsChasing)
		{
			return;
		}
		Transform runner = MiderelController.Instance.m_MiderelTransform;
		transform.position = runner.position - runner.forward * m_ChaseDistance;
		m_ChaseLeft -= Time.deltaTime;
		if (!IsChasing)
		{
			m_ScyllaSub.gameObject.SetActive(false);
		}
	}
}

//! The effects of the game by name (a zone's arrival effect, pickups), played where asked
public class EffectsManager : SingletonMonoBehaviour<EffectsManager>
{
	public ParticleSystem[] m_Effects = new ParticleSystem[0];

	//! The zone a theme context stands for (its first theme)
	public string FindZoneName(ResourceMan.Context lContext)
	{
		return lContext != null && lContext.count > 0 ? lContext[0] : string.Empty;
	}

	public void DoEffect(string lName, Transform lAt, bool lPlay)
	{
		ParticleSystem effect = Array.Find(m_Effects, e => e != null && e.name == lName);
		if (effect == null)
		{
			return;
		}
		if (lAt != null)
		{
			effect.transform.position = lAt.position;
		}
		if (lPlay)
		{
			effect.Play();
		}
		else
		{
			effect.Stop();
		}
	}
}

//! Sounds played from a pool of audio sources (none while the player has sound effects off)
public class AudioPoolManager : SingletonMonoBehaviour<AudioPoolManager>
{
	private readonly List<AudioSource> m_Sources = new List<AudioSource>();

	public AudioSource PlayClip(AudioClip lClip, float lVolume, bool lLoop, float lPitch)
	{
		if (lClip == null || !AudioController.Instance.sfxEnabled)
		{
			return null;
		}
		AudioSource source = m_Sources.Find(s => !s.isPlaying);
		if (source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			m_Sources.Add(source);
		}
		source.clip = lClip;
		source.volume = lVolume;
		source.loop = lLoop;
		source.pitch = lPitch;
		source.Play();
		return source;
	}
}

//! The camera's offset for each character at a camera position (some characters are taller)
public class CameraCharacterOffset : MonoBehaviour
{
	public Vector3[] m_CharacterOffset = new Vector3[0];
}

//! The game's use of the MyGamez SDK: its pause screen when the player pauses a run
public class MyGamezSDKHelper : SingletonMonoBehaviour<MyGamezSDKHelper>
{
	public void InGamePause()
	{
		MySDKCaller.Billing.Instance.OnGamePause();
	}
}
