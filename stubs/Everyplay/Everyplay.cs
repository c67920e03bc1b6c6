// Stand-in for the Everyplay SDK: records the game over the engine's time (nothing is drawn, so a recording is its
// length), plays the last recording back over time, and shows a share dialog that logs and is closed on its next update.
using System;
using UnityEngine;

public class Everyplay : MonoBehaviour
{
	static Everyplay s_Instance;
	bool m_Recording, m_Paused, m_Sharing;
	float m_Since, m_Length = -1f, m_PlayedUntil;

	// The Everyplay view (the share dialog) was closed.
	public static event Action WasClosed;

	static Everyplay Instance
	{
		get
		{
			if (s_Instance == null)
			{
				var go = new GameObject("Everyplay");
				go.hideFlags = HideFlags.HideAndDontSave;
				s_Instance = go.AddComponent<Everyplay>();
			}
			return s_Instance;
		}
	}

	public static bool IsRecordingSupported() { return true; }
	public static bool IsRecording() { return Instance.m_Recording; }
	public static bool IsPaused() { return Instance.m_Recording && Instance.m_Paused; }
	public static bool IsPlaying() { return Time.unscaledTime < Instance.m_PlayedUntil; }

	public static void StartRecording()
	{
		Everyplay e = Instance;
		e.m_Recording = true;
		e.m_Paused = false;
		e.m_Length = 0f;
		e.m_Since = Time.unscaledTime;
		Debug.Log("[Everyplay] Recording");
	}

	public static void PauseRecording()
	{
		Everyplay e = Instance;
		if (e.m_Recording && !e.m_Paused)
		{
			e.m_Length += Time.unscaledTime - e.m_Since;
			e.m_Paused = true;
		}
	}

	public static void ResumeRecording()
	{
		Everyplay e = Instance;
		if (e.m_Recording && e.m_Paused)
		{
			e.m_Since = Time.unscaledTime;
			e.m_Paused = false;
		}
	}

	public static void StopRecording()
	{
		Everyplay e = Instance;
		PauseRecording();
		if (e.m_Recording)
		{
			e.m_Recording = false;
			Debug.Log(string.Format("[Everyplay] Recorded {0:0.0} s", e.m_Length));
		}
	}

	public static void ShowSharingModal()
	{
		Instance.m_Sharing = true;
		Debug.Log(string.Format("[Everyplay] Share the replay ({0:0.0} s)", Instance.m_Length));
	}

	// Plays the last recording for its length.
	public static void PlayLastRecording()
	{
		Everyplay e = Instance;
		if (e.m_Recording || e.m_Length < 0f)
		{
			Debug.Log("[Everyplay] No replay to play");
			return;
		}
		e.m_PlayedUntil = Time.unscaledTime + e.m_Length;
		Debug.Log(string.Format("[Everyplay] Playing the replay ({0:0.0} s)", e.m_Length));
	}

	void Update()
	{
		if (m_Sharing)
		{
			m_Sharing = false;
			Debug.Log("[Everyplay] Share dialog closed");
			if (WasClosed != null)
			{
				WasClosed();
			}
		}
	}
}
