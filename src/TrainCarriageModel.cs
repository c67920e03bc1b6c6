/*
 * Model side of a train carriage that places its front and back trucks and carriage meshes and
 * draws them as gizmos. UpdateForSetup spaces the trucks along local z and zeroes the mesh root's
 * local pose. DrawGizmos also has the linked TrainCarriageCollision draw in this model's space.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrainCarriageModel : TrackObjectModel
{
    public Transform carriageMeshes;

    public Transform frontTruck;
    public Transform backTruck;

    public float truckSpacing; //< Used in edit mode, to determine distance between points.

    protected override void Awake()
    {
        base.Awake();

    }
    
    public virtual void OnPlacedInTrack(int carriageIndex)
    {
    }
    
    public virtual void OnViewUpdate()
    {
    }

    private void UpdateForSetup()
    {
        if (frontTruck)
        {
            // Trucks sit symmetric about the origin: truckSpacing 4 puts the front at local z -2
            // and the back at +2.
            frontTruck.position = transform.TransformPoint(Vector3.forward * (truckSpacing * -0.5f));
            frontTruck.localRotation = Quaternion.identity;
        }

        if (backTruck)
        {
            backTruck.position = transform.TransformPoint(Vector3.forward * (truckSpacing * +0.5f));
            backTruck.localRotation = Quaternion.identity;
        }

        if (carriageMeshes)
        {
            carriageMeshes.localPosition = Vector3.zero;
            carriageMeshes.localRotation = Quaternion.identity;
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();

    }

    public override void DrawGizmos(bool pSelected)
    {
        base.DrawGizmos(pSelected);

        TrainCarriageCollision collision = null;
        // When set, visualiseCollisionObj must carry a TrainCarriageCollision, as the result is
        // used directly.
        if (visualiseCollisionObj != null)
        {
            collision = visualiseCollisionObj.GetComponent<TrainCarriageCollision>();
            collision.DrawGizmosForModel(this, pSelected);
        }

        // Reset so the spheres below use world positions.
        Gizmos.matrix = Matrix4x4.identity;

        if (frontTruck) { Gizmos.DrawWireSphere(frontTruck.transform.position, 0.25f); }
        if (backTruck) { Gizmos.DrawWireSphere(backTruck.transform.position, 0.25f); }
        if (carriageMeshes) { Gizmos.DrawWireSphere(carriageMeshes.transform.position, 0.25f); }

    }

    public Vector3 GetPickupPosFromOffset(TrainCarriageCollision pCollision, Vector3 pOffset)
    {
        // The offset sum is read in carriageMeshes space, so it follows the mesh root rather than
        // the model root.
        return carriageMeshes.TransformPoint(pCollision.carriagePickupOffset + pOffset);
    }
}
