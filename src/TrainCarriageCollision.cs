/*
 * Draws the carriage's pickup and body extents as gizmos, either at this object's transform or at
 * a given TrainCarriageModel's transform, gray normally and blue when selected.
 */
using UnityEngine;

/// <summary>
/// Kills miderel when he touches it
/// </summary>
[ExecuteInEditMode]
public class TrainCarriageCollision : TrackObjectCollision
{
    public float carriageLength; //< used if it's the reference point, eg the springs on the plaform
    public Vector3 carriagePickupOffset;
    public float carriagePickupLength;

    protected override void Awake ()
	{
        base.Awake();

	}

	private void OnDrawGizmos ()
	{
        base.OnDrawGizmos();

        DrawGizmosForTransform(transform.localToWorldMatrix, false);
	}

	private void OnDrawGizmosSelected ()
	{
        base.OnDrawGizmosSelected();

        DrawGizmosForTransform(transform.localToWorldMatrix, true);
	}

    public void DrawGizmosForModel(TrainCarriageModel pModel, bool pSelected)
    {
        // Lets the model draw this collision's shape in the model's own space.
        DrawGizmosForTransform(pModel.transform.localToWorldMatrix, pSelected);
    }

    private void DrawGizmosForTransform(Matrix4x4 localToWorld, bool pSelected)
    {
        Gizmos.matrix = localToWorld;
        
        if (pSelected)
        {
            Gizmos.color = new Color(0.1f, 0.1f, 1f);
        }
        else
        {
            Gizmos.color = Color.gray;
        }

        // Both boxes are flat. The pickup box has zero height, spans carriagePickupLength along z
        // and sits at carriagePickupOffset.y. The body box has zero width, spans carriageLength
        // and is centered halfway up.
        Gizmos.DrawCube(new Vector3(0, carriagePickupOffset.y), new Vector3(1, 0, carriagePickupLength));
        Gizmos.DrawCube(new Vector3(0, carriagePickupOffset.y * 0.5f), new Vector3(0, 1, carriageLength));
    }
}
