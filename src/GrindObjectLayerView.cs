/*
 * Defines the obsolete layer view for grind objects. It names the model and collision types it
 * expects and a label that warns when contiguousGroup is missing. Its gizmo callbacks call
 * DrawGizmos with a selected flag.
 */
using System;
using UnityEngine;

[Obsolete]
public class GrindObjectLayerView : TrackObjectLayerView
{
	/// <summary>
	/// Hides the base data member with a typed cast; it throws InvalidCastException when data is
	/// not GrindObjectData.
	/// </summary>
	private GrindObjectData data
	{
		get
		{
			return (GrindObjectData)base.data;
		}
	}

	protected override string GetTrackObjectTypeName()
	{
		// Null and empty both count as missing, so the label shows the warning text in either
		// case.
		if (string.IsNullOrEmpty(this.data.contiguousGroup))
		{
			return "Grind (No contiguousGroup!)";
		}
		return "Grind";
	}

	public override Type GetExpectedModelType()
	{
		return typeof(GrindObjectModel);
	}

	public override Type GetExpectedCollisionType()
	{
		return typeof(GrindObjectCollision);
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void Awake()
	{
		base.Awake();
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
}
