/*
 * On each enable, calls ResetToBeginning, then PlayForward, then Reset on this object's
 * components, and on its children's too when m_IncludeChildren is set.
 */
using UnityEngine;


[AddComponentMenu("NGUI/Tween/Reset Panel")]
public class ResetPanel : MonoBehaviour {
	public bool m_IncludeChildren = true;

	void OnEnable() {
		if(m_IncludeChildren) {
			// DontRequireReceiver means objects lacking a matching method raise no error.
			BroadcastMessage("ResetToBeginning", SendMessageOptions.DontRequireReceiver);
			BroadcastMessage("PlayForward", SendMessageOptions.DontRequireReceiver);
			BroadcastMessage("Reset", SendMessageOptions.DontRequireReceiver);
		} else {
			SendMessage("ResetToBeginning", SendMessageOptions.DontRequireReceiver);
			SendMessage("PlayForward", SendMessageOptions.DontRequireReceiver);
			SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnDisable() { }
}
