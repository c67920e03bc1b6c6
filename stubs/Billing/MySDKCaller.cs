// Stand-in for the MyGamez China billing SDK (MySDKCaller): its pause screen, and its exit dialog, whose player confirms;
// the answer "1" (quit) is sent by name to the game object that asked, on the next frame.
using System.Collections;
using UnityEngine;

namespace MySDKCaller
{
	public class Billing : MonoBehaviour
	{
		private static Billing s_Instance;

		public static Billing Instance
		{
			get
			{
				if (s_Instance == null)
				{
					GameObject go = new GameObject("MySDKCaller");
					go.hideFlags = HideFlags.HideAndDontSave;
					s_Instance = go.AddComponent<Billing>();
				}
				return s_Instance;
			}
		}

		// The SDK's own pause screen (an advert on the real SDK) while the game is paused.
		public void OnGamePause()
		{
			Debug.Log("[MySDKCaller] Game paused");
		}

		public void Exit(string gameObjectName, string callbackMethod)
		{
			Debug.Log("[MySDKCaller] Exit dialog: quit the game?");
			StartCoroutine(Answer(gameObjectName, callbackMethod, "1"));
		}

		private static IEnumerator Answer(string gameObjectName, string callbackMethod, string result)
		{
			yield return null;
			GameObject target = GameObject.Find(gameObjectName);
			if (target != null)
			{
				target.SendMessage(callbackMethod, result, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
