/*
 * Helper for a parent object whose children are track layers. It activates only the child at
 * index, steps that selection forward or back with wrap-around, or jumps to the next or previous
 * child whose TrackLayer matches a searched difficulty, name fragment or category. Each search
 * writes the chosen child into index, currentName and currentDifficulty, and puts the number of
 * matches in searchCount. Separate batch passes walk every child layer to snap pickup-path offset
 * keys onto fixed values or to remove a named pickup from placeholder lists, setting applyVisuals
 * afterwards.
 */
using UnityEngine;


public class LayerDevelopmentHelper : MonoBehaviour {
    /// <summary>
    /// Position of the selected child under this transform; ActivateItem shows only that child and
    /// every Cycle method moves it with wrap-around.
    /// </summary>
    public int index;
    public string currentName;
    public float currentDifficulty;
    public int shadowCount;

    public bool recieveShadowActive;
    public bool castShadowActive;

    //Indivudal changes to the layer.
    public bool layerSpecificOverride;

    //Name override
    public bool nameOverride;
    /// <summary>
    /// Substring searched for by the name cycles; while it is empty no layer matches, so those
    /// searches leave index unchanged and report a count of 0.
    /// </summary>
    public string searchName = string.Empty;
    //valid layers
    public bool categoryOverride;
    /// <summary>
    /// Compared with exact float equality against TrackLayer.difficultyRating, so 0.5 matches only
    /// a rating stored as exactly 0.5.
    /// </summary>
    public float searchDifficulty;
    /// <summary>
    /// Set once a search pass has taken its first match, so later matches in the same pass are only
    /// counted, not selected.
    /// </summary>
    private bool lockIndex;
    /// <summary>
    /// Number of matching layers found by the last search pass, including matches after the one
    /// that was selected.
    /// </summary>
    public int searchCount;

    /// <summary>
    /// The category search needs categoryFlags to equal this whole flag set; a layer with one extra
    /// or one missing flag does not match.
    /// </summary>
    [EnumFlags(typeof(LayerCategory))]
    public LayerCategory searchCategoryInclude;

    public int targetLayer;
    public bool applyVisuals;

    /// <summary>
    /// Model name removed by EditPickPlaceholders; while it is null or empty nothing is removed.
    /// </summary>
    public string pickupName;

    /// <summary>
    /// Tolerance for CleanCoinPaths: a key within this distance of 0, 1.5, 3, -1.5 or -3 is snapped
    /// onto that value.
    /// </summary>
    public float keyValueRange = .2f;

    /// <summary>
    /// Turns on the child at index and turns off every other child; with an index outside
    /// 0..childCount-1 all children end up inactive.
    /// </summary>
    void ActivateItem()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            child.SetActive(i == index);
        }
    }

    public void CycleNext()
    {

        // Wraps past the last child to 0, e.g. index 4 with 5 children becomes 0. This assumes at
        // least one child, since GetChild(index) is read afterwards.
        index++;
        if (index >= transform.childCount)
        {
            index = 0;
        }

        ActivateItem();
        this.currentName = transform.GetChild(index).gameObject.name;
        // A child without a TrackLayer keeps the previous currentDifficulty, so the displayed name
        // and difficulty can belong to different layers.
        if(transform.GetChild(index).gameObject.GetComponent<TrackLayer>() != null)
        {
            this.currentDifficulty = transform.GetChild(index).gameObject.GetComponent<TrackLayer>().difficultyRating;
        }
    }

    public void CyclePrevious()
    {
        // Wraps below 0 to the last child, e.g. index 0 with 5 children becomes 4.
        index--;
        if (index < 0)
        {
            index = transform.childCount - 1;
        }

        ActivateItem();
        currentName = transform.GetChild(index).gameObject.name;
        if (transform.GetChild(index).gameObject.GetComponent<TrackLayer>() != null)
        {
            this.currentDifficulty = transform.GetChild(index).gameObject.GetComponent<TrackLayer>().difficultyRating;
        }
    }

    /// <summary>
    /// Scans forward from the child after index, wrapping, for childCount steps, so the current
    /// child is checked last. The first match becomes the new index, every match adds to
    /// searchCount, and with no match index stays as it was.
    /// </summary>
    public void CylcleDifficultyNext()
    {
        searchCount = 0;
        lockIndex = false;
        int i = index;
        int x = 0;
        while(x++ < transform.childCount)
        {
            i++;
            if(i >= transform.childCount)
            {
                i = 0;
            }

            TrackLayer l = transform.GetChild(i).GetComponent<TrackLayer>();
            if(l != null)
            {
                if(l.difficultyRating == searchDifficulty)
                {
                    if(!lockIndex)
                    {
                        lockIndex = true;
                        index = i;
                        ActivateItem();
                        currentName = l.name;
                        currentDifficulty = l.difficultyRating;
                    }
                    searchCount++;
                }
            }
        }
    }

    public void CylcleDifficultyPrevious()
    {
        searchCount = 0;
        lockIndex = false;
        int i = index;
        // Only childCount-1 steps are taken, so the backward scan stops before returning to the
        // current child and does not count it; e.g. with 4 children and index 1 it visits 0, 3, 2.
        int x = transform.childCount-1;
        while (x-- > 0)
        {
            i--;
            if (i < 0)
            {
                i = transform.childCount-1;
            }

            TrackLayer l = transform.GetChild(i).GetComponent<TrackLayer>();
            if (l != null)
            {
                if (l.difficultyRating == searchDifficulty)
                {
                    if(!lockIndex)
                    {
                        lockIndex = true;
                        index = i;
                        ActivateItem();
                        currentName = l.name;
                        currentDifficulty = l.difficultyRating;
                    }
                    searchCount++;
                }
            }
        }
    }
    /// <summary>
    /// Same forward scan as CylcleDifficultyNext, matching on a fragment of the layer's GameObject
    /// name.
    /// </summary>
    public void CycleNameNext()
    {
        searchCount = 0;
        lockIndex = false;
        int i = index;
        int x = 0;
        while (x++ < transform.childCount)
        {
            i++;
            if (i >= transform.childCount)
            {
                i=0;
            }

            TrackLayer l = transform.GetChild(i).GetComponent<TrackLayer>();
            if (l != null)
            {
                // Case-sensitive substring test; the empty check keeps an empty search string from
                // matching every layer.
                if (l.name.Contains(searchName) && searchName != string.Empty)
                {
                    if(!lockIndex)
                    {
                        lockIndex = true;
                        index = i;
                        ActivateItem();
                        currentName = l.name;
                        currentDifficulty = l.difficultyRating;
                    }
                    searchCount++;
                }
            }
        }
    }
    /// <summary>
    /// Backward counterpart of CycleNameNext; like the other Previous searches it does not examine
    /// the current child.
    /// </summary>
    public void CycleNamePrevious()
    {
        searchCount = 0;
        lockIndex = false;
        int i = index;
        int x = transform.childCount - 1;
        while (x-- > 0)
        {
            i--;
            if (i < 0)
            {
                i = transform.childCount - 1;
            }

            TrackLayer l = transform.GetChild(i).GetComponent<TrackLayer>();
            if (l != null)
            {
                if (l.name.Contains(searchName) && searchName != string.Empty)
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = i;
                        ActivateItem();
                        currentName = l.name;
                        currentDifficulty = l.difficultyRating;
                    }
                    searchCount++;
                }
            }
        }
    }
    /// <summary>
    /// Same forward scan, matching layers whose category flags equal searchCategoryInclude exactly.
    /// </summary>
    public void CycleCategoryNext()
    {
        searchCount = 0;
        lockIndex = false;
        int i = index;
        int x = 0;
        while (x++ < transform.childCount)
        {
            i++;
            if (i >= transform.childCount)
            {
                i = 0;
            }

            TrackLayer l = transform.GetChild(i).GetComponent<TrackLayer>();
            if (l != null)
            {
                if (l.categoryFlags == searchCategoryInclude)
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = i;
                        ActivateItem();
                        currentName = l.name;
                        currentDifficulty = l.difficultyRating;
                    }
                    searchCount++;
                }
            }
        }
    }

    /// <summary>
    /// Backward category scan, skipping the current child as the other Previous searches do.
    /// </summary>
    public void CycleCategoryPrevious()
    {
        searchCount = 0;
        lockIndex = false;
        int i = index;
        int x = transform.childCount - 1;
        while (x-- > 0)
        {
            i--;
            if (i < 0)
            {
                i = transform.childCount - 1;
            }

            TrackLayer l = transform.GetChild(i).GetComponent<TrackLayer>();
            if (l != null)
            {
                if (l.categoryFlags == searchCategoryInclude)
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = i;
                        ActivateItem();
                        currentName = l.name;
                        currentDifficulty = l.difficultyRating;
                    }
                    searchCount++;
                }
            }
        }
    }



    /// <summary>
    /// Returns null when index is past the last child or when the selected child has no TrackLayer.
    /// </summary>
    public TrackLayer GetCurrent()
    {
        TrackLayer layer = null;
        if (index < transform.childCount)
        {
            layer = transform.GetChild(index).gameObject.GetComponent<TrackLayer>();
        }
        return layer;
    }


    public void ApplyShadowChanges()
    {
        shadowCount = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
			GameObject childGO = transform.GetChild(i).gameObject;
			throw new System.Exception("TrackLayerSplineScatter has been replaced by ScatterSplineData, ScatterSplineLayerView & ScatterSplineTrackView, is this code redundant?");
        }
        if (shadowCount == 0)
        {
            Debug.Log("[TrackBuilder] No changes were made. Either the object already match their target settings or if you are using the layer overide the object's mesh renderers may not be in the target layer.");
        }
        else
        {
            Debug.Log("[TrackBuilder] Changed Shadow Settings on: " + this.shadowCount + " objects within the track layers.");
        }
    }


    /// <summary>
    /// For every PickupPathData under every child layer, inactive objects included, rebuilds
    /// splineOffsetCurveX so that each key near one of the fixed offsets is snapped onto it and
    /// finite tangents change sign.
    /// </summary>
    public void CleanCoinPaths()
    {
        // Running total across all layers; the log after each layer shows this cumulative count,
        // not that layer's own.
        int totalObjs = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject childGO = transform.GetChild(i).gameObject;
            TrackLayer layer = childGO.GetComponent<TrackLayer>();
            
            foreach (PickupPathData pathData in childGO.GetComponentsInChildren<PickupPathData>(true))
            {
                if (pathData.splineOffsetCurveX != null)
                {
                    // A new key array is filled and then assigned as a new AnimationCurve,
                    // replacing the whole curve at once.
                    Keyframe[] keyframes = new Keyframe[pathData.splineOffsetCurveX.length];
                    for(int x = 0; x < pathData.splineOffsetCurveX.length; x++)
                    {
                        // Targets are tested in the order 0, 1.5, 3, -1.5, -3 and the first hit
                        // wins; e.g. with a range of 0.2, a key of 1.38 is 0.12 from 1.5 and
                        // becomes 1.5, while 2.1 matches none.
                        if (Mathf.Abs(pathData.splineOffsetCurveX.keys[x].value) < keyValueRange)
                        {                            
                            totalObjs++;
                            Debug.Log(pathData.splineOffsetCurveX.keys[x].time + "..." + pathData.splineOffsetCurveX.keys[x].value);
                            keyframes[x].value = 0;
                        }

                        else if (Mathf.Abs(pathData.splineOffsetCurveX.keys[x].value - 1.5f) < keyValueRange)
                        {
                            totalObjs++;
                            Debug.Log(pathData.splineOffsetCurveX.keys[x].time + "..." + pathData.splineOffsetCurveX.keys[x].value);
                            keyframes[x].value = 1.5f;
                        }
                        else if (Mathf.Abs(pathData.splineOffsetCurveX.keys[x].value - 3) < keyValueRange)
                        {
                            totalObjs++;
                            Debug.Log(pathData.splineOffsetCurveX.keys[x].time + "..." + pathData.splineOffsetCurveX.keys[x].value);
                            keyframes[x].value = 3.0f;
                        }
                        else if (Mathf.Abs(pathData.splineOffsetCurveX.keys[x].value - -1.5f) < keyValueRange)
                        {
                            totalObjs++;
                            Debug.Log(pathData.splineOffsetCurveX.keys[x].time + "..." + pathData.splineOffsetCurveX.keys[x].value);
                            keyframes[x].value = -1.5f;
                        }
                        else if (Mathf.Abs(pathData.splineOffsetCurveX.keys[x].value - -3) < keyValueRange)
                        {
                            totalObjs++;
                            Debug.Log(pathData.splineOffsetCurveX.keys[x].time + "..." + pathData.splineOffsetCurveX.keys[x].value);
                            keyframes[x].value = -3.0f;
                        }
                        else
                        {
                            // Keys far from every target are logged and copied unchanged.
                            Debug.Log("FOUND INCORRECT KEY VAlUE!!!!!!..." + pathData.splineOffsetCurveX.keys[x].time + "..." + pathData.splineOffsetCurveX.keys[x].value);
                            keyframes[x].value = pathData.splineOffsetCurveX.keys[x].value;
                        }
                        keyframes[x].time = pathData.splineOffsetCurveX.keys[x].time;
                        // Infinite tangents are kept as they are, while finite ones are negated,
                        // e.g. an inTangent of 0.4 becomes -0.4.
                        if (float.IsInfinity(pathData.splineOffsetCurveX.keys[x].inTangent))
                        {
                            keyframes[x].inTangent = (pathData.splineOffsetCurveX.keys[x].inTangent);
                        }
                        else
                        {
                            keyframes[x].inTangent = -(pathData.splineOffsetCurveX.keys[x].inTangent);
                        }

                        if (float.IsInfinity(pathData.splineOffsetCurveX.keys[x].outTangent))
                        {
                            keyframes[x].outTangent = (pathData.splineOffsetCurveX.keys[x].outTangent);
                        }
                        else
                        {
                            keyframes[x].outTangent = -(pathData.splineOffsetCurveX.keys[x].outTangent);
                        }
                    }
                    pathData.splineOffsetCurveX = new AnimationCurve(keyframes);
                }
            }
            Debug.Log("Objects Found: " + totalObjs);
            // Set after each layer's pass, inside the loop.
            applyVisuals = true;
        }
    }


    /// <summary>
    /// Removes pickupName from PlaceholderPickupData.validPickupModels and
    /// JumpPathData.placeholderPickups under every child layer, inactive objects included, and logs
    /// each layer where something was removed.
    /// </summary>
    public void EditPickPlaceholders()
    {
        int totalObjs = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject childGO = transform.GetChild(i).gameObject;
            TrackLayer layer = childGO.GetComponent<TrackLayer>();

            foreach (PlaceholderPickupData pathData in childGO.GetComponentsInChildren<PlaceholderPickupData>(true))
            {
                // FindIndex finds only the first match, so a list holding the name twice loses one
                // entry per run. This local index is separate from the selection field.
                int index = pathData.validPickupModels.FindIndex(isName);
                if (index != -1 && !string.IsNullOrEmpty(pickupName))
                {
                    pathData.validPickupModels.RemoveAt(index);

                    Debug.Log("Layer: " + childGO);
                    totalObjs++;
                }

            }
            foreach (JumpPathData pathData in childGO.GetComponentsInChildren<JumpPathData>(true))
            {
                int index = pathData.placeholderPickups.FindIndex(isName);
                if (index != -1 && !string.IsNullOrEmpty(pickupName))
                {
                    pathData.placeholderPickups.RemoveAt(index);

                    Debug.Log("Layer: " + childGO);
                    totalObjs++;
                }
            }
        }
        Debug.Log("[TrackBuilder] Found: " + totalObjs + " Objects");
        applyVisuals = true;
    }

    /// <summary>
    /// Predicate for FindIndex: exact, case-sensitive equality with pickupName.
    /// </summary>
    private bool isName(string name)
    {
        return name == pickupName;
    }

    public void ConvertOldLayerObjects()
    {
        int totalObjs = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject childGO = transform.GetChild(i).gameObject;
            TrackLayer layer = childGO.GetComponent<TrackLayer>();

                foreach (PlaceholderPickupData pathData in childGO.GetComponentsInChildren<PlaceholderPickupData>(true))
            {
            }

        }
        Debug.Log("[TrackBuilder] Found: " + totalObjs + " Objects");
        applyVisuals = true;
    }
}
