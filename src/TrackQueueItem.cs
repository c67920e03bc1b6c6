/*
 * Describes one queued track piece: its prefab path, theme context, approximate length, speed and
 * prefab paths for up to four layers. Clear puts an item back into an unset state so it can be
 * refilled, and CopyFrom overwrites every field from another item.
 */
using UnityEngine;
using System;

[System.Serializable]
public class TrackQueueItem
{
    /// <summary>
    /// Matches the number of values in eLayerId.
    /// </summary>
    public const int kLayerIdMax = 4;
    public enum eLayerId
    {
        BaseMesh,
        Decoration,
        LaneItem,
        BoostLayer
    }

    /// <summary>
    /// Marks the speed as not given; Clear restores it.
    /// </summary>
    public const float kSpeedNotSet = -1;

    [ResourceMan.ResManAsset("Prefabs/Track Prefabs/", ".prefab", null, null)]
	[Header("Name & Theme")]
    public string                   trackPrefabPath;
    public ResourceMan.Context      themeContext;
    public float                    approxLength;

	[ResourceMan.ResManAsset("Prefabs/Track Layers/Base Meshes", ".prefab", null, null)]
	[Header("Layers")]
    public string                   baseMesh;

	[ResourceMan.ResManAsset("Prefabs/Track Layers/Decorations", ".prefab", null, null)]
    public string                   decoration;

	[ResourceMan.ResManAsset("Prefabs/Track Layers/BoostLayers", ".prefab", null, null)]
	public string                   boostLayer;

	[ResourceMan.ResManAsset("Prefabs/Track Layers/LaneItems", ".prefab", null, null)]
    public string                   laneitem;

    public float                    speed = kSpeedNotSet;


    public void Clear()
    {
        baseMesh        = decoration = boostLayer = laneitem = null;
        themeContext    = null;
        speed           = kSpeedNotSet;

        // Clear uses -1 to mark the length as unset, while a new item starts at 0.
        approxLength    = -1f;
        trackPrefabPath = null;        
    }

    /// <summary>
    /// Copies the same fields that Clear resets, so the item ends up matching pItem field for
    /// field.
    /// </summary>
    public void CopyFrom(TrackQueueItem pItem)
    {
        themeContext    = pItem.themeContext;
        speed           = pItem.speed;
        approxLength    = pItem.approxLength;
        trackPrefabPath = pItem.trackPrefabPath;

        baseMesh        = pItem.baseMesh;
        decoration      = pItem.decoration;
        boostLayer      = pItem.boostLayer;
        laneitem        = pItem.laneitem;
    }
}
