using System.Collections.Generic;

//! The run-time view of a placeholder pickup: the first time it is updated on the track it asks PlaceholderPickupMgr
//! which of its valid pickup models to place at its distance in the run, then shows that pickup (or nothing) as a plain
//! track object shows its model.
public class PlaceholderPickupTrackView : TrackObjectTrackView
{
	bool chosen;

	public override void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pAssetPools, TrackLayerCache pLayerCache, ITrackObjectData pData, float pLayerLength, float pTrackLength, float pScale)
	{
		base.OnAppliedToTrackV2(pTrack, pAssetPools, pLayerCache, pData, pLayerLength, pTrackLength, pScale);
		chosen = false;
	}

	public override void UpdateAssetsInRangeV2(float pDist, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		if (!chosen)
		{
			chosen = true;
			List<string> models = ((PlaceholderPickupData)data).validPickupModels;
			int pickup = PlaceholderPickupMgr.Instance.SelectAndPlaceInTrack(MiderelController.Instance.Distance - pDist, models);
			modelPath = pickup >= 0 ? models[pickup] : null;
		}
		base.UpdateAssetsInRangeV2(pDist, pAssetRangeAhead, pAssetRangeBehind);
	}
}
