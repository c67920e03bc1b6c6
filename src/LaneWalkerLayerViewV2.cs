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
		if (this.parent == null || this.parent.refTrack == null || this.parent.hideGizmos)
		{
			return;
		}
		ICurvyBaked icurvyBaked = this.FindCachedLocalSpline();
		if (icurvyBaked == null)
		{
			return;
		}
		float pTF = this.data.layerSplineDist + this.data.startOffset;
		float num = pTF + this.data.CalculateActivatorOffsetFromStart();
		Gizmos.color = ((!selected) ? new Color(1f, 1f, 1f, 0.25f) : Color.blue);
		this.data.DrawGizmoSplineOffsetCurve(icurvyBaked, this.parent.transform.localToWorldMatrix);
		Color color = new Color(0f, 1f, 0f, 0.1f);
		if (selected && this.IsSelectedDirectly())
		{
			LaneWalkerLayerViewV2.DrawHandle(base.transform.localToWorldMatrix, selected, base.transform.up * LaneWalkerDataV2.kDefaultActivatorSize.y * 0.5f, "Intersection");
			float num2 = icurvyBaked.DistanceToTF(num);
			float num3 = icurvyBaked.DistanceToTF(pTF);
			float d = 0f;
			if (num < 0f)
			{
				d = num;
			}
			else if (num > icurvyBaked.Length)
			{
				d = num - icurvyBaked.Length;
			}
			Vector3 vector = new Vector3(15f, 1f, 0.05f);
			Gizmos.matrix = Matrix4x4.TRS(this.GetPosition(num2) + this.parent.transform.rotation * new Vector3(0f, 0f, d), this.GetRot(num2), Vector3.one);
			Gizmos.color = color;
			Gizmos.DrawCube(Vector3.zero, vector);
			Gizmos.color = new Color(0f, 1f, 0f, 0.5f);
			Gizmos.DrawWireCube(Vector3.zero, vector);
			LaneWalkerLayerViewV2.DrawHandle(Gizmos.matrix, selected, Vector3.up + Vector3.up * vector.y * 0.5f, "Activator");
			float num4 = 0f;
			if (pTF < 0f)
			{
				num4 = pTF;
			}
			else if (pTF > icurvyBaked.Length)
			{
				num4 = pTF - icurvyBaked.Length;
			}
			Gizmos.color = color;
			Gizmos.matrix = Matrix4x4.TRS(this.GetPosition(num3) + this.parent.transform.rotation * new Vector3(0f, 0f, num4), this.GetRot(num3), Vector3.one);
			Gizmos.DrawCube(Vector3.zero, new Vector3(1.5f, 10f, 0.05f));
			LaneWalkerLayerViewV2.DrawHandle(Gizmos.matrix, selected, Vector3.up + Vector3.up * vector.y * 0.5f, "Start");
		}
		Gizmos.matrix = Matrix4x4.identity;
	}

	public static void DrawHandle(Matrix4x4 mat, bool isSelected, Vector3 offset, string label)
	{
	}
}
