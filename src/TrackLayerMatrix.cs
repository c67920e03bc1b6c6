/*
 * Turns matrix data into runtime layer metadata and pool sizing. SetData loads each listed
 * TrackLayer through ResMan and runs its validation. It places a copy under an inactive child
 * group and works out skip reasons from themes, configurations and track sets. Tracks that pass
 * are attached to a TrackLayerMeta, and only metas with at least one track cache are kept; the
 * lookup dictionary is then built from them. BuildPoolRequirements later totals asset and type
 * counts per layer into assetReqs and objReqs, which the static Combine methods sum across several
 * matrices.
 */
using UnityEngine;
using ResourceMan;
using ResourceMan.Pool;
using System.Collections.Generic;
using System.Collections;
using System;

/// <summary>
/// TrackLayer matrix.  This is effectively a struct, defining parameters to runtime pool creation based on DecorationLevel.
/// All asset paths, etc, should be valid for the Theme in effect at the time of pool construction.  That that is handled at a higher level, and is out of scope.
/// </summary>
[Serializable]
public class TrackLayerMatrix : MonoBehaviour
{
    /// <summary>
    /// Reasons that we wouldn't to add a layer cache for it.
    /// </summary>
    [Flags]
    public enum SkippedReason
    {
        /// <summary>
        /// Each reason has its own bit, so several can be combined with | and cleared with &amp; ~;
        /// a value of zero means nothing has been skipped.
        /// </summary>
        IgnoredInMatrix = 1 << 0,
        NotEnabledForAnyMatrixTrackSets = 1 << 1,
        ValidTracksArentInTrackSet = 1 << 2,
        NoCompatibleTracks = 1 << 3,
        NoSimilarTrackLengths = 1 << 4,
        NoEnabledLayerConfigs = 1 << 5,
        NoRequiredThemesUsed = 1 << 6,
        AllThemeContextsExcluded = 1 << 7,
        Unknown = 1 << 30,
    }

	// The transform we put our original TrackLayer source prefabs under, before we create instances of them for this matrix to hold.  
	// We don't want to have them active in the scene hierarchy if possible to help alleviate editor hierarchy recalc.
	private Transform _layerInstanceGroup;

    /// <summary>
    /// Maps layerPaths to collections of raw tracks that can be assigned to them, with reasons why they are ignored
    /// </summary>
    [HideInInspector]
    public List<TrackLayerMeta> layerMetas;
    /// <summary>
    /// Only GenerateDictionaries fills this, at the end of SetData, so TryGetMeta and HasMeta need
    /// SetData to have run first.
    /// </summary>
    private Dictionary<string, TrackLayerMeta> layerMetaDict;

    public DecorationLevel level;
    public List<AssetRequirement> assetReqs;
    public List<TypeRequirement> objReqs;

    #region Properties

    // Lazy intialization
    public Transform layerInstanceGroup {
		get {
			// Because the group object is deactivated, every layer copy parented under it is
			// inactive in the hierarchy.
			if( _layerInstanceGroup == null ) {
				_layerInstanceGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, "Layer Instances Group");
				_layerInstanceGroup.gameObject.SetActive(false);
			}
			return _layerInstanceGroup;
		}
	}

    #endregion

    /// <summary>
    /// Construct runtime dictionaries so we can perform fast look-ups at runtime 
    /// </summary>
    private void GenerateDictionaries()
    {
        // Dictionary.Add throws if two kept metas share a layerPath, so layer paths must be unique
        // within a matrix.
        layerMetaDict = new Dictionary<string, TrackLayerMeta>();
        for (int i = 0; i < layerMetas.Count; ++i)
        {
            layerMetaDict.Add(layerMetas[i].layerPath, layerMetas[i]);
        }        
    }

    /// <summary>
    /// Returns false and a null meta when the path was never added, including layers that SetData
    /// dropped.
    /// </summary>
    public bool TryGetMeta(string pLayerPath, out TrackLayerMeta pMeta)
    {
        return layerMetaDict.TryGetValue(pLayerPath, out pMeta);
    }

    public bool HasMeta(string pLayerPath)
    {
        return layerMetaDict.ContainsKey(pLayerPath);
    }

	/// <summary>
    /// Initilializes a TrackLayerMatrix based on passed in data.
	/// </summary>
	/// <param name="pData">P data.</param>
	/// <param name="pTrackPool">P track pool.</param>
    public void SetData(IList<Context> pAllPossibleThemeContexts, TrackLayerMatrixData pData, Dictionary<string, TrackNodePool> pTrackPool, DecorationLevel pDecorationLevel)
    {
        // The capacity is only an upper bound, because layers that fail to load or end up with no
        // track caches are left out.
        layerMetas = new List<TrackLayerMeta>(pData.layers.Count);

        for (int i = 0; i < pData.layers.Count; ++i)
        {
            TrackLayerMatrixData.LayerEntry layer = pData.layers[i];
            TrackLayer trackLayerSource = ResMan.Instance.LoadObject<TrackLayer>(layer.trackLayerPath);
            // A layer that cannot be loaded is logged and skipped, so it gets no meta and no
            // instance.
            if(trackLayerSource == null)
            {
                Debug.LogError("ResMan Unable to load TrackLayer: " + layer.trackLayerPath + " from any of these themes: " + ResMan.Instance.currentContext + " in TrackLayerMatrixData:" + pData.name, pData.gameObject);
                continue;
            }

            try
            {
                // Validation failures are only logged, and the layer is still processed below.
                trackLayerSource.RunValidation();
            }
            catch(ValidationException e)
            {
                Debug.LogException(e, e.sourceObject);
            }

            // The copy is configured and kept, so the loaded source object itself is not changed
            // here.
            TrackLayer trackLayerInstance = GameObject.Instantiate(trackLayerSource.gameObject).GetComponent<TrackLayer>();
            trackLayerInstance.MirrorConfigs();
            trackLayerInstance.transform.parent = this.layerInstanceGroup;

            TrackLayerMeta newLayerMeta = new TrackLayerMeta();
            // Each meta gets its own System.Random, seeded from Unity's global random state.
            newLayerMeta.Initialise(layer.trackLayerPath, trackLayerInstance, pDecorationLevel, new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue)));

            // Reasons start empty and are built up by the checks below.
            TrackLayerMatrix.SkippedReason possibleSkippedReasons = (TrackLayerMatrix.SkippedReason)0;

            // Check on-layer exclusion/requirement criteria:
            if (trackLayerSource.HasAnyThemeExclusions())
            {                
                int numExcludedThemes = 0;
                for (int j = 0; j < pAllPossibleThemeContexts.Count; ++j)
                {
                    if (trackLayerSource.HasExcludedTheme(pAllPossibleThemeContexts[j]))
                    {
                        ++numExcludedThemes;
                    }
                }
                // The layer is flagged only when every possible context is excluded: with 3
                // contexts, 3 exclusions flag it and 2 do not. An empty context list also gives 0
                // == 0, so it is flagged.
                if (numExcludedThemes == pAllPossibleThemeContexts.Count)
                {
                    possibleSkippedReasons |= TrackLayerMatrix.SkippedReason.AllThemeContextsExcluded;
                }
            }

            if (trackLayerSource.HasAnyThemeRequirements())
            {
                int numRequiresThemes = 0;
                for (int j = 0; j < pAllPossibleThemeContexts.Count; ++j)
                {
                    if (trackLayerSource.HasRequiredTheme(pAllPossibleThemeContexts[j]))
                    {
                        ++numRequiresThemes;
                    }
                }
                // A single required theme among the possible contexts is enough to keep the layer.
                if (numRequiresThemes == 0)
                {
                    possibleSkippedReasons |= TrackLayerMatrix.SkippedReason.NoRequiredThemesUsed;
                }
            }            

            if (layer.ignoreLayer)
            {
                possibleSkippedReasons |= TrackLayerMatrix.SkippedReason.IgnoredInMatrix;
            }

            // Configurations and track sets are only examined when no theme or ignore reason has
            // been set.
            if (possibleSkippedReasons == 0)
            {
                // The flag is set first and cleared by the first configuration that is not
                // ignored, so a layer with zero configurations stays flagged.
                possibleSkippedReasons |= TrackLayerMatrix.SkippedReason.NoEnabledLayerConfigs;
                for (int j = 0; j < trackLayerInstance.configurationCount; ++j)
                {
                    if (!trackLayerInstance.GetConfiguration(j).ignore)
                    {
                        possibleSkippedReasons = possibleSkippedReasons & (~TrackLayerMatrix.SkippedReason.NoEnabledLayerConfigs);
                        break;
                    }
                }
                
                if (possibleSkippedReasons == 0)
                {
                    // The same set-then-clear pattern is used for track sets. layer.enabled is
                    // indexed in parallel with pData.trackSets and must have at least as many
                    // entries.
                    possibleSkippedReasons |= TrackLayerMatrix.SkippedReason.NotEnabledForAnyMatrixTrackSets;
                    for (int tracksetInd = 0; tracksetInd < pData.trackSets.Count; ++tracksetInd)
                    {
                        if (!layer.enabled[tracksetInd])
                        {
                            continue;
                        }

                        possibleSkippedReasons &= (~TrackLayerMatrix.SkippedReason.NotEnabledForAnyMatrixTrackSets);

                        TrackLayerMatrixData.TrackSetEntry trackSetEntry = pData.trackSets[tracksetInd];

                        foreach (var trackPath in trackSetEntry.tracks)
                        {
                            TrackNodePool trackPool;
                            if (!pTrackPool.TryGetValue(trackPath, out trackPool))
                            {
                                // These bits are set and cleared per track, so at the end of the
                                // loop each bit reflects the most recent track that reached that
                                // check. Each rejected track is recorded with the flags current at
                                // that moment.
                                possibleSkippedReasons |= TrackLayerMatrix.SkippedReason.ValidTracksArentInTrackSet;
                                newLayerMeta.AddRejectedTrack(trackPath, possibleSkippedReasons);
                                continue;
                            }
                            else
                            {
                                possibleSkippedReasons &= (~TrackLayerMatrix.SkippedReason.ValidTracksArentInTrackSet);
                            }

                            // The track node from the pool is used for the compatibility and
                            // length checks, and its track instance is passed to AddTrack.
                            TrackNode trackInstance = trackPool.Peek();

                            if (!newLayerMeta.layerPrefab.IsTrackCompatible(trackInstance.trackInstance))
                            {
                                newLayerMeta.AddRejectedTrack(trackPath, possibleSkippedReasons);
                                possibleSkippedReasons |= TrackLayerMatrix.SkippedReason.NoCompatibleTracks;
                            }
                            else
                            {
                                possibleSkippedReasons &= (~TrackLayerMatrix.SkippedReason.NoCompatibleTracks);

                                DynamicTrack dynamicInstance = trackInstance.trackInstance as DynamicTrack;
                                // The length check applies only to dynamic tracks when the layer
                                // uses OnceNoScale fill. The track length must be within 10% of
                                // dynamicLength: for 100, lengths from 90 to 110 pass and 111 is
                                // rejected.
                                if (dynamicInstance && newLayerMeta.layerPrefab.dynamicFillMode == DeformToSpline.Mode.OnceNoScale)
                                {
                                    float trackLength = dynamicInstance.dynamicPath.Length;
                                    if (Mathf.Abs(trackLength - newLayerMeta.layerPrefab.dynamicLength) > newLayerMeta.layerPrefab.dynamicLength * 0.1f)
                                    {
                                        newLayerMeta.AddRejectedTrack(trackPath, possibleSkippedReasons);
                                        possibleSkippedReasons |= TrackLayerMatrix.SkippedReason.NoSimilarTrackLengths;
                                        continue;
                                    }
                                }
                                possibleSkippedReasons &= (~TrackLayerMatrix.SkippedReason.NoSimilarTrackLengths);

                                // The same track path can appear in several enabled track sets,
                                // and this check stops a second cache from being added for it.
                                if (!newLayerMeta.HasCacheForTrack(trackPath))
                                {
                                    newLayerMeta.AddTrack(trackPath, trackPool.trackPrefab, trackInstance.trackInstance);
                                }
                            }
                        }
                    }
                }
            }

            // Skipped layers never reach AddTrack, so this also drops every layer that has any
            // skip reason. Its rejected-track records are discarded with it.
            if (newLayerMeta.trackLayerCaches.Count == 0)
                continue;

            layerMetas.Add(newLayerMeta);
        }

        // Built last, so the dictionary holds exactly the metas kept in layerMetas.
        GenerateDictionaries();
    }
    public void ValidateForTheme(Context pTheme)
    {
        for (int i = 0; i < layerMetas.Count; ++i)
        {
            // Each kept layer copy is validated against the single given theme.
            layerMetas[i].layerPrefab.ValidateForThemes(new Context[]{ pTheme});
        }
    }

	/// <summary>
	/// A linear search over layerMetas that does not depend on the dictionary. It returns the first
	/// match, or null if there is none.
	/// </summary>
	public TrackLayerMeta FindLayerEntry(string pLayerPath)
	{
        for (int i = 0; i < layerMetas.Count; ++i)
        {
            if (layerMetas[i].layerPath == pLayerPath)
            {
                return layerMetas[i];
            }
        }
        return null;
	}

    public void ResetPoolRequirements()
    {
        for (int i = 0; i < layerMetas.Count; ++i)
        {
            // Clears the per-meta counts before pool requirements are rebuilt.
            layerMetas[i].ResetCounts();
        }
    }

    /// <summary>
    /// Build up the pool requirements for all assets and game objects in this matrix
    /// </summary>
    /// <returns></returns>
    public IEnumerator BuildPoolRequirements(DecorationLevel pLevel, float pMaxViewableDistance, float pMaxObjectDistance, YieldTimer pYieldTimer, Action<float> pOnProgressReport = null)
    {
        level = pLevel;

        var assetDict = new Dictionary<string, AssetRequirement>();
        var objDict = new Dictionary<Type, TypeRequirement>();
        for(int lm = 0; lm < this.layerMetas.Count; ++lm)
        {
            var entry = this.layerMetas[lm];
            // Assets are counted against the viewable distance and objects against the shorter
            // object distance, at the given decoration level.
            entry.ConstructAssetCounts(pLevel, pMaxViewableDistance);
            entry.ConstructObjectCounts(pLevel, pMaxObjectDistance);

            foreach (var pair in entry.assetCounts)
            {
                var assPath = pair.Key;
                // Per-layer counts are scaled by how often the layer can repeat: 3 uses times a
                // maxLayerRepetition of 4 gives 12.
                int layerInstances = pair.Value * entry.maxLayerRepetition;

                AssetRequirement req;
                if (!assetDict.TryGetValue(assPath, out req))
                {
                    req = new AssetRequirement();
                    req.assetPath = assPath;
                    assetDict.Add(assPath, req);
                }
                req.layerInstanceMap.Add(entry.layerPath, layerInstances);
                // Within one matrix, maxInstances is the largest single layer's need rather than a
                // sum. Layers needing 12 and 8 give 12, while layerInstanceMap keeps each layer's
                // own figure.
                req.maxInstances = Mathf.Max(req.maxInstances, layerInstances);
            }

            foreach (var pair in entry.objectCounts)
            {
                var type = pair.Key;
                int layerInstances = pair.Value * entry.maxLayerRepetition;

                TypeRequirement req;
                if (!objDict.TryGetValue(type, out req))
                {
                    req = new TypeRequirement();
                    req.type = type;
                    objDict.Add(type, req);
                }
                req.layerInstanceMap.Add(entry.layerPath, layerInstances);
                req.maxInstances = Mathf.Max(req.maxInstances, layerInstances );
            }

            if (pOnProgressReport != null)
            {
                // Progress runs from 0 up to (n-1)/n and never reaches 1 inside this loop. With
                // zero layers, nothing is reported and there is no division.
                pOnProgressReport((float)lm / (float)layerMetas.Count);
            }

            // The coroutine pauses for a frame whenever the timer's budget is used up, and it
            // notifies the timer after resuming.
            if(pYieldTimer.ShouldYield())
            {
                yield return null;
                pYieldTimer.ResumedFromYield();
            }         
        }

        // Both lists are replaced only when the loop finishes, so a coroutine that is stopped
        // early leaves the previous lists in place.
        assetReqs = new List<AssetRequirement>(assetDict.Values);
        objReqs = new List<TypeRequirement>(objDict.Values);
    }

    /// <summary>
    /// Reads assetReqs from each matrix and adds their maxInstances per asset path: 12 in one
    /// matrix and 5 in another give 17. The combined entries do not carry any layerInstanceMap
    /// data.
    /// </summary>
    public static Dictionary<string, AssetRequirement> CombineAssetRequirements(IList<TrackLayerMatrix> matrices)
    {
        var combinedAssetReqs = new Dictionary<string, AssetRequirement>();
        for (int i = 0; i < matrices.Count; ++i)
        {
            for (int j = 0; j < matrices[i].assetReqs.Count; ++j)
            {
                AssetRequirement req = matrices[i].assetReqs[j];
                AssetRequirement existingReq;
                if(!combinedAssetReqs.TryGetValue(req.assetPath, out existingReq))
                {
                    existingReq = new AssetRequirement();
                    existingReq.assetPath = req.assetPath;
                    combinedAssetReqs.Add(req.assetPath, existingReq);
                }
                existingReq.maxInstances += req.maxInstances;
            }
        }

        return combinedAssetReqs;
    }

    /// <summary>
    /// Works the same way as CombineAssetRequirements, but over objReqs keyed by Type.
    /// </summary>
    public static Dictionary<Type, TypeRequirement> CombineTypeRequirements(IList<TrackLayerMatrix> matrices)
    {
        var combinedRequirments = new Dictionary<Type, TypeRequirement>();
        for (int i = 0; i < matrices.Count; ++i)
        {
            for (int j = 0; j < matrices[i].objReqs.Count; ++j)
            {
                var req = matrices[i].objReqs[j];
                TypeRequirement existingReq;
                if(!combinedRequirments.TryGetValue(req.type, out existingReq))
                {
                    existingReq = new TypeRequirement();
                    existingReq.type = req.type;
                    combinedRequirments.Add(req.type, existingReq);
                }
                existingReq.maxInstances += req.maxInstances;
            }
        }

        return combinedRequirments;
    }
}
