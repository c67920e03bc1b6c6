using UnityEngine;

//! Marks the reference meshes a DeformToSpline extrudes along its spline
public class DeformToSplineReference : MonoBehaviour
{
}
