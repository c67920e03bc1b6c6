// Stand-in for WellFired uSequencer's sequence player: a sequence of a given length that plays, pauses and stops,
// its running time moving with the game's time while it plays.
using UnityEngine;

namespace WellFired
{
	public class USSequencer : MonoBehaviour
	{
		public float Duration = 1f;

		public bool IsPlaying { get; private set; }
		public float RunningTime { get; set; }

		public void Play()
		{
			IsPlaying = true;
		}

		public void Pause()
		{
			IsPlaying = false;
		}

		public void Stop()
		{
			IsPlaying = false;
			RunningTime = 0f;
		}

		private void Update()
		{
			if (IsPlaying)
			{
				RunningTime = Mathf.Min(RunningTime + Time.deltaTime, Duration);
				IsPlaying = RunningTime < Duration;
			}
		}
	}
}
