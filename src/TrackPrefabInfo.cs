/*
 * Names a track prefab and how many pooled instances to pre-build.
 */
using UnityEngine;

[System.Serializable]
public class TrackPrefabInfo
{
    [ResourceMan.ResManAsset("Prefabs/Track Prefabs/", ".prefab", null, null)]
    public string  trackPrefabPath;
    public int     instances;
}
