using System;
using System.Collections.Generic;
using UnityEngine;

//! An object a track layer places along its track (obstacle, pickup, scatter of decorations ...)
public interface ITrackObjectData
{
	string name { get; set; }
	GameObject gameObject { get; }
	Transform transform { get; }

	//! Bit i set: the object is used by layer configuration i
	int activeConfigs { get; set; }
	DecorationLevelFlags activeQualityFlags { get; }
	string contiguousGroup { get; }
	string splineName { get; }
	float layerSplineDist { get; }
	//! Where the object spans, relative to its place along the track
	float poolingRangeMin { get; }
	float poolingRangeMax { get; }
	eTrackObjectSkyMode skyMode { get; }
	bool indestructable { get; }
	bool visibleDuringBoost { get; }
	bool destroyOnBoostEnd { get; }

	void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance);
	void AddObjectTypeRequirements(ref Dictionary<Type, int> pObjectCounts, Dictionary<string, TrackLayerCache> pTrackCaches);
	void MirrorAboutSpline();
}

//! The run-time view of a track object, taken from a pool and placed on a track by its layer manager
public interface ITrackObjectTrackView
{
	GameObject gameObject { get; }

	void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pAssetPools, TrackLayerCache pLayerCache, ITrackObjectData pData, float pLayerLength, float pTrackLength, float pScale);
	//! Shows the object's assets while pDist (the runner's distance from the object) is within the asset ranges
	void UpdateAssetsInRangeV2(float pDist, float pAssetRangeAhead, float pAssetRangeBehind);
	void OnRemovalFromTrackV2();
	bool HasAssetsInRange(float pDist, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType);
}

//! The editor's view of a track object inside its layer
public interface ITrackObjectLayerView
{
	void RefreshAll(bool pForce);
}
