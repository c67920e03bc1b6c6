/*
 * Defines the layer view for deformable track objects with the label "DeformObj". Apart from its
 * gizmo callbacks, each override only calls the base class.
 */
using UnityEngine;

public class DeformableObjLayerView : TrackObjectLayerView
{
	/// <summary>
	/// A direct cast, so reading it throws InvalidCastException when data holds another type.
	/// </summary>
	private DeformableObjData deformData
	{
		get
		{
			return (DeformableObjData)this.data;
		}
	}

	protected override string GetTrackObjectTypeName()
	{
		return "DeformObj";
	}

	public override void BuildVisualisation()
	{
		base.BuildVisualisation();
	}

	protected override void DrawVisualisation()
	{
		base.DrawVisualisation();
	}

	protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Editor gizmo callbacks go through DrawGizmos with a selected flag instead of the base
	/// callbacks.
	/// </summary>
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
