/*
 * Keeps the build data for one track layer prefab: a cache of the active track object data for
 * each configuration, a cache or a rejection reason for each track path, and a shuffled rotation
 * of the configurations that are not ignored. Initialise must run first, because it creates the
 * dictionaries, the configuration caches and the order array that every other member reads.
 * AddTrack and AddRejectedTrack fill the track maps. TryGetTrackLayerCache, HasTracks and the two
 * count builders read those maps. DequeueConfigIdx(float) walks the shuffled order in a cycle and
 * returns the first configuration whose speed range contains the given speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Random = System.Random;
using URandom = UnityEngine.Random;


[Serializable]
public class TrackLayerMeta
{
	[ResourceMan.ResManAsset(null, ".prefab", null, null)]
	public string			layerPath;

	public TrackLayer		layerPrefab;

	public int				maxLayerRepetition;
	public DecorationLevel	decorationLevel;

	public Dictionary<string, TrackLayerCache>							trackLayerCaches;
	public Dictionary<string, TrackLayerMatrix.SkippedReason>			rejectedTrackReasons;

	/// <summary>
	/// Indexed by configuration index, and it holds entries for ignored configurations too.
	/// </summary>
	ConfigCache[]														configCaches;
	public Dictionary<string, int>										assetCounts;
	public Dictionary<Type, int>										objectCounts;

	/// <summary>
	/// Holds only the indexes of configurations that are not ignored. configOrderPos is the cursor
	/// into this array.
	/// </summary>
	int[]																configOrder;
	int																	configOrderPos;
	Random																random;
	
	// ================================================================================

	public TrackLayerMeta()
	{

	}

	public class ConfigCache
	{
		public int										configIdx						{ get; private set; }
		/// <summary>
		/// Single-bit mask for this configuration, e.g. configIdx 3 gives 8. It matches the 1
		/// &lt;&lt; idx mask that Initialise uses to filter the data.
		/// </summary>
		public int										configFlag						{ get { return 1 << configIdx; } }

		public ITrackObjectData[]						orderedTrackObjectData			{ get; private set; }
		public Dictionary<string, int []>				contiguousGroupIdxs				{ get; private set; }

		// ----------
		
		public ConfigCache()
		{

		}

		public void Set(TrackLayer pPrefab, int pConfigIdx, DecorationLevel pDecorationLevel, ITrackObjectData[] pOrderedTrackObjectData)
		{
			configIdx = pConfigIdx;
			int					flag		= 1 << configIdx;

			orderedTrackObjectData = pOrderedTrackObjectData;
			
			// Maps each non-empty contiguousGroup name to every index in the ordered data with
			// that name. For example, groups A, B, A give A→[0,2] and B→[1].
			contiguousGroupIdxs = new Dictionary<string, int[]>();
			
			for(int idx = 0; idx < orderedTrackObjectData.Length; ++idx)
			{
				ITrackObjectData			trackObject		= orderedTrackObjectData[idx];
				
				if(string.IsNullOrEmpty(trackObject.contiguousGroup))
					continue;
				
				// The ContainsKey check means each group's inner scan runs only once, at the
				// group's first occurrence.
				if(contiguousGroupIdxs.ContainsKey(trackObject.contiguousGroup))
					continue;
				
				List<int>						validIdxs		= new List<int>();
				
				for(int cgIdx = 0; cgIdx < orderedTrackObjectData.Length; ++cgIdx)
				{
					if(orderedTrackObjectData[cgIdx].contiguousGroup == trackObject.contiguousGroup)
					{
						validIdxs.Add(cgIdx);
					}
				}
				
				contiguousGroupIdxs.Add(trackObject.contiguousGroup, validIdxs.ToArray());
			}
		}

		public int[] GetDataIndexesForGroup(string pGroup)
		{
			int[]		idxs;

			if(contiguousGroupIdxs.TryGetValue(pGroup, out idxs))
				return idxs;

			// An unknown group yields null rather than an empty array, so callers must check for
			// it.
			return null;
		}
	}

	// ----------

	public void Initialise(string					pLayerPath,
							TrackLayer				pLayerPrefab,
							DecorationLevel			pDecorationLevel,
							System.Random			pRand)
	{
		decorationLevel		= pDecorationLevel;
		trackLayerCaches	= new Dictionary<string, TrackLayerCache>();
		rejectedTrackReasons= new Dictionary<string, TrackLayerMatrix.SkippedReason>();
		layerPath			= pLayerPath;
		layerPrefab			= pLayerPrefab;
		configCaches		= new ConfigCache[pLayerPrefab.configurationCount];

		ITrackObjectData[]	allTrackData	= pLayerPrefab.GetAllTrackData(true);

		for(int idx = 0; idx < pLayerPrefab.configurationCount; ++idx)
		{
			configCaches[idx]			= new ConfigCache();
			// Each configuration keeps the entries of allTrackData, in their original order, that
			// are active under its bit flag and the given decoration level.
			configCaches[idx].Set(layerPrefab,
								idx,
								pDecorationLevel,
								allTrackData.Where(d => TrackLayer.IsTrackDataActive(d, 1 << idx, pDecorationLevel)).ToArray());
		}

		random				= pRand;

		List<int>			validConfigs	= new List<int>();

		for(int ii = 0; ii < pLayerPrefab.configurationCount; ++ii)
		{
			// Ignored configurations still get a cache above but stay out of the rotation.
			if(pLayerPrefab.GetConfiguration(ii).ignore)
				continue;

			validConfigs.Add(ii);
		}

		configOrder			= validConfigs.ToArray();
		configOrderPos		= 0;

		ShuffleConfigOrder();
	}

	public ConfigCache GetConfigCache(int pLayerConfigIdx)
	{
		return configCaches[pLayerConfigIdx];
	}

	public void ShuffleConfigOrder()
	{
		// Zero or one entries need no shuffle, and this also avoids indexing an empty array.
		if(configOrder.Length <= 1)
			return;

		int		currentHead		= configOrder[configOrderPos];

		Random_Shuffle.Shuffle(random, configOrder);

		// When the shuffle leaves the previous head at the cursor, the cursor moves on by one.
		if(configOrder[configOrderPos] == currentHead)
		{
			DequeueConfigIdx();
		}
	}

	private int DequeueConfigIdx()
	{
		if(configOrder.Length == 0)
			return -1;

		int		configOrderResultPos	= configOrderPos;
		// The cursor wraps modulo the length, e.g. length 3 and position 2 give 0.
		configOrderPos					= (configOrderPos + 1) % configOrder.Length;

		return configOrder[configOrderResultPos];
	}

	
	public int DequeueConfigIdx(float pSpeed)
	{
		if(configOrder.Length == 0)
		{
			Debug.LogError(string.Format("[TrackBuilder] Expected layers to contain at least one configuration. Layer: {0}", layerPath), layerPrefab.gameObject);
			return -1;
		}

		// Tries each entry at most once. The cursor moves before each read, so the entry at the
		// starting cursor is checked last. For example, order [4,1,7] at position 0 checks 1, then
		// 7, then 4. The cursor stays on the entry that is returned.
		for(int ii = 0; ii < configOrder.Length; ++ii)
		{
			configOrderPos				= (configOrderPos + 1) % configOrder.Length;

			int			dqIdx			= configOrder[configOrderPos];

			if(layerPrefab.GetConfiguration(dqIdx).IsSpeedInRange(pSpeed))
			{
				return dqIdx;
			}
		}

		// Reached when no configuration matched, with the cursor back where it started.
		Debug.LogError(string.Format("[TrackBuilder] Expected layers to contain a configuration for all speeds. Speed:{0} Layer: {1}", pSpeed, layerPath), layerPrefab.gameObject);
		return -1;
	}
	
	public void ResetCounts()
	{
		// The count maps exist only after the Construct methods have run, so each may still be
		// null here.
		if(assetCounts != null)
			assetCounts.Clear();

		if(objectCounts != null)
			objectCounts.Clear();
	}

	public void AddTrack(string pTrackPath, TrackBase pTrackPrefab, TrackBase pTrackInstance)
	{
		TrackLayerCache		layerCache		= new TrackLayerCache(layerPath, layerPrefab, pTrackPath, pTrackPrefab, pTrackInstance);
		
		// Dictionary.Add throws if the same track path is added twice.
		trackLayerCaches.Add(pTrackPath, layerCache);
		// Tracks the largest iteration count of any cache added so far.
		maxLayerRepetition	= Mathf.Max(maxLayerRepetition, layerCache.iterations);
	}

	public void AddRejectedTrack(string pTrackPath, TrackLayerMatrix.SkippedReason pReasons)
	{
		if(rejectedTrackReasons.ContainsKey(pTrackPath))
		{
			// Repeated rejections of one path combine their reason flags with OR.
			rejectedTrackReasons[pTrackPath]	|= pReasons;
			return;
		}

		rejectedTrackReasons.Add(pTrackPath, pReasons);
	}

	public bool TryGetTrackLayerCache(string pTrackPath, out TrackLayerCache pLayerCache, out TrackLayerMatrix.SkippedReason pPossibleFailiureReason)
	{
		if(trackLayerCaches.TryGetValue(pTrackPath, out pLayerCache))
		{
			// Zero means there is no failure reason.
			pPossibleFailiureReason			= 0;
			return true;
		}

		if(!rejectedTrackReasons.TryGetValue(pTrackPath, out pPossibleFailiureReason))
		{
			// Unknown is used when the path was neither cached nor rejected.
			pPossibleFailiureReason			= TrackLayerMatrix.SkippedReason.Unknown;
		}

		return false;
	}

	public void ConstructAssetCounts(DecorationLevel pLevel, float pMaxViewableDistance)
	{
		assetCounts		= layerPrefab.ConstructAssetCounts(pLevel, trackLayerCaches, pMaxViewableDistance);
	}

	public void ConstructObjectCounts(DecorationLevel level, float pMaxObjectDistance)
	{
		objectCounts	= layerPrefab.ConstructObjectCounts(level, trackLayerCaches, pMaxObjectDistance);
	}

	public bool HasCacheForTrack(string pTrackPath)
	{
		return trackLayerCaches.ContainsKey(pTrackPath);
	}

	public bool HasTracks(TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude)
	{
		bool		trackCatsValid		= false;

		foreach(KeyValuePair<string, TrackLayerCache> entry in trackLayerCaches)
		{
			TrackCategory		trackCats		= entry.Value.trackPrefab.categories;

			// A None filter is disabled. Otherwise a track must share at least one required
			// category and no excluded one. The result is true if any track passes.
			if(pTrackCatsRequire != TrackCategory.None && (trackCats & pTrackCatsRequire) == 0)
				continue;

			if(pTrackCatsExclude != TrackCategory.None && (trackCats & pTrackCatsExclude) != 0)
				continue;

			trackCatsValid					= true;
		}

		return trackCatsValid;
	}
}
