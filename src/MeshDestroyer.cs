using UnityEngine;

//! Destroys a mesh made for its object when the object goes
public class MeshDestroyer : MonoBehaviour
{
	public Mesh meshToDestroy;

	void OnDestroy()
	{
		if (meshToDestroy != null)
		{
			DestroyImmediate(meshToDestroy);
		}
	}
}
