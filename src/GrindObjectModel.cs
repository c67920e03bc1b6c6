/*
 * Swaps the materials of a set of renderers to a trick material and puts the recorded originals
 * back when the object returns to its pool. Awake snapshots each target's shared material by
 * index, so originalMaterials lines up with trickMeshTargets.
 */
using System;
using System.Linq;
using UnityEngine;

[Obsolete]
public class GrindObjectModel : TrackObjectModel, IAssetTokenMessages
{
    public MeshRenderer[] trickMeshTargets;
	public static Material trickMaterials;
	private Material[] originalMaterials;

	protected override void Awake ()
	{
        base.Awake();

		if (trickMeshTargets != null)
		{
			originalMaterials = new Material[trickMeshTargets.Length];
			for (int i = 0; i < trickMeshTargets.Length; i++)
			{
                if (trickMeshTargets[i] == null)
                {
                    Debug.LogError("TrickMeshTargets has null elements! Clear or set these in the GrindObjectModel:" + name, gameObject);
                    // The null slot is skipped, leaving originalMaterials[i] null at that index.
                    continue;
                }

				originalMaterials[i] = trickMeshTargets[i].sharedMaterial;
			}
		}
	}

    /// <summary>
    /// Called from BasicGrindLogic when spawning and grinding a rail that's got tokens
    /// </summary>
    /// <param name="pTrickMat">The trick mat</param>
    public void ApplyTrickMaterial(Material pTrickMat)
    {
        for (int i = 0; i < trickMeshTargets.Length; i++)
        {
            // Assigning .material gives each renderer its own material instance rather than
            // changing the shared asset.
            trickMeshTargets[i].material = pTrickMat;
        }
    }

    public void RestoreOriginalMaterials()
    {
        if (trickMeshTargets != null)
        {
            for (int i = 0; i < trickMeshTargets.Length; i++)
            {
                trickMeshTargets[i].sharedMaterial = originalMaterials[i];
            }
        }
    }

    public void OnTakenFromPool()
    {
    }

    /// <summary>
    /// Restoring here means a pooled object is reused with its original look.
    /// </summary>
    public void OnReturnToPool()
    {
        RestoreOriginalMaterials();
    }
}
