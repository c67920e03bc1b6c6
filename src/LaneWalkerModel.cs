/*
 * A track object model that adds no behaviour of its own, passing Awake and gizmo drawing to the
 * base.
 */
using UnityEngine;

public class LaneWalkerModel : TrackObjectModel
{
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();

    }
}
