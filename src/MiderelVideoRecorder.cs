using System;
using UnityEngine;

//! Records the run as a video to share or watch again (Everyplay). This device has no video recorder, so the
//! record and replay buttons stay hidden and a recording asked for does not start.
public class MiderelVideoRecorder : SingletonMonoBehaviour<MiderelVideoRecorder>
{
	public bool IsEveryplaySupported
	{
		get { return false; }
	}

	public bool IsRecording { get; private set; }

	public void StartRecording()
	{
		IsRecording = IsEveryplaySupported;
	}

	public void PauseRecording() { }

	public void ResumeOrRestartRecording() { }

	//! Stops and offers to share; lSharingClosed runs when the share dialog closes.
	public void StopRecording(Action lSharingClosed)
	{
		bool recorded = IsRecording;
		IsRecording = false;
		if (recorded && lSharingClosed != null)
		{
			lSharingClosed();
		}
	}

	public void WatchReplays()
	{
		Debug.Log("[Everyplay] No replays on this device");
	}
}
