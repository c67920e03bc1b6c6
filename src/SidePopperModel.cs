/*
 * Turns a side popper's wheels by the distance the object moved since the last call, so they
 * appear to roll. OnEnable seeds the last position. Each UpdateWheels call converts the distance
 * travelled into degrees and rotates every wheel about its local X axis. Validation requires a
 * nonzero radius and no null entries whenever wheels are listed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SidePopperModel : TrackObjectModel
{
    public Transform[] wheels;
    public float wheelRadius;

    public Vector3 lastPosition;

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

    public override void DrawGizmos(bool pSelected)
    {
        base.DrawGizmos(pSelected);
    }

    public override void RunValidation()
    {
        if (wheels != null && wheels.Length > 0)
        {
            if (wheelRadius == 0)
            {
                throw new ValidationException("Wheel radius cannot be zero in SidePopperModel", gameObject);
            }
            for (int i = 0; i < wheels.Length; i++)
            {
                if (wheels[i] == null)
                {
                    throw new ValidationException("Null Wheel on SidePopperModel at index:" + i, gameObject);
                }
            }
        }
    }

    void OnEnable()
    {
        lastPosition = _transform.position;
    }

    public void UpdateWheels()
    {
        if (wheels == null || wheels.Length == 0 || (wheelRadius == 0))
        {
            return;
        }

        float distance = Vector3.Distance(lastPosition, _transform.position);

        float circumference = Mathf.PI * 2 * wheelRadius;

        // Degrees equal 360 times distance over circumference. A radius of 0.5 gives a
        // circumference of about 3.14, so moving 1.57 turns each wheel 180 degrees.
        float degrees = (360 * distance) / (circumference);

        var plane = new Plane(_transform.forward, _transform.position);

        // The plane faces forward through the current position. If the old position is on the same
        // side as a point ahead, the object moved backwards, so the spin is reversed.
        if (plane.GetSide(lastPosition) == plane.GetSide(_transform.position + _transform.forward))
        {
            degrees = -degrees;
        }

        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i] != null)
            {
                wheels[i].Rotate(new Vector3(degrees, 0, 0));
            }
        }

        // Storing the position last means the next call measures only the new movement.
        lastPosition = _transform.position;
    }
}
