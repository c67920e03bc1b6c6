/*
 * Base behaviour for collidable track objects. It caches the object's colliders and their names at
 * Awake, validates cutscene and metric settings, and encodes a grind group into collider names.
 * SetGrindGroup renames every cached collider to the prefix plus a group name. FindGrindGroup
 * reads that name back from any single collider. ResetColliderNames restores the cached originals
 * unless preserveColliderNames is set. Awake must run before any renaming, since both arrays it
 * builds are used by index.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class CollisionCutsceneInfo
{
    public eCollisionCutsceneType type;

    [Tooltip("Set a transform to be used to position the collision cutscene. Ensure useCutsceneMarker is enabled.")]
    public Transform marker;
}

/// <summary>
/// Basic behaviour for a Track object that can be collided with
/// </summary>
public class TrackObjectCollision : MonoBehaviour, ValidationUtility.IValidatable
{
    public const string kGrindGroupPrefix = "Grind:";
    public const string kPreserveColliderNamesToolTip = "This assumes the object won't be grindable as it stops the grind groups working on this object, so you won't build up your grind multiplier. But is useful for some special colliders";

    [HideInInspector]
    public Transform _transform;

    [HideInInspector]
    public GameObject _gameObject;


    [HideInInspector]
    public Collider[] colliders;
    [HideInInspector]
    public string[] defaultColliderNames;

    public CollisionCutsceneInfo cutsceneInfo;
    public string metricDeathName;
    [Tooltip(kPreserveColliderNamesToolTip)]
    public bool preserveColliderNames;

    protected virtual void Awake()
    {
        _transform = transform;
        _gameObject = gameObject;

        // Includes inactive children; colliders added after Awake are not in this list and are
        // never renamed.
        colliders = _gameObject.GetComponentsInChildren<Collider>(true);
        // Same length and order as colliders, so index i holds the original name of colliders[i].
        defaultColliderNames = new string[colliders.Length];
        for (int i = 0; i < colliders.Length; i++)
        {
            defaultColliderNames[i] = colliders[i].name;
        }
    }

    public virtual void RunValidation()
    {
        if (gameObject.GetComponentsInChildren<MeshCollider>(true).Length != 0)
        {
            throw new ValidationException("Did not expect mesh colliders on any objects in the project as they cost FPS and require an increase in mesh data size ", gameObject);
        }

        // Together with the next two checks, a marker must be set exactly when the type is not
        // None, and must then lie within this object's hierarchy.
        if (cutsceneInfo.type != eCollisionCutsceneType.None && cutsceneInfo.marker == null)
        {
            throw new ValidationException("Expected cutscene marker to be setup as it is flagged to be used", gameObject);
        }

        if (cutsceneInfo.type != eCollisionCutsceneType.None && cutsceneInfo.marker != null)
        {
            // Ensure the marker is a chlid
            if (!gameObject.GetComponentsInChildren<Transform>(true).Contains(cutsceneInfo.marker))
            {
                throw new ValidationException("Expected cutscene marker to be a child of this object", gameObject);
            }
        }

        if (cutsceneInfo.type == eCollisionCutsceneType.None && cutsceneInfo.marker != null)
        {
            throw new ValidationException("Expected cutscene marker to be null as it is NOT flagged to be used", gameObject);
        }

        if (string.IsNullOrEmpty(metricDeathName))
        {
            throw new ValidationException("Expected metricDeathName to be set", gameObject);
        }
    }

    public void ResetColliderNames()
    {
        if (!preserveColliderNames)
        {
            SetGrindGroup(null);
        }
    }

    /// <summary>
    /// Sets colliders to specific "grind group" to link with grind ramp.
    /// </summary>
    /// <param name="pName"></param>
    public void SetGrindGroup(string pName)
    {
        if (!string.IsNullOrEmpty(pName))
        {
            // For example, "Rail3" gives every collider the name "Grind:Rail3".
            string prefix = kGrindGroupPrefix + pName;
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].name = prefix;
            }
        }
        else
        {
            // Null or empty restores the names cached in Awake.
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].name = defaultColliderNames[i];
            }
        }
    }

    public static string FindGrindGroup(Collider collider)
    {
        if (collider.name.StartsWith(kGrindGroupPrefix))
        {
            // "Grind:Rail3" returns "Rail3"; a name without the prefix returns null.
            return collider.name.Substring(kGrindGroupPrefix.Length);
        }
        return null;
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
    }
}
