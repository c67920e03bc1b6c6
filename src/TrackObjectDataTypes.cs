using System.Collections.Generic;
using UnityEngine;

//! An object that walks along its lane towards the runner (trains ...): it waits at startOffset from its place and sets
//! off, at speedFactor times the runner's speed, when the runner reaches the activator, so that they meet at its place.
public class LaneWalkerDataV2 : TrackObjectData
{
	public static Vector3 kDefaultActivatorSize = new Vector3(15f, 10f, 0.05f);

	public float startOffset = 50f;
	public float speedFactor = -1f;

	//! Where the runner sets the walker off, from where it waits
	public float CalculateActivatorOffsetFromStart()
	{
		return speedFactor == 0f ? 0f : startOffset / speedFactor - startOffset;
	}

	//! The walker's path, from its start to its place, along the spline with its offset
	public void DrawGizmoSplineOffsetCurve(ICurvyBaked pSpline, Matrix4x4 pMatrix)
	{
		Vector3 offset;
		Quaternion rotOffset;
		GetTotalSplineOffset(out offset, out rotOffset);
		Vector3 last = Vector3.zero;
		for (int i = 0; i <= 10; i++)
		{
			float tf = pSpline.DistanceToTF(layerSplineDist + startOffset * (1f - i / 10f));
			Vector3 p = pMatrix.MultiplyPoint(pSpline.Interpolate(tf) + pSpline.GetOrientationFast(tf) * offset);
			if (i > 0)
			{
				Gizmos.DrawLine(last, p);
			}
			last = p;
		}
	}
}

public class BreakableObjectData : TrackObjectData
{
}

//! A jump, with the placeholder pickups along its arc
public class JumpPathData : TrackObjectData
{
	public List<string> placeholderPickups = new List<string>();
}

//! A path of pickups, whose sideways offset along the spline follows splineOffsetCurveX
public class PickupPathData : TrackObjectData
{
	public AnimationCurve splineOffsetCurveX = new AnimationCurve();
}

//! A place for a pickup, chosen at run time among the models it allows
public class PlaceholderPickupData : TrackObjectData
{
	public List<string> validPickupModels = new List<string>();

	//! Each pickup it may show is pooled
	public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
	{
		base.AddAssetPoolRequirements(ref pAssetCounts, pMaxViewableDistance);
		foreach (string model in validPickupModels)
		{
			AddAssetRequirement(ref pAssetCounts, model);
		}
	}
}

public class RespawnTriggerData : TrackObjectData
{
}

//! A grind rail; the rails of one contiguousGroup are one grind
public class GrindObjectData : TrackObjectData
{
}

//! An object whose mesh is bent to the track
public class DeformableObjData : TrackObjectData
{
}
