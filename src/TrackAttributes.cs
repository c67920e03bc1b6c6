using System;
using UnityEngine;

//! Shows an enum field as flags, of the given enum type
public class EnumFlagsAttribute : PropertyAttribute
{
	public readonly Type enumType;
	public EnumFlagsAttribute(Type pEnumType) { enumType = pEnumType; }
}

//! Picks a spline of the layer's reference track by name
public class TrackLayerSplinePopupAttribute : PropertyAttribute
{
	public readonly bool allowNone;
	public TrackLayerSplinePopupAttribute(bool pAllowNone) { allowNone = pAllowNone; }
}

//! Shows an int as the layer configurations it has set
public class TrackLayerConfigAttribute : PropertyAttribute
{
}

//! Picks an effect by name
public class TrackParticleNameAttribute : PropertyAttribute
{
}

//! The folder and extensions of the model and collision prefabs of a ModelCollisionPaths field
public class ModelCollisionPathsAttrib : PropertyAttribute
{
	public readonly bool required;
	public readonly string folder, modelExtension, collisionExtension, modelFilter, collisionFilter;

	public ModelCollisionPathsAttrib(bool pRequired, string pFolder, string pModelExtension, string pCollisionExtension, string pModelFilter, string pCollisionFilter)
	{
		required = pRequired;
		folder = pFolder;
		modelExtension = pModelExtension;
		collisionExtension = pCollisionExtension;
		modelFilter = pModelFilter;
		collisionFilter = pCollisionFilter;
	}
}
