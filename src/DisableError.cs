/*
 * Reactivates its GameObject whenever this component is disabled during play.
 */
using UnityEngine;

public class DisableError : MonoBehaviour {


	void OnEnable(){
	}

	void OnDisable(){
		// Edit mode is left alone.
		if (Application.isPlaying){
			this.gameObject.SetActive(true);
		}
	}

}
