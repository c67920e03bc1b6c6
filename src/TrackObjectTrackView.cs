using UnityEngine;

//! The run-time view of a TrackObjectData: sits at its place along its spline in the track, and shows its model and
//! collision prefabs, taken from the theme's asset pools, while the runner is within the asset range.
public class TrackObjectTrackView : MonoBehaviour, ITrackObjectTrackView
{
	protected TrackBase track;
	protected TrackObjectData data;
	protected IThemedAssetPool assetPools;
	protected float scale;
	//! The model shown (the data's, unless a view chooses another)
	protected string modelPath;
	AssetToken modelToken;
	AssetToken collisionToken;

	public virtual void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pAssetPools, TrackLayerCache pLayerCache, ITrackObjectData pData, float pLayerLength, float pTrackLength, float pScale)
	{
		track = pTrack;
		data = (TrackObjectData)pData;
		assetPools = pAssetPools;
		scale = pScale;
		modelPath = data.modelPrefabPath;
		Vector3 pos;
		Quaternion rot;
		GetPlacement(pTrack, data, pLayerLength, pScale, out pos, out rot);
		transform.position = pos;
		transform.rotation = rot;
	}

	//! On its spline of the track at its distance on the layer (or where it is in the layer, without a spline), then offset
	static void GetPlacement(TrackBase pTrack, TrackObjectData pData, float pLayerLength, float pScale, out Vector3 pPos, out Quaternion pRot)
	{
		ICurvyBaked spline = string.IsNullOrEmpty(pData.splineName) ? null : pTrack.GetCachedSpline(pData.splineName);
		if (spline == null)
		{
			pPos = pTrack.transform.TransformPoint(pData.transform.localPosition);
			pRot = pTrack.transform.rotation * pData.transform.localRotation;
			return;
		}
		float tf = spline.DistanceToTF(pLayerLength + pScale * pData.layerSplineDist);
		Vector3 posOffset;
		Quaternion rotOffset;
		pData.GetTotalSplineOffset(out posOffset, out rotOffset);
		pRot = spline.GetOrientationFast(tf);
		pPos = spline.Interpolate(tf) + pRot * posOffset;
		pRot = pRot * rotOffset;
	}

	public virtual void UpdateAssetsInRangeV2(float pDist, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		bool show = HasAssetsInRange(pDist, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial) && data.EvaluateBehaviours(track) == eTrackObjectBehaviour.Show;
		if (show && modelToken == null && collisionToken == null)
		{
			modelToken = TakeAsset(modelPath);
			collisionToken = TakeAsset(data.collisionPrefabPath);
			TrackObjectCollision hit = collisionToken != null ? collisionToken.GetCachedComponent<TrackObjectCollision>() : null;
			if (hit != null && !hit.preserveColliderNames)
			{
				hit.SetGrindGroup(data.contiguousGroup);
			}
		}
		else if (!show)
		{
			ReturnAssets();
		}
	}

	public virtual void OnRemovalFromTrackV2()
	{
		ReturnAssets();
		track = null;
		data = null;
	}

	public bool HasAssetsInRange(float pDist, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, scale, pDist, pRangeAhead, pRangeBehind, pRangeType);
	}

	//! An instance of the asset at pPath from the pools, shown at this view
	protected AssetToken TakeAsset(string pPath)
	{
		AssetToken token;
		if (string.IsNullOrEmpty(pPath) || !assetPools.TryTake(pPath, out token))
		{
			return null;
		}
		token.assetTransform.SetParent(transform, false);
		token.assetTransform.localPosition = Vector3.zero;
		token.assetTransform.localRotation = Quaternion.identity;
		token.assetGameObject.SetActive(true);
		return token;
	}

	void ReturnAssets()
	{
		if (modelToken != null)
		{
			modelToken.Return();
			modelToken = null;
		}
		if (collisionToken != null)
		{
			collisionToken.Return();
			collisionToken = null;
		}
	}
}
