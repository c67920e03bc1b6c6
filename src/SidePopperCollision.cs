using UnityEngine;

/// <summary>
/// Kills miderel when he touches it
/// </summary>
public class SidePopperCollision : TrackObjectCollision
{
    /// <summary>
    /// Collision length before we need to disable it.
    /// </summary>
    public float length;

    protected override void Awake()
    {
        base.Awake();

    }

    public void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    public void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }

    private void DrawGizmos(bool pSelected)
    {
        Gizmos.matrix = transform.localToWorldMatrix;

        if (pSelected)
        {
            Gizmos.color = new Color(0.1f, 0.1f, 1f);
        }
        else
        {
            Gizmos.color = Color.gray;
        }

        Vector3 start = transform.position - (Vector3.forward * length * 0.5f);
        Vector3 dir = (Vector3.forward * (length));
        Gizmos.DrawRay(start, dir);

        Gizmos.matrix = Matrix4x4.identity;
    }
}
