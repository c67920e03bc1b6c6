/*
 * Base for a track object's visible model. Awake caches the transform and game object, both gizmo
 * callbacks route into one overridable DrawGizmos, and a validation hook is provided. Validation
 * calls ValidationUtility.CheckMissingMeshes and throws if any MeshCollider exists in the
 * hierarchy, inactive children included.
 */
using System;
using UnityEngine;

/// <summary>
/// Controls the visible model side of the track object
/// </summary>
[ExecuteInEditMode]
public class TrackObjectModel : MonoBehaviour, ValidationUtility.IValidatable
{
    public static bool drawCollision = true;

    [HideInInspector]
    public Transform _transform;

    [HideInInspector]
    public GameObject _gameObject;


    [NonSerialized]
    public GameObject visualiseCollisionObj;

    public virtual void RunValidation()
    {
        ValidationUtility.CheckMissingMeshes(gameObject);

        if (gameObject.GetComponentsInChildren<MeshCollider>(true).Length != 0)
        {
            throw new ValidationException("Did not expect mesh colliders on any objects in the project as they cost FPS and require an increase in mesh data size ", gameObject);
        }
    }

    protected virtual void Awake()
    {
        // Subclasses read _transform, for example in SidePopperModel's OnEnable, so an override
        // must call base.Awake before using it.
        _transform = transform;
        _gameObject = gameObject;
    }

    protected virtual void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    protected virtual void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }

    public virtual void DrawGizmos(bool pSelected)
    {
        // Returning here stops only this method. Overrides that call base continue with their own
        // drawing.
        if (TrackSystemHelper.hideTrackGizmos)
        {
            return;
        }
    }
}
