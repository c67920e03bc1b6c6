/*
 * Keeps a track piece that holds a reference track and a built instance copied from it.
 * SetReference matches the connection point lists to the reference and stores it. BuildInstance
 * and SetInstance then replace the instance: they tear down the old one and its layer groups,
 * gather the new lane and alignment splines, cache spline data and bounds, and replay the stored
 * connections onto the instance. Links are always made from the output side, and ConnectInput and
 * DisconnectInput forward to the other track's output. Baked spline lookups are cached and dropped
 * when the transform's position or rotation changes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ResourceMan;

//! Gameobject representing track in the world
/** Has one Player-side representation, or a prefab as it's reference
 */
[ExecuteInEditMode]
public partial class TrackBase : MonoBehaviour
{

	/// <summary>
	/// Child name under which connectionsGroup finds or creates the object that holds all
	/// connection point GameObjects.
	/// </summary>
	private const string kGroupName_ConnectionPoints = "Connection Points";
	public const float DefaultAutoConnectDistance = 5;


	/// <summary>
	/// Bit flags tested by MeetsTrackRequirements against the require and exclude masks.
	/// </summary>
	[EnumFlags(typeof(TrackCategory))]
	public TrackCategory categories;

	[HideInInspector]
	public TrackNode parentNode;
	/// <summary>
	/// The reference track; it is assigned only by SetReference and serialized so it survives
	/// reloads.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private TrackRefBase _refTrack;
	/// <summary>
	/// The built copy of the reference; it is assigned only by SetInstance, which tears down any
	/// previous one first.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private TrackRefBase _instance;
	/// <summary>
	/// Cached in Awake; the spline cache methods compare its position and rotation, so they expect
	/// Awake to have run.
	/// </summary>
	[HideInInspector]
	public Transform Transform;

	[SerializeField, HideInInspector]
	private Transform _connectionsGroup;

	public Transform connectionsGroup {
		get {
			// The Unity null check is also true after the group object was destroyed, so a
			// destroyed group is found or recreated on the next access.
			if (_connectionsGroup == null) {
				_connectionsGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, kGroupName_ConnectionPoints);
			}
			return _connectionsGroup;
		}
	}

	/// <summary>
	/// Serialized so that Start does not run Initialize again on an object that was already
	/// initialised before a reload.
	/// </summary>
	[SerializeField, HideInInspector]
	protected bool initialized;



	public TrackRefBase reference {
		get {
			return _refTrack;
		}
	}

	public TrackRefBase instance {
		get {
			return _instance;
		}
	}




    /// <summary>
    /// One layer entry; dynamicStartTf and dynamicEndTf are clamped to 0..1 in the inspector, and
    /// the end defaults to 1 so a new entry spans the whole range.
    /// </summary>
    [System.Serializable]
    public class LayerDesc
    {
        public TrackLayer layer;
        public int seed;
        [Range(0, 1)]
        public float dynamicStartTf;
        [Range(0, 1)]
        public float dynamicEndTf = 1;
    }

    //! Layers of meshes that comprise the base track
    public List<LayerDesc> baseMeshLayers;
    //! Additional decoration layers that can apply to more unique track parts
    /** These layers are not generally part of the base track, and do not get baked as part of the final mesh for the track.
     * This allows the track to include meshes that do not need to be pre-built into combined meshes, instead they can be instantited as part of the game logic.
     * And also left out of the final meshes, based on decoration level.
     */ 
    public List<LayerDesc> decorationLayers;
    //! Layers of items placed along the lanes of the track
    public List<LayerDesc> laneItemLayers;

    [SerializeField, HideInInspector]
    private Transform _baseMeshLayersGroup;
	//! Transform that contains all the gameobjects of the track base meshes
    public Transform baseMeshLayersGroup
    {
        get
        {
            // Lazily created the same way as connectionsGroup; DestroyBaseMeshLayers destroys this
            // object, and the next access then creates a fresh one.
            if (_baseMeshLayersGroup == null)
            {
                _baseMeshLayersGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "Layers/Base Meshes");
            }
            return _baseMeshLayersGroup;
        }
    }

	/// <summary>
	/// A zero mask means no constraint. Example: categories A|B with require B|C shares B and
	/// passes; exclude C shares nothing, so the result is true, while exclude A would return false.
	/// </summary>
	public bool MeetsTrackRequirements(TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude)
	{
		if(pTrackCatsRequire != 0 && (categories & pTrackCatsRequire) == 0)
		{
			return false;
		}
		if(pTrackCatsExclude != 0 && (categories & pTrackCatsExclude) != 0)
		{
			return false;
		}
		return true;
	}

	public void Awake()
    {
		Transform = transform;
    }
    public bool HasBaseMeshLayers()
    {
        // Reads the backing field rather than the property, so asking does not create an empty
        // group as a side effect.
        return _baseMeshLayersGroup != null && _baseMeshLayersGroup.childCount > 0;
    }


    [SerializeField, HideInInspector]
    private Transform _decorationLayersGroup;
	//! Transform that holds all the gameobjects of the track decoration layers
	public Transform decorationLayersGroup
	{
		get
		{
			if(_decorationLayersGroup == null)
			{
				_decorationLayersGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "Layers/Decorations");
			}
			return _decorationLayersGroup;
		}
	}
	public bool HasDecorationLayers()
	{
		return _decorationLayersGroup != null && _decorationLayersGroup.childCount > 0;
	}

	[SerializeField, HideInInspector]
	private Transform _laneItemLayersGroup;
	//! Transform that holds all the gameobjects of the track lane item layers
	public Transform laneItemLayersGroup
	{
		get
		{
			if(_laneItemLayersGroup == null)
			{
				_laneItemLayersGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "Layers/Lane Items");
			}
			return _laneItemLayersGroup;
		}
	}
	public bool HasLaneItemLayers()
	{
		return _laneItemLayersGroup != null && _laneItemLayersGroup.childCount > 0;
	}


	//! selects level of detail for track decorations
	public DecorationLevel decorationlevel;


    //! Instantiates all the track layers found in the specified layers list
    public void BuildLayers(List<LayerDesc> pDescs, ResourceMan.Context pThemeContext, DecorationLevel pDecorationLevel, Transform pTargetParentTransform)
    {
        // One factory per call, so every layer in the list loads its assets through the same theme
        // context.
        var themedAssetFactory = new ThemedAssetFactory(pThemeContext);
        for (int i = 0; i < pDescs.Count; i++)
        {
            // Each layer builds itself into the given parent, receiving this track and the
            // decoration level.
            pDescs[i].layer.TestBuildLayer(this, themedAssetFactory, pDecorationLevel, pTargetParentTransform);
        }
    }
    //! Instantiates all the base mesh layers
    public void BuildBaseMeshLayers(ResourceMan.Context pThemeContext)
    {
        BuildLayers(baseMeshLayers, pThemeContext, decorationlevel, baseMeshLayersGroup);
    }
    //! destroys all the base mesh layers
    public void DestroyBaseMeshLayers()
    {
        // Destroys the whole group object with all its children; the backing field then compares
        // equal to null and the property recreates the group when next used.
        DestroyImmediate(baseMeshLayersGroup.gameObject);
    }
    //! Instantiates all the decoration layers
    public void BuildDecorationLayers(ResourceMan.Context pThemeContext)
    {
        BuildLayers(decorationLayers, pThemeContext, decorationlevel, decorationLayersGroup);
    }
    //! destroys all the decoration layers
    public void DestroyDecorationLayers()
    {
        DestroyImmediate(decorationLayersGroup.gameObject);
    }
	//! Instantiates all the lane item layers
	public void BuildLaneItemLayers(ResourceMan.Context pThemeContext)
	{
		BuildLayers(laneItemLayers, pThemeContext, decorationlevel, laneItemLayersGroup);
	}
	//! destroys all the lane item layers
	public void DestroyLaneItemLayers()
	{
		DestroyImmediate(laneItemLayersGroup.gameObject);
	}


    //! Caches important local information from splines such as position, rotation and tilt
    /** This is done mostly to optimize spline raycast building of track
     */
    public virtual void CaptureSplineLocalCache()
    {
        // Rebuilt from scratch on each call. The dictionary's Add throws if the spline search
        // returns the same spline twice.
        splineLocalCache = new Dictionary<CurvySpline, CurvySplineLocalCache>();
        var allInputSplines = new List<TrackRefSpline>();
        instance.FindAllConnectedSplines(ref allInputSplines, true);
        for (int i = 0; i < allInputSplines.Count; i++)
        {
            var cache = new CurvySplineLocalCache();
            cache.Capture(allInputSplines[i]);
            splineLocalCache.Add(allInputSplines[i], cache);
            // Marks each captured spline so it keeps its data when disabled.
            allInputSplines[i].skipDeinitialiseOnDisable = true;
        }
    }
    /// <summary>
    /// Writes every captured snapshot back onto its spline; it needs CaptureSplineLocalCache to
    /// have run first, or the dictionary is null.
    /// </summary>
    private void RestoreSplineLocalCache()
    {
        var e = splineLocalCache.GetEnumerator();
        while (e.MoveNext())
        {
            var cache = e.Current.Value;
            var spline = e.Current.Key;
            cache.Restore(spline);
        }
    }
    public void OnTrackMoveCompleted()
    {
        // Once a move has finished, the splines are restored from the snapshots taken when the
        // instance was finalised.
        RestoreSplineLocalCache();
    }



    //! Snapshot of trasnsform they was baked on
    /** Used to determin if we need to rebake the splines to get the wordld transformed points
     * - the local points do not change when the transform changes
     */
    private Vector3 splineCacheTransformSnapshotPos;
    /// <summary>
    /// Together with the position snapshot, any exact change in these values marks every baked
    /// spline as stale.
    /// </summary>
    private Quaternion splineCacheTransformSnapshotRot;
    /// <summary>
    /// Baked splines keyed by spline object; splineCacheNamed holds the same entries keyed by name,
    /// and both are always cleared together.
    /// </summary>
    private Dictionary<CurvySpline, ICurvyBaked> splineCacheObj;
    private Dictionary<string, ICurvyBaked> splineCacheNamed;
    //! Adds important local information from splines such as position, rotation and tilt
    /** This is done mostly to optimize spline raycast building of track
     */
    protected Dictionary<CurvySpline, CurvySplineLocalCache> splineLocalCache;

    // Resets
    private void ResetSplineCache()
    {
        // Does nothing before the first lookup has created the dictionaries; otherwise it empties
        // both maps and takes a new snapshot of the transform.
        if (this.splineCacheObj != null)
        {
            this.splineCacheObj.Clear();
            this.splineCacheNamed.Clear();
            this.splineCacheTransformSnapshotPos = this.Transform.position;
            this.splineCacheTransformSnapshotRot = this.Transform.rotation;
        }

    }

    // Add new spline to the cache
    private ICurvyBaked AddToSplineCache(CurvySpline spline)
    {
        // Both Adds throw on a duplicate, so two different splines with the same name cannot both
        // be cached.
        ICurvyBaked baked = CurvyBakedFactory.Create(spline);
        splineCacheObj.Add(spline, baked);
        splineCacheNamed.Add(spline.name, baked);
        return baked;
    }
    //! splines are cloned, 
    public ICurvyBaked GetCachedSpline(CurvySpline spl)
    {
        // First use creates both maps and snapshots the transform; a moved or rotated track clears
        // them. In both cases the spline is baked again below rather than looked up.
        if (this.splineCacheObj == null)
        {
            this.splineCacheObj = new Dictionary<CurvySpline, ICurvyBaked>();
            this.splineCacheNamed = new Dictionary<string, ICurvyBaked>();
            ResetSplineCache();
        }
        else if (this.splineCacheTransformSnapshotPos != this.Transform.position || this.splineCacheTransformSnapshotRot != this.Transform.rotation)
        {
            ResetSplineCache();
        }
        else
        {
            ICurvyBaked bakedSpline;
            if (this.splineCacheObj.TryGetValue(spl, out bakedSpline))
            {
                return bakedSpline;
            }
        }
        return this.AddToSplineCache(spl);
    }

    //! splines are all cloned, so you need to search cache by name
    public ICurvyBaked GetCachedSpline(string splName)
    {
        // Same three cases as the spline overload, but here the snapshot is taken directly below
        // instead of through ResetSplineCache.
        if (this.splineCacheObj == null)
        {
            this.splineCacheObj = new Dictionary<CurvySpline, ICurvyBaked>();
            this.splineCacheNamed = new Dictionary<string, ICurvyBaked>();
        }
        else if (this.splineCacheTransformSnapshotPos != this.Transform.position || this.splineCacheTransformSnapshotRot != this.Transform.rotation)
        {
            this.splineCacheObj.Clear();
            this.splineCacheNamed.Clear();
        }
        else
        {
            ICurvyBaked bakedSpline;
            if (this.splineCacheNamed.TryGetValue(splName, out bakedSpline))
            {
                return bakedSpline;
            }
        }
        this.splineCacheTransformSnapshotPos = this.Transform.position;
        this.splineCacheTransformSnapshotRot = this.Transform.rotation;

        var spline = FindSpline(splName);
        // An unknown name returns null and adds nothing; the maps may already have been cleared by
        // then.
        if (spline == null)
        {
            return null;
        }
        return this.AddToSplineCache(spline);
    }

    public virtual CurvySpline FindSpline(string name)
    {
        // Alignment splines are searched before lane splines and the first name match wins, so a
        // lane spline sharing an alignment spline's name is never returned.
        for (int i = 0; i < alignmentSplines.Count; i++)
        {
            if (alignmentSplines[i].name == name)
            {
                return alignmentSplines[i];
            }
        }
        for (int i = 0; i < laneSplines.Count; i++)
        {
            if (laneSplines[i].name == name)
            {
                return laneSplines[i];
            }
        }
        return null;
    }

    //! the splines that this track is made up of
    [HideInInspector]
    public List<TrackRefSpline> laneSplines;

    //! the splines that car game logic tracks uses. I.E. catchup, player parking behaviors
    [HideInInspector]
    public List<TrackRefSpline> alignmentSplines;


    /// <summary>
    /// The list position of each point is its connection id; AddConnectionPoint and
    /// RemoveConnectionPoint renumber the points to keep this true.
    /// </summary>
    [HideInInspector]
    public List<TrackConnectionPoint> inputConnections = new List<TrackConnectionPoint>();
    [HideInInspector]
    public List<TrackConnectionPoint> outputConnections = new List<TrackConnectionPoint>();

    #region Initialization
    protected virtual void Start()
    {
        // Only runs Initialize if the serialized flag shows it has not run before.
        if (!initialized)
        {
            Initialize();
        }
    }

    public virtual void Initialize()
    {
        initialized = true;
    }
    #endregion

    #region Reference
    public virtual void SetReference(TrackRefBase reference)
    {
        if (reference == null)
        {
            // Clearing the reference removes every connection point, and each removal first
            // disconnects that point.
            while (GetConnections(TrackConnectionDirection.Input).Count > 0)
            {
                RemoveConnectionPoint(TrackConnectionDirection.Input);
            }
            while (GetConnections(TrackConnectionDirection.Output).Count > 0)
            {
                RemoveConnectionPoint(TrackConnectionDirection.Output);
            }
        }
        else
        {
            foreach (var dir in new TrackConnectionDirection[] { TrackConnectionDirection.Input, TrackConnectionDirection.Output })
            {
                // Grows or shrinks each direction until its count equals the reference's. Example:
                // the reference has 2 outputs and this track has 3, so the last output is
                // disconnected and removed.
                while (reference.GetConnections(dir).Count > GetConnections(dir).Count)
                {
                    AddConnectionPoint(dir);
                }
                while (reference.GetConnections(dir).Count < GetConnections(dir).Count)
                {
                    RemoveConnectionPoint(dir);
                }
            }
        }

        // if reference is setup
        if (reference != null)
        {
            // If the reference's connections are not all set up, it returns here, after the point
            // counts were adjusted but before the reference or instance is changed.
            if (!reference.AreAllConnectionsSetup(true))
            {
                return;
            }
            reference.FinaliseForReference();
        }
        if (HasInstance())
        {
            DestroyInstance();
        }
        // The old instance is destroyed and all links are dropped before the new reference is
        // stored, so nothing stays linked to geometry built from the previous reference.
        DisconnectAll();
        _refTrack = reference;
    }
    #endregion

    #region Instance
    bool preserveMeshesForBake;
    /// <summary>
    /// Only sets the flag; nothing else shown here reads it.
    /// </summary>
    public void PreserveLayerMeshesForBake()
    {
        preserveMeshesForBake = true;
    }

    public void BuildInstance()
    {
        // Any old instance is destroyed first; without a reference the track ends up with no
        // instance at all.
        if (HasInstance())
        {
            DestroyInstance();
        }
        if (HasReference())
        {
            var instance = BuildPassInstance();
            SetInstance(instance);
        }
    }

    public List<TrackConnectionPoint> GetAllConnectionPoints()
    {
        // Returns a new list with inputs first, then outputs, so changing it does not change the
        // track's own lists.
        var list = new List<TrackConnectionPoint>(inputConnections.Count + outputConnections.Count);
        list.AddRange(inputConnections);
        list.AddRange(outputConnections);
        return list;
    }

    public virtual void FinaliseInstancePass()
    {

        // The order matters: the lane and alignment lists must be filled before the bounds
        // calculation and the gizmo change, which both loop over them.
        instance.name = "Instance";
        laneSplines = new List<TrackRefSpline>();
        alignmentSplines = new List<TrackRefSpline>();
        instance.FindConnectedLaneSplines(ref laneSplines, true);
        instance.FindConnectedAlignmentSplines(ref alignmentSplines, true);
        instance.FinaliseForInstance(this);
        // Caches every connected spline, found by the instance's own search, for later
        // RestoreSplineLocalCache calls.
        CaptureSplineLocalCache();
        _localBounds = CaclulateLocalBounds();
        SetSplineGizmoVisility(CurvySpline.GizmoVisibility.Never);
    }

    /// <summary>
    /// Applies the setting to every lane and alignment spline; both lists must be set, as
    /// FinaliseInstancePass ensures.
    /// </summary>
    public void SetSplineGizmoVisility(CurvySpline.GizmoVisibility vis)
    {
        for (int i = 0; i < laneSplines.Count; i++)
        {
            laneSplines[i].ShowGizmos = vis;
        }
        for (int i = 0; i < alignmentSplines.Count; i++)
        {
            alignmentSplines[i].ShowGizmos = vis;
        }
    }

    //! Takes the newly built instance, and puts it into the pipeline where necessary
    protected virtual void SetInstance(TrackRefBase newInstance)
    {
        if (HasInstance())
        {
            // Baked splines refer to splines about to be destroyed, so the cache is emptied before
            // teardown; layers, links and the instance object go next, and the spline lists and
            // bounds are reset.
            ResetSplineCache();
            if (HasDecorationLayers())
            {
                DestroyDecorationLayers();
            }
            if (HasBaseMeshLayers())
            {
                DestroyBaseMeshLayers();
            }
			if(HasLaneItemLayers())
			{
				DestroyLaneItemLayers();
			}
            instance.DisconnectAll();
            instance.owner = null;
            DestroyImmediate(instance.gameObject);
            laneSplines = null;
            alignmentSplines = null;
            _instance = null;
            _localBounds = new Bounds();
        }
        _instance = newInstance;

        // A null argument leaves the track empty, which is how DestroyInstance works; otherwise
        // the new instance is finalised, its splines refreshed and its links replayed.
        if (_instance != null)
        {
            FinaliseInstancePass();
            instance.RefreshAllMySplines();
            ReconnectInstance();
        }
    }

    //! Returns wether a track instance exists
    public bool HasInstance()
    {
        // Uses Unity's null check, so an instance whose GameObject was destroyed counts as
        // missing.
        return instance != null;
    }

    public bool HasReference()
    {
        return reference != null;
    }

    //! removes track reference from the track instance, so that it can be built again
    public void ClearReference()
    {
        // Destroys the instance before dropping the reference, and SetReference(null) also removes
        // all connection points.
        if (HasInstance())
        {
            DestroyInstance();
        }
        if (HasReference())
        {
            SetReference(null);
        }
    }

    //! destroys the track instance if it exists
    public virtual void DestroyInstance()
    {
        SetInstance(null);
    }

    //! Sets up the recreated instance with all the same connections as the previous instance had
    /** Track instances are often built after the connections between several different types of tracks. So this function performs the last step of reestablishing all track connections.
     */
    protected virtual void ReconnectInstance()
    {
        // Links are rebuilt only where the other track also has an instance; a track built later
        // relinks itself in its own call.
        instance.DisconnectAll();

        for (int i = 0; i < inputConnections.Count; i++)
        {
            var inputConnection = inputConnections[i];
            if (inputConnection.HasConnection() && inputConnection.other.parentTrack.HasInstance())
            {
                var tgtInstance = inputConnection.other.parentTrack.instance;
                // Input links are made from the other instance's output side, matching how
                // ConnectOutput works.
                tgtInstance.ConnectOutputTo(inputConnection.other.connectionId, instance, i);
            }
        }

        for (int i = 0; i < outputConnections.Count; i++)
        {
            var outputConnection = outputConnections[i];
            if (outputConnection.HasConnection() && outputConnection.other.parentTrack.HasInstance())
            {
                var tgtInstance = outputConnection.other.parentTrack.instance;
                instance.ConnectOutputTo(i, tgtInstance, outputConnection.other.connectionId);
            }
        }
    }
    #endregion

    #region Connection Points
    public void FindConnectedTracks(ref List<TrackBase> found)
    {
        // The found list serves as the visited set, which stops cycles; Contains is a linear
        // search, so large networks cost quadratic time.
        if (found.Contains(this))
        {
            return;
        }
        found.Add(this);
        // Follows links in both directions, collecting every track reachable from this one,
        // including this track.
        foreach (var dir in new TrackConnectionDirection[] { TrackConnectionDirection.Input, TrackConnectionDirection.Output })
        {
            foreach (var cp in GetConnections(dir))
            {
                if (cp.HasConnection())
                {
                    cp.other.parentTrack.FindConnectedTracks(ref found);
                }
            }
        }
    }
    //! Recursive search for all connected tracks
    public void FindConnectedTracks(TrackConnectionDirection direction, ref List<TrackBase> found)
    {
        if (found.Contains(this))
        {
            return;
        }
        found.Add(this);
        var connections = GetConnections(direction);
        for (int i = 0; i < connections.Count; i++)
        {
            if (connections[i].HasConnection())
            {
                // Only follows links in the given direction, so starting on an output collects
                // this track and everything downstream of it.
                connections[i].other.parentTrack.FindConnectedTracks(direction, ref found);
            }
        }
    }
    //! Gets directly connected tracks only
    public List<TrackBase> GetAllAdjacentTrack()
    {
        // Only direct neighbours; a track linked through two points shows up twice.
        var results = new List<TrackBase>();
        foreach (var dir in new TrackConnectionDirection[] { TrackConnectionDirection.Input, TrackConnectionDirection.Output })
        {
            foreach (var cp in GetConnections(dir))
            {
                if (cp.HasConnection())
                {
                    results.Add(cp.other.parentTrack);
                }
            }
        }
        return results;
    }
    //! Get tracks connection heads for the specified direction
    public List<TrackConnectionPoint> GetConnections(TrackConnectionDirection direction)
    {
        // Any value other than Input is treated as Output.
        switch (direction)
        {
            case TrackConnectionDirection.Input:
                return inputConnections;
            case TrackConnectionDirection.Output:
            default:
                return outputConnections;
        }
    }
    //! Creates a new connection head at the specified direction
    public TrackConnectionPoint AddConnectionPoint(TrackConnectionDirection direction, int index = -1)
    {
        var connections = GetConnections(direction);
        var connectionPoint = new GameObject().AddComponent<TrackConnectionPoint>();
        // -1 appends. The insert shifts later points, so they are renumbered from the insert
        // position: inserting at 1 into three outputs gives the new point id 1, and old ids 1 and
        // 2 become 2 and 3.
        if (index == -1)
        {
            index = connections.Count;
        }
        connectionPoint.Setup(this, direction, index);
        connectionPoint.transform.parent = connectionsGroup;
        connections.Insert(index, connectionPoint);
		UpdateConnectionPointIndexes(direction, index);
        return connectionPoint;
    }

    //! Removes connection head at the specified direction
    public void RemoveConnectionPoint(TrackConnectionDirection dir, int index = -1)
    {
        var connections = GetConnections(dir);
        // -1 means the last point; on an empty list Count - 1 is also -1, so the second check
        // returns without changes.
        if (index == -1)
        {
            index = connections.Count - 1;
        }
        if (index == -1)
        {
            return;
        }
        // Disconnects before destroying the GameObject and removing the entry, then renumbers the
        // points that moved down.
        Disconnect(dir, index);
        DestroyImmediate(connections[index].gameObject);
        connections.RemoveAt(index);
        UpdateConnectionPointIndexes(dir, index);
    }

    private void UpdateConnectionPointIndexes(TrackConnectionDirection dir, int startingIndex = 0)
    {
        var connections = GetConnections(dir);
        for (int i = startingIndex; i < connections.Count; i++)
        {
            connections[i].SetConnectionId(i);
        }
    }

    public int GetNumActiveConnections(TrackConnectionDirection dir)
    {
		var connections = GetConnections(dir);
		int numConnectionsUsed = 0;
		// Counts the points in one direction that are currently linked.
		if(connections != null)
		{
			for (int i = 0; i < connections.Count; i++)
			{
				var conn = connections[i];
				if(conn.HasConnection())
				{
					numConnectionsUsed++;
				}
			}
		}
		return numConnectionsUsed;
    }
    //! Disconnect from all other track connection heads
    public void DisconnectAll()
    {
        if (inputConnections != null)
        {
            for (int i = 0; i < inputConnections.Count; i++)
            {
                if (inputConnections[i].HasConnection())
                {
                    // Input links are torn down through the track on the other end, since links
                    // belong to the output side.
                    DisconnectInput(i);
                }
            }
        }
        if (outputConnections != null)
        {
            for (int i = 0; i < outputConnections.Count; i++)
            {
                if (outputConnections[i].HasConnection())
                {
                    DisconnectOutput(i);
                }
            }
        }

    }
    //! Disconnect a specific connection head
    public virtual void DisconnectOutput(int outputId)
    {
        // The instance link is removed first, then the link stored on the connection point.
        if (HasInstance())
        {
            instance.DisconnectOutput(outputId);
        }
        outputConnections[outputId].Disconnect();
    }
    //! Disconnect a specific connection head
    public void DisconnectInput(int inputId)
    {
        var input = inputConnections[inputId];
        // disconnect self / afterwards connected track will disconnect
        if (input.HasConnection())
        {
            // Forwards to the other track's DisconnectOutput, which clears the link from the
            // output side.
            input.other.parentTrack.DisconnectOutput(input.other.connectionId);
        }
    }

    //! Helper function to disconnect based on TrackConnectionDirection
    public void Disconnect(TrackConnectionDirection dir, int index)
    {
        switch (dir)
        {
            case TrackConnectionDirection.Input:
                DisconnectInput(index);
                break;
            case TrackConnectionDirection.Output:
            default:
                DisconnectOutput(index);
                break;
        }
    }
    //! ConnectOutput from the perspective of the input track
    public virtual void ConnectInput(int inputId, TrackBase target, int targetOutputId)
    {
        // Expressed as the other track's ConnectOutput, so all linking goes through one method.
        target.ConnectOutput(targetOutputId, this, inputId);
    }
    //! Creates a connection from this output to an input on the target track
    public virtual void ConnectOutput(int outputId, TrackBase target, int targetInputId)
    {
        var output = outputConnections[outputId];
        var input = target.inputConnections[targetInputId];
        // Any existing link on either end is removed first, so each connection point links to at
        // most one other point.
        if (output.HasConnection())
        {
            DisconnectOutput(outputId);
        }
        if (input.HasConnection())
        {
            input.parentTrack.DisconnectInput(input.connectionId);
        }
        output.ConnectTo(input);
        // The instance link is only made if both tracks have instances; otherwise
        // ReconnectInstance sets it up when the missing instance is built.
        if (target.HasInstance() && HasInstance())
        {
            instance.ConnectOutputTo(outputId, target.instance, targetInputId);
        }
    }

    public void AutoConnectOutputs(float maxDistance, TrackBase[] tracks = null)
    {
        if (!HasInstance())
        {
            Debug.LogWarning("[TrackBuilder] Instance needs building to auto connect", gameObject);
            return;
        }
        if (tracks == null)
        {
            // With no list given, every TrackBase currently loaded is a candidate.
            tracks = UnityEngine.Object.FindObjectsOfType<TrackBase>();
        }

        // find all connections 
        var connectionPairs = this.FindAllConnectionsWithinRange(tracks, maxDistance, true);
        // Pairs are handled in search order, not by distance. Both ends are checked again because
        // an earlier pair in this loop may already have used a point: if output 0 is in range of
        // inputs on tracks A and B, whichever pair comes first wins.
        foreach (var pair in connectionPairs)
        {
            if (pair.output.outputConnections[pair.outputId].HasConnection())
            {
                continue;
            }
            if (pair.input.inputConnections[pair.inputId].HasConnection())
            {
                continue;
            }
            pair.output.ConnectOutput(pair.outputId, pair.input, pair.inputId);
        }
    }

    public bool CanConnectOutputTo(int outputId, TrackBase target, int targetInputId)
    {
        // Needs both tracks to have a reference and an instance, then asks the references whether
        // the link is allowed.
        if(HasReference() && HasInstance() && target.HasReference() && target.HasInstance())
        {
            return reference.CanConnectOutputTo(outputId, target.reference, targetInputId);
        }
        return false;
    }

    public bool CanConnectInputTo(int inputId, TrackBase target, int targetOutputId)
    {
        // Checked from the target's output toward this input.
        return target.CanConnectOutputTo(targetOutputId, this, inputId);
    }

    public struct ConnectionDistancePair
    {
        public TrackBase output;
        public TrackBase input;
        public int outputId;
        public int inputId;
        public float distance;
    }

    /// <summary>
    /// Lists every allowed output-to-input pair from this track to the others with a distance below
    /// maxDistance.
    /// </summary>
    public List<ConnectionDistancePair> FindAllConnectionsWithinRange(TrackBase[] tracks, float maxDistance, bool skipConnected)
    {
        var results = new List<ConnectionDistancePair>();
        if(!HasReference() || !HasInstance())
        {
            return results;
        }
        foreach (var track in tracks)
        {
            if (track == this)
            {
                continue;
            }
            if (!track.HasReference() || !track.HasInstance())
            {
                continue;
            }
            if(!reference.CanConnectToType(track.reference))
            {
                continue;
            }
            var inConnections = track.instance.inputs;
            var outConnections = instance.outputs;
            // Loops over the instance's outputs but indexes outputConnections with the same i, so
            // it relies on SetReference having matched the counts to the reference.
            for (int i = 0; i < outConnections.Count; i++)
            {
                if(skipConnected && outputConnections[i].HasConnection())
                {
                    continue;
                }
                for (int j = 0; j < inConnections.Count; j++)
                {
                    if(skipConnected && track.inputConnections[j].HasConnection())
                    {
                        continue;
                    }
                    if(!this.CanConnectOutputTo(i, track, j))
                    {
                        continue;
                    }
                    // World distance between the alignment spline control points of the two ends;
                    // the test below is strict, so a pair exactly at maxDistance is left out.
                    var dist = Vector3.Distance(outConnections[i].alignmentSplineCP.transform.position, inConnections[j].alignmentSplineCP.transform.position);
                    if (dist < maxDistance)
                    {
                        results.Add(new ConnectionDistancePair()
                        {
                            output = this,
                            input = track,
                            outputId = i,
                            inputId = j,
                            distance = dist
                        });
                    }
                }
            }
        }
        return results;
    }

    public ClosestSplineResult FindClosestPointOnLanes(Vector3 p)
    {
        var result = new ClosestSplineResult();
        // Empty lanes return a default result whose spline is null, so HasResult is false.
        for (int i = 0; i < this.laneSplines.Count; i++)
        {
            var spl = this.laneSplines[i];
            float tf, sqr;
            var bakedSpline = GetCachedSpline((CurvySpline)spl);
            // The nearest tf comes from the cached baked copy, while the distance is measured on
            // the live spline at that tf; the smallest squared distance wins.
            tf = bakedSpline.GetNearestPointTFCatmulRom(p);
            sqr = (p - spl.InterpolateFast(tf)).sqrMagnitude;
            if (!result.HasResult() || sqr < result.distanceSqToSpline)
            {
                result.spline = spl;
                result.distanceSqToSpline = sqr;
                result.tf = tf;
            }
        }
        return result;
    }
    public ClosestSplineResult FindClosestPointOnAlignment(Vector3 p)
    {
        // Same search as FindClosestPointOnLanes, run over the alignment splines.
        var result = new ClosestSplineResult();
        for (int i = 0; i < this.alignmentSplines.Count; i++)
        {
            var spl = this.alignmentSplines[i];
            float tf, sqr;
            var bakedSpline = GetCachedSpline((CurvySpline)spl);
            tf = bakedSpline.GetNearestPointTFCatmulRom(p);
            sqr = (p - spl.InterpolateFast(tf)).sqrMagnitude;
            if (!result.HasResult() || sqr < result.distanceSqToSpline)
            {
                result.spline = spl;
                result.distanceSqToSpline = sqr;
                result.tf = tf;
            }
        }
        return result;
    }

    public virtual void AlignToInput(int inputId)
    {
        var input = GetConnections(TrackConnectionDirection.Input)[inputId];
        if (input.other != null)
        {
            var other = input.other;
            // Maps this track's input point frame onto the connected point's world frame; applying
            // it moves and turns the whole track so the two points meet.
            var localToLocal = other.transform.localToWorldMatrix * input.transform.worldToLocalMatrix;
            var t = transform;
            t.position = localToLocal.MultiplyPoint(t.position);
            t.rotation = localToLocal.GetRotation() * t.rotation;
        }
    }
    #endregion


    public Matrix4x4 GetReferenceToInstanceMatrix()
    {
        // Maps world positions of the reference into the matching world positions relative to this
        // track.
        return transform.localToWorldMatrix * reference.transform.worldToLocalMatrix;
    }

    public virtual void SetSplineAutoRefresh(bool autoRefresh)
    {
        // Both lists must have been filled by FinaliseInstancePass.
        for (int i = 0; i < alignmentSplines.Count; i++)
        {
            alignmentSplines[i].AutoRefresh = autoRefresh;
        }
        for (int i = 0; i < laneSplines.Count; i++)
        {
            laneSplines[i].AutoRefresh = autoRefresh;
        }
    }

    #region Gizmos

    public void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    public void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }

    protected virtual void DrawGizmos(bool selected)
    {
		// When the shared flag hides track gizmos it returns at once; otherwise the base class
		// draws nothing.
		if(TrackSystemHelper.hideTrackGizmos)
		{
			return;
		}
    }

    #endregion

    /// <summary>
    /// Serialized and computed in FinaliseInstancePass, then reset to empty when the instance is
    /// torn down.
    /// </summary>
    [SerializeField, HideInInspector]
    private Bounds _localBounds;
    public Bounds localBounds
    {
        get
        {
            return _localBounds;
        }
    }
    public Bounds worldBounds
    {
        get
        {
            // Computed again on each read from the current transform.
            return _localBounds.Tranform(transform.localToWorldMatrix);
        }
    }
    private Bounds CaclulateLocalBounds()
    {
        Bounds localBounds = new Bounds();
        // The first spline's bounds are taken as the start, so the default zero-size box at the
        // origin is never encapsulated. With no lanes, that zero-size box is returned.
        if (laneSplines.Count > 0)
        {
            for (int i = 0; i < laneSplines.Count; i++)
            {
                var spl = GetCachedSpline(laneSplines[i]);
                var bounds = spl.GetBounds(transform.worldToLocalMatrix);
                if (i == 0)
                {
                    localBounds = bounds;
                }
                else
                {
                    localBounds.Encapsulate(bounds);
                }
            }
        }
        return localBounds;
    }




	/// <summary>
	/// Loads layer assets through ResMan for one fixed theme context and wraps them in AssetTokens.
	/// </summary>
	public class ThemedAssetFactory : IAssetPool, IThemedAssetPool
	{
		public ResourceMan.Context themeContext;

		public ThemedAssetFactory( ResourceMan.Context pThemeContext )
		{
			themeContext = pThemeContext;
		}

		public bool TryTake(string pAssetPath, out AssetToken pAssetToken)
		{
			UnityEngine.Object obj;
			// A failed load sets the token to null and returns false instead of logging.
			if( !ResourceMan.ResMan.Instance.TryLoadObjectWithContext<UnityEngine.Object>(themeContext, pAssetPath, out obj) )
			{
				pAssetToken = null;
				return false;
			}
			pAssetToken = AssetToken.InstantiateFromReference(this, obj);
			return true;
		}

		public void Take(string pAssetPath, out AssetToken pAssetToken)
		{
			// Logs an error and returns a null token for an empty path; a failed load also logs,
			// with the token already set to null by TryTake.
			if (string.IsNullOrEmpty(pAssetPath))
			{
				Debug.LogError("[TrackBuilder] ThemedAssetFactory.Take: Expected non-null AssetPath to Take");
				pAssetToken = null;
				return;
			}
			if( !TryTake(pAssetPath, out pAssetToken) )
			{
				Debug.LogError("[TrackBuilder] ThemedAssetFactory: Expected: " + pAssetPath + " to be exist. Current context:" + currentContext  );
				return;
			}
		} 

		public ResourceMan.Context currentContext
		{
			get
			{
				return themeContext;
			}
		}

		public void Return(AssetToken pToken)
		{
			// Returning a token destroys it; nothing is kept for reuse.
			pToken.Destroy();
		}
	}
}
//! Helper struct to return spline results
public struct ClosestSplineResult
{
    public TrackRefSpline spline;
    public float tf;
    public float distanceSqToSpline;

    /// <summary>
    /// A default result has a null spline, which is how the closest-point searches report that
    /// nothing was found.
    /// </summary>
    public bool HasResult() { return spline != null; }
}
