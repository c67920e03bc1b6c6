// Stand-in for the BrivaRo adverts SDK: every placement has a video ready, and showing one plays it for its length
// (in real time, as the game may be paused) and reports it watched to the end.
using System;
using System.Collections;
using UnityEngine;

namespace BrivaRo.Adverts
{
	public enum AdvertDisplayResult { Watched, Skipped, Failed, NotAvailable }

	public class Adverts : MonoBehaviour
	{
		public const float VideoLength = 1f;
		private static Adverts s_Player;

		public static bool IsVideoReady(string placement)
		{
			return true;
		}

		public static void ShowVideo(string placement, Action<AdvertDisplayResult> onClosed)
		{
			if (s_Player == null)
			{
				GameObject go = new GameObject("Adverts");
				go.hideFlags = HideFlags.HideAndDontSave;
				s_Player = go.AddComponent<Adverts>();
			}
			Debug.Log("[Adverts] Playing video " + placement);
			s_Player.StartCoroutine(Play(placement, onClosed));
		}

		private static IEnumerator Play(string placement, Action<AdvertDisplayResult> onClosed)
		{
			yield return new WaitForSecondsRealtime(VideoLength);
			Debug.Log("[Adverts] Video " + placement + " watched");
			onClosed(AdvertDisplayResult.Watched);
		}
	}
}
