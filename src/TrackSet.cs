/*
 * A component that lists track prefab entries, with a lookup by path.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TrackSet : MonoBehaviour
{
    public List<TrackPrefabInfo>    entries;

    /// <summary>
    /// Uses exact, case-sensitive matching. The first hit wins, and -1 is returned if none match.
    /// </summary>
    public int FindIndexOfTrack(string pTrackPath)
    {
        for (int i = 0; i < entries.Count; ++i)
        {
            if (entries[i].trackPrefabPath == pTrackPath)
                return i;
        }

        return -1;
    }
}
