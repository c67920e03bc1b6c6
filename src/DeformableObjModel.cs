using UnityEngine;

/// <summary>
/// For objects that mesh needs to be changed (and the original saved)
/// </summary>
public class DeformableObjModel : TrackObjectModel
{
    protected override void Awake()
    {
        base.Awake();

    }

    public void ChangeMesh()
    {
    }
}
