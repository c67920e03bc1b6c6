using System.Collections.Generic;
using UnityEngine;

//! A track whose splines follow a path of any length: its reference's splines keep their sideways offsets along dynamicPath
public class DynamicTrack : TrackBase
{
	public CurvySpline dynamicPath;

	protected override TrackRefBase BuildPassInstance()
	{
		TrackRefBase built = base.BuildPassInstance();
		ICurvyBaked guide = CurvyBakedFactory.Create(dynamicPath);
		var splines = new List<TrackRefSpline>();
		built.FindAllConnectedSplines(ref splines, true);
		foreach (TrackRefSpline spline in splines)
		{
			Vector3 offset = built.transform.InverseTransformPoint(CurvySpline_GetLastControlPoint.GetFirstControlPoint(spline).Position);
			DeformToSpline.DeformSplineEqualPoints(guide, spline, new Vector2(offset.x, offset.y));
		}
		return built;
	}

	public override void GetConnectionPosRot(TrackConnectionDirection pDir, int pConnectionId, out Vector3 pPos, out Quaternion pRot)
	{
		float tf = pDir == TrackConnectionDirection.Input ? 0f : 1f;
		pPos = dynamicPath.Interpolate(tf);
		pRot = dynamicPath.GetOrientationFast(tf);
	}
}
