using System;
using UnityEngine;

//! Records the run as a video (Everyplay) to share when it stops or to watch again from the main menu.
public class MiderelVideoRecorder : SingletonMonoBehaviour<MiderelVideoRecorder>
{
	private Action m_SharingClosed;

	public bool IsEveryplaySupported
	{
		get { return Everyplay.IsRecordingSupported(); }
	}

	public bool IsRecording
	{
		get { return Everyplay.IsRecording(); }
	}

	private void OnEnable()
	{
		Everyplay.WasClosed += SharingClosed;
	}

	private void OnDisable()
	{
		Everyplay.WasClosed -= SharingClosed;
	}

	public void StartRecording()
	{
		if (IsEveryplaySupported)
		{
			Everyplay.StartRecording();
		}
	}

	public void PauseRecording()
	{
		Everyplay.PauseRecording();
	}

	//! Resumes a paused recording, or records again when the last one was stopped to share it.
	public void ResumeOrRestartRecording()
	{
		if (Everyplay.IsPaused())
		{
			Everyplay.ResumeRecording();
		}
		else if (!IsRecording)
		{
			StartRecording();
		}
	}

	//! Stops and, when lSharingClosed is given, offers to share; lSharingClosed runs when the share dialog closes.
	public void StopRecording(Action lSharingClosed)
	{
		if (!IsRecording)
		{
			return;
		}
		Everyplay.StopRecording();
		if (lSharingClosed != null)
		{
			m_SharingClosed = lSharingClosed;
			Everyplay.ShowSharingModal();
		}
	}

	public void WatchReplays()
	{
		Everyplay.PlayLastRecording();
	}

	private void SharingClosed()
	{
		Action closed = m_SharingClosed;
		m_SharingClosed = null;
		if (closed != null)
		{
			closed();
		}
	}
}
