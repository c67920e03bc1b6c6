/*
 * Plays "Base Stack" on every Animation on this object or its children, inactive ones included,
 * when a collider enters this trigger, and stops them all when one exits.
 */
using UnityEngine;
using System.Collections;

[System.Obsolete("Can we delete this?")]
public class ScatterCrusher : MonoBehaviour 
{
	Animation[] animObj;

	void Awake()
	{
		animObj = gameObject.GetComponentsInChildren<Animation>(true);
	}
	
	void OnTriggerEnter( Collider other )
	{
		for( int a = 0; a < animObj.Length; a++ )
		{
			animObj[a].Play("Base Stack");
			// Sample applies the clip's current pose at once.
			animObj[a].Sample();
		}
	}

	void OnTriggerExit( Collider other )
	{
		for( int a = 0; a < animObj.Length; a++ )
		{
			animObj[a].Stop();
		}
	}
}
