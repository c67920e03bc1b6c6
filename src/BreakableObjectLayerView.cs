/*
 * Defines the editor layer view for breakable obstacles. It reports the model and collision
 * component types it expects, a type label, and the folder and extension for obstacle prefabs. It
 * then builds its visualisation from either the intact or the broken object held by the model. One
 * static state chooses between the two for every instance. The lifecycle and gizmo overrides only
 * call the base class.
 */
using System;
using UnityEngine;

public class BreakableObjectLayerView : TrackObjectLayerView
{
	public enum VisualisationState
	{
		Original,

		Broken
	}

	/// <summary>
	/// Static, so one assignment switches every breakable view; existing visualisations change only
	/// when BuildVisualisation runs again.
	/// </summary>
	public static BreakableObjectLayerView.VisualisationState visualiseState;

	public override Type GetExpectedModelType()
	{
		return typeof(BreakableObjectModel);
	}

	public override Type GetExpectedCollisionType()
	{
		return typeof(BreakableObjectCollision);
	}

	protected override string GetTrackObjectTypeName()
	{
		return "Break";
	}

	public override ResourceMan.ResManAsset GetModelPrefabPathAttrib()
	{
		return new ResourceMan.ResManAsset("Prefabs/Obstacles", ".prefab", null, null);
	}

	public override void BuildVisualisation()
	{
		// Each check below returns quietly, leaving the visualiser untouched when there is no
		// parent, object or model component.
		if (this.parent == null)
		{
			return;
		}
		GameObject gameObjectForVisualisation = base.GetGameObjectForVisualisation();
		if (gameObjectForVisualisation == null)
		{
			return;
		}
		BreakableObjectModel component = gameObjectForVisualisation.GetComponent<BreakableObjectModel>();
		if (component == null)
		{
			return;
		}
		// Any value other than Original selects the broken object, so Broken is also the result
		// for any value added to the enum later.
		GameObject pGameObject = (BreakableObjectLayerView.visualiseState != BreakableObjectLayerView.VisualisationState.Original) ? component.broken : component.original;
		if (pGameObject != null)
		{
			// Passes the model root's world-to-local matrix so the chosen child is placed relative
			// to the model's own transform.
			this.visualiser.BuildGameObject(pGameObject, component.transform.worldToLocalMatrix);
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}

	public override void Update()
	{
		base.Update();
	}
}
