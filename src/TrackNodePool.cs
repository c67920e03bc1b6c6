/*
 * Keeps a stack of pre-built track nodes for one track prefab. Initialise must run before
 * WarmPools: it sets the list's capacity to the requested instance count, and WarmPools builds
 * nodes until the count reaches that capacity. Nodes are taken from and returned to the end of the
 * list, and returned nodes are deactivated and parented back under this object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class TrackNodePool : MonoBehaviour
{
    public TrackBuilder                 parentBuilder;
    public TrackPrefabInfo              trackPrefabInfo;
    public TrackBase                    trackPrefab;

    public List<TrackNode>              available;     
    public float approxTrackLength;
    public int playCount = 0;

    public int count
    {
        get
        {
            return available.Count;
        }
    }

    public void    Initialise(TrackBuilder pParentBuilder, TrackPrefabInfo pTrackPrefabInfo)
    {
        parentBuilder       = pParentBuilder;
        trackPrefabInfo     = pTrackPrefabInfo;        

        // Only the capacity is set here. WarmPools builds until the count reaches it, so an
        // instances value of 0 builds nothing.
        available           = new List<TrackNode>(trackPrefabInfo.instances);
    }

    public IEnumerator WarmPools(YieldTimer timer, Action<float> OnProgressReport = null)
    {
        trackPrefab = ResourceMan.ResMan.Instance.LoadObjectWithTheme<TrackBase>( "Core", trackPrefabInfo.trackPrefabPath );

        if (trackPrefab == null)
        {
            Debug.LogError(string.Format("Cannot find track prefab at: {0}", trackPrefabInfo.trackPrefabPath), gameObject);
            yield break;
        }
        var start = available.Count;
        var built = 0;
        while (available.Count < available.Capacity)
        {
            TrackNode lNewTrackNode         = BuildTrackInstance(trackPrefab, trackPrefabInfo, available.Count + 1);
            lNewTrackNode.name              = trackPrefab.name + " " + (available.Count + 1);
            lNewTrackNode.parentPool        = this;
            available.Add(lNewTrackNode);
            // This is overwritten for each node, so it holds the length of the last node built.
            approxTrackLength = lNewTrackNode.GetApproxLength();
            lNewTrackNode.transform.parent  = transform;


            if (OnProgressReport != null)
                OnProgressReport((float)built / (float)(available.Capacity - start));

            if (timer.ShouldYield())
            {
                // This resumes on a later frame, which spreads construction across frames.
                yield return new WaitForSeconds(0);
                timer.ResumedFromYield();
            }
            built++;
        }
    }    

    private TrackNode    BuildTrackInstance(TrackBase pTrackPrefab, TrackPrefabInfo pInfo, int pInstanceNumber)
    {
        TrackNode   lNode     = new GameObject().AddComponent<TrackNode>();
        lNode.transform.position = Vector3.zero;

        TrackBase   lInstance = GameObject.Instantiate(pTrackPrefab.gameObject).GetComponent<TrackBase>();
        lInstance.name        = pTrackPrefab.name + " " + pInstanceNumber;

        lNode.Initialise(parentBuilder, this, lInstance);

        return lNode;
    }

    public TrackNode TakeFromPool()
    {
        // Nodes are taken from the end, so the most recently returned node is reused first. An
        // empty pool throws.
        TrackNode lPoolItem = available[available.Count - 1];
        available.RemoveAt(available.Count - 1);

        lPoolItem.OnTrackTakenFromPool();

        return lPoolItem;
    }

    public TrackNode Peek()
    {
        // Returns the same item TakeFromPool would return, without removing it or calling its
        // hook.
        return available[available.Count - 1];        
    }

    public void ReturnToPool(TrackNode pNode)
    {
        pNode.OnTrackReturnToToPool();
        pNode.gameObject.SetActive(false);
        pNode.transform.parent = transform;
        available.Add(pNode);
    }
}
