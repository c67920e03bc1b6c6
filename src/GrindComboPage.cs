using UnityEngine;

//! The grind combo panel of the HUD: one object for each combo step shown
public class GrindComboPage : MonoBehaviour
{
	public GameObject[] grindCombos = new GameObject[0];
}
