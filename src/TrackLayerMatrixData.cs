using UnityEngine;
using System.Collections.Generic;
using ResourceMan;

public class TrackLayerMatrixData : MonoBehaviour, ValidationUtility.IValidatable
{
    [System.Serializable]
    public class LayerEntry
    {
        [ResManAsset(@"Prefabs/Track Layers/", ".prefab", null, null)]
        public string trackLayerPath;
        public bool ignoreLayer = false;
        public List<bool> enabled = new List<bool>();
    }

    [System.Serializable]
    public class TrackSetEntry
    {
        public string name;
        [ResManAsset(@"Prefabs/Track Prefabs", ".prefab", null, null)]
        public List<string> tracks = new List<string>();
    }

    private Dictionary<string, LayerEntry> layersMap;

    [HideInInspector]
    public List<TrackSetEntry> trackSets = new List<TrackSetEntry>();
    [HideInInspector]
    public List<LayerEntry> layers = new List<LayerEntry>();

    /// <summary>
    /// Add a track set to each layer
    /// </summary>
    /// <param name="pTrack"></param>
    public void AddTrackSet(TrackSetEntry pTrack)
    {
        InsertTrackSet(trackSets.Count, pTrack);
    }

    public void InsertTrackSet(int pIndex, TrackSetEntry pTrack)
    {
        trackSets.Insert(pIndex, pTrack);
        for (int i = 0; i < layers.Count; ++i)
        {
            LayerEntry layer = layers[i];
            layer.enabled.Insert(pIndex, false);
        }
    }

    public void RemoveTrackSet(int pIndex)
    {
        trackSets.RemoveAt(pIndex);
        for (int i = 0; i < layers.Count; ++i)
        {
            LayerEntry layer = layers[i];
            layer.enabled.RemoveAt(pIndex);
        }
    }

    public void SwapTrackSet(int pIndexA, int pIndexB)
    {
        TrackSetEntry tempA = trackSets[pIndexA];
        trackSets[pIndexA] = trackSets[pIndexB];
        trackSets[pIndexB] = tempA;
        for (int i = 0; i < layers.Count; ++i)
        {
            LayerEntry layer = layers[i];
            bool tempB = layer.enabled[pIndexA];
            layer.enabled[pIndexA] = layer.enabled[pIndexB];
            layer.enabled[pIndexB] = tempB;
        }
    }

    /// <summary>
    /// Finds the layer entry in a TrackLayerMatrixData for the track layer path. Returns null if the entry is not found.
    /// </summary>
    /// <remarks>
    /// This is usually due to a merge and when the art team add new tracks.
    /// </remarks>
    /// <param name="pTrackLayerPath">P track layer path.</param>
    public LayerEntry FindLayerEntry(string pTrackLayerPath)
    {
        if (layersMap == null)
        {
            layersMap = new Dictionary<string, LayerEntry>();
            for (int i = 0; i < layers.Count; ++i)
            {
                layersMap.Add(layers[i].trackLayerPath, layers[i]);
            }
        }
        LayerEntry entry;
        if(layersMap.TryGetValue(pTrackLayerPath, out entry))
        {
            return entry;
        }
        return null;
    }

    /// <summary>
    /// Add a track layer to each track set row
    /// </summary>
    /// <param name="pTrackLayerPath"></param>
    public void AddLayer(string pTrackLayerPath)
    {
        LayerEntry layer = new LayerEntry();
        layer.trackLayerPath = pTrackLayerPath;
        layer.enabled = new List<bool>(trackSets.Count);
        while (layer.enabled.Count < trackSets.Count)
        {
            layer.enabled.Add(false);
        }

        layers.Add(layer);
        layersMap = null;
    }

    public void RemoveLayer(LayerEntry entry)
    {
        layers.Remove(entry);
        layersMap = null;
    }

    /// <summary>
    /// List all the track prefab paths this layer is allowed to be applied on, aggregating all the track set entries for each column where the track layer is enabled
    /// </summary>
    /// <param name="pLayerPath"></param>
    public List<string> GetTracksForLayer(string pLayerPath)
    {
        LayerEntry layer = FindLayerEntry(pLayerPath);
        List<string> tracks = new List<string>();
        if(layer == null || layer.ignoreLayer)
        {
            return tracks;
        }
        for (int i = 0; i < trackSets.Count; ++i)
        {
            TrackSetEntry set = trackSets[i];

            if (layer.enabled[i])
            {
                tracks.AddRange(set.tracks);
            }
        }

        return tracks;
    }

    /// <summary>
    /// List the track prefab paths each layer is allowed to be applied on, keyed by track layer path
    /// </summary>
    public Dictionary<string, List<string>> GetTracksForAllLayers()
    {
        Dictionary<string, List<string>> tracksPerLayer = new Dictionary<string, List<string>>();
        for (int i = 0; i < layers.Count; ++i)
        {
            List<string> tracks = GetTracksForLayer(layers[i].trackLayerPath);
            tracksPerLayer.Add(layers[i].trackLayerPath, tracks);
        }
        return tracksPerLayer;
    }

    #region IVALIDATABLE INTERFACE
    public void RunValidation ()
    {
        this.ValidateEntryCount();
    }
    #endregion

    // There is a one-to-one count
    // between layer.enabled and trackSets. This method is just here
    // to guard against an ID10T issue where the art team saved
    // the serialized asset after there was a track set count mismatch
    // resulting from a bad merge.
    // INVARIANT: layer.enabled.Count == trackSets.Count for all layers
    public void ValidateEntryCount ()
    {
        // the case where array is null
        // happens if the asset is mid-migration, like
        // when the array has been deleted but the
        // migration is pending on this atom being instantiated
        if (this.layers == null)
        {
            return;
        }

        for (int i = 0; i < this.layers.Count; i++)
        {
            if (this.layers[i].enabled.Count != this.trackSets.Count)
            {
                throw new ValidationException("Track Set number(" + this.trackSets.Count + ") does not match Layer entry information (" + this.layers[i].enabled.Count + ")! Has SVN been merged? You will need to revert any merge, and re-apply your changes."
                                              , this.gameObject
                                              , null);
            }
        }
    }
}
