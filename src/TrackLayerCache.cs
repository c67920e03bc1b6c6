using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Fit parameters for one track layer on one track instance, all computed once in the constructor
/// from that instance.
/// </summary>
public class TrackLayerCache
{
    public string sourceLayerPath; //The track layer path of this track layer

    public TrackLayer sourceLayer; //The track layer that this cache is based on

    public string trackPrefabPath; //The track this cache is fitted for
    public TrackBase trackPrefab;

    public TrackBase trackInstance; //The track this cache is fitted for
    public float trackLength; //The approximated length of the track
    public int iterations; //The number of times this track layer should repeat
    public float scale; //The scale this track layer requires to fit a single iteration onto a single instance of the track for these parameters

    public TrackLayerCache(string pLayerPath, TrackLayer pLayerPrefab, string pTrackPath, TrackBase pTrackPrefab, TrackBase pTrackInstance)
    {
        // Only a DynamicTrack has a path length to fit against. Scale and iteration count come
        // from the layer's fill mode and its own length compared with that path length.
        if(pTrackInstance is DynamicTrack)
        {
            this.trackLength = (pTrackInstance as DynamicTrack).dynamicPath.Length;
            DeformToSpline.CalculateScaleAndIterations(pLayerPrefab.dynamicFillMode, trackLength, pLayerPrefab.dynamicLength,
                out scale, out iterations);
        }
        else
        {
            // Any other track uses the depth of its local bounds as its length and takes exactly
            // one unscaled iteration of the layer.
            this.trackLength = pTrackInstance.localBounds.size.z;
            this.iterations = 1;
            this.scale = 1;
        }
        this.trackInstance = pTrackInstance;
        this.sourceLayerPath = pLayerPath;
        this.sourceLayer = pLayerPrefab;
        this.trackPrefabPath = pTrackPath;
        this.trackPrefab = pTrackPrefab;
    }

    private class Bucket
    {
        Vector3 trackPos; //The position of the track node this represents
        TrackObjectData[] datas;
    }
}

public class AssetRequirement
{
    public string assetPath;
    public int maxInstances; //The maximum number of instances of this asset needed at any time
    /// <summary>
    /// Maps layerPaths to count of instances of this asset needed at any time by that TrackLayer
    /// </summary>
    public Dictionary<string, int> layerInstanceMap = new Dictionary<string, int>(); 
}

public class TypeRequirement
{
    public Type type;
    public int maxInstances; //The maximum number of instances of this asset needed at any time
    /// <summary>
    /// Maps layerPaths to count of instances of this asset needed at any time by that TrackLayer
    /// </summary>
    public Dictionary<string, int> layerInstanceMap = new Dictionary<string, int>(); 
}
