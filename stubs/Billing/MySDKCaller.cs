// Stand-in for the MyGamez China billing SDK (MySDKCaller): its pause screen, and its exit dialog, which waits for the
// player's answer from the host's input (the `exit` command) and sends it by name to the game object that asked: "1" quits.
using UnityEngine;

namespace MySDKCaller
{
	public class Billing : MonoBehaviour
	{
		private static Billing s_Instance;
		private string m_ExitObject, m_ExitCallback;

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
			m_ExitObject = gameObjectName;
			m_ExitCallback = callbackMethod;
		}

		// The player answers the exit dialog that is open: quit ("1") or stay ("0").
		public void AnswerExit(bool quit)
		{
			GameObject target = m_ExitObject != null ? GameObject.Find(m_ExitObject) : null;
			if (target == null)
			{
				Debug.Log("[MySDKCaller] No exit dialog to answer");
				return;
			}
			m_ExitObject = null;
			target.SendMessage(m_ExitCallback, quit ? "1" : "0", SendMessageOptions.DontRequireReceiver);
		}
	}
}
