using UnityEngine;

//! The main camera and how it behaves ("Follow" in a run, "FollowCutsceneStatic" on the menus); CurveWorld bends
//! the world away in the distance.
public class CameraController : SingletonMonoBehaviour<CameraController>
{
	public Camera mainCamera;

	public bool CurveWorld { get; set; }
	public string Behaviour { get; set; }
}
