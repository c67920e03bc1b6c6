/*
 * Generates an endless track: it keeps a queue of track pieces, tops it up with themed zones and
 * theme transitions, and turns queued pieces into live track nodes ahead of the runner. Build
 * creates the TrackBuilder child and the distance-to-speed curve, so it has to run before Update,
 * SetCurrentNode or any Enqueue method is used. Each frame Update finds the node under
 * MiderelController's collision front and calls UpdateLayersAhead when that node changes.
 * UpdateLayersAhead refills the queue zone by zone and splits a zone around a transition once it
 * would cross nextThemeTransitionDistance. Zone and transition indices advance through
 * DequeueZoneDimension and DequeueTransition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ResourceMan;
using Random = System.Random;

/// <summary>
/// Implements ITrackController for endless play, owning the builder, the queue, and the zone and
/// transition cursors shared by every Enqueue method.
/// </summary>
public class EndlessTrackController : MonoBehaviour, ITrackController
{
	/// <summary>
	/// Scratch size handed to the QueueConstructor when it is created.
	/// </summary>
	const int kMaxScratchSize = 512;
	/// <summary>
	/// Capacity of every TrackQueue made by InitialiseQueue; EnqueueTestTracks stops adding once
	/// this many items are queued.
	/// </summary>
	const int kMaxQueueSize = 128;

	/// <summary>
	/// Fraction of a zone's approximate length used as the cut-off in UpdateLayersAhead: a zone
	/// part shorter than this share before a transition is dropped entirely.
	/// </summary>
	public const float kZoneMinimumPercent = 0.1f;

	public enum TrackQueueState
	{
		AddAutomatically,
		Manual
	}
    /// <summary>
    /// Flag values; All is the bitwise union of Normal and Debug (1 | 2 = 3).
    /// </summary>
    public enum eThemeContextFlags { Normal=1, Debug=2,All=3 }

	public enum ThemeTransitionType
	{
		SameTheme,                       //Maintain current theme
		TransitionNextTheme,             //Transition to next theme in theme queue
		TransitionBoss                   //Transition to the one boss theme, if Miderel beats boss, resume Transition type TransitionNextTheme
	}

	/// <summary>
	/// Value the debug window's reset button writes back into GameController's vegasDayDistance.
	/// </summary>
	public float intialTransitionDistance = 2000f;
	public bool disableZoneTransitions = true;
	[Header("~~ Setup ~~")] public SpeedTimeCurve timeSpeedCurve;
	public TrackBuilderData builderData;
	public float objectRangeAhead      = 180;
	public float objectRangeBehind     = 30;
	public float assetRangeAhead       = 150;
	public float assetRangeBehind      = 20;
	public List<ZoneDimensions> zoneDimensions;
	public float transitionMinDistance;
	public TransitionDimensions[] transitionDimensions;
	public EndlessTransitionCriteria[] transitionOrder;
	public bool disableSpacers = false;

	[@SerializeField]
	int zoneDimIdx = -1; //Points to zoneDimension of current zone we're in
	[@SerializeField]
	int zoneDimIdxPrev = -1; //Points to zoneDimension of previous zone
	[@SerializeField]
	int _transitionDimIdx = -1; //Points to transitionDimensions
	[@SerializeField]
	int _transitionCriteriaIdx = -1; //Points to current _transitionCriteria being used
	[@SerializeField]
	int _transitionCount = -1; //Count of transitionCriteria played
    [@SerializeField]
    [Header("~~ Debug Internal ~~")]
	float nextThemeTransitionDistance;
	public int transitionDimIdx { get { return _transitionDimIdx; } }
	public int transitionCriteriaIdx { get { return _transitionCriteriaIdx; } }
	public int transitionCount { get { return _transitionCount; } private set { _transitionCount = value; } }
	public int trackQueueCount { get { return trackQueue.count; } }
    [@SerializeField]
    AnimationCurve distanceSpeedCurve;
    /// <summary>
    /// Shared by every enqueue path, so all queries fill the same trackQueue through one
    /// constructor.
    /// </summary>
    QueueConstructor queueConstructor = new QueueConstructor(kMaxScratchSize);
    [@SerializeField]
    [EnumFlags(typeof(TrackNode.LayerMgrFlags))]
	TrackNode.LayerMgrFlags layersEnabled = TrackNode.LayerMgrFlags.All;
    [@SerializeField]
    Context _queueThemeContext;
    [@SerializeField]
    ThemeData themeData;
    [@SerializeField]
    public float altThemeDistanceLast;
    [@SerializeField]
	TrackQueue trackQueue;
    [@SerializeField]
    public TrackBuilder builder;
    Random _rand;
    [@SerializeField]
    TrackQueueState trackQueueState = TrackQueueState.AddAutomatically;

    //'Testing' options
    public bool ignoreRepeatingZoneLayers = false;

    /// <summary>
    /// Reused by CreateTrackDataJSON, which clears it on every call.
    /// </summary>
    JSONBuilder jsonBuilder = new JSONBuilder(8196);

    public TrackQueueItem GetTrackQueueItem(int pIndex)
    {
        return trackQueue[pIndex];
    }

    public TrackNode currentNode
    {
        get { return builder.current; }
    }

	/// <summary>
	/// Created on first use when Awake has not run yet; Awake seeds it from the seconds field of
	/// the current time.
	/// </summary>
	Random rand
	{
		get { if(_rand == null) {_rand = new Random();} return _rand; }
	}

	/// <summary>
	/// Looks up the curve Build derives from timeSpeedCurve; returns the curve's value for
	/// pDistance.
	/// </summary>
	public float EvaluateSpeedAtDistance(float pDistance)
	{
		return distanceSpeedCurve.Evaluate(pDistance);
	}

	public LayerCategory GetDefaultLaneItemsRequire()
	{
		return LayerCategory.None;
	}

	/// <summary>
	/// OR'd into the exclude masks of every automatic zone query, so manual and tutorial lane items
	/// never appear in endless zones.
	/// </summary>
	public LayerCategory GetDefaultLaneItemsExclude()
	{
		return LayerCategory.ManuallyAdded |
			LayerCategory.Tutorial;
	}

	public TrackCategory GetEndlessTrackCatsExclude()
	{
		return TrackCategory.ManuallyAdded;
	}

    public ResourceMan.Context GetThemeByEnum(ThemeEnum pEnum)
	{
        return themeData.GetThemeContext(pEnum);
	}

	/// <summary>
	/// Creates the queue here, so trackQueue exists before Build or any enqueue call.
	/// </summary>
	void Awake()
	{
		_rand = new Random((int)DateTime.Now.Second);
		InitialiseQueue();
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
	}

#region Debug UI

	private class DebugWin
	{
		public Rect window;
		public bool expanded;
		public bool showQueue;
		public bool show;
	}

	/// <summary>
	/// Static, so the window's open state and toggles are shared by all controllers.
	/// </summary>
	static DebugWin debugProps = new DebugWin();
	
	void ToggleDebugWindow()
	{
		debugProps.show = !debugProps.show;
	}

	/// <summary>
	/// Draws the debug window body: distance and speed readouts, the next transition, the current
	/// node and its two ancestors, and an optional list of nodes and queue items ahead.
	/// </summary>
	void DrawWindow( int pWindowId )
	{
		GUILayout.Label("Zone: "+zoneDimIdx);
		GUILayout.Label("Distance: "+MiderelController.Instance.Distance.ToString("f1"));
		GUILayout.Label("DistanceUnscaled: "+MiderelController.Instance.DistanceUnscaled.ToString("f1"));
		GUILayout.Label("Base Speed: "+MiderelController.Instance.CurrentVelocity.ToString("f1"));
		GUILayout.Label("Modified Speed: "+MiderelController.Instance.DrivingVelocity.ToString("f1"));
		// Error is the node's planned speed minus the speed Update last set from the distance
		// curve.
		if(currentNode != null) GUILayout.Label(string.Format("Current Node Speed: {0} Error:{1}", currentNode.speed.ToString("f1"), (currentNode.speed - MiderelController.Instance.CurrentVelocity).ToString("f1")));
		GUILayout.Space(5);
		GUILayout.BeginVertical("Box");
		GUILayout.Label("DistanceInVegasDay: "+GameController.Instance.stats.vegasDayDistance.ToString("f1"));
		GUILayout.Label("NextTransition:"+PeekTransitionCriteria().name+" Distance:"+nextThemeTransitionDistance.ToString("f1"));
		if(GUILayout.Button("Reset Distance to VegasNight"))
		{
			GameController.Instance.stats.vegasDayDistance = intialTransitionDistance;
		}
		GUILayout.EndVertical();

		TrackNode node = null;
		TrackNode prev = null;

		GUILayout.BeginVertical("Box");
		if(currentNode)
		{
		    GUILayout.Label("Current Node:");
            GUILayout.Label("Theme: " + currentNode.themeContext);
            GUILayoutDrawNodeDifficultyInfo( currentNode, debugProps.expanded );
			node = currentNode.parentNode;
		}
		else
		{
			GUILayout.Label("(None)");
		}
		GUILayout.EndVertical();

		GUILayout.BeginVertical("Box");
		if(node)
		{
			GUILayout.Label("Previous Node:");
			GUILayoutDrawNodeDifficultyInfo( node, debugProps.expanded );
			prev = node.parentNode;
		}
		else
		{
			GUILayout.Label("None");
		}
		GUILayout.EndVertical();

		GUILayout.BeginVertical("Box");
		if(prev)
		{
			GUILayout.Label("PrevPrev Node:");
			GUILayoutDrawNodeDifficultyInfo( prev, debugProps.expanded );
		}
		else
		{
			GUILayout.Label("None");
		}
		GUILayout.EndVertical();

        if(debugProps.showQueue)
        {
            GUILayout.Label("Ahead:");
            // Numbering runs through live nodes first and then queued items; queue entries stop
            // once the running index passes 5, so nothing from the queue shows if six or more
            // nodes are already live.
            int idx = 0;
            // Follows only the first child at each step until a node has none.
            TrackNode ahead = currentNode.childNodes[0];
            while(ahead != null)
            {
                TrackNodeLayerMgr laneItems = ahead.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
                string laneitemName = string.Empty;
                if(laneItems.layerMeta != null)
                {
                    laneitemName = ResourceMan.ResMan.PrettyAssetName(laneItems.layerMeta.layerPath);
                }
                GUILayout.Label( string.Format("{0} {1}", idx++, laneitemName) );
                ahead = ahead.childNodes[0];
            }
            for (int i = 0; i < trackQueue.count; i++)
            {
                if(idx > 5)
                    break;
                GUILayout.Label( string.Format("{0} {1}", idx++, ResourceMan.ResMan.PrettyAssetName(trackQueue[i].laneitem)) );
            }
        }
        if(GUILayout.Button("Toggle Queue"))
		{
            debugProps.showQueue = !debugProps.showQueue;
            // Resetting the height lets the layout window fit the changed content instead of
            // keeping its old size.
            debugProps.window.height = 1;
		}
		if(GUILayout.Button("Toggle Expanded"))
		{
            debugProps.expanded = !debugProps.expanded;
            debugProps.window.height = 1;
		}
		GUILayout.Space(4);
		if(GUILayout.Button("Close"))
		{
			debugProps.show = false;
		}
		GUI.DragWindow();
	}

	/// <summary>
	/// Shows a node's speed and lane-item categories; expanded mode adds the track prefab, theme,
	/// and all three layer managers, otherwise only the lane-item layer.
	/// </summary>
	void GUILayoutDrawNodeDifficultyInfo( TrackNode node, bool expanded )
	{
		GUILayout.Label(string.Format("Track Speed: {0} ", node.speed.ToString("f1")));

		TrackNodeLayerMgr mgr = node.GetLayerMgr( TrackNode.LayerMgrId.LaneItem );
		if (mgr.layerTrackCache != null) {
			GUILayout.Label( "Categories: " + mgr.layerTrackCache.sourceLayer.categoryFlags );
		}

		if(expanded)
		{
			GUILayout.Label("Track:      "+ResourceMan.ResMan.PrettyAssetName(node.parentPool.trackPrefabInfo.trackPrefabPath));
			GUILayout.Label("Theme:      "+node.themeContext);
		}

		if(expanded)
		{
			// Counts down, so layer managers 2, 1, then 0 are listed.
			for(int idx = 3;--idx>=0;)
			{
				TrackNodeLayerMgr layerMgr = node.GetLayerMgr((TrackNode.LayerMgrId)idx);
				if(layerMgr.layerTrackCache != null)
					GUILayout.Label(PrettyLayerAndConfig(layerMgr));
				else
					GUILayout.Label("None");
			}
		}
		else
		{
			if(mgr.layerTrackCache != null)
				GUILayout.Label(PrettyLayerAndConfig(mgr));
			else
				GUILayout.Label("None");
		}
	}

	/// <summary>
	/// Formats a layer's asset name and its selected configuration; callers only use it when
	/// layerTrackCache is set.
	/// </summary>
	string PrettyLayerAndConfig(TrackNodeLayerMgr pLayerMgr)
	{
		return string.Format("{0} Config:{1}",
			                 ResourceMan.ResMan.PrettyAssetName(pLayerMgr.layerTrackCache.sourceLayerPath),
			                 pLayerMgr.layerMeta.layerPrefab.GetConfiguration(pLayerMgr.layerConfigIdx).name);
	}

	#endregion

	/// <summary>
	/// Replaces the queue with a new empty one rather than clearing it in place.
	/// </summary>
	void InitialiseQueue()
	{
		trackQueue = new TrackQueue(kMaxQueueSize);
	}

	/// <summary>
	/// Coroutine that sets up the builder and its pools; each value from BuildAll is passed up, and
	/// the timer is told when control returns after a yield.
	/// </summary>
	public IEnumerator Build(ThemeData pThemeData, DecorationLevel pDecorationLevel, YieldTimer pTimer, Action<float> pOnProgress = null )
	{
		themeData = pThemeData;

		//In the current implementation we only need distance
		distanceSpeedCurve = timeSpeedCurve.CreateSpeedDistanceCurve(100);

		// The builder is parented to this object at its local origin, so track space lines up with
		// this transform.
		builder = new GameObject(name + " Builder").AddComponent<TrackBuilder>();
		builder.transform.parent = transform;
		builder.transform.localPosition = Vector3.zero;
		builder.transform.localRotation = Quaternion.identity;

		//Copy current range
		builder.assetRangeAhead  = assetRangeAhead;
		builder.assetRangeBehind = assetRangeBehind;

		builder.objectRangeAhead = objectRangeAhead;
		builder.objectRangeBehind= objectRangeBehind;

		builder.data = builderData;

		//Get all contexts, we need to just allocate pools for the possibilities here
		Context[] loadThemes = themeData.GetUniqueContexts().ToArray();

		// Day is the starting theme; the same array of all unique theme contexts is given for both
		// context lists so pools exist for every theme the transitions can switch to.
		var enumerator = builder.BuildAll(themeData.GetThemeContext(ThemeEnum.Day),
											loadThemes,loadThemes,
											pDecorationLevel, pTimer, pOnProgress);
		while(enumerator.MoveNext())
		{
			yield return enumerator.Current;
			pTimer.ResumedFromYield();
		}
	}

	/// <summary>
	/// Runs UpdatePoolsForThemes to the end, ignoring its yielded values and only yielding when the
	/// timer asks, then forces a garbage collection.
	/// </summary>
	public IEnumerator CreatePools( YieldTimer pTimer, Action<float> pOnProgress = null)
	{
		//Get all contexts, we need to just allocate pools for the possibilities here
		Context[] loadThemes = themeData.GetUniqueContexts().ToArray();

		var enumerator = builder.UpdatePoolsForThemes(loadThemes, pTimer, pOnProgress);
		while(enumerator.MoveNext())
		{
			if(pTimer.ShouldYield())
			{
				yield return null;
				pTimer.ResumedFromYield();
			}
		}
		GC.Collect();
	}

	public void CullAllActiveTracks()
	{
		builder.CullActiveTracks();
	}

	/// <summary>
	/// Destroys the builder's tracks and GameObject right away, then starts an empty queue; a later
	/// Build is needed before Update does anything again.
	/// </summary>
	public void DestroyAll()
	{
		if(builder)
		{
			builder.DestroyAll();
			DestroyImmediate(builder.gameObject);
			builder = null;
		}
		DestroyQueue();
	}

	public void DestroyQueue()
	{
		InitialiseQueue();
	}

	/// <summary>
	/// Returns the controller to the first zone and first transition with an empty queue and no
	/// active tracks. nextThemeTransitionDistance is left unchanged; EnqueueStartTrack sets it.
	/// </summary>
	public void Reset()
	{
		MoonBug.Log( "[Endless] Reset" );
        trackQueueState = TrackQueueState.AddAutomatically;
        CullAllActiveTracks();
		InitialiseQueue();
		zoneDimIdx = 0;
		zoneDimIdxPrev = -1;
		_transitionCriteriaIdx = 0;
		_transitionDimIdx = 0;
		transitionCount = 0;
	}

	/// <summary>
	/// Sum of the approximate lengths of every queued item; 0 for an empty queue.
	/// </summary>
	public float FindLengthInQueue()
	{
		float total = 0;
		for(int idx=0;idx < trackQueue.count; idx++)
		{
			total += trackQueue[idx].approxLength;
		}
		return total;
	}

	public float FindLengthInActiveTracks()
	{
		float total = 0;
        for (int idx = 0; idx < builder.activeTracks.Count; idx++)
        {
            total += builder.activeTracks[idx].GetApproxLength();
        }
		return total;
	}

	/// <summary>
	/// Part of the current node already passed plus every ancestor. Example: current length 100 at
	/// travel 0.4 and one parent of 50 gives 40 + 50 = 90.
	/// </summary>
	public float FindLengthFromMiderelToStartOfActiveTracks()
	{
		float travelInCurrent = builder.current.GetApproximateTravelInTrack(MiderelController.Instance.GetMiderelCollisionFront());
		float total = builder.current.GetApproxLength() * travelInCurrent;

		var node = builder.current.parentNode;
		while(node != null)
		{
			total += node.GetApproxLength();
			node = node.parentNode;
		}

		return total;
	}

	/// <summary>
	/// Remaining part of the current node plus each node down one child chain. Example: length 100
	/// at travel 0.4 with children 50 and 30 gives 60 + 50 + 30 = 140.
	/// </summary>
	public float FindLengthFromMiderelToEndOfActiveTracks()
	{
		float travelInCurrent = builder.current.GetApproximateTravelInTrack(MiderelController.Instance.GetMiderelCollisionFront());
		float total = builder.current.GetApproxLength() * (1 - travelInCurrent);

		var node = builder.current.GetAnyChildNode();
		while(node != null)
		{
			total += node.GetApproxLength();
			node = node.GetAnyChildNode();
		}

		return total;
	}

	/// <summary>
	/// locate Track and travel in this track based on distance unscaled
	/// </summary>
	/// <param name="pDistanceUnscaled"></param>
	/// <param name="pTrackNode"></param>
	/// <param name="pTravelInTrack"></param>
    /// <returns>was a TrackNode found</returns>
	public bool FindDistanceInTrack( float pDistanceUnscaled, out TrackNode pTrackNode, out float pTravelInTrack )
	{
		// Offsets are measured from the runner's position in the current node, in unscaled
		// distance.
		float travelInCurrent = builder.current.GetApproximateTravelInTrack(MiderelController.Instance.GetMiderelCollisionFront());
		float travelAhead = pDistanceUnscaled - MiderelController.Instance.DistanceUnscaled;
		TrackNode node = builder.current;
		// A target at exactly the runner's distance takes the backward branch and returns the
		// current node at its current travel.
		if(travelAhead > 0.0f)
		{
			// First step only covers what is left of the current node. Example: length 100, travel
			// 0.4, target 80 ahead: 80 > 60 so 20 is carried into a child of length 50, giving
			// travel 20 / 50 = 0.4 there.
			float approxLength = (1-travelInCurrent) * node.GetApproxLength();

			while( true )
			{
				if(travelAhead <= approxLength)
				{
					pTrackNode = node;
					// In the current node travel is added to the existing fraction (30 ahead of
					// 0.4 in a 100-long node gives 0.7); in later nodes it counts from their
					// start.
					pTravelInTrack = (node == builder.current ? travelInCurrent : 0) + travelAhead / node.GetApproxLength();
					return true;
				}
				travelAhead -= approxLength;
				node = node.GetAnyChildNode();
                if(node != null)
                {
    				approxLength = node.GetApproxLength();
                }
                else
                {
                    pTrackNode = null;
                    pTravelInTrack = 0;
                    return false;
                }
			}
		}
		else
		{
			// Backward search mirrors the forward one with travelAhead negative. Example: travel
			// 0.4 in a 100-long node, target 50 behind: 50 > 40, travelAhead becomes -10, and a
			// parent of length 50 gives 1 - 10 / 50 = 0.8.
			float approxLength = travelInCurrent * node.GetApproxLength();

			while( true )
			{
				if(-travelAhead <= approxLength)
				{
					pTrackNode = node;
					pTravelInTrack = (node == builder.current ? travelInCurrent : 1) + travelAhead / node.GetApproxLength();
					return true;
				}
				travelAhead += approxLength;
				node = node.parentNode;
                if(node != null)
                {
    				approxLength = node.GetApproxLength();
                }
                else
                {
                    pTrackNode = null;
                    pTravelInTrack = 0;
                    return false;
                }
			}
		}
	}

	/// <summary>
	/// Converts the runner's travel in the current node into a distance along it, shifts it by
	/// pOffsetFromMiderel, and has the node tree destroy lane-item views in the given range around
	/// that point.
	/// </summary>
	public void DestroyLaneItems( float pRangeAhead, float pRangeBehind, float pOffsetFromMiderel, TrackNodeLayerMgr.DestroyType pDestroyType, TrackLayer.RangeType pRangeType)
	{
		//Find closest node to Miderel
		float travelInTrack = builder.current.GetApproximateTravelInTrack(MiderelController.Instance.GetMiderelCollisionFront());
		float distanceInTrack = builder.current.GetApproximateDistanceFromTravelInTrack(travelInTrack) + pOffsetFromMiderel;

		builder.current.DestroyViewsInRangeFromTreeRoot( distanceInTrack, pRangeAhead, pRangeBehind, pRangeType, TrackNode.LayerMgrFlags.LaneItem, pDestroyType);
	}

	public void SetQueueThemeContext(Context pContext)
	{
		_queueThemeContext = pContext;
	}

	/// <summary>
	/// Does the same as Update when the closest node changes: moves the builder's current node,
	/// then tops up nodes ahead.
	/// </summary>
	public void SetCurrentNode(TrackNode pNode)
	{
		builder.SetCurrentNode(pNode, builderData.trackNodesBehind);

		int tracksAddedToQueue = 0;
		UpdateLayersAhead(ref tracksAddedToQueue, builderData.trackNodesAhead);
	}

	public void ResetLaneItems()
	{
        for (int idx = 0; idx < builder.activeTracks.Count; idx++)
        {
            TrackNode track = builder.activeTracks[idx];
            TrackNodeLayerMgr laneItemMgr = track.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
            laneItemMgr.ReturnAllViewObjects();
        }
	}

    public string CreateTrackDataJSON(Vector3 pWorldPos)
    {
        ClosestSplineResult closestSpline;
        builder.FindClosestNode(pWorldPos, out closestSpline);
        return CreateTrackDataJSON(pWorldPos, closestSpline.spline, closestSpline.tf);
    }

    /// <summary>
    /// Records where pWorldPos sits relative to a lane: the lane's layer, configuration, track and
    /// lane names, the tf, and the offset in the lane's local frame.
    /// </summary>
    public string CreateTrackDataJSON(Vector3 pWorldPos, TrackRefSpline pLane, float pLaneTf)
    {
        TrackBase track = pLane.GetTrackInstance();
        TrackNode node = track.parentNode;

        //Create world to local in Miderel's coordinate space
        Quaternion orientation = pLane.GetOrientationFast(pLaneTf);
        Vector3 position = pLane.InterpolateFast(pLaneTf);

        // Subtracting the lane point and rotating by the inverse orientation expresses the offset
        // in the lane's own axes at pLaneTf.
        Vector3 localPos = (pWorldPos - position);
        localPos = Quaternion.Inverse(orientation) * localPos;
        
        string layerName  = "None";
        string layerConfig= "None";

        TrackNodeLayerMgr layerMgr = track.parentNode.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
        TrackLayerMeta layerMeta = layerMgr.layerMeta;

        if (layerMeta != null)
        {
            // A configuration index of -1 leaves the config as "None" while the layer name is
            // still filled in.
            if (layerMgr.layerConfigIdx != -1)
            {
                layerConfig = layerMeta.layerPrefab.GetConfiguration(layerMgr.layerConfigIdx).name;
            }

            layerName = ResourceMan.ResMan.PrettyAssetName(layerMeta.layerPath);
        }

        jsonBuilder.Clear();
        jsonBuilder.BeginObject();
        TrackPositionJSON.CreateJSON(jsonBuilder, layerName, layerConfig, track.name, pLane.name, pLaneTf, localPos);
        jsonBuilder.EndObject();

        return jsonBuilder.ToString();
    }

	public class TrackPositionJSON
	{
		public string layer;
		public string config;
		public string track;
		public string lane;
		public float laneTf;
		public Vector3 laneOffset;

        /// <summary>
        /// Writes the six fields as key-value pairs into an object the caller has already begun.
        /// </summary>
        public static void CreateJSON(JSONBuilder pBuilder, string pLayer, string pConfig, string pTrack, string pLane, float pLaneTf, Vector3 pLaneOffset)
        {
            pBuilder.AppendValue("layer", pLayer);
            pBuilder.AppendValue("config", pConfig);
            pBuilder.AppendValue("track", pTrack);
            pBuilder.AppendValue("lane", pLane);
            pBuilder.AppendValue("laneTf", pLaneTf);
            pBuilder.AppendValue("laneOffset", pLaneOffset);
        }

        public void CreateJSON(JSONBuilder pBuilder)
        {
            CreateJSON(pBuilder, layer, config, track, lane, laneTf, laneOffset);
        }
	}

	/// <summary>
	/// Only the first child is followed; null when there is no current node.
	/// </summary>
	public TrackNode GetNextTrackNode()
	{
		if(currentNode)
		{
			return currentNode.childNodes[0];
		}
		return null;
	}

	/// <summary>
	/// Runs the builder's per-theme validation on the lane-item, boost and themed layer sets for
	/// every unique theme context.
	/// </summary>
	void ValidateAssetsExistInThemes()
	{
		List<Context> uniqueContexts = themeData.GetUniqueContexts();
		for(int idx = 0; idx < uniqueContexts.Count; ++idx)
		{
			builder.laneItemMatrix.ValidateForTheme(uniqueContexts[idx]);
			builder.boostLayerMatrix.ValidateForTheme(uniqueContexts[idx]);
			builder.themedLayerMatrices[uniqueContexts[idx]].RunValidation();
		}
	}

	// Use FindLayersAhead() to determine how many Tracks we need to add
	// NOTE: This method is called from Update() - no longer MonoBehaviour callback method
	public TrackNode UpdateLayersAhead( ref int pTracksAddedToQueue, int pAhead = -1 )
	{
		TrackNode result = null;

		// -1 selects the builder data's trackNodesAhead count.
		if(pAhead == -1) pAhead = builderData.trackNodesAhead;

		//Create tracks until there are pAhead in front of Miderel
		for(
			int layers = pAhead + 1 - builder.FindLayersAhead();
			layers > 0;
			--layers)
		{
			// Only an empty queue in automatic mode is refilled, one zone per refill.
			if(trackQueueState == TrackQueueState.AddAutomatically && trackQueue.count == 0)
			{

				//Use ThemeDimensions data
				ZoneDimensions zoneDim = DequeueZoneDimension();

				float fromMiderelToEndOfActiveTracksApproxLen = FindLengthFromMiderelToEndOfActiveTracks();
				float totalTrackInQueueApproxLen = FindLengthInQueue();
					
				// Where the track will end after all live and queued pieces, on the same distance
				// scale as nextThemeTransitionDistance.
				float trackDistanceAtEndOfLastActiveTrack = MiderelController.Instance.Distance + fromMiderelToEndOfActiveTracksApproxLen + totalTrackInQueueApproxLen;
				// If the next zone would cross the transition point, it is split into a part
				// before the transition, the transition, and a part after it.
				if((trackDistanceAtEndOfLastActiveTrack+zoneDim.approxZoneLength) > nextThemeTransitionDistance)
				{
					EndlessTransitionCriteria transitionCriteria = PeekTransitionCriteria();
					TransitionDimensions transitionDim = PeekTransitionDimensions();

					// Example with zone length 1000 and transition at 5000: ending at 4950 gives
					// 50, under 10% so 0 and the transition comes at once; ending at 4000 gives
					// 1000, over 90% so the whole zone; ending at 4500 gives 500. An end past the
					// transition gives a negative value, which also becomes 0.
					float zoneTrackLength = nextThemeTransitionDistance - trackDistanceAtEndOfLastActiveTrack;
					if(zoneTrackLength < (zoneDim.approxZoneLength * kZoneMinimumPercent))
						zoneTrackLength = 0;
					if(zoneTrackLength > (zoneDim.approxZoneLength * 0.9f))
						zoneTrackLength = zoneDim.approxZoneLength;
					// What the pre-transition part does not use goes after the transition, capped
					// at the transition's exit zone length.
					float postZoneTrackLength = zoneDim.approxZoneLength - zoneTrackLength;
					postZoneTrackLength = Mathf.Min(postZoneTrackLength, transitionDim.exitZoneLength);

					float themeTrackApproxLengthAdded = 0;
					float transTrackApproxLengthAdded = 0;
					float postTrackApproxLengthAdded = 0;

					if(zoneTrackLength > 0)
					{
						float goalLength = zoneTrackLength;
						themeTrackApproxLengthAdded = EnqueueZoneTracks(ref pTracksAddedToQueue,zoneDim,null,goalLength,true, LayerCategory.None, true);
					}

					transTrackApproxLengthAdded = EnqueueTransition(ref pTracksAddedToQueue,transitionCriteria,transitionDim.transitionLength);

					// Sets the next transition point one exit zone length past the queued
					// transition, measured from actual added lengths rather than the targets.
					float postZoneEndDistance = trackDistanceAtEndOfLastActiveTrack +
					                             themeTrackApproxLengthAdded +
					                             transTrackApproxLengthAdded +
					                             transitionDim.exitZoneLength;

					if(postZoneTrackLength > 0)
					{
						float goalLength = postZoneTrackLength;
						postTrackApproxLengthAdded = EnqueueZoneTracks(ref pTracksAddedToQueue,zoneDim,null,goalLength,true, LayerCategory.None, true);
					}

					// Advances to the next transition criteria and dimensions only after this one
					// is queued, so PeekTransitionCriteria pointed at the one just used.
					DequeueTransition(postZoneEndDistance);

					float totalAddedLength = themeTrackApproxLengthAdded + postTrackApproxLengthAdded;
					float totalRequiredLength = postZoneTrackLength + zoneTrackLength;

					float error = totalAddedLength - totalRequiredLength;
					float errorPer = 100 * error / totalRequiredLength;
				}
				else
				{
					EnqueueZoneTracks(ref pTracksAddedToQueue,zoneDim,null,-1f,true,LayerCategory.None, true);
				}
			}

			// In manual mode, or when a refill queued nothing, remaining passes are skipped.
			if(trackQueue.count == 0)
			{
				break;
			}

			//Dequeue the next Track and create a TrackNode
			float trackDistance = 0;
			if(builder.current)
			{
				//Distance from start of lane (for an up lane) of node approx
				float travelInTrack = builder.current.GetApproximateTravelInTrack(MiderelController.Instance.GetMiderelCollisionFront());
				trackDistance = builder.current.GetApproximateDistanceFromTravelInTrack(travelInTrack);
			}
			// Unscaled distance at the start of the current node; the loop below adds each node's
			// length to reach the end of the live chain, where the new track will start.
			trackDistance = (MiderelController.Instance.DistanceUnscaled - trackDistance);

			TrackNode node = builder.current;
			for(;node != null; node = node.GetAnyChildNode())
			{
				trackDistance += node.GetApproxLength();
            }

			// That end distance is where the dequeued item's speed is read from the curve when the
			// item has none.
			TrackQueueItem item = DequeueTrackQueueItem(trackDistance);
            // The returned node is the last one added, or null when nothing was added.
            result = builder.AddTrack(item, 0);
		}

		return result;
	}

	void Update()
	{
		// Nothing runs until Build has made a builder with at least one active track.
		if(builder == null || builder.activeTracks.Count == 0)
			return;

		if(MiderelController.Instance == null)
		{
			return;
		}

		// Runner speed is set from the curve at its scaled distance every frame.
		MiderelController.Instance.CurrentVelocity = distanceSpeedCurve.Evaluate(MiderelController.Instance.Distance);

		TrackNode node;
		float travelInNode;

		// Only the z of the runner's collision front is used to pick the closest node.
		builder.FindClosestNodeFast(MiderelController.Instance.GetMiderelCollisionFront().z, out node, out travelInNode);
		if(node != builder.current)
		{
			//Set new current track and activate ahead/behind layers
			builder.SetCurrentNode(node, builderData.trackNodesBehind);

			int tracksAddedToQueue = 0;
			UpdateLayersAhead(ref tracksAddedToQueue, builderData.trackNodesAhead);
		}

		float distanceInTrack = builder.current.GetApproximateDistanceFromTravelInTrack(travelInNode);

		// Spawns and culls objects and assets around the runner using the configured ranges, with
		// partial range matching.
		builder.current.UpdateNodeTree(distanceInTrack, objectRangeAhead, objectRangeBehind, assetRangeAhead, assetRangeBehind, TrackLayer.RangeType.Partial, layersEnabled);
	}

	/// <summary>
	/// Returns the zone at the current index and moves the index on, stopping at the last zone, so
	/// the last zone repeats indefinitely; returns null when the index is past the end.
	/// </summary>
	ZoneDimensions DequeueZoneDimension()
	{
		int idx = zoneDimIdx;

		zoneDimIdxPrev = zoneDimIdx;
		zoneDimIdx = Mathf.Min(zoneDimIdx+1, zoneDimensions.Count - 1);

		if(idx < zoneDimensions.Count)
			return zoneDimensions[idx];
		return null;
	}

	public ZoneDimensions PeekZoneDimension()
	{
		return zoneDimensions[zoneDimIdx];
	}

	/// <summary>
	/// Null before the first zone has been dequeued, since Reset puts the previous index back to
	/// -1.
	/// </summary>
	public ZoneDimensions PeekPreviousZoneDimension()
	{
		if(zoneDimIdxPrev == -1)
			return null;
		return zoneDimensions[zoneDimIdxPrev];
	}

	EndlessTransitionCriteria PeekTransitionCriteria()
	{
		return transitionOrder[_transitionCriteriaIdx];
	}

	TransitionDimensions PeekTransitionDimensions()
	{
		return transitionDimensions[_transitionDimIdx];
	}

	/// <summary>
	/// Transition criteria loop back to the first entry after the last; transition dimensions stop
	/// at the last entry and keep using it.
	/// </summary>
	void DequeueTransition(float pNextThemeTransitionDistance)
	{
		nextThemeTransitionDistance = pNextThemeTransitionDistance;

		transitionCount++;

		_transitionCriteriaIdx++;

		//Loop if we've reached the end
		if(_transitionCriteriaIdx >= transitionOrder.Length)
		{
			_transitionCriteriaIdx = 0;
		}

		//Stop incrementing once we've reached the end
		_transitionDimIdx = Mathf.Min(_transitionDimIdx + 1, transitionDimensions.Length - 1);
	}

#region Gizmos

	public void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	public void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	/// <summary>
	/// Marks a point assetRangeBehind behind the runner along the current track's alignment with a
	/// translucent red box.
	/// </summary>
	void DrawGizmos( bool pSelected )
	{
		if (MiderelController.Instance != null && builder.current != null)
		{
			var sresult = builder.current.trackInstance.FindClosestPointOnAlignment(MiderelController.Instance.GetMiderelCollisionFront());
			var spline = sresult.spline;
			float dist = spline.TFToDistance(sresult.tf);
			TrackSplineWalker.WalkSpline(spline, dist, -assetRangeBehind, out spline, out dist);
			float tf = spline.DistanceToTF(dist);
			Gizmos.matrix = Matrix4x4.TRS(spline.InterpolateFast(tf), spline.GetOrientationFast(tf), Vector3.one);
			Gizmos.color = new Color(1,0,0,0.25f);
			Gizmos.DrawCube( Vector3.zero, new Vector3(10,5,kZoneMinimumPercent) );
		}
	}
#endregion Gizmos

	// Add starting Track to queue and set first themes
	public float EnqueueStartTrack(ref int pTracksAdded, float pFirstThemeTransitionDistance, int pFirstTransitionIndex = 0)
	{
		// Each skipped transition advances the criteria and dimension indices; the distance they
		// store is then overwritten below.
		int transCount = pFirstTransitionIndex;
		while(transCount-- > 0)
		{
			DequeueTransition(pFirstThemeTransitionDistance);
		}

		nextThemeTransitionDistance = pFirstThemeTransitionDistance;

		// Queues exactly one Start track with base meshes only in the current queue theme and
		// returns its approximate length.
		return queueConstructor.EnqueueTracks(ref trackQueue, ref pTracksAdded, rand, builder, _queueThemeContext, -1, 1,
											  TrackCategory.Start, 0,
											  QueueConstructor.LayerType.BaseMeshes,
											  LayerCategory.None, LayerCategory.None,
											  LayerCategory.None, LayerCategory.None,
											  LayerCategory.None, LayerCategory.None,
											  LayerCategory.None, LayerCategory.None,
											  null, null,
											  QueueConstructor.ErrorReport.Any);
	}

	public void SetTrackQueueState(TrackQueueState pNewState)
	{
		trackQueueState = pNewState;
	}

    [Serializable]
    public class TestLaneItem
    {
        [ResManAsset("Prefabs/Track Layers/LaneItems/", ".prefab")]
        public string laneItem;
    }

	public enum TestTrackRepeatMode
	{
		RepeatEach,
		RepeatListOrder
	}

	/// <summary>
	/// Queues each section's lane items one track at a time. A repeat count of N gives N + 1
	/// passes, both for the whole list and for each section's items. Stops and returns the length
	/// so far when the queue is full.
	/// </summary>
	public float EnqueueTestTracks( ref int pTracksAdded, TrackSectionListData pSectionListData)
	{
		float queueApproxLengh = 0;

		for(int repeatIdx = 0; repeatIdx <= pSectionListData.repeatListCount; repeatIdx++)
		{
			for(int sectionIdx = 0; sectionIdx < pSectionListData.sections.Length; sectionIdx++)
			{
				TrackSectionData section = pSectionListData.sections[sectionIdx];
				if(section.ignore)
					continue;

				Context contextToUse;
				// A section without its own theme uses the current queue theme.
				if(section.laneItemTheme == ThemeEnum.None)
				{
					contextToUse = _queueThemeContext;
				}
				else
				{
					contextToUse = GetThemeByEnum(section.laneItemTheme);
				}

				for(int repeat = 0; repeat <= section.repeatLaneItems; repeat++)
				{
					for(int itemIdx = 0; itemIdx < section.laneItems.Length; itemIdx++)
					{
                        if (trackQueue.count == trackQueue.capacity)
                        {
                            Debug.LogError("[TrackBuilder] Queue Full - not all Test Sections could be added. Try reducing any repeating sections.");
                            return queueApproxLengh;
                        }

                        queueApproxLengh += EnqueueTrack(ref pTracksAdded, contextToUse, 1, -1, 0, 1,
                               section.laneItemCriteria.trackCatsRequire,
                               section.laneItemCriteria.trackCatsExclude,
                               QueueConstructor.LayerType.LaneItems |
                               QueueConstructor.LayerType.BaseMeshes,
                               LayerCategory.None,
                               LayerCategory.None,
                               LayerCategory.None,
                               LayerCategory.None,
                               LayerCategory.None,
                               LayerCategory.None,
                               section.laneItems[itemIdx]);
					}
				}
			}
		}
        return queueApproxLengh;
	}

    /// <summary>
    /// Queues the current zone with default options and then advances to the next zone.
    /// </summary>
    public float EnqueueZoneTracks(ref int pTracksAdded)
    {
        float returnApproxLength = 0;

        ZoneDimensions currZoneDimension = PeekZoneDimension();
        returnApproxLength += EnqueueZoneTracks(ref pTracksAdded, currZoneDimension);
        DequeueZoneDimension();

        return returnApproxLength;
    }

	//You must manually Push any queued transitions
	public float EnqueueZoneTracks(ref int pTracksAdded,
								ZoneDimensions pDim,
								ZoneDimensions pPrefixedTransitionDim = null,
								float pTargetLengthOverride = -1,
								bool pAddSetpiece = true,
								LayerCategory pLaneItemExclude = 0,
                                bool pDecrementZoneCount = true
								)
	{
        float returnApproxLength = 0;

		int tracksBefore = trackQueue.count;

        //***** Determine queue length *****
        float targetLength = pTargetLengthOverride == -1 ? pDim.approxZoneLength : pTargetLengthOverride;
        float queueLength  = targetLength;

		//***** SetPieces *****
        int setPiecesAdded = 0;
        int setpieceQueueIdx = -1;
        if(pAddSetpiece == true)
        {
    		// One random setpiece is requested first; its length is taken off the filler target.
    		float setpieceLength = queueConstructor.EnqueueTracks(ref trackQueue, ref setPiecesAdded, rand, builder, _queueThemeContext, -1, 1,
    		                                                      TrackCategory.Random, 0,
    		                                                      QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
    		                                                      LayerCategory.SetPiece | GetDefaultLaneItemsRequire(),
    		                                                      pDim.laneItemsExclude | GetDefaultLaneItemsExclude() | pLaneItemExclude,
    		                                                      LayerCategory.None, LayerCategory.None,
    		                                                      LayerCategory.None, LayerCategory.None,
    		                                                      LayerCategory.None, LayerCategory.None,
    		                                                      null, null,
    		                                                      QueueConstructor.ErrorReport.None);
    		if(setPiecesAdded == 0)
    			MoonBug.Log("[TrackBuilder] No SetPieces found at current ZoneDimension");
            queueLength -= setpieceLength;
    		returnApproxLength += setpieceLength;

            // Index of the last queued item; used below only when a setpiece was actually added.
            setpieceQueueIdx = trackQueue.count-1;
        }

        //Protect against infinite zone lengths
        float fillerQueueLength = queueLength;
        if(fillerQueueLength <= 0)
            fillerQueueLength = 1;

		//***** FILLERS *****
		LayerCategory zoneLaneItemsRequire = pDim.laneItemsRequire | GetDefaultLaneItemsRequire();
		int filletersAdded = 0;
		float fillerApproxLength = queueConstructor.EnqueueTracks(ref trackQueue,ref filletersAdded,rand,builder,_queueThemeContext,
												 fillerQueueLength, -1, TrackCategory.Random, GetEndlessTrackCatsExclude(),
												 QueueConstructor.LayerType.LaneItems|QueueConstructor.LayerType.BaseMeshes,
												 zoneLaneItemsRequire,
												 pDim.laneItemsExclude | GetDefaultLaneItemsExclude() |
												 LayerCategory.DebugForcePlayerSlide |
												 LayerCategory.PlayerSlide |
												 pLaneItemExclude,
                                                 LayerCategory.None, LayerCategory.None,
                                                 LayerCategory.None, LayerCategory.None,
                                                 LayerCategory.None, LayerCategory.None,
                                                 null, null,
                                                 ignoreRepeatingZoneLayers ? QueueConstructor.ErrorReport.NoZoneRequireFound | QueueConstructor.ErrorReport.NoExcludesRemained : QueueConstructor.ErrorReport.Any
                                                 ); //We've already added setpieces
        queueLength -= fillerApproxLength;
		returnApproxLength += fillerApproxLength;

		//***** SPACERS *****
		if(!disableSpacers)
		{
			int spacersAdded = 0;
			// One spacer is requested for every item this call has queued so far (setpiece and
			// fillers).
			int itemsNeedingSpacers = trackQueue.count - tracksBefore;
            returnApproxLength += queueConstructor.EnqueueTracks(ref trackQueue,ref spacersAdded, rand, builder, _queueThemeContext,
												-1, itemsNeedingSpacers, 0, GetEndlessTrackCatsExclude(),
												QueueConstructor.LayerType.LaneItems|QueueConstructor.LayerType.BaseMeshes,
												GetDefaultLaneItemsRequire() | LayerCategory.TrackSpacer,
												pDim.laneItemsExclude | GetDefaultLaneItemsExclude() |
            									LayerCategory.SetPiece | pLaneItemExclude,
                                                LayerCategory.None, LayerCategory.None,
                                                LayerCategory.None, LayerCategory.None,
                                                LayerCategory.None, LayerCategory.None,
                                                null, null,
                                                QueueConstructor.ErrorReport.Any & ~QueueConstructor.ErrorReport.TargetNotReached
                                                );

            // Spacers come in at the back; each pass moves the newest one to tracksBefore + 1 +
            // 2i. Example with tracksBefore 0 and items S F1 F2 followed by spacers: targets 1, 3
            // and 5 give S, spacer, F1, spacer, F2, spacer.
            for (int i = 0; i < spacersAdded; i++)
            {
                int   spacerIdx  = trackQueue.count-1;
                int   newSpacerIdx = tracksBefore + 1 + i * 2;
                trackQueue.Move(spacerIdx, newSpacerIdx);
            }

            //Crop if requested (e.g. generate fillers to have a length that's larger than the target we need)
            if(pTargetLengthOverride > 0)
            {
                // Keeps items while their running total stays at or below the target and drops the
                // first one that pushes it over, with everything after it. Example: target 300 and
                // lengths 120, 40, 120, 40 give totals 120, 160, 280, 320, so only the last item
                // is dropped.
                float addedApproxLength = 0;
                int pivotStart = -1;
                for (int i = tracksBefore; i < trackQueue.count; i++)
                {
                    addedApproxLength += trackQueue[i].approxLength;
                    if (addedApproxLength > pTargetLengthOverride)
                    {
                        pivotStart = i;
                        break;
                    }
                }
                if (pivotStart != -1)
                {
                    while (trackQueue.count > pivotStart)
                    {
                        returnApproxLength -= trackQueue.PopBack().approxLength;
                    }
                }
            }
        }

        //***** Adjust so SetPieces appear in middle of ZoneSection
        if(setPiecesAdded > 0)
        {
            //Move setpieces to middle of ZoneSection Queue items
            trackQueue.Move(setpieceQueueIdx, trackQueue.count-1 - (trackQueue.count - tracksBefore) / 2);
        }

		//***** END *****
		int totalAdded = trackQueue.count - tracksBefore;
        pTracksAdded += totalAdded;

        return returnApproxLength;
	}

	public void ClearQueue()
	{
		trackQueue.Clear();
	}

	/// <summary>
	/// Queues one track per intro entry, optionally a zone section, and one per outro entry,
	/// switching the queue theme wherever an entry names one. The exit theme is then left as the
	/// queue theme for the tracks queued after the transition.
	/// </summary>
	public float EnqueueTransition(ref int pTracksAdded, EndlessTransitionCriteria pData, float pZoneTargetLength = -1, int pZoneTargetCount = -1)
	{
        float queueLength = 0;

        //*** INTRO THEMES ***
		for(int introIndex = 0; introIndex < pData.intro.Length; introIndex++)
		{
			if(pData.intro[introIndex].theme != ThemeEnum.None)
			{
				SetQueueThemeContext(GetThemeByEnum(pData.intro[introIndex].theme));
			}
            queueLength += EnqueueTrack(ref pTracksAdded, _queueThemeContext, pData.intro[introIndex].trackCriteria, -1, 1);
		}

		//*** ZONE THEMES ***
		if(pData.useZoneTracks)
		{
			if(pData.zone.theme != ThemeEnum.None)
			{
				SetQueueThemeContext(GetThemeByEnum(pData.zone.theme));
			}
            // Only the zone section uses the length and count targets; intro and outro pieces
            // always request a single track.
            queueLength += EnqueueTrack(ref pTracksAdded, _queueThemeContext, pData.zone.trackCriteria, pZoneTargetLength, pZoneTargetCount);
		}

		//*** OUTRO THEMES ***
		for(int outroIndex = 0; outroIndex < pData.outro.Length; outroIndex++)
		{
			if(pData.outro[outroIndex].theme != ThemeEnum.None)
			{
				SetQueueThemeContext(GetThemeByEnum(pData.outro[outroIndex].theme));
			}
			queueLength += EnqueueTrack(ref pTracksAdded, _queueThemeContext, pData.outro[outroIndex].trackCriteria, -1, 1);
		}

		if(pData.exitTheme != ThemeEnum.None)
		{
			SetQueueThemeContext(GetThemeByEnum(pData.exitTheme));
		}

        return queueLength;
	}

    public float EnqueueTrack(ref int pTracksAdded, ResourceMan.Context pThemeContext, EndlessTrackCriteriaData pCriteriaData, float pQueueTargetLength = -1, int pQueueTargetCount = -1)
    {
        return queueConstructor.EnqueueTracks(ref trackQueue, ref pTracksAdded, rand, builder, pThemeContext, pCriteriaData, pQueueTargetLength, pQueueTargetCount);
    }

	/// <summary>
	/// General single query with every filter exposed; pLaneItemPathContains narrows lane items by
	/// path, as EnqueueTestTracks uses it, and errors of any kind are reported.
	/// </summary>
	public float EnqueueTrack( ref int pTracksAdded, ResourceMan.Context pThemeContext,
            	        float pQueueTargetLength = -1, int pQueueTargetCount = -1, float pMinDifficulty = 0, float pMaxDifficulty = 1,
						TrackCategory pTrackCatsRequire = 0, TrackCategory pTrackCatsExclude = 0,
						QueueConstructor.LayerType  pLayersRequired   = QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
						LayerCategory               pLaneItemsRequire = 0, LayerCategory pLaneItemsExclude = 0,
						LayerCategory       		pBaseMeshesRequire= 0, LayerCategory pBaseMeshesExclude= 0,
						LayerCategory       		pDecorationsRequire=0, LayerCategory pDecorationsExclude=0,
						string              		pLaneItemPathContains = null)
	{
		float approxLengthAdded = queueConstructor.EnqueueTracks(ref trackQueue,ref pTracksAdded,rand,builder,pThemeContext,
										   pQueueTargetLength, pQueueTargetCount,
										   pTrackCatsRequire, pTrackCatsExclude,
										   pLayersRequired,
										   pLaneItemsRequire,pLaneItemsExclude,
										   pBaseMeshesRequire,pBaseMeshesExclude,
										   pDecorationsRequire,pDecorationsExclude,
                                           LayerCategory.None,LayerCategory.None,
										   pLaneItemPathContains,null,
                                           QueueConstructor.ErrorReport.Any
										   );
		return approxLengthAdded;
	}

    /// <summary>
    /// Returns null for an empty queue. Items queued with speed -1 get their speed from the
    /// distance curve at pTrackDistance before being removed from the front.
    /// </summary>
    public TrackQueueItem DequeueTrackQueueItem(float pTrackDistance)
    {
        if(trackQueue.count == 0)
            return null;
        TrackQueueItem pResult = trackQueue.PeekFront();

        if (pResult.speed == -1)
        {
            pResult.speed = distanceSpeedCurve.Evaluate(pTrackDistance);
        }

        return trackQueue.PopFront();
    }

    public TrackQueueItem PeekBackTrackInQueue()
    {
        if (trackQueue.count == 0)
            return null;
        return trackQueue.PeekBack();
    }

    public TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance)
    {
        return builder.FindActiveNodeWithTrack(pTrackInstance);
    }
}
