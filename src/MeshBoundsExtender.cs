/*
 * Replaces the mesh's bounds at Awake with a box of sizeOverride around the original center, and
 * draws that box as a gizmo, blue normally and cyan when selected.
 */
using UnityEngine;

/// <summary>
/// To prevent normal mesh renderig from being culled in the camera
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class MeshBoundsExtender : MonoBehaviour
{
    public Vector3 sizeOverride;

    void Awake()
    {
        Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
        Bounds newBounds = new Bounds(mesh.bounds.center, sizeOverride);
        // Writing to sharedMesh changes the bounds for every renderer that uses this mesh asset.
        mesh.bounds = newBounds;

    }

    void OnDrawGizmos()
    {
        BoundsCube(Color.blue);
    }

    void BoundsCube(Color color)
    {
        Gizmos.matrix = transform.localToWorldMatrix;

        var mesh = GetComponent<MeshFilter>().sharedMesh;

        Gizmos.color = color;
        Gizmos.DrawWireCube(mesh.bounds.center, sizeOverride);

        Gizmos.matrix = Matrix4x4.identity;
    }

    void OnDrawGizmosSelected()
    {
        BoundsCube(Color.cyan);
    }
}
