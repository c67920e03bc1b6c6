/*
 * Gathers the renderable meshes of a source object and of the ProxyPrefab references beneath it
 * into a list of models, each stored with a matrix relative to a chosen root. The draw methods
 * then render them with Graphics.DrawMesh, or as gizmo cubes, under a supplied local-to-world
 * matrix. BuildGameObject adds to the list, the draw methods read it, and DestroyMeshes frees the
 * meshes this class baked and empties it.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshVisualiser
{
	/// <summary>
	/// destroyMesh marks meshes created here, such as skinned-mesh bakes, which DestroyMeshes must
	/// free; shared meshes leave it false.
	/// </summary>
	public struct Model
	{
		public Mesh mesh;
		public Matrix4x4 matrix;
		public List<Material> materials;
		public bool destroyMesh;
	}
	
	List<Model> models = new List<Model>();
	
	public void AddModel (Model m)
	{
		models.Add (m);
	}
	
	public void BuildGameObject (GameObject source, Matrix4x4 worldToLocalMatrix)
	{
		// Renderers on inactive objects are included, but a disabled renderer, or one whose
		// MeshFilter has no mesh, is skipped.
		foreach (MeshRenderer mr in source.GetComponentsInChildren(typeof(MeshRenderer), true) as MeshRenderer[]) {
			if (!mr.enabled) 
				continue;
			var mesh = mr.GetComponent<MeshFilter>() != null ? mr.GetComponent<MeshFilter>().sharedMesh : null;
			if (mesh != null)
			{
				models.Add(new Model{
					mesh = mesh,
				matrix = (worldToLocalMatrix * mr.transform.localToWorldMatrix),
					materials = new List<Material>(mr.sharedMaterials),
				});
			}
			else
			{
				Debug.LogWarning("[TrackBuilder] Mesh Filter is missing mesh in ProxyPrefab's prefab:" + mr.name+ " in sourceObj:"+source, mr.gameObject);
			}
		}
		
		foreach (SkinnedMeshRenderer smr in source.GetComponentsInChildren(typeof(SkinnedMeshRenderer), true) as SkinnedMeshRenderer[]) {
			if (!smr.enabled) 
				continue;
			// Each call bakes a skinned renderer's current pose into a new mesh owned by this
			// list.
			Mesh bakedMesh = new Mesh();
			smr.BakeMesh(bakedMesh);
			bakedMesh.name = "BakedSkinMeshRenderer:"+source.name;
			models.Add(new Model{
				mesh = bakedMesh,
			    matrix = (worldToLocalMatrix * smr.transform.localToWorldMatrix),
				materials = new List<Material>(smr.sharedMaterials),
				destroyMesh = true,
			});
		}
		
		foreach (ProxyPrefab c in source.GetComponentsInChildren(typeof(ProxyPrefab), true) as ProxyPrefab[])
		{
			if (c.enabled && c.prefab && c.gameObject.activeSelf) {
				// The prefab's own world-to-local matrix cancels its root placement, so its
				// contents sit under the proxy's transform and then under the root matrix.
				BuildGameObject (c.prefab, worldToLocalMatrix * c.transform.localToWorldMatrix * c.prefab.transform.worldToLocalMatrix);
			}
		}
	}
	
	public void DestroyMeshes()
	{
		foreach (Model m in models) {
			if (m.destroyMesh) {
				GameObject.DestroyImmediate (m.mesh);
			}
		}
		models.Clear ();
	}
	
	public void DrawMeshes (Matrix4x4 localToWorldMatrix)
	{
		foreach (Model m in models) {
			for (int i=0; i < m.mesh.subMeshCount; ++i) {
				// Submesh i uses material i; submeshes beyond the material list get null. Drawn on
				// layer 0.
				Graphics.DrawMesh (m.mesh, localToWorldMatrix * m.matrix, i < m.materials.Count ? m.materials [i] : null, 0, null, i);
			}
		}
	}
	
	public void DrawGizmos (Color col, Matrix4x4 localToWorldMatrix)
	{
		Gizmos.color = col;
		foreach (Model m in models) {
			Gizmos.matrix = (localToWorldMatrix * m.matrix);
			Gizmos.DrawCube (m.mesh.bounds.center, m.mesh.bounds.size);
		}
		// Resets the gizmo matrix so that later gizmo calls are not drawn in the last model's
		// space.
		Gizmos.matrix = Matrix4x4.identity;
	}
	public void DrawGizmos (Matrix4x4 localToWorldMatrix)
	{
		foreach (Model m in models) {
			Gizmos.matrix = (localToWorldMatrix * m.matrix);
			Gizmos.DrawCube (m.mesh.bounds.center, m.mesh.bounds.size);
		}
		Gizmos.matrix = Matrix4x4.identity;
	}
}
