/*
 * Manages the pooled view objects for one layer of track content placed on a track node. SetLayer
 * binds the layer metadata and looks up a per-track cache; the number of view slots is data items
 * × iterations. Each slot index is iteration × data count + object index into the fixed arrays
 * viewTokens, views and viewStates. On each update, UpdateViewAssetsInRange takes views from pools
 * for objects in range and returns those out of range, with both steps throttled by
 * TrackOptimiser, then refreshes the assets of active views. DestroyViewsInRange and DestroyGroup
 * flag slots as Destroyed, which removes their views and keeps them hidden until ResetViewStates;
 * ClearLayer returns everything and unbinds the layer.
 */
using UnityEngine;
using System.Diagnostics;
using System;
using Debug = UnityEngine.Debug;

/// <summary>
/// ExecuteInEditMode makes Awake run in the editor as well as in play mode, so the cached transform
/// and gameObject fields are filled there too.
/// </summary>
[ExecuteInEditMode]
public class TrackNodeLayerMgr : MonoBehaviour
{
    public const int kMaxData = 128;
    /// <summary>
    /// Fixed length of the three per-slot arrays; the data count × iterations set up by SetLayer
    /// indexes into them, so it has to stay within this.
    /// </summary>
    public const int kMaxViews = 1024;

    /// <summary>
    /// Selects which per-object flags DestroyViewsInRange checks before destroying an object.
    /// </summary>
    public enum DestroyType
    {
        UnderBoost,
        BoostLandingPoint,
        SkateboardCollision,
    }

	/// <summary>
	/// Bit flags per view slot; zero is the normal state, and Destroyed keeps a slot hidden until
	/// ResetViewStates clears it.
	/// </summary>
	[FlagsAttribute]
	public enum ViewState
    {
		Destroyed = 1 << 1
	}

    /// <summary>
    /// Number of usable slots, equal to data items × iterations. It is zero when no layer is bound
    /// or the layer/track cache lookup failed, and then the reset and return loops visit nothing.
    /// </summary>
    public int  maxLayerViews {  get;  private set;  }
    /// <summary>
    /// Count of slots that hold a pooled view. It rises when a view is taken, falls in RemoveView,
    /// and lets ReturnAllViewObjects stop early.
    /// </summary>
    public int  activeViewCount {  get;  private set;  }

    public TrackNode		        parentNode;
    public TrackLayerMeta           layerMeta;
    public TrackLayerCache          layerTrackCache;    
    /// <summary>
    /// A value at or past the layer prefab's configurationCount is only logged by SetLayer and is
    /// still used.
    /// </summary>
    public int                      layerConfigIdx;                        // Layer Configuration Idx - (-1) Set to Global default On Init.
    public ResourceMan.Context      themeContext;

    /// <summary>
    /// Pool token per slot; null means no view is shown for that slot. views holds the asset
    /// fetched from the same token, so the two arrays are set and cleared together.
    /// </summary>
    public AssetToken[]             viewTokens   = new AssetToken[kMaxViews];
    public ITrackObjectTrackView[]  views        = new ITrackObjectTrackView[kMaxViews];
    public ViewState[]              viewStates   = new ViewState[kMaxViews]; 	

    /// <summary>
    /// These fields hide the inherited transform and gameObject and are filled once in Awake, so
    /// per-frame code reads a field instead of the inherited property.
    /// </summary>
    [HideInInspector] public new Transform   transform;
    [HideInInspector] public GameObject      gameObject;

    private void Awake()
    {
        transform   = base.transform;
        gameObject  = base.gameObject;

    }

    /// <summary>
    /// Binds the layer and computes the slot count. Example: 3 ordered data items and 2 iterations
    /// give maxLayerViews 6, with slots 0–2 for iteration 0 and 3–5 for iteration 1. parentNode
    /// must already be set, because its trackPrefabPath selects the cache.
    /// </summary>
    public void    SetLayer(TrackLayerMeta pLayerMeta, ResourceMan.Context pThemeContext, int pConfigIdx=-1)
    {
        layerMeta           = pLayerMeta;
        themeContext        = pThemeContext;
        layerConfigIdx      = pConfigIdx;

        // A value of -1 skips the range check; an out-of-range index is only logged, and execution
        // continues with it.
        if (layerConfigIdx != -1 && layerConfigIdx >= pLayerMeta.layerPrefab.configurationCount)
        {
            Debug.LogError(string.Format("Provided Layer Config:{0} is out of range of Layer's configuration count:{1} Layer:{2}", layerConfigIdx, pLayerMeta.layerPrefab.configurationCount, pLayerMeta.layerPath), gameObject);
        }

        TrackLayerMatrix.SkippedReason lFailReason;

        if (layerMeta.TryGetTrackLayerCache(parentNode.trackPrefabPath,  out layerTrackCache, out lFailReason) == false)
        {
            string lMessage;
            // Unknown gets a fixed explanation; any other reason is printed by name.
            if (lFailReason == TrackLayerMatrix.SkippedReason.Unknown)
            {
                lMessage = " Unknown. Layer & Track combination hasn't been specified in LayerMatrix, OR Track/Layer combination has been excluded, check log for warnings and errors on startup.";
            }
            else
            {
                lMessage = string.Format("Reason: {0} Check there are valid Track & Layer combinations in the Track Layer matrix", lFailReason.ToString());
            }

            Debug.LogError(string.Format("Cannot set layer to track - {0} \n TrackPrefab: {1} \n Layer: {2} \n ThemeContext: {3}",
                                         lMessage, parentNode.trackPrefabPath,
                                         layerMeta.layerPath, pThemeContext));
            maxLayerViews = 0;
            return;
        }

        maxLayerViews = layerMeta.GetConfigCache(layerConfigIdx).orderedTrackObjectData.Length * layerTrackCache.iterations;
    }

    /// <summary>
    /// Views are returned first and Destroyed flags cleared second, both while maxLayerViews still
    /// holds the old count. Zeroing maxLayerViews earlier would make both loops cover no slots.
    /// </summary>
    public void    ClearLayer()
    {
        ReturnAllViewObjects();
        ResetViewStates();

        activeViewCount = 0;
        maxLayerViews   = 0;
        themeContext    = null;
        layerMeta       = null;
        themeContext    = null;
    }

    public void    ResetViewStates()
    {
        for(int i = 0; i < maxLayerViews; ++i)
        {
            viewStates[i] = 0;
        }
    }

    
    /// <summary>
    /// Conditional removes these calls, including the building of their message arguments, unless
    /// DEBUG_DESTROYITEMS is defined.
    /// </summary>
    [Conditional("DEBUG_DESTROYITEMS")]
    public void DebugLogDestroytems(string msg, UnityEngine.Object source)
    {
        Debug.Log(msg, source);
    }

    /// <summary>
    /// Logs against the live view if one exists, otherwise against the data object for that slot.
    /// </summary>
    [Conditional("DEBUG_DESTROYITEMS")]
    public void DebugLogDestroytems(string msg, int viewId)
    {
        if (views[viewId] != null)
        {
            Debug.Log(msg, views[viewId].gameObject);
        }
        else
        {
            Debug.Log(msg, GetDataForViewId(viewId).gameObject);
        }
    }

    /// <summary>
    /// Maps a slot back to its data item with a modulo over the data count. Example: with 3 items,
    /// viewId 4 (iteration 1, object 1) gives 4 % 3 = 1.
    /// </summary>
    public ITrackObjectData GetDataForViewId(int viewId)
    {
        TrackLayerMeta.ConfigCache  lConfigCache      = layerMeta.GetConfigCache(layerConfigIdx);
        ITrackObjectData[]          lTrackObjectData  = lConfigCache.orderedTrackObjectData;
        return lTrackObjectData[viewId % lTrackObjectData.Length];
    }

    /// <summary>
    /// Called with the player's distance along this node. The object ranges decide which slots have
    /// a view, and the asset ranges decide what each active view loads.
    /// </summary>
    public void    UpdateViewAssetsInRange( IThemedAssetPool pGlobalAssetPools, 
                                            float pMiderelDistAlongTrack, 
                                            float pObjectRangeAhead,  
                                            float pObjectRangeBehind, 
                                            float pAssetRangeAhead,   
                                            float pAssetRangeBehind, 
                                            TrackLayer.RangeType pRangeType)
    {
        // Asset ranges are clamped to the object ranges, so a view is never asked for assets
        // farther out than where views exist.
        pAssetRangeAhead  = Mathf.Min(pObjectRangeAhead,  pAssetRangeAhead);
        pAssetRangeBehind = Mathf.Min(pObjectRangeBehind, pAssetRangeBehind);

        // For a non-dynamic layer the length is 1, so the iteration offset passed when applying a
        // view becomes scale × iteration.
        float               lLayerDynamicLength = (layerMeta.layerPrefab.isRefTrackDynamic) ? (layerMeta.layerPrefab.dynamicLength) : 1.0f;
        TrackLayerMeta.ConfigCache  lConfigCache      = layerMeta.GetConfigCache(layerConfigIdx);
        ITrackObjectData[]          lTrackObjectData  = lConfigCache.orderedTrackObjectData;
        int                         lTrackObjectDataCt = lTrackObjectData.Length;
        for (int  lIterIdx = 0; lIterIdx < layerTrackCache.iterations; lIterIdx++)
        {
            for (int  lObjIdx = 0; lObjIdx < lTrackObjectDataCt; lObjIdx++)
            {	
				int					 lViewIdx               = lIterIdx * lTrackObjectDataCt + lObjIdx;                
                ITrackObjectData     lTrackObjectDatum      = lTrackObjectData[lObjIdx];
                
                float lMiderelDistanceFromLayerObject;

                // On a dynamic track the object's position is its spline distance plus one dynamic
                // length per iteration, all scaled. Example: distance 50, scale 2, spline distance
                // 5, dynamic length 10 and iteration 1 give 50 − 2 × (5 + 10) = 20. Otherwise the
                // object's local z is used directly and the iteration plays no part.
                if (parentNode.isDynamicTrack)
                {
                    lMiderelDistanceFromLayerObject =  pMiderelDistAlongTrack - (layerTrackCache.scale * (lTrackObjectDatum.layerSplineDist + (lLayerDynamicLength * lIterIdx)));
                }
                else
                {
                    lMiderelDistanceFromLayerObject =  pMiderelDistAlongTrack - lTrackObjectDatum.transform.localPosition.z;
                }

                // A Destroyed slot counts as out of range, so an existing view is removed and no
                // new one is taken.
                bool        lViewIsInRange      = ((viewStates[lViewIdx] & ViewState.Destroyed) == ViewState.Destroyed)  ? false : TrackLayer.IsInRange(lTrackObjectDatum, layerTrackCache.scale, lMiderelDistanceFromLayerObject, pObjectRangeAhead, pObjectRangeBehind, pRangeType);

                // Sky objects are shown only while shouldShowSkyCoins is set. Their pooling range,
                // converted to distance from the track start, is then compared with the boost
                // window from startDistanceUnscaled to startDistanceUnscaled +
                // boostLengthExtended.
                if (lViewIsInRange && lTrackObjectDatum.skyMode != eTrackObjectSkyMode.Track)
                {
                    if ( BoostPickupController.Instance.shouldShowSkyCoins )
                    {
                        float lLocalDistanceFromTrackStart  = MiderelController.Instance.DistanceUnscaled - lMiderelDistanceFromLayerObject;
                        float lObjRangeMin                  = lLocalDistanceFromTrackStart + (layerTrackCache.scale * lTrackObjectDatum.poolingRangeMin);
                        float lObjRangeMax                  = lLocalDistanceFromTrackStart + (layerTrackCache.scale * lTrackObjectDatum.poolingRangeMax);

                        // SkyPartial needs only some overlap with the window; the other sky mode
                        // needs the whole range inside it. Example: a window of 100–150 and an
                        // object range of 90–110 keep a SkyPartial object but hide the other mode,
                        // because 100 > 90.
                        if (lTrackObjectDatum.skyMode == eTrackObjectSkyMode.SkyPartial)
                        {
                            if (   BoostPickupController.Instance.startDistanceUnscaled  > lObjRangeMax
                                || BoostPickupController.Instance.startDistanceUnscaled + BoostPickupController.Instance.boostLengthExtended < lObjRangeMin
                            )
                            {
                                lViewIsInRange = false;
                            }
                        }
                        else
                        {
                            if (   BoostPickupController.Instance.startDistanceUnscaled  > lObjRangeMin
                                || BoostPickupController.Instance.startDistanceUnscaled + BoostPickupController.Instance.boostLengthExtended < lObjRangeMax
                            )
                            {
                                lViewIsInRange = false;
                            }
                        }
                    }
                    else
                    {
                        lViewIsInRange = false;
                    }
                }

                // Show item
                if (lViewIsInRange)
                {
                    // A view is taken only when the slot is empty and TrackOptimiser allows one
                    // more enable this frame; otherwise the slot is tried again on a later update.
                    if (viewTokens[lViewIdx] == null && TrackOptimiser.Instance.CanEnableThisFrame(lTrackObjectDatum) == true)
                    {
                        Type                lViewType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(lTrackObjectDatum);
                        AssetPool           lLayerObjectPool;

                        // Without a pool for the view type the slot is skipped entirely, including
                        // the asset update below.
                        if (parentNode.parentBuilder.layerObjectPools.TryGetAssetPool(lViewType, out lLayerObjectPool) == false)
                        {
                            Debug.LogError(string.Format("Object Pool does not exist for type:{0} from object:{1} from Layer:{2}", lViewType.ToString(), lConfigCache.orderedTrackObjectData[lObjIdx].name, layerMeta.layerPath), gameObject);
                            continue;
                        }

                        // The token is parented under this manager and activated before
                        // OnAppliedToTrackV2 is called on its view.
                        viewTokens[lViewIdx]                    = lLayerObjectPool.Take();
                        viewTokens[lViewIdx].assetTransform.parent    = transform;
                        views[lViewIdx]                         = viewTokens[lViewIdx].GetAsset<ITrackObjectTrackView>();
                        viewTokens[lViewIdx].assetGameObject.SetActive(true);

                        TrackOptimiser.Instance.OnTrackObjectEnabled( lTrackObjectDatum );

                        // Offset of this iteration's copy of the layer along the track.
                        float   lLayerLength = layerTrackCache.scale * lIterIdx * lLayerDynamicLength;
                        ITrackObjectTrackView lView = views[lViewIdx];
                        ITrackObjectData lData = lTrackObjectData[lObjIdx];
                        lView.OnAppliedToTrackV2(   parentNode.trackInstance,
                                                    pGlobalAssetPools, 
                                                    layerTrackCache,
                                                    lData, 
                                                    lLayerLength, 
                                                    float.MaxValue, 
                                                    layerTrackCache.scale);
                            
                        activeViewCount++;
                    }
                }
                else if (viewTokens[lViewIdx] != null && TrackOptimiser.Instance.CanDisableThisFrame(lTrackObjectDatum))
                {
                    // Removal is also throttled, by CanDisableThisFrame. A slot that is refused
                    // keeps its view, is tried again on later updates, and still gets the asset
                    // update below.
                    TrackOptimiser.Instance.OnTrackObjectDisabled(lTrackObjectDatum);
                    RemoveView(lViewIdx);                        
                }

                // Order is important
                if (viewTokens[lViewIdx] != null && viewTokens[lViewIdx].assetGameObject.activeSelf == true)
                {
                    // Runs after the show/hide step, so a view taken in this pass gets its assets
                    // at once and a removed one is skipped.
                    viewTokens[lViewIdx].GetAsset<ITrackObjectTrackView>().UpdateAssetsInRangeV2(lMiderelDistanceFromLayerObject, 
                                                                                       pAssetRangeAhead, 
                                                                                       pAssetRangeBehind);
                }
            }
		}
	}

    /// <summary>
    /// Flags every member of a contiguous group as Destroyed in every iteration and removes any
    /// live views. The slot is iteration × data count + the member's data index; for example, data
    /// index 2 with 3 items in iteration 1 is slot 5. Slots that are already destroyed are skipped,
    /// so repeated calls do nothing more.
    /// </summary>
    private void    DestroyGroup(string pContiguousGroup)
    {
        if (string.IsNullOrEmpty(pContiguousGroup))
        {
            return; 
        }

        TrackLayerMeta.ConfigCache lConfigCache = layerMeta.GetConfigCache(layerConfigIdx);
        int[] lConfigDataIndexes = lConfigCache.GetDataIndexesForGroup(pContiguousGroup);

        // Yep, this loop is crappy, but it shouldn't be expected to happen often enough to care
        for (int i = 0; i < lConfigDataIndexes.Length; i++)
        {
            for (int iterIdx = 0; iterIdx < layerTrackCache.iterations; ++iterIdx)
            {
                int viewId = iterIdx * lConfigCache.orderedTrackObjectData.Length + lConfigDataIndexes[i];
                if ((viewStates[viewId] & ViewState.Destroyed) != ViewState.Destroyed)
                {
                    viewStates[viewId] |= ViewState.Destroyed;

                    if (views[viewId] != null)
                    {
                        RemoveView(viewId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires a live view in the slot. The view's removal callback runs before its token goes
    /// back to the pool; then both slot entries are cleared and activeViewCount drops.
    /// </summary>
    private void    RemoveView(int viewId)
    {
        ITrackObjectTrackView lView = views[viewId];
        lView.OnRemovalFromTrackV2();
        
        viewTokens[viewId].Return();
        viewTokens[viewId] = null;
        views[viewId]      = null;

        activeViewCount--;
    }

	/// <summary>
	/// Stops scanning once activeViewCount reaches zero, so slots after the last live view are not
	/// visited.
	/// </summary>
	public void    ReturnAllViewObjects()
    {
        if (activeViewCount == 0)
        {
            return;
        }

		for (int lViewIdx = 0; lViewIdx < maxLayerViews; lViewIdx++)
        {
            if (views[lViewIdx] != null)                                    
            {
                RemoveView(lViewIdx);

                if (activeViewCount == 0)
                {
                    break;
                }
            }
        }
    }

	/// <summary>
	/// Flags and removes track objects around the given distance. Indestructible objects, slots
	/// already destroyed and sky objects are skipped. The destroy type filters further: UnderBoost
	/// spares visibleDuringBoost objects, and BoostLandingPoint only takes destroyOnBoostEnd
	/// objects.
	/// </summary>
	public void    DestroyViewsInRange(float pMiderelDistAlongTrack, float pDestroyRangeAhead, float pDestroyRangeBehind, TrackLayer.RangeType pRangeType, DestroyType pDestroyType)
    {
		ITrackObjectData[] lDataSource = layerMeta.GetConfigCache(layerConfigIdx).orderedTrackObjectData;
        int lDataSourceCt = lDataSource.Length;

		for (int lIterIdx = 0; lIterIdx < layerTrackCache.iterations; lIterIdx++)
		{
            for (int lObjIdx = 0; lObjIdx < lDataSourceCt; lObjIdx++)
			{
				int lViewIdx = lIterIdx * lDataSourceCt + lObjIdx;
                ITrackObjectData lTrackObject = lDataSource[lObjIdx];

				if (lTrackObject.indestructable) {
					continue;
				}

				if ((viewStates[lViewIdx] & ViewState.Destroyed) == ViewState.Destroyed) {
					continue;
				}

                // Only destroy track objects, sky objects live in their own world
                if (lTrackObject.skyMode != eTrackObjectSkyMode.Track) {
                    continue;
                }



				switch (pDestroyType) {
					case DestroyType.UnderBoost:
						if (lTrackObject.visibleDuringBoost) {
							// Dont destroy visible during boost assets
							continue;
						}
						break;

					case DestroyType.BoostLandingPoint:
						if (lTrackObject.indestructable || !lTrackObject.destroyOnBoostEnd) {
							continue;
						}
						break;
                    case DestroyType.SkateboardCollision:
                        if (lTrackObject.indestructable) {
							continue;
						}
                        break;
				}

                float lDistBetweenSplineAndMiderelZ;
                if (parentNode.isDynamicTrack)
                {
                    // Same distance measure as in UpdateViewAssetsInRange, with the iteration
                    // offset taken from sourceLayer.dynamicLength.
                    lDistBetweenSplineAndMiderelZ = pMiderelDistAlongTrack - (layerTrackCache.scale * (lTrackObject.layerSplineDist + layerTrackCache.sourceLayer.dynamicLength * lIterIdx));
                }
                else
                {
                    lDistBetweenSplineAndMiderelZ = pMiderelDistAlongTrack - lTrackObject.transform.localPosition.z;
                }



                bool    lViewInRange;
                // A live view answers by its assets. A slot with no view is tested on its data
                // with an unbounded behind range, so every object behind the distance counts and
                // only the ahead side is limited.
                if (views[lViewIdx] != null)
                {
                    // The following will never show assets!
                    lViewInRange = views[lViewIdx].HasAssetsInRange(lDistBetweenSplineAndMiderelZ, pDestroyRangeAhead, pDestroyRangeBehind, pRangeType);
                }
                else
                {
                    lViewInRange = TrackLayer.IsInRange(lTrackObject, layerTrackCache.scale, lDistBetweenSplineAndMiderelZ, pDestroyRangeAhead, float.MaxValue, pRangeType);
                }

                if (lViewInRange)
                {
                    // The flag is set before removal so the slot stays hidden in later updates; a
                    // contiguous group then spreads the destruction to all its members in every
                    // iteration.
                    viewStates[lViewIdx] |= ViewState.Destroyed;
                    

                    DebugLogDestroytems("[Destroy Items] Destroying ViewIdx:" + lViewIdx + " lTrackObject:" +
                                lTrackObject.name + " isViewed:" + (views[lViewIdx] != null) + " lViewInRange:" + lViewInRange, this);

                    if (views[lViewIdx] != null)
                    {
                        RemoveView(lViewIdx);
                    }

                    if (string.IsNullOrEmpty(lTrackObject.contiguousGroup) == false)
                    {
                        DestroyGroup(lTrackObject.contiguousGroup);
                    }
				}
			}
		}
	}
}
