/*
 * Base data component for objects placed on a track layer spline, holding serialized placement,
 * pooling and visibility settings behind accessors that subclasses may override.
 * GetTotalSplineOffset and the static GetPipeOffset turn the spline offset into a position and
 * rotation, either flat or bent around the pipe curve of the MiderelController instance or prefab.
 * AddAssetPoolRequirements and AddAssetRequirement add prefab path counts into a dictionary that
 * subclasses extend. EvaluateBehaviours chooses Show or Hide from the pickupBehaviour rules
 * against PickupManager state, and MirrorAboutSpline flips paths and offsets to the other side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrackObjectData : MonoBehaviour, ISerializationCallbackReceiver, ValidationUtility.IValidatable, ITrackObjectData
{
    [System.Serializable]
    public class PickupBehaviour
    {
        public eTrackObjectPickup   pickup;
        public int                  minUpgrade;
        public int                  maxUpgrade;
        public eTrackObjectBehaviour behaviour;
        public bool                  limitToSameTrack;
    }

    /// <summary>
    /// Filled once by the static constructor and read by ConvertToPickup, so a value left out of it
    /// makes the indexer throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<eTrackObjectPickup, ePickups> trackPickupMap;

    [SerializeField]
    private string _contiguousGroup;

    [SerializeField]
    private bool _indestructable = false;

    [UnityEngine.HideInInspector, UnityEngine.SerializeField]
    private string _modelPrefabPath;

    [UnityEngine.HideInInspector, UnityEngine.SerializeField]
    private string _collisionPrefabPath;

    [UnityEngine.SerializeField, TrackLayerSplinePopup(false)]
    private string _splineName;

    [UnityEngine.SerializeField]
    private float _layerSplineDist;

    // N.B. These are built by trackbuilt but kept cached in dataset for both when we spawn via "spawning only" & after
    // pick up loss when the total distance viewable has shrunk
    [UnityEngine.HideInInspector, UnityEngine.SerializeField]
    private float _poolingRangeMin;

    [UnityEngine.HideInInspector, UnityEngine.SerializeField]
    private float _poolingRangeMax;

    /// <summary>
    /// x goes to GetPipeOffset when usePipeBend is set; y is then a height along the rotated up
    /// axis.
    /// </summary>
    [UnityEngine.SerializeField]
    private Vector2 _splineOffsetPos = new Vector2();

    [UnityEngine.SerializeField]
    private Vector3 _splineOffsetRot = new Vector3();

    [UnityEngine.SerializeField]
    private bool _usePipeBend = false;

    public PickupBehaviour[] pickupBehaviour;

    [UnityEngine.SerializeField, TrackLayerConfig]
    private int _activeConfigs = 134217727;

    // Store in inspector call these from other classes
    [EnumFlagsAttribute(typeof(DecorationLevelFlags)), UnityEngine.SerializeField]
    private DecorationLevelFlags _activeQualities = (DecorationLevelFlags)134217727;

    [UnityEngine.SerializeField, Range(0f, 1f)]
    private float _chance = 1f;

    #region Accessored fields
    public string modelPrefabPath {get{return _modelPrefabPath;} set{_modelPrefabPath = value;}}
    public string collisionPrefabPath {get{return _collisionPrefabPath;} set{_collisionPrefabPath = value;}}

    public float chance {get{return _chance;} set{_chance = value;}}

    public bool indestructable { get { return _indestructable; } set { _indestructable = value; } }

    public virtual eTrackObjectSkyMode skyMode { get { return eTrackObjectSkyMode.Floor; } }

    public virtual bool visibleDuringBoost { get { return true; } }
    public virtual bool destroyOnBoostEnd { get { return true; } }


    public int activeConfigs { get { return _activeConfigs; } set { _activeConfigs = value; } }
    public DecorationLevelFlags activeQualityFlags { get { return _activeQualities; } set { _activeQualities = value; } }
    public string splineName { get { return _splineName; } set { _splineName = value; } }
    public float layerSplineDist { get { return _layerSplineDist; } set { _layerSplineDist = value; } }
    public virtual float poolingRangeMin { get { return _poolingRangeMin; } set { _poolingRangeMin = value; } }
    public virtual float poolingRangeMax { get { return _poolingRangeMax; } set { _poolingRangeMax = value; } }

    public Vector2 splineOffsetPos { get { return _splineOffsetPos; } set { _splineOffsetPos = value; } }
    public Vector3 splineOffsetRot { get { return _splineOffsetRot; } set { _splineOffsetRot = value; } }
    public bool usePipeBend { get { return _usePipeBend; } set { _usePipeBend = value; } }

    public string contiguousGroup { get { return _contiguousGroup; } set { _contiguousGroup = value; } }

    #endregion

    /// <summary>
    /// With pipe bend, the point is placed on the pipe curve at x and raised by y along the rotated
    /// up axis, so the height follows the pipe's roll; splineOffsetRot is then applied in that
    /// rolled frame. Without it, the offset and rotation are used as given, with z set to 0.
    /// </summary>
    public virtual void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
    {

        if (this.usePipeBend)
        {
            TrackObjectData.GetPipeOffset(this.splineOffsetPos.x, out posOffset, out rotOffset);
            posOffset += rotOffset * new Vector3(0, this.splineOffsetPos.y, 0);
            rotOffset = rotOffset * Quaternion.Euler(this.splineOffsetRot);
        }
        else
        {
            posOffset = this.splineOffsetPos;
            rotOffset = Quaternion.Euler(this.splineOffsetRot);
        }
    }
    #region ITrackObjectData

    /// <summary>
    /// These explicit interface members forward to the MonoBehaviour's own name, gameObject and
    /// transform.
    /// </summary>
    string ITrackObjectData.name
    {
        get { return base.name; }
        set { base.name = value; }
    }

    UnityEngine.GameObject ITrackObjectData.gameObject
    {
        get { return this.gameObject; }
    }

    UnityEngine.Transform ITrackObjectData.transform
    {
        get { return this.transform; }
    }

    #endregion


    /// <summary>
    /// Empty paths are skipped, so no null key reaches AddAssetRequirement.
    /// </summary>
    public virtual void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
        // Model
        if (!string.IsNullOrEmpty(modelPrefabPath))
            AddAssetRequirement(ref pAssetCounts, modelPrefabPath);
        // Collision
        if (!string.IsNullOrEmpty(collisionPrefabPath))
            AddAssetRequirement(ref pAssetCounts, collisionPrefabPath);
    }

    /// <summary>
    /// Adds delta to an existing count or inserts the path with delta. For example, two calls for
    /// one path with the default delta leave 2.
    /// </summary>
    public static void AddAssetRequirement(ref Dictionary<string, int> pAssetCounts, string prefabPath, int delta = 1)
    {
        if (pAssetCounts.ContainsKey(prefabPath))
            pAssetCounts[prefabPath] += delta;
        else
            pAssetCounts.Add(prefabPath, delta);
    }

    public virtual void AddObjectTypeRequirements(ref Dictionary<Type, int> pObjectCounts, Dictionary<string, TrackLayerCache> pTrackCaches)
    {
    }

    /// <summary>
    /// Pins the offset inside the pipe's tilt range and samples the pipe curve there and 0.1 away.
    /// It returns the sample at the pinned offset as the position, plus a roll about Z that matches
    /// the chord between the two samples.
    /// </summary>
    public static void GetPipeOffset(float splineOffsetX, out Vector3 transformedOffset, out Quaternion rotation)
    {
        MiderelController hc = MiderelController.GetInstanceOrPrefab();

        Vector3 point1;
        Vector3 point2;
        // For example, with m_PipeTiltMax 1 an input of 3 is placed as 1, and -3 is placed as -1.
        float halfMaxPipeTitle = Mathf.Clamp(splineOffsetX, -hc.m_PipeTiltMax, hc.m_PipeTiltMax);


        //Calculate a 'forward looking' rotation vector representing the direction of motion at this offset in the pipe
        if (halfMaxPipeTitle + 0.1f < hc.m_PipeTiltMax)
        {
            // Peeking down the pipe then use this curve
            // Our half way point computation used for both rotation and translation computations
            hc.PipeCurve(halfMaxPipeTitle, out point1, out rotation);
            // The rotation that PipeCurve writes out is overwritten after the branch; only the two
            // points are kept.
            hc.PipeCurve(halfMaxPipeTitle + 0.1f, out point2, out rotation);
            transformedOffset = point1;
        }
        else
        {
            // Hit edge of pipe then use this curve
            hc.PipeCurve(halfMaxPipeTitle - 0.1f, out point1, out rotation);
            // Near the upper limit a forward sample would pass the clamp, so the pair steps back
            // by 0.1 instead. The position is still the sample at the pinned offset.
            hc.PipeCurve(halfMaxPipeTitle, out point2, out rotation);
            transformedOffset = point2;
        }

        // Angle needed to align point 1 to point 2 in the XY-Plane
        rotation = Quaternion.Euler(0, 0, Vector3Utilities.SignedAngle(Vector3.right, point2 - point1, Vector3.forward));
    }

    /// <summary>
    /// No rules gives Show. Otherwise, after the same-track filter, the first rule whose range
    /// holds the current level decides. An enabled pickup gives that rule's behaviour and a
    /// disabled one gives the opposite; any value other than Show is treated as Hide.
    /// </summary>
    public eTrackObjectBehaviour EvaluateBehaviours(TrackBase pParentTrack)
    {
        if (pickupBehaviour == null || pickupBehaviour.Length == 0)
            return eTrackObjectBehaviour.Show;

        // Base return is always big list so if for some reason we don't match any 
        //   ranges just go with max value
        var returnBehaviour = eTrackObjectBehaviour.Show;

        for (int ii = 0; ii < pickupBehaviour.Length; ii++)
        {
            // The upgrade level is read for every rule, including rules that the track check then
            // skips.
            ePickups pickup = TrackObjectData.ConvertToPickup(pickupBehaviour[ii].pickup);
            int pickupLevel = PickupManager.Instance.GetPickupUpgrade(pickup);

            // Set return behaviour to list to hide if first or any stuffs fail list and shall /be/ hided
            if (ii == 0)
                returnBehaviour = pickupBehaviour[ii].behaviour == eTrackObjectBehaviour.Show ? eTrackObjectBehaviour.Hide : eTrackObjectBehaviour.Show;
            // If we have to limit to the track we spawned on
            if (pickupBehaviour[ii].limitToSameTrack && GameController.Instance.endlessController.currentNode.trackInstance != pParentTrack)
                continue;

            // Example: the single rule {Magnet, 1..3, Show} gives Show at level 2 with Magnet
            // enabled, Hide at level 2 with Magnet disabled, and Hide at level 0 through the
            // fallback.
            if (pickupBehaviour[ii].minUpgrade <= pickupLevel && pickupLevel <= pickupBehaviour[ii].maxUpgrade)
            {
                if (PickupManager.Instance.IsPickupEnabled(pickup))
                {
                    return pickupBehaviour[ii].behaviour == eTrackObjectBehaviour.Show ? eTrackObjectBehaviour.Show : eTrackObjectBehaviour.Hide;
                }
                else
                {
                    return pickupBehaviour[ii].behaviour == eTrackObjectBehaviour.Show ? eTrackObjectBehaviour.Hide : eTrackObjectBehaviour.Show;
                }
            }
        }

        // The fallback is the inverse of the first rule's behaviour. It is set even when that
        // first rule was skipped by the same-track check.
        return returnBehaviour;
    }

    /// <summary>
    /// Registers pDelegate once per non-null rule, keyed by the converted pickup. Remove it with
    /// RemovePickupDelegateForBehaviours using the same delegate.
    /// </summary>
    public void AddPickupDelegateForBehaviours(PickupManager.PickupStateChanged pDelegate)
    {
        if (pickupBehaviour == null || pickupBehaviour.Length == 0)
            return;

        for (int ii = 0; ii < pickupBehaviour.Length; ii++)
        {
            if (pickupBehaviour[ii] != null)
            {
                ePickups pickup = TrackObjectData.ConvertToPickup(pickupBehaviour[ii].pickup);
                PickupManager.Instance.AddPickupEventDelegate(pickup, pDelegate);
            }
        }
    }

    public void RemovePickupDelegateForBehaviours(PickupManager.PickupStateChanged pDelegate)
    {
        // Note - can be called on destroy of any track object when pickuo manager might already be destroyed (e.g. on exit game)
        if (PickupManager.Instance != null && pickupBehaviour != null)
        {
            for (int ii = 0; ii < pickupBehaviour.Length; ii++)
            {
                if (pickupBehaviour[ii] != null)
                {
                    ePickups pickup = TrackObjectData.ConvertToPickup(pickupBehaviour[ii].pickup);
                    PickupManager.Instance.RemovePickupEventDelegate(pickup, pDelegate);
                }
            }
        }
    }

    /// <summary>
    /// Maps the seven track pickup values to pickups. Any value absent here cannot be converted.
    /// </summary>
    static TrackObjectData()
    {
        TrackObjectData.trackPickupMap = new Dictionary<eTrackObjectPickup, ePickups>();
        TrackObjectData.trackPickupMap.Add(eTrackObjectPickup.Rocket, ePickups.Rocket);
        TrackObjectData.trackPickupMap.Add(eTrackObjectPickup.Magnet, ePickups.Magnet);
        TrackObjectData.trackPickupMap.Add(eTrackObjectPickup.ScoreMultiplier, ePickups.ScoreMultiplier);
        TrackObjectData.trackPickupMap.Add(eTrackObjectPickup.CoinJump, ePickups.CoinJump);
        TrackObjectData.trackPickupMap.Add(eTrackObjectPickup.DoubleJump, ePickups.DoubleJump);
        TrackObjectData.trackPickupMap.Add(eTrackObjectPickup.BoostStart, ePickups.BoostStart);
        TrackObjectData.trackPickupMap.Add(eTrackObjectPickup.TrickGrind, ePickups.TrickGrind);
    }

    public static ePickups ConvertToPickup(eTrackObjectPickup pTrackObjectPickup)
    {
        return TrackObjectData.trackPickupMap[pTrackObjectPickup];
    }

    /// <summary>
    /// Model and collision paths go through TryMirrorAssetPath, and its out value is written back
    /// to the field. The x offset is negated and the rotation is mirrored across the YZ plane. The
    /// stored Euler angles come from eulerAngles, so they may differ in form from the input while
    /// giving the same rotation.
    /// </summary>
    public virtual void MirrorAboutSpline()
    {
        TrackSystemHelper.TryMirrorAssetPath(_modelPrefabPath, out _modelPrefabPath);
        TrackSystemHelper.TryMirrorAssetPath(_collisionPrefabPath, out _collisionPrefabPath);
        
        this.splineOffsetPos = new Vector2(-this.splineOffsetPos.x, this.splineOffsetPos.y);
        this.splineOffsetRot = QuaternionExtenstions.MirrorYZPlane(Quaternion.Euler(this.splineOffsetRot)).eulerAngles;

    }

    /// <summary>
    /// Empty in the base. The subclasses shown call it first and then throw ValidationException on
    /// bad data.
    /// </summary>
    public virtual void RunValidation()
    {
    }
	
     public void OnAfterDeserialize()
    {
        // Treats an all-clear flag set as unset, so it loads as int.MaxValue, active on every
        // quality.
        if ((int)_activeQualities == 0)
            _activeQualities = (DecorationLevelFlags)int.MaxValue;
    }

    public void OnBeforeSerialize()
    {
    }

}
