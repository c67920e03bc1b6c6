/*
 * Builds endless-mode track queue entries. It first maps which track paths have usable lane-item
 * and base-mesh layers and merges them into one availability map. It then appends queue items
 * until a target length or count is reached, picking either shuffled lane-item layers or random
 * available tracks. Last, it gives each newly added item base-mesh, decoration and boost layer
 * paths, handling each distinct track path once. All selection work reuses the instance's scratch
 * lists and dictionaries, so one instance serves one EnqueueTracks call at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;

/// <summary>
/// For generating in-game track layouts for endless mode using the ThemedLayerMatrix
/// and LayerMatrices in the TrackBuilder.
///
/// One per Endless Run/instance.
/// </summary>
public class QueueConstructor
{
	#region INTERNAL CLASSES, STRUCTS, ENUMS

	/// <summary>
	/// Mainly used for error reporting / double-check casting when a layer is found to have no valid tracks.
	/// These should ideally be linear so can be converted to ints, is not exhaustive.
	/// </summary>
	[Flags]
	private enum LayerRejection
	{
		/// <summary>
		/// Bit values are OR-ed together per layer in PopulateMetaList, so one layer can carry
		/// several reasons; CompileRejections prints the combined value next to the layer path.
		/// </summary>
		LayerCategoryRequirementsNotMet = 1 << 0,
		LayerCategoryExcluded = 1 << 1,

		/// <summary>
		/// Track-path and layer-path failures are recorded in the same first stage as the layer
		/// category checks.
		/// </summary>
		NoCacheForSpecifiedTrackPath = 1 << 4,
		LayerPathDidNotMatchSpec = 1 << 5,

		TrackCategoryRequirementsNotMet = 1 << 6,
		TrackCategoriesExcluded = 1 << 7,

		TracksNotInAvailableList = 1 << 8,

		/// <summary>
		/// Theme reasons are only ever recorded for layers that passed every first-stage check,
		/// because PopulateMetaList skips to the next layer before testing themes.
		/// </summary>
		ThemeExcluded = 1 << 9,
		NoRequiredTheme = 1 << 10,
	}

	/// <summary>
	/// Bit mask checked against each failure case in EnqueueTracks; a failure logs its report only
	/// when its bit is set in the caller's mask.
	/// </summary>
	[Flags]
	public enum ErrorReport
	{
		/// <summary>
		/// (1 &lt;&lt; 16) - 1 = 65535 sets all sixteen low bits, so Any enables every flag
		/// declared here.
		/// </summary>
		Any = (1 << 16) - 1,
		None = 0, NoZoneRequireFound = 1 << 3, NoExcludesRemained = 1 << 4, TargetNotReached = 1 << 5,
		NoLaneItemsAvailable = 1 << 0,
		NoTracksAvailable = 1 << 1,
		LaneItemsRepeated = 1 << 2
	}

	/// <summary>
	/// Marks which layer kinds a track path has. The availability dictionaries OR these bits
	/// together, and callers pass a combination as the required layers.
	/// </summary>
	[Flags]
	public enum LayerType
	{
		LaneItems = 1 << 0,
		BaseMeshes = 1 << 1
	}

	#endregion

	#region PRIVATE NON-READONLY FIELDS

	/// <summary>
	/// Reused for every layer query in a call: first the lane-item candidates, then the base-mesh,
	/// decoration and boost candidates for each track path. Each PopulateMetaList call overwrites
	/// the earlier contents.
	/// </summary>
	private List<TrackLayerMeta> metaListScratch;
	/// <summary>
	/// Parallel to the meta list most recently passed to PopulateMetaList, not to the shuffled
	/// metaListScratch. Entry i holds the rejection reasons for pMetaList[i], and 0 means the layer
	/// was accepted.
	/// </summary>
	private List<LayerRejection> metaListRejectionScratch;

	/// <summary>
	/// Track paths allowed for this call after lane-item and base-mesh availability are merged
	/// under the required-layer rules. It is keyed by track prefab path.
	/// </summary>
	private Dictionary<string, LayerType> combinedTrackAvailability;

	/// <summary>
	/// Track paths that have at least one lane-item layer passing the lane-item and track category
	/// filters, rebuilt on each call.
	/// </summary>
	private Dictionary<string, LayerType> laneitemTrackAvailability;

	/// <summary>
	/// Same as the lane-item map, but built from the theme's base-mesh layers.
	/// </summary>
	private Dictionary<string, LayerType> basemeshTrackAvailability;

	/// <summary>
	/// Candidate caches for the current lane-item layer, cleared before each pick.
	/// </summary>
	private List<TrackLayerCache> trackLayerCacheAvailability;

	/// <summary>
	/// Used as a set of track paths whose extra layers have already been assigned in this call; the
	/// int value is never read.
	/// </summary>
	private Dictionary<string, int> tracksAddedScratch;

	#endregion

	#region PUBLIC PROPERTIES / FLAGS

	/// <summary>
	/// Set to true at the start of the long EnqueueTracks overload and set back to false before
	/// each of its returns.
	/// </summary>
	public bool inUse { get; private set; }

	#endregion

	#region INITIALIZATION

	/// <summary>
	/// pMaxScratchSize only sets initial capacities. The lists and dictionaries still grow when
	/// more layers or tracks are seen. The dictionaries start at twice this size.
	/// </summary>
	public QueueConstructor(int pMaxScratchSize)
	{
		metaListScratch = new List<TrackLayerMeta>(pMaxScratchSize);
		metaListRejectionScratch = new List<LayerRejection>(pMaxScratchSize);

		trackLayerCacheAvailability = new List<TrackLayerCache>(pMaxScratchSize);

		combinedTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);
		laneitemTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);
		basemeshTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);

		tracksAddedScratch = new Dictionary<string, int>(pMaxScratchSize * 2);
	}

	#endregion

	#region PRIVATE METHODS

	/// <summary>
	/// Fills pScratch with the layers in pMetaList that pass every filter. It records in
	/// pMetaListRejections why each other layer failed. Checks run in three stages (layer
	/// categories and paths, then themes, then the track caches), and a layer stops at the first
	/// stage that sets any flag. Null or zero filter arguments turn their checks off.
	/// </summary>
	private static void PopulateMetaList(
		ref List<TrackLayerMeta> pScratch,
		ref List<LayerRejection> pMetaListRejections,
		IList<TrackLayerMeta> pMetaList,
		ResourceMan.Context pThemeContext,
		LayerCategory pLayerCatsRequire,
		LayerCategory pLayerCatsExclude,
		TrackCategory pTrackCatsRequire,
		TrackCategory pTrackCatsExclude,
		LayerType pLayersRequired = 0,
		IDictionary<string, LayerType> pTrackAvailability = null,
		string pRestrictToTrackPath = null,
		string pLayerPathContains = null
	)
	{
		pScratch.Clear();
		pMetaListRejections.Clear();

		for (int i = 0; i < pMetaList.Count; i++)
		{
			// One entry is added per input layer before any check, so rejections[i] always lines
			// up with pMetaList[i], whether the layer is accepted or not.
			pMetaListRejections.Add(0);

			TrackLayerMeta mMeta = pMetaList[i];

			//Check if has the required category flags
			if (pLayerCatsRequire != LayerCategory.None &&
			    (pLayerCatsRequire & mMeta.layerPrefab.categoryFlags) != pLayerCatsRequire)
			{
				// Every required bit must be present. For example, require A|B on a layer with
				// only A gives (A|B)&A = A, which is not A|B, so the layer is rejected.
				pMetaListRejections[i] |= LayerRejection.LayerCategoryRequirementsNotMet;
			}

			//Check if has an excluded category flag
			if (pLayerCatsExclude != LayerCategory.None &&
			    (pLayerCatsExclude & mMeta.layerPrefab.categoryFlags) != 0)
			{
				// Exclusion rejects on any overlap, unlike the all-bits rule for requirements.
				pMetaListRejections[i] |= LayerRejection.LayerCategoryExcluded;
			}

			// Plain substring match on the layer path; a null filter skips it.
			if (pLayerPathContains != null && !mMeta.layerPath.Contains(pLayerPathContains))
			{
				pMetaListRejections[i] |= LayerRejection.LayerPathDidNotMatchSpec;
			}

			// IsNullOrEmpty means an empty track path disables this restriction the same way null
			// does.
			if (!String.IsNullOrEmpty(pRestrictToTrackPath) &&
			    !mMeta.HasCacheForTrack(pRestrictToTrackPath))
			{
				pMetaListRejections[i] |= LayerRejection.NoCacheForSpecifiedTrackPath;
			}

			// skip to next track if any flags set failing track checks
			if (pMetaListRejections[i] != 0) continue;


			// Theme checks run only when the first stage left no flags.
			if (mMeta.layerPrefab.HasExcludedTheme(pThemeContext))
			{
				pMetaListRejections[i] |= LayerRejection.ThemeExcluded;
			}

			if (!mMeta.layerPrefab.HasRequiredTheme(pThemeContext))
			{
				pMetaListRejections[i] |= LayerRejection.NoRequiredTheme;
			}

			// skip to next track if any flags set failing theme checks
			if (pMetaListRejections[i] != 0) continue;


			//iterate over all layer caches
			//to see if they are valid for these reqs
			bool trackCatFound = false;
			// The three flags are gathered over every cache of the layer, so one matching track
			// cache is enough to pass each check below.
			bool trackExcludeFound = false;
			bool availableFound = false;

			foreach (KeyValuePair<string, TrackLayerCache> mCache in mMeta.trackLayerCaches)
			{
				TrackCategory trackCats = mCache.Value.trackPrefab.categories;
				var trackingPath = mCache.Value.trackPrefabPath;

				// check track categories
				if ((pTrackCatsRequire & trackCats) != 0)
				{
					trackCatFound = true;
				}

				// Set when some cache's track has none of the excluded bits. The layer is then
				// rejected only if every one of its tracks overlaps the exclusion.
				if (pTrackCatsExclude != TrackCategory.None && (pTrackCatsExclude & trackCats) == 0)
				{
					trackExcludeFound = true;
				}

				LayerType availability;
				// A cache counts as available only if its track path is in the map and carries at
				// least one of the required layer-type bits.
				if (pTrackAvailability != null &&
				    pTrackAvailability.TryGetValue(trackingPath, out availability) &&
				    (pLayersRequired & availability) != 0)
				{
					availableFound = true;
				}
			}

			if (pTrackCatsRequire != TrackCategory.None && !trackCatFound)
			{
				pMetaListRejections[i] |= LayerRejection.TrackCategoryRequirementsNotMet;
			}

			if (pTrackCatsExclude != TrackCategory.None && !trackExcludeFound)
			{
				pMetaListRejections[i] |= LayerRejection.TrackCategoriesExcluded;
			}

			// When the caller gives no availability map or no required layer types, this check is
			// skipped. The base-mesh, decoration and boost queries pass no map.
			if (pTrackAvailability != null && pLayersRequired != 0 &&
			    !availableFound)
			{
				pMetaListRejections[i] |= LayerRejection.TracksNotInAvailableList;
			}

			if (pMetaListRejections[i] != 0) continue;

			pScratch.Add(mMeta);
		}
	}

	/// <summary>
	/// For every layer in pLayerMeta that meets the layer filters, records each track path whose
	/// track meets the track filters. The path is added to pTrackDict with pFlagToSet OR-ed into
	/// any bits already stored, so the same dictionary can collect several layer kinds without
	/// losing earlier bits.
	/// </summary>
	private void ConstructTrackAvailabilityList(
		ref Dictionary<string, LayerType> pTrackDict,
		IList<TrackLayerMeta> pLayerMeta,
		LayerType pFlagToSet,
		LayerCategory pLayerCatsRequire,
		LayerCategory pLayerCatsExclude,
		TrackCategory pTrackCatsRequire,
		TrackCategory pTrackCatsExclude,
		string pLayerPathContains = null)
	{
		for (int i = 0; i < pLayerMeta.Count; i++)
		{
			TrackLayerMeta mMeta = pLayerMeta[i];

			// Layer category checks are delegated to the prefab here, while PopulateMetaList tests
			// the flags itself.
			if (!mMeta.layerPrefab.MeetsLayerRequirements(pLayerCatsRequire, pLayerCatsExclude)) continue;

			if (pLayerPathContains != null && !mMeta.layerPath.Contains(pLayerPathContains)) continue;

			//iterate over all layer caches to see if they are valid for these reqs
			foreach (KeyValuePair<string, TrackLayerCache> mCache in mMeta.trackLayerCaches)
			{
				// check track categories
				if (!mCache.Value.trackPrefab.MeetsTrackRequirements(pTrackCatsRequire, pTrackCatsExclude)) continue;

				//record valid tracks in hashmap with flag to show layertype availability
				string trackPath = mCache.Value.trackPrefabPath;

				LayerType availability = 0;

				// A new path gets pFlagToSet. An existing one keeps its old bits, e.g. LaneItems |
				// BaseMeshes after both kinds are recorded into one map.
				if (!pTrackDict.TryGetValue(trackPath, out availability))
				{
					pTrackDict.Add(trackPath, pFlagToSet);
				}
				else
				{
					pTrackDict[trackPath] = availability | pFlagToSet;
				}
			}
		}
	}

	#endregion

	#region PUBLIC METHODS

	/// <summary>
	/// Copies every criteria field from pCriteriaData into the full overload's named parameters.
	/// The queue targets default to -1, which means no target.
	/// </summary>
	public float EnqueueTracks(
		ref TrackQueue pQueue,
		ref int pTracksAdded,
		Random pRandom,
		TrackBuilder pBuilder,
		ResourceMan.Context pThemeContext,
		EndlessTrackCriteriaData pCriteriaData,
		float pQueueTargetLength = -1,
		int pQueueTargetCount = -1
	)
	{
		return EnqueueTracks(
			                pQueue: ref pQueue,
			                pTracksAdded: ref pTracksAdded,
			                pRandom: pRandom,
			                pBuilder: pBuilder,
			                pThemeContext: pThemeContext,
			                pQueueTargetLength: pQueueTargetLength,
			                pQueueTargetCount: pQueueTargetCount,
			                pTrackCatsRequire: pCriteriaData.trackCatsRequire,
			                pTrackCatsExclude: pCriteriaData.trackCatsExclude,
			                pLayersRequired: pCriteriaData.layersRequired,
			                pLaneItemsRequire: pCriteriaData.laneItemsRequire,
			                pLaneItemsExclude: pCriteriaData.laneItemsExclude,
			                pBaseMeshesRequire: pCriteriaData.baseMeshesRequire,
			                pBaseMeshesExclude: pCriteriaData.baseMeshesExclude,
			                pDecorationsRequire: pCriteriaData.decorationsRequire,
			                pDecorationsExclude: pCriteriaData.decorationsExclude,
			                pBoostLayerRequire: pCriteriaData.boostLayerRequire,
			                pBoostLayerExclude: pCriteriaData.boostLayerExclude,
			                pLaneItemPathContains: pCriteriaData.laneItemPathContains,
			                pBaseMeshPathContains: pCriteriaData.baseMeshPathContains,
			                pErrorReporting: pCriteriaData.errorReporting
		                );
	}

	/// <summary>
	/// Appends items to pQueue until queueLength reaches pQueueTargetLength or the item count
	/// reaches pQueueTargetCount; -1 disables a target. With both disabled, only the 1000-loop
	/// breakout ends filling. It adds the number of new items to pTracksAdded and returns the
	/// summed approximate length of the items added by this call only. It returns 0 on early
	/// failures.
	/// </summary>
	public float EnqueueTracks(
		ref TrackQueue pQueue,
		ref int pTracksAdded,
		Random pRandom,
		TrackBuilder pBuilder,
		ResourceMan.Context pThemeContext,
		float pQueueTargetLength = -1,
		int pQueueTargetCount = -1,
		TrackCategory pTrackCatsRequire = TrackCategory.None,
		TrackCategory pTrackCatsExclude = TrackCategory.None,
		LayerType pLayersRequired = 0,
		LayerCategory pLaneItemsRequire = LayerCategory.None,
		LayerCategory pLaneItemsExclude = LayerCategory.None,
		LayerCategory pBaseMeshesRequire = LayerCategory.None,
		LayerCategory pBaseMeshesExclude = LayerCategory.None,
		LayerCategory pDecorationsRequire = LayerCategory.None,
		LayerCategory pDecorationsExclude = LayerCategory.None,
		LayerCategory pBoostLayerRequire = LayerCategory.None,
		LayerCategory pBoostLayerExclude = LayerCategory.None,
		string pLaneItemPathContains = null,
		string pBaseMeshPathContains = null,
		ErrorReport pErrorReporting = ErrorReport.Any
	)
	{
		inUse = true;

		// The base-mesh and decoration layers come from the theme's matrix, while lane items and
		// boost layers come from builder-wide matrices. Without a theme matrix, nothing can be
		// built.
		if (!pBuilder.themedLayerMatrices.TryGetValue(pThemeContext, out var themedMatrix))
		{
			Debug.LogError(string.Format("TrackBuilder needs theme context:{0} building as builder.themedLayerMatrices does not have anything built/loaded"
			                            , pThemeContext
			                            ));
			inUse = false;
			return 0;
		}

		// Only the two per-kind maps are cleared here; combinedTrackAvailability is cleared after
		// both are rebuilt.
		laneitemTrackAvailability.Clear();
		basemeshTrackAvailability.Clear();

		ConstructTrackAvailabilityList(
			pTrackDict: ref laneitemTrackAvailability,
			pLayerMeta: pBuilder.laneItemMatrix.layerMetas,
			pFlagToSet: LayerType.LaneItems,
			pLayerCatsRequire: pLaneItemsRequire,
			pLayerCatsExclude: pLaneItemsExclude,
			pTrackCatsRequire: pTrackCatsRequire,
			pTrackCatsExclude: pTrackCatsExclude,
			pLayerPathContains: pLaneItemPathContains
		);

		ConstructTrackAvailabilityList(
			pTrackDict: ref basemeshTrackAvailability,
			pLayerMeta: themedMatrix.baseMesh.layerMetas,
			pFlagToSet: LayerType.BaseMeshes,
			pLayerCatsRequire: pBaseMeshesRequire,
			pLayerCatsExclude: pBaseMeshesExclude,
			pTrackCatsRequire: pTrackCatsRequire,
			pTrackCatsExclude: pTrackCatsExclude,
			pLayerPathContains: pBaseMeshPathContains
		);

		// Merge rule: a path from one map is kept only if it is also in the other map whenever
		// that other kind is required. Example: lane {A,B}, base {B,C}. Requiring LaneItems gives
		// A:LaneItems and B:LaneItems|BaseMeshes, and C is dropped. Requiring nothing also keeps
		// C:BaseMeshes. Requiring both keeps only B.
		combinedTrackAvailability.Clear();
		foreach (KeyValuePair<string, LayerType> kvp in laneitemTrackAvailability)
		{
			if ((pLayersRequired & LayerType.BaseMeshes) != 0 &&
			    !basemeshTrackAvailability.ContainsKey(kvp.Key)) continue;

			if (combinedTrackAvailability.ContainsKey(kvp.Key))
			{
				combinedTrackAvailability[kvp.Key] = combinedTrackAvailability[kvp.Key] | LayerType.LaneItems;
			}
			else
			{
				combinedTrackAvailability.Add(kvp.Key, LayerType.LaneItems);
			}
		}

		foreach (KeyValuePair<string, LayerType> kvp in basemeshTrackAvailability)
		{
			if ((pLayersRequired & LayerType.LaneItems) != 0 &&
			    !laneitemTrackAvailability.ContainsKey(kvp.Key)) continue;

			if (combinedTrackAvailability.ContainsKey(kvp.Key))
			{
				combinedTrackAvailability[kvp.Key] = combinedTrackAvailability[kvp.Key] | LayerType.BaseMeshes;
			}
			else
			{
				combinedTrackAvailability.Add(kvp.Key, LayerType.BaseMeshes);
			}
		}

		//early outs
		if (combinedTrackAvailability.Count == 0)
		{
			// Returning here leaves the queue unchanged and does not touch pTracksAdded.
			if ((pErrorReporting & ErrorReport.NoTracksAvailable) != 0)
			{
				string trackCatsReport = "\n pThemeContext: " + pThemeContext +
				                         "\n pTrackCatsRequire: " + pTrackCatsRequire +
				                         "\n pTrackCatsExclude: " + pTrackCatsExclude +

				                         "\n\n pLayersRequired: " + pLayersRequired +

				                         "\n\n pLaneItemsRequire: " + pLaneItemsRequire +
				                         "\n pLaneItemsExclude: " + pLaneItemsExclude +
				                         "\n pBaseMeshesRequire: " + pBaseMeshesRequire +
				                         "\n pBaseMeshesExclude: " + pBaseMeshesExclude +
				                         "\n pDecorationsRequire: " + pDecorationsRequire +
				                         "\n pDecorationsExclude: " + pDecorationsExclude +

				                         "\n\n pLaneItemPathContains: " + pLaneItemPathContains +
				                         "\n pBaseMeshPathContains: " + pBaseMeshPathContains;

				Debug.LogError(string.Format(
					               "No track and layer combinations available for TrackQueue specifications. Check earlier output from TrackBuilder about layers that are skipped. Then check check desired track is in the TrackSet, and check the layers are available and enabled for tracks in the layermatrix objects used by the TrackBuilder. Check ThemeContext has basemesh layers built for compatible tracks. Requirements were:\n" +
					               "{0}",
					               trackCatsReport));
			}

			inUse = false;
			return 0f;
		}


		// Counts items pushed in this call. The layer-assignment loop later uses it to find those
		// items at the end of the queue.
		int trackLayersBuiltCount = 0;
		float queueLength = 0;

		// Lane-item layers drive the picks only when they are required. Otherwise tracks are
		// picked straight from the combined map and get no lane-item path.
		if ((pLayersRequired & LayerType.LaneItems) != 0)
		{
			// Passing combinedTrackAvailability keeps only lane-item layers with at least one
			// track that survived the merge.
			PopulateMetaList(
				pScratch: ref metaListScratch,
				pMetaListRejections: ref metaListRejectionScratch,
				pMetaList: pBuilder.laneItemMatrix.layerMetas,
				pThemeContext: pThemeContext,
				pLayerCatsRequire: pLaneItemsRequire,
				pLayerCatsExclude: pLaneItemsExclude,
				pTrackCatsRequire: pTrackCatsRequire,
				pTrackCatsExclude: pTrackCatsExclude,
				pLayersRequired: pLayersRequired,
				pTrackAvailability: combinedTrackAvailability,
				pLayerPathContains: pLaneItemPathContains
			);

			//early out
			if (metaListScratch.Count == 0)
			{
				// metaListRejectionScratch still holds this query's results, so CompileRejections
				// can list why each lane-item layer was dropped.
				if ((pErrorReporting & ErrorReport.NoLaneItemsAvailable) != 0)
				{
					StringBuilder resultsBuilder = new StringBuilder(1024);
					resultsBuilder.Append("\n pThemeContext: " + pThemeContext);
					resultsBuilder.Append("\n pQueueTargetLength: " + pQueueTargetLength);
					resultsBuilder.Append("\n pQueueTargetCount: " + pQueueTargetCount);
					resultsBuilder.Append("\n");

					resultsBuilder.Append("\n pTrackCatsRequire: " + pTrackCatsRequire);
					resultsBuilder.Append("\n pTrackCatsExclude: " + pTrackCatsExclude);
					resultsBuilder.Append("\n");

					resultsBuilder.Append("\n pLayersRequired: " + pLayersRequired);
					resultsBuilder.Append("\n");

					resultsBuilder.Append("\n pLaneItemsRequire: " + pLaneItemsRequire);
					resultsBuilder.Append("\n pLaneItemsExclude: " + pLaneItemsExclude);
					resultsBuilder.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire);
					resultsBuilder.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude);
					resultsBuilder.Append("\n pDecorationsRequire: " + pDecorationsRequire);
					resultsBuilder.Append("\n pDecorationsExclude: " + pDecorationsExclude);
					resultsBuilder.Append("\n pBoostLayerRequire: " + pBoostLayerRequire);
					resultsBuilder.Append("\n pBoostLayerExclude: " + pBoostLayerExclude);
					resultsBuilder.Append("\n");

					resultsBuilder.Append("\n pLaneItemPathContains: " + pLaneItemPathContains);
					resultsBuilder.Append("\n pBaseMeshPathContains: " + pBaseMeshPathContains);
					resultsBuilder.Append("\n");
					resultsBuilder.Append("\n");

					CompileRejections(ref resultsBuilder, pBuilder.laneItemMatrix.layerMetas, metaListRejectionScratch);

					Debug.LogError(string.Format("No LaneItem layer & Track combo matched requirements. Check it has been added to the layer matrices, also check the track categories, track set, and Layer categories. Requirements & Rejection reasons:\n" +
					                             "{0}", resultsBuilder));
				}

				inUse = false;
				return 0f;
			}

			// Shuffles once; after that the layers are used in a fixed round-robin order, so
			// repeats follow the same shuffled order.
			Random_Shuffle.Shuffle(pRandom, metaListScratch);

			int trackLayerBuildCount = 0;
			int loopsCount = 0; //infinite loop breakout

			// Starts at -1 so the pre-increment below gives index 0 on the first pass.
			int layerListIndex = -1;

			//enqueue until enough meters or minimum number of tracks has been built
			while (true)
			{
				// Both targets are checked before each push, so a single long track can make
				// queueLength go past the length target.
				if (pQueueTargetLength != -1 && queueLength >= pQueueTargetLength) break;
				if (pQueueTargetCount != -1 && trackLayersBuiltCount >= pQueueTargetCount) break;

				//infinite loop breakout
				if (loopsCount++ > 1000)
				{
					// loopsCount++ > 1000 compares before incrementing, so at most 1001 items are
					// pushed before this break.
					Debug.LogError("[TrackBuilder] Breakout:" + loopsCount);
					break;
				}

				// loop layer list
				if (++layerListIndex >= metaListScratch.Count)
				{
					// Wrapping means a layer is reused. For example, 3 layers with a target count
					// of 7 use indices 0,1,2,0,1,2,0 and wrap twice, logging twice if
					// LaneItemsRepeated is set.
					layerListIndex = 0;
					//report if looped around list more than once
					if ((pErrorReporting & ErrorReport.LaneItemsRepeated) != 0)
					{
						StringBuilder resultsBuilder = new StringBuilder(1024);
						resultsBuilder.Append("\n pThemeContext: " + pThemeContext);
						resultsBuilder.Append("\n pQueueTargetLength: " + pQueueTargetLength);
						resultsBuilder.Append("\n pQueueTargetCount: " + pQueueTargetCount);
						resultsBuilder.Append("\n");

						resultsBuilder.Append("\n pTrackCatsRequire: " + pTrackCatsRequire);
						resultsBuilder.Append("\n pTrackCatsExclude: " + pTrackCatsExclude);
						resultsBuilder.Append("\n");

						resultsBuilder.Append("\n pLayersRequired: " + pLayersRequired);
						resultsBuilder.Append("\n");

						resultsBuilder.Append("\n pLaneItemsRequire: " + pLaneItemsRequire);
						resultsBuilder.Append("\n pLaneItemsExclude: " + pLaneItemsExclude);
						resultsBuilder.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire);
						resultsBuilder.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude);
						resultsBuilder.Append("\n pDecorationsRequire: " + pDecorationsRequire);
						resultsBuilder.Append("\n pDecorationsExclude: " + pDecorationsExclude);
						resultsBuilder.Append("\n");

						resultsBuilder.Append("\n pLaneItemPathContains: " + pLaneItemPathContains);
						resultsBuilder.Append("\n pBaseMeshPathContains: " + pBaseMeshPathContains);
						resultsBuilder.Append("\n");
						resultsBuilder.Append("\n");

						CompileRejections(ref resultsBuilder, pBuilder.laneItemMatrix.layerMetas,
						                  metaListRejectionScratch);

						Debug.LogError(string.Format(
							               "Track QueueConstructor had to repeat laneItem layers to fill length:{0} meters or track count:{1}. Found {2} valid lane item layers & valid tracks using spec:\n" +
							               "{3}",
							               pQueueTargetLength, pQueueTargetCount, metaListScratch.Count,
							               resultsBuilder));
					}
				}

				// Only caches whose key is in the combined map are candidates, so the chosen track
				// also satisfies the merged base-mesh requirement.
				TrackLayerMeta mMeta = metaListScratch[layerListIndex];

				TrackLayerCache mLayerCache = null;
				trackLayerCacheAvailability.Clear();

				// Additional Layers are required, determine the track caches available that
				// have the required layer
				foreach (KeyValuePair<string, TrackLayerCache> mCache in mMeta.trackLayerCaches)
				{
					if (!combinedTrackAvailability.ContainsKey(mCache.Key)) continue;

					//required, compare with combinedAvailability
					trackLayerCacheAvailability.Add(mCache.Value);
				}

				//finally do the choosing
				if (trackLayerCacheAvailability.Count > 0)
				{
					// The random pick among candidate caches sets which track this lane-item layer
					// is paired with.
					int randIndex = Random_NextExt.NextInt(pRandom, 0, trackLayerCacheAvailability.Count);
					mLayerCache = trackLayerCacheAvailability[randIndex];

					TrackQueueItem item = pQueue.PushBack();
					trackLayerBuildCount++;

					TrackLayerMeta mTrackMeta = metaListScratch[layerListIndex];
					item.laneitem = mTrackMeta.layerPath;

					item.trackPrefabPath = mLayerCache.trackPrefabPath;
					item.themeContext = pThemeContext;

					item.approxLength = mLayerCache.trackLength;
				}
				else
				{
					// Throwing here leaves inUse true and keeps any items already pushed in this
					// call.
					throw new Exception(
						"Expected a TrackLayer to have a valid track at this point in QueueConstruction query");
				}

				if (mLayerCache != null)
				{
					queueLength += mLayerCache.trackLength;
				}

				trackLayersBuiltCount++;
			}
		}
		else
		{
			// In this branch loopsCount counts pushed items, so the count target and the breakout
			// share it; the breakout triggers once 1001 items exist.
			int loopsCount = 0; //check in case it gets stuck

			//enqueue until enough meters or minimum number of tracks has been built
			while (true)
			{
				if (pQueueTargetLength != -1 && queueLength >= pQueueTargetLength) break;
				if (pQueueTargetCount != -1 && loopsCount >= pQueueTargetCount) break;

				//infinite loop breakout
				if (loopsCount > 1000)
				{
					Debug.LogError("[TrackBuilder] Breakout:" + loopsCount);
					break;
				}

				// Walks the enumerator to the k-th entry: k = 0 stops after one MoveNext, on the
				// first entry, and k = 2 stops after three, on the third. Which path a given k
				// selects follows the dictionary's enumeration order.
				int cacheIndex = pRandom.Next(0, combinedTrackAvailability.Count);
				var cacheEnumer = combinedTrackAvailability.GetEnumerator();
				for (; cacheEnumer.MoveNext() && cacheIndex > 0; cacheIndex--)
				{
				}

				string trackCachePath = cacheEnumer.Current.Key;

				// The length here comes from the builder's pool for the path, not from a layer
				// cache as in the lane-item branch.
				pBuilder.TryGetPool(trackCachePath, out var pool);
				queueLength += pool.approxTrackLength;

				loopsCount++;

				TrackQueueItem item = pQueue.PushBack();
				trackLayersBuiltCount++;
				item.themeContext = pThemeContext;
				item.trackPrefabPath = trackCachePath;
				item.approxLength = pool.approxTrackLength;
			}
		}

		//Create the basemesh and decoration layers for these tracks
		tracksAddedScratch.Clear();
		// New items are the last trackLayersBuiltCount entries. For example, a queue of 5 plus 3
		// new items has count 8 and new indices 5, 6 and 7.
		for (int i = 0; i < trackLayersBuiltCount; i++)
		{
			var absI = pQueue.count - trackLayersBuiltCount + i;

			string mPath = pQueue[absI].trackPrefabPath;

			// Each distinct track path is handled once, and all of its new items are filled in the
			// inner loops.
			if (tracksAddedScratch.ContainsKey(mPath)) continue;

			// Restricting to mPath with no availability map keeps base-mesh layers that have a
			// cache for this track and pass the category and theme filters.
			PopulateMetaList(
				pScratch: ref metaListScratch,
				pMetaListRejections: ref metaListRejectionScratch,
				pMetaList: themedMatrix.baseMesh.layerMetas,
				pThemeContext: pThemeContext,
				pLayerCatsRequire: pBaseMeshesRequire,
				pLayerCatsExclude: pBaseMeshesExclude,
				pTrackCatsRequire: pTrackCatsRequire,
				pTrackCatsExclude: pTrackCatsExclude,
				pLayersRequired: pLayersRequired,
				pRestrictToTrackPath: mPath,
				pLayerPathContains: pBaseMeshPathContains
			);

			// Shuffled, then handed out round-robin. For example, 2 layers and 3 items on this
			// track give the first, second, then first layer again.
			Random_Shuffle.Shuffle(pRandom, metaListScratch);

			int basemeshePathIndex = 0;

			if (metaListScratch.Count > 0)
			{
				for (int p = 0; p < trackLayersBuiltCount; p++)
				{
					var pAbsI = pQueue.count - trackLayersBuiltCount + p;

					TrackQueueItem mItem = pQueue[pAbsI];
					if (mItem.trackPrefabPath != mPath) continue;

					TrackLayerMeta selectedBasemeshMeta = metaListScratch[basemeshePathIndex];

					mItem.baseMesh = selectedBasemeshMeta.layerPath;

					if (++basemeshePathIndex >= metaListScratch.Count) basemeshePathIndex = 0;
				}
			}
			//Only report problem if required by spec
			else if ((pLayersRequired & LayerType.BaseMeshes) == LayerType.BaseMeshes)
			{
				// Reached only when base meshes are required and none fit this track. The items
				// pushed earlier stay in the queue, and pTracksAdded is not updated.
				StringBuilder resultsBuilder = new StringBuilder(1024);
				resultsBuilder.Append("\n pThemeContext: " + pThemeContext);
				resultsBuilder.Append("\n pQueueTargetLength: " + pQueueTargetLength);
				resultsBuilder.Append("\n pQueueTargetCount: " + pQueueTargetCount);
				resultsBuilder.Append("\n");

				resultsBuilder.Append("\n pTrackCatsRequire: " + pTrackCatsRequire);
				resultsBuilder.Append("\n pTrackCatsExclude: " + pTrackCatsExclude);
				resultsBuilder.Append("\n");

				resultsBuilder.Append("\n pLayersRequired: " + pLayersRequired);
				resultsBuilder.Append("\n");

				resultsBuilder.Append("\n pLaneItemsRequire: " + pLaneItemsRequire);
				resultsBuilder.Append("\n pLaneItemsExclude: " + pLaneItemsExclude);
				resultsBuilder.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire);
				resultsBuilder.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude);
				resultsBuilder.Append("\n pDecorationsRequire: " + pDecorationsRequire);
				resultsBuilder.Append("\n pDecorationsExclude: " + pDecorationsExclude);
				resultsBuilder.Append("\n pBoostLayerRequire: " + pBoostLayerRequire);
				resultsBuilder.Append("\n pBoostLayerExclude: " + pBoostLayerExclude);
				resultsBuilder.Append("\n");

				resultsBuilder.Append("\n pLaneItemNameContains: " + pLaneItemPathContains);
				resultsBuilder.Append("\n pRestrictToTrackPath: " + mPath);
				resultsBuilder.Append("\n");
				resultsBuilder.Append("\n");

				CompileRejections(ref resultsBuilder, themedMatrix.baseMesh.layerMetas,
				                  metaListRejectionScratch);

				Debug.LogError(string.Format("No " + LayerType.BaseMeshes +
				                             " layer & Track combination fits requirements. Check track categories, track set, Layer categories, and layer matrix.:\n" +
				                             "{0}", resultsBuilder));
				// Items of other track paths that were already processed keep their assigned
				// layers.
				inUse = false;
				return 0;
			}


			// Decorations take no layer-path filter. If none match, the items simply keep no
			// decoration and no error is logged.
			PopulateMetaList(
				pScratch: ref metaListScratch,
				pMetaListRejections: ref metaListRejectionScratch,
				pMetaList: themedMatrix.decorations.layerMetas,
				pThemeContext: pThemeContext,
				pLayerCatsRequire: pDecorationsRequire,
				pLayerCatsExclude: pDecorationsExclude,
				pTrackCatsRequire: pTrackCatsRequire,
				pTrackCatsExclude: pTrackCatsExclude,
				pLayersRequired: pLayersRequired,
				pRestrictToTrackPath: mPath
			);

			Random_Shuffle.Shuffle(pRandom, metaListScratch);

			basemeshePathIndex = 0;

			if (metaListScratch.Count > 0)
			{
				for (int p = 0; p < trackLayersBuiltCount; p++)
				{
					var pAbsI = pQueue.count - trackLayersBuiltCount + p;

					TrackQueueItem mItem = pQueue[pAbsI];

					if (mItem.trackPrefabPath != mPath) continue;

					TrackLayerMeta selectedBasemeshMeta = metaListScratch[basemeshePathIndex];

					mItem.decoration = selectedBasemeshMeta.layerPath;

					if (++basemeshePathIndex >= metaListScratch.Count) basemeshePathIndex = 0;
				}
			}

			// Boost layers come from the builder-wide matrix, like lane items. As with
			// decorations, an empty result is silent.
			PopulateMetaList(
				pScratch: ref metaListScratch,
				pMetaListRejections: ref metaListRejectionScratch,
				pMetaList: pBuilder.boostLayerMatrix.layerMetas,
				pThemeContext: pThemeContext,
				pLayerCatsRequire: pBoostLayerRequire,
				pLayerCatsExclude: pBoostLayerExclude,
				pTrackCatsRequire: pTrackCatsRequire,
				pTrackCatsExclude: pTrackCatsExclude,
				pLayersRequired: pLayersRequired,
				pRestrictToTrackPath: mPath
			);

			Random_Shuffle.Shuffle(pRandom, metaListScratch);

			basemeshePathIndex = 0;

			if (metaListScratch.Count > 0)
			{
				for (int p = 0; p < trackLayersBuiltCount; p++)
				{
					var pAbsI = pQueue.count - trackLayersBuiltCount + p;

					TrackQueueItem mItem = pQueue[pAbsI];

					if (mItem.trackPrefabPath != mPath) continue;

					TrackLayerMeta selectedBasemeshMeta = metaListScratch[basemeshePathIndex];

					mItem.boostLayer = selectedBasemeshMeta.layerPath;

					if (++basemeshePathIndex >= metaListScratch.Count) basemeshePathIndex = 0;
				}
			}

			// Marked only after all three layer kinds are assigned, so the path is skipped for any
			// later item with the same track.
			tracksAddedScratch.Add(mPath, 0);
		}

		inUse = false;
		// Accumulates into the caller's running total rather than overwriting it.
		pTracksAdded += trackLayersBuiltCount;
		return queueLength;
	}

	/// <summary>
	/// Appends a report of every layer in pMeta, grouped into accepted and rejected sections with
	/// counts. pRejections must come from the PopulateMetaList call on this same list so the
	/// indices match.
	/// </summary>
	private static void CompileRejections(
		ref StringBuilder pResults,
		List<TrackLayerMeta> pMeta,
		List<LayerRejection> pRejections
	)
	{
		StringBuilder validBuilder = new StringBuilder(1024);
		StringBuilder rejectionBuilder = new StringBuilder(1024);

		int validCount = 0;
		int rejectCount = 0;

		for (int i = 0; i < pMeta.Count; i++)
		{
			StringBuilder targetBuilder;

			if (pRejections[i] == 0)
			{
				targetBuilder = validBuilder;
				validCount++;
			}
			else
			{
				targetBuilder = rejectionBuilder;
				rejectCount++;
			}

			targetBuilder.Append("\n  " + pMeta[i].layerPath);
			if (pRejections[i] != 0)
			{
				// Pads rejected rows so the flag names start near column 100. Paths of 100 or more
				// characters get no padding.
				int padding = 100 - (pMeta[i].layerPath.Length);
				for (; padding-- > 0;) { targetBuilder.Append(" "); }

				// Appending a [Flags] enum writes the names of all set flags, separated by commas.
				targetBuilder.Append(pRejections[i]);
			}
		}

		pResults.AppendFormat("\n\nValid {0}/{1} :", validCount, pMeta.Count);
		pResults.Append(validBuilder);

		pResults.AppendFormat("\n\nRejections{0}/{1} :", rejectCount, pMeta.Count);
		pResults.Append(rejectionBuilder);
	}

	#endregion
}
