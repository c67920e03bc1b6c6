/*
 * Describes a track object with an intact and a broken model, an optional sound, and a named
 * particle effect aimed by a placeholder transform. RunValidation applies the base checks and then
 * requires the intact model, the placeholder and a particle name. Awake only logs the missing
 * intact model, and only at play time.
 */
using UnityEngine;

public class BreakableObjectModel : TrackObjectModel
{
    public GameObject original;
    public GameObject broken;

    [Tooltip("You only need to set this if the object is indestructible, as destructable sfx are played by miderel")]
    public AudioClip sfx;

    [TrackParticleName]
    public string particlesName;
    public Transform particlePlaceholder;

    public override void RunValidation()
    {
        // The base checks run first, so a mesh collider in the hierarchy throws before these field
        // checks. After that, the first failing check throws and the later ones are not reached.
        base.RunValidation();

        if (original == null)
        {
            throw new ValidationException("Original model is not setup on BreakableObjectModel", gameObject);
        }

        if (particlePlaceholder == null)
        {
            throw new ValidationException("particlePlaceholder is not setup on BreakableObjectModel to determine which way to fire particles on break", gameObject);
        }

        if (string.IsNullOrEmpty(particlesName))
        {
            throw new ValidationException("Particles haven't been chosen.", gameObject);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Only logs while playing. In edit mode the missing model surfaces when RunValidation is
        // called.
        if (Application.isPlaying && original == null)
        {
            Debug.LogError("[Track] BreakableObjectModel is not setup on prefab: " + TrackSystemHelper.TryGetPrefabPath(gameObject), gameObject);
        }
    }

    public void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    public void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }

    public override void DrawGizmos(bool selected)
    {
        base.DrawGizmos(selected);
    }
}
