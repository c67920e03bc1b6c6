using System;
using UnityEngine;

//! The editor's view of a track object inside its layer: keeps the object on its spline of the layer's reference track
//! and previews its model there.
[ExecuteInEditMode]
public class TrackObjectLayerView : MonoBehaviour, ITrackObjectLayerView
{
	public ITrackObjectData data { get; private set; }
	public TrackLayer parent { get; private set; }
	public MeshVisualiser visualiser { get; private set; }

	protected virtual string GetTrackObjectTypeName()
	{
		return "Object";
	}

	public virtual Type GetExpectedModelType()
	{
		return typeof(TrackObjectModel);
	}

	public virtual Type GetExpectedCollisionType()
	{
		return typeof(TrackObjectCollision);
	}

	public virtual ResourceMan.ResManAsset GetModelPrefabPathAttrib()
	{
		return new ResourceMan.ResManAsset("Prefabs/", ".prefab", null, null);
	}

	protected virtual void Awake()
	{
		data = GetComponent<ITrackObjectData>();
		parent = GetComponentInParent<TrackLayer>();
		visualiser = new MeshVisualiser();
	}

	protected virtual void OnDestroy()
	{
		visualiser.DestroyMeshes();
	}

	public virtual void Update()
	{
		RefreshAll(false);
	}

	//! Moves the object onto its spline; pForce builds the preview again
	public void RefreshAll(bool pForce)
	{
		ICurvyBaked spline = FindCachedLocalSpline();
		if (spline != null)
		{
			float tf = spline.DistanceToTF(data.layerSplineDist);
			transform.position = GetPosition(tf);
			transform.rotation = GetRot(tf);
		}
		if (pForce)
		{
			BuildVisualisation();
		}
	}

	public ICurvyBaked FindCachedLocalSpline()
	{
		return parent == null || data == null ? null : parent.FindCachedLocalSpline(data.splineName);
	}

	public Vector3 GetPosition(float pTF)
	{
		return parent.transform.TransformPoint(FindCachedLocalSpline().Interpolate(pTF));
	}

	public Quaternion GetRot(float pTF)
	{
		return parent.transform.rotation * FindCachedLocalSpline().GetOrientationFast(pTF);
	}

	//! Whether the designer selected this object itself (there is no editor selection here)
	public bool IsSelectedDirectly()
	{
		return false;
	}

	//! The model prefab of the object, in the layer's preview theme
	public GameObject GetGameObjectForVisualisation()
	{
		var trackObject = data as TrackObjectData;
		return trackObject == null || parent == null || string.IsNullOrEmpty(trackObject.modelPrefabPath) ? null : parent.LoadThemedPrefab<GameObject>(trackObject.modelPrefabPath);
	}

	public virtual void BuildVisualisation()
	{
		visualiser.DestroyMeshes();
		GameObject model = GetGameObjectForVisualisation();
		if (model == null)
		{
			return;
		}
		if (model.GetComponent(GetExpectedModelType()) == null)
		{
			Debug.LogWarning("[TrackBuilder] " + GetTrackObjectTypeName() + " " + name + " expects a " + GetExpectedModelType().Name + " on its model", model);
		}
		visualiser.BuildGameObject(model, model.transform.worldToLocalMatrix);
	}

	protected virtual void DrawVisualisation()
	{
		visualiser.DrawMeshes(transform.localToWorldMatrix);
	}

	protected virtual void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	protected virtual void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	protected virtual void DrawGizmos(bool selected)
	{
		if (!TrackSystemHelper.hideTrackGizmos)
		{
			DrawVisualisation();
		}
	}
}
