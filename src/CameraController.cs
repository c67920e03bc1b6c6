using UnityEngine;

//! The main camera and how it behaves: "Follow" in a run (behind and above the runner, looking along the track),
//! "FollowCutsceneStatic" on the menus (the cutscene camera's moves); CurveWorld bends the world away in the distance.
public class CameraController : SingletonMonoBehaviour<CameraController>
{
	public Camera mainCamera;
	public Vector3 m_FollowOffset = new Vector3(0f, 4f, -7f);

	public bool CurveWorld { get; set; }
	public string Behaviour { get; set; }

	private void LateUpdate()
	{
		if (Behaviour != "Follow")
		{
			return;
		}
		Transform runner = MiderelController.Instance.m_MiderelTransform;
		mainCamera.transform.position = runner.position + runner.rotation * m_FollowOffset;
		mainCamera.transform.rotation = runner.rotation;
	}
}
