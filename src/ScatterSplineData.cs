using UnityEngine;
using System;
using System.Collections.Generic;

//make sure this class remains backwards compatible - dont change the names of any fields assigned in inspector
public class ScatterSplineData : MonoBehaviour, ITrackObjectData
{
    //set max array instantiation size for those tracks that are 'optimising' the number
    public const int kMaxObjects = 1024;
    public const float kMaxObjectPerMeterApprox = 0.25f;
    
    public const float kMinScale = 0.05f;

    [UnityEngine.SerializeField, TrackLayerSplinePopup(false)]
    private string _splineName;

    public Vector2 splineOffsetPos = new Vector2();

    [ResourceMan.ResManAsset("Prefabs/Decorations/", ".prefab")]
    public string modelPath;

    [HideInInspector]
    public Bounds modelBounds = new Bounds();
    [HideInInspector]
    public Vector3 objBoundsScale = Vector3.one;

    [EnumFlagsAttribute(typeof(DecorationLevelFlags)), UnityEngine.SerializeField]
    private DecorationLevelFlags _activeQualityFlags;

    [UnityEngine.SerializeField, TrackLayerConfig]
    private int _activeConfigs = 134217727;

    public float repeatLength = 5f;

    [UnityEngine.SerializeField]
    private float _chance;

    [UnityEngine.SerializeField]
    private bool _indestructable = false;
    private eTrackObjectSkyMode _skyMode;

    [HideInInspector]
    public Vector3 nonUniformScale = Vector3.one;

    [HideInInspector]
    public Vector3 nonUniformScaleRange = Vector3.one;

    [HideInInspector]
    public float uniformScale = 1f;

    [HideInInspector]
    public float uniformScaleRange = 1f;

    public float repeatRange = 0;

    public Vector2 positionOffset = Vector2.zero;
    public Vector2 positionRange = Vector2.zero;

    public Vector3 rotationOffset = Vector3.zero;
    public Vector3 rotationRange = Vector3.zero;

    [HideInInspector]
    public bool useNonUniformScale = false;

    public GameController.GameLayersFlags occludedByLayers = GameController.GameLayersFlags.kNone;

    [UnityEngine.SerializeField]
    private float _layerSplineDist;

    #region Accessored fields

    public int activeConfigs { get  { return _activeConfigs; } set { _activeConfigs = value; } }
    public DecorationLevelFlags activeQualityFlags { get { return _activeQualityFlags; } set { _activeQualityFlags = value; } }
    // Note this is not actually used - we always use the chance from the parent decorations data
    public float chance { get { return _chance; } }
    public bool indestructable { get { return _indestructable; } }
    public virtual eTrackObjectSkyMode skyMode { get { return _skyMode; } }

    public bool visibleDuringBoost { get { return true; } }

    public virtual bool destroyOnBoostEnd { get { return false; } }

    public string contiguousGroup { get { return null; } set {} }

    public string splineName { get { return _splineName; } set { _splineName = value; } }
    public float layerSplineDist { get { return 0; } set { _layerSplineDist = value; } }

    /// <summary>
    /// The pooling range covers every float, so this object is never outside it.
    /// </summary>
    public float poolingRangeMin { get { return float.MinValue; } }
    public float poolingRangeMax { get { return float.MaxValue; } }

    #endregion

    /// <summary>
    /// Worst-case density estimate. It uses the smallest scale the random range can produce and the
    /// model's smallest axis, because smaller instances pack more tightly.
    /// </summary>
    public float CaclulateMaxModelInstancesPerMeter()
    {
        Vector3 size = modelBounds.size;
        // Add a little bit of margin in for scale randomisation

        // Find smallest axis to estimate maximum density
        float minVal;
        if(useNonUniformScale)
        {
            var scale = nonUniformScale - Vector3.Scale(objBoundsScale, nonUniformScaleRange) * 0.5f;
            minVal = Mathf.Min(size.x * scale.x, size.y * scale.y, size.z * scale.z);
        }
        else
        {
            var scale = uniformScale - uniformScaleRange * 0.5f;
            var s = Vector3.Scale(objBoundsScale, size);
            minVal = Mathf.Min(s.x * scale, s.y * scale, s.z * scale);
        }
        // The repeat gap is added after each model's length. Example: smallest axis 2,
        // uniformScale 1, range 0.4 gives 2 * 0.8 = 1.6; with repeatLength 5 that is 1 / 6.6,
        // about 0.15 per metre.
        return 1f / (minVal + this.repeatLength);
    }
    
    public void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
        float testDist = 0f;
        float maxInstancesPerMetre = CaclulateMaxModelInstancesPerMeter();
        int height = Mathf.CeilToInt(testDist * maxInstancesPerMetre);

        if (pAssetCounts.ContainsKey(modelPath))
            pAssetCounts[modelPath] += height;
        else
            pAssetCounts.Add(modelPath, height);
    }

    public void AddObjectTypeRequirements(ref Dictionary<System.Type, int> pObjectCounts, Dictionary<string, TrackLayerCache> pTrackCaches)
    {
    }

    public ICurvyBaked GetOffsetSpline(ICurvyBaked pGuide)
    {
        // With no offset, the guide itself is returned instead of a deformed copy.
        if (splineOffsetPos.sqrMagnitude != 0)
            return DeformToSpline.DeformSplineToSpline(pGuide, pGuide.ControlPointCount, pGuide.Granularity, splineOffsetPos, 0f, 1f);

        return pGuide;
    }


    /// <summary>
    /// Callers must size every output array for the largest count this can return, since entries
    /// are written by index without resizing. Returns the number of entries filled, starting at
    /// index 0.
    /// </summary>
    public int ScatterAlongSpline(ref Vector3[] pOutPositions, ref Quaternion[] pOutRotations, ref Vector3[] pOutLocalScales, ref float[] pOutDistanceOffsets, ICurvyBaked pSpline, float pSplineStartDist, float pSplineTargetLength, System.Random pRand)
    {
        Vector3 origin = Vector3.zero;

        //check for model bounds being setup
        if (modelBounds.size.x == 0f || modelBounds.size.y == 0f || modelBounds.size.z == 0f)
            return 0;

        int idx = 0;
        float distanceTraversed = pSplineStartDist;
        // The end is clamped so placement never runs beyond the spline.
        float targetLength = Mathf.Min(pSplineStartDist + pSplineTargetLength, pSpline.Length);
        while (true)
        {
            // idx only advances for placed objects, so this caps output at about 10000 entries
            // when very short repeats would otherwise fill the spline.
            if (idx > 10000)
            {
                Debug.LogError("[TrackBuilder] ScatterSplineData While loop breakout - values give too much repetition", this.gameObject);
                break;
            }

            Vector3 scale;
            if (useNonUniformScale)
            {
                scale.x = nonUniformScale.x + nonUniformScaleRange.x * pRand.NextFloat(-0.5f, 0.5f);
                scale.y = nonUniformScale.y + nonUniformScaleRange.y * pRand.NextFloat(-0.5f, 0.5f);
                scale.z = nonUniformScale.z + nonUniformScaleRange.z * pRand.NextFloat(-0.5f, 0.5f);
            }
            else
            {
                float uScale = uniformScale + uniformScaleRange * pRand.NextFloat(-0.5f, 0.5f);
                scale = new Vector3(uScale, uScale, uScale);
            }

            // Apply offset and rotation (if specified) to determine 3D placement in level space
            Vector2 randPosOffset = new Vector2(positionRange.x * pRand.NextFloat(-0.5f, 0.5f),
                                                positionRange.y * pRand.NextFloat(-0.5f, 0.5f));
            Vector2 offset = (positionOffset + randPosOffset);
             
            Vector3 randRot = new Vector3(rotationRange.x * pRand.NextFloat(-0.5f, 0.5f),
                                          rotationRange.y * pRand.NextFloat(-0.5f, 0.5f), 
                                          rotationRange.z * pRand.NextFloat(-0.5f, 0.5f));
            // The random rotation is applied inside the frame of the fixed rotation offset.
            Quaternion rotationOffset = Quaternion.Euler(this.rotationOffset) * Quaternion.Euler(randRot);

            // Keep track of where the object will be placed
            // Use unrotated world placement to determine extent (leave rotations to the external stuffs to validate)
            Vector3 boundsScale = Vector3.Scale(scale, objBoundsScale);
            Bounds modelScaledWorld = Bounds_Rotate.Rotate(Bounds_ToPoints.Scale(modelBounds, boundsScale, origin), rotationOffset, origin);
            
            // A negative repeatRange counts as zero, so the random jitter only ever moves
            // placement forward.
            distanceTraversed += pRand.NextFloat(0, Mathf.Max(0f, repeatRange));

            // Take repeat length and shift so that min bounds (z) is placed at distance traversed (i.e. visual distribution is closer to u distribution; which is better for all level density calculations for spawning only)
            float modelLength = modelScaledWorld.size.z;
            // Fraction of the model's length behind its pivot, so the back edge lands at
            // distanceTraversed. Example: min.z -1, size.z 4 gives 0.25, so back = d, centre = d +
            // 1, front = d + 4.
            float lengthOffsetT = (origin.z - modelScaledWorld.min.z) / modelLength;

            float centreDist =  distanceTraversed + modelLength * lengthOffsetT;
            float backDist = centreDist - modelLength * lengthOffsetT;
            float frontDist = centreDist + modelLength * (1f - lengthOffsetT);

            // Objects that end before the spline start are skipped without using an output slot.
            if (frontDist < 0f) // Skip if in the past
            {
                distanceTraversed = frontDist + repeatLength;
                continue; 
            }
            // Stops once an object would begin past the clamped end, which is either the requested
            // length or the spline length.
            if (backDist >= targetLength) 
                break; // Break if the end of the muster spline

            float curveT = pSpline.DistanceToTF(centreDist);
            Quaternion splineLocalRot = pSpline.GetOrientationFast(curveT);
            // The 2D offset is turned by the spline orientation, so x and y are relative to the
            // spline's local frame at this point.
            Vector3 origPos = splineLocalRot * offset + pSpline.Interpolate(curveT);

            // The spline orientation goes on the left so configured rotations are relative to the
            // spline, not the world.
            Quaternion rot  = splineLocalRot * rotationOffset;
            
            // Add data to lists of to be spawned stuffs
            pOutPositions[idx] = origPos;
            pOutRotations[idx] = rot;
            pOutLocalScales[idx] = scale;
            // Keep track of relative distance offset 
            pOutDistanceOffsets[idx] = (centreDist - pSplineStartDist);

            idx++;

            // Jump ahead in spline distance to the "frontDist" and then add on the configured repeat distance
            distanceTraversed = frontDist + repeatLength;
        }

        return idx;
    }

    public void MirrorAboutSpline()
    {
        // Mirroring flips only the lateral (x) components; height (y) stays the same.
        splineOffsetPos = new Vector2(-splineOffsetPos.x, splineOffsetPos.y);
        positionOffset = new Vector2(-positionOffset.x, positionOffset.y);
        rotationOffset = QuaternionExtenstions.MirrorYZPlane(Quaternion.Euler(rotationOffset)).eulerAngles;

        TrackSystemHelper.TryMirrorAssetPath(modelPath, out modelPath);
    }


    #region ITrackObjectData

    /// <summary>
    /// Explicit interface members forward to the Unity object's own name, gameObject and transform.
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

}
