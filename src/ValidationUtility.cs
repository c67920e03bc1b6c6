/*
 * Static checks that inspect a GameObject hierarchy and throw a ValidationException carrying the
 * root object when they find a problem. The mesh check gathers mesh filters and skinned renderers
 * with no usable mesh and reports them all in one exception. The component check walks the
 * hierarchy depth-first, collects the names of objects with null components, and formats them as a
 * numbered list in the message. Returning normally means the check passed.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ValidationUtility
{
	public ValidationUtility()
	{
	}

	public interface IValidatable
	{
		void RunValidation();
	}

	public static void CheckMissingMeshes(GameObject pGameObj)
	{
		// Any mesh objects should be exported with geometry.  Sometimes legacy export projects were exported with "material_only" for the
		// object type.  Any displayed items that have that should be checked
		StringBuilder logString = new StringBuilder();
		int numMissingMeshes = 0;
		// Passing true includes inactive children, so disabled parts of the model are checked too.
		MeshFilter[] filters = pGameObj.GetComponentsInChildren<MeshFilter>(true);
		for (int i = 0; i < filters.Length; i++)
		{
			// A missing mesh and a mesh with zero vertices are treated alike.
			if (filters[i].sharedMesh == null || filters[i].sharedMesh.vertexCount == 0)
			{
				logString.Append(filters[i].name + ", ");
				++numMissingMeshes;
			}
		}
		
		// Skinned meshes are a bit different.
		SkinnedMeshRenderer[] skinnedMeshes = pGameObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		for (int i = 0; i < skinnedMeshes.Length; i++)
		{
			if (skinnedMeshes[i].sharedMesh == null || skinnedMeshes[i].sharedMesh.vertexCount == 0)
			{
				logString.Append(skinnedMeshes[i].name + ", ");
				++numMissingMeshes;
			}
		}
		
		if (numMissingMeshes > 0)
		{
			UnityEngine.Object sourceObject = null;
			string gameObjectName = null;
			if (sourceObject == null)
				sourceObject = pGameObj;
			if (string.IsNullOrEmpty(gameObjectName))
				gameObjectName = pGameObj.name;
			
			throw new ValidationException(string.Format("[Art] Missing meshes: {0} on model: {1}. This can occur when an FBX is re-exported and the layers in Lightwave have changed or been renamed. Missing Meshes:\n{2}", numMissingMeshes, gameObjectName, logString), sourceObject );
		}
	}

	public static void CheckMissingMonobehvaiours(GameObject pGameObject)
	{
		List<string> allMissing = new List<string>();
		CalculateMissingMonobehvaiours(pGameObject, ref allMissing);

		if (allMissing.Count > 0)
		{
			StringBuilder allMissingCompiled = new StringBuilder();
			for (int i =0; i < allMissing.Count; i++)
			{
				// Entries get three-digit indexes, e.g. the first line reads " 000.Name".
				allMissingCompiled.Append(" "+i.ToString("d3") + "."+ allMissing[i] + "\n");
			}

			throw new ValidationException(string.Format("Found {0} missing components in GameObject: {1} All missing:{2}", allMissing.Count, pGameObject.name,
				allMissingCompiled.ToString()), pGameObject);
		}
	}

	public static void CalculateMissingMonobehvaiours(GameObject pGameObject, ref List<string> pMissing)
	{
		int missingComps = 0;
		// Unity returns null entries for components whose script can no longer be loaded, and
		// those nulls are what is counted here.
		Component[] comps = pGameObject.GetComponents(typeof(Component));
		for (int c = 0; c < comps.Length; c++)
		{
			if (comps[c] == null)
				missingComps++;
		}
		if (missingComps > 0)
		{
			// The name is added once per object, however many of its components are missing.
			pMissing.Add(pGameObject.name);
		}

		// Check children
		Transform transform = pGameObject.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			CalculateMissingMonobehvaiours(transform.GetChild(i).gameObject, ref pMissing);
		}
	}
}
