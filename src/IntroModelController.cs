/*
 * Exposes the inspector-assigned carpet UV animator and carpet position transform as read-only
 * properties.
 */
using UnityEngine;

public class IntroModelController : MonoBehaviour
{
    [SerializeField]
    private AnimateUVs _UVAnimator;

    [SerializeField]
    private Transform _PeteCarpetPosition;

    public AnimateUVs carpetAnimator { get { return _UVAnimator; } }
    public Transform peteCarpetPosition { get { return _PeteCarpetPosition; } }

};
