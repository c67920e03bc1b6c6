using System.Collections.Generic;
using UnityEngine;

//! The run-time view of a ScatterSplineData: its models scattered along its spline in the track (the same way each time
//! for the same object), shown while the runner is within the asset range.
public class ScatterSplineTrackView : MonoBehaviour, ITrackObjectTrackView
{
	ScatterSplineData data;
	TrackBase track;
	IThemedAssetPool assetPools;
	float layerLength;
	float trackLength;
	readonly List<AssetToken> tokens = new List<AssetToken>();

	public void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pAssetPools, TrackLayerCache pLayerCache, ITrackObjectData pData, float pLayerLength, float pTrackLength, float pScale)
	{
		track = pTrack;
		data = (ScatterSplineData)pData;
		assetPools = pAssetPools;
		layerLength = pLayerLength;
		trackLength = pTrackLength;
	}

	public void UpdateAssetsInRangeV2(float pDist, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		bool show = HasAssetsInRange(pDist, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);
		if (show && tokens.Count == 0)
		{
			Scatter();
		}
		else if (!show)
		{
			OnRemovalFromTrackV2();
		}
	}

	void Scatter()
	{
		ICurvyBaked spline = track.GetCachedSpline(data.splineName);
		if (spline == null)
		{
			return;
		}
		var pos = new Vector3[ScatterSplineData.kMaxObjects];
		var rot = new Quaternion[pos.Length];
		var scales = new Vector3[pos.Length];
		var offsets = new float[pos.Length];
		int count = data.ScatterAlongSpline(ref pos, ref rot, ref scales, ref offsets, data.GetOffsetSpline(spline), layerLength, trackLength, new System.Random(data.name.GetHashCode()));
		for (int i = 0; i < count; i++)
		{
			AssetToken token;
			if (!assetPools.TryTake(data.modelPath, out token))
			{
				return;
			}
			token.assetTransform.SetParent(transform, false);
			token.assetTransform.position = pos[i];
			token.assetTransform.rotation = rot[i];
			token.assetTransform.localScale = scales[i];
			token.assetGameObject.SetActive(true);
			tokens.Add(token);
		}
	}

	public void OnRemovalFromTrackV2()
	{
		tokens.ForEach(token => token.Return());
		tokens.Clear();
	}

	public bool HasAssetsInRange(float pDist, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, 1f, pDist, pRangeAhead, pRangeBehind, pRangeType);
	}
}
