/*
 * Draws editor gizmos for a walker track-object layer on top of the base layer's gizmos, in edit
 * mode as well as play mode. It draws the data's offset curve along the parent's cached local
 * spline. When this object itself is selected, it also draws translucent green boxes at the start
 * and activator points. Both points are spline distances: start is the layer's spline distance
 * plus the start offset, and activator is start plus the offset the data computes from start.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class LaneWalkerLayerViewV2 : TrackObjectLayerView
{
	public LaneWalkerDataV2 data
	{
		get
		{
			return (LaneWalkerDataV2)base.data;
		}
	}

	protected override string GetTrackObjectTypeName()
	{
		return "WalkerV2";
	}

	public override Type GetExpectedModelType()
	{
		return typeof(LaneWalkerModel);
	}

	public override Type GetExpectedCollisionType()
	{
		return typeof(TrackObjectCollision);
	}

	protected override void OnDrawGizmos()
	{
		this.DrawGizmos(false);
	}

	protected override void OnDrawGizmosSelected()
	{
		this.DrawGizmos(true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);
		// Nothing beyond the base gizmos is drawn without a parent, without its reference track,
		// or while the parent hides gizmos.
		if (this.parent == null || this.parent.refTrack == null || this.parent.hideGizmos)
		{
			return;
		}
		ICurvyBaked icurvyBaked = this.FindCachedLocalSpline();
		if (icurvyBaked == null)
		{
			return;
		}
		float startDistance = this.data.layerSplineDist + this.data.startOffset;
		float activatorDistance = startDistance + this.data.CalculateActivatorOffsetFromStart();
		// This colour applies only to the offset curve: faint white normally, blue when selected.
		Gizmos.color = ((!selected) ? new Color(1f, 1f, 1f, 0.25f) : Color.blue);
		this.data.DrawGizmoSplineOffsetCurve(icurvyBaked, this.parent.transform.localToWorldMatrix);
		Color color = new Color(0f, 1f, 0f, 0.1f);
		if (selected && this.IsSelectedDirectly())
		{
			LaneWalkerLayerViewV2.DrawHandle(base.transform.localToWorldMatrix, selected, base.transform.up * LaneWalkerDataV2.kDefaultActivatorSize.y * 0.5f, "Intersection");
			float activatorTF = icurvyBaked.DistanceToTF(activatorDistance);
			float startTF = icurvyBaked.DistanceToTF(startDistance);
			float activatorOvershoot = 0f;
			// The part of the distance before 0 or beyond the spline length is kept as an
			// overshoot. It is applied along the parent's rotated z axis, so a point off either
			// end is still shown displaced. For example, with Length 100, a distance of 112 gives
			// 12 and a distance of -5 gives -5.
			if (activatorDistance < 0f)
			{
				activatorOvershoot = activatorDistance;
			}
			else if (activatorDistance > icurvyBaked.Length)
			{
				activatorOvershoot = activatorDistance - icurvyBaked.Length;
			}
			Vector3 activatorSize = new Vector3(15f, 1f, 0.05f);
			Gizmos.matrix = Matrix4x4.TRS(this.GetPosition(activatorTF) + this.parent.transform.rotation * new Vector3(0f, 0f, activatorOvershoot), this.GetRot(activatorTF), Vector3.one);
			Gizmos.color = color;
			Gizmos.DrawCube(Vector3.zero, activatorSize);
			Gizmos.color = new Color(0f, 1f, 0f, 0.5f);
			Gizmos.DrawWireCube(Vector3.zero, activatorSize);
			LaneWalkerLayerViewV2.DrawHandle(Gizmos.matrix, selected, Vector3.up + Vector3.up * activatorSize.y * 0.5f, "Activator");
			float startOvershoot = 0f;
			if (startDistance < 0f)
			{
				startOvershoot = startDistance;
			}
			else if (startDistance > icurvyBaked.Length)
			{
				startOvershoot = startDistance - icurvyBaked.Length;
			}
			Gizmos.color = color;
			Gizmos.matrix = Matrix4x4.TRS(this.GetPosition(startTF) + this.parent.transform.rotation * new Vector3(0f, 0f, startOvershoot), this.GetRot(startTF), Vector3.one);
			Gizmos.DrawCube(Vector3.zero, new Vector3(1.5f, 10f, 0.05f));
			LaneWalkerLayerViewV2.DrawHandle(Gizmos.matrix, selected, Vector3.up + Vector3.up * activatorSize.y * 0.5f, "Start");
		}
		// Restores the identity matrix so the TRS set for the markers does not carry over into
		// later gizmo drawing.
		Gizmos.matrix = Matrix4x4.identity;
	}

	public static void DrawHandle(Matrix4x4 mat, bool isSelected, Vector3 offset, string label)
	{
	}
}
