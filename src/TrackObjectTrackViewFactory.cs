using System;
using UnityEngine;

//! Which run-time view shows each kind of track object
public class TrackObjectTrackViewFactory
{
	public static readonly TrackObjectTrackViewFactory Instance = new TrackObjectTrackViewFactory();

	public Type ViewTypeForData(ITrackObjectData pData)
	{
		return pData is ScatterSplineData ? typeof(ScatterSplineTrackView) : pData is PlaceholderPickupData ? typeof(PlaceholderPickupTrackView) : typeof(TrackObjectTrackView);
	}

	public ITrackObjectTrackView AddViewForData(GameObject pGameObject, ITrackObjectData pData)
	{
		return (ITrackObjectTrackView)pGameObject.AddComponent(ViewTypeForData(pData));
	}
}

//! Which editor view shows each kind of track object in its layer
public class TrackObjectLayerViewFactory
{
	public static readonly TrackObjectLayerViewFactory Instance = new TrackObjectLayerViewFactory();

	public ITrackObjectLayerView AddViewForData(GameObject pGameObject, ITrackObjectData pData)
	{
		Type viewType = pData is LaneWalkerDataV2 ? typeof(LaneWalkerLayerViewV2)
			: pData is BreakableObjectData ? typeof(BreakableObjectLayerView)
			: pData is DeformableObjData ? typeof(DeformableObjLayerView)
#pragma warning disable 0612
			: pData is GrindObjectData ? typeof(GrindObjectLayerView)
#pragma warning restore 0612
			: typeof(TrackObjectLayerView);
		return (ITrackObjectLayerView)pGameObject.AddComponent(viewType);
	}
}
