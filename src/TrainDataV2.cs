/*
 * Extends LaneWalkerDataV2 with a chain of carriages, each with model, collision and optional
 * pickup prefab paths. AddAssetPoolRequirements reserves three instances of each carriage model
 * and collision and three per pickup slot. AddObjectTypeRequirements reserves one view of the type
 * TrackObjectTrackViewFactory gives for this data. Carriage.GetPickupOffset spreads a carriage's
 * pickups evenly over a fraction of its length, and MirrorAboutSpline and RunValidation extend the
 * base versions over every carriage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrainDataV2 : LaneWalkerDataV2
{
    public const int kTrainObjectRequirementMultiplier = 2;

    [System.Serializable]
    public class Carriage
    {
        [ResourceMan.ResManAsset(null, ".prefab")]
        public string carriageModel;
        [ResourceMan.ResManAsset(null, ".collision.prefab")]
        public string carriageCollision;

        [ResourceMan.ResManAsset("Prefabs/Pickups/", ".prefab")]
        public string pickupModel;

        public float  pickupOffsetY;
        [Range(0f, 1f)]
        public float  pickupStartTf = 0.3f;
        [Range(0f, 1f)]
        public float  pickupEndTf = 0.9f;

        public int    pickupCount = 2; 

        /// <summary>
        /// Spreads pickups evenly from pickupStartTf to pickupEndTf of the length, with both ends
        /// included. With count 2, start 0.3, end 0.9 and length 10, the pickups sit at 3 and 9; a
        /// count of 1 is centred at 6.
        /// </summary>
        public float GetPickupOffsetZ(int pPickup, float pCarriagePickupLength)
        {
            float pickupLerpVal;
            // If we only have one single pickup; put it at forseen middle and not at front of possible pickup area
            if( pickupCount == 1)
            {
                pickupLerpVal = 0.5f;
            }
            else
            {
                pickupLerpVal = (float)pPickup / (float)(pickupCount - 1);
            }
            
            float pickupLength = (pickupEndTf - pickupStartTf) * pCarriagePickupLength;
            return pickupLerpVal * pickupLength + pickupStartTf * pCarriagePickupLength;
        }

        /// <summary>
        /// x stays 0, and the height adds the carriage offset to the global offset.
        /// </summary>
        public Vector3 GetPickupOffset(int pPickup, float pCarriagePickupLength, float pGlobalOffsetY)
        {
            return new Vector3(0, this.pickupOffsetY + pGlobalOffsetY, GetPickupOffsetZ(pPickup, pCarriagePickupLength));
        }
    }

    public Carriage[] carriageData;

    public float kMaxCarriageLength = 10;

    public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
        base.AddAssetPoolRequirements(ref pAssetCounts, pMaxViewableDistance);

        // A null array logs a warning and stops after the base counts have been added.
        if (carriageData == null)
        {
            Debug.LogWarning("OLd carriage data needs converting");
            return;
        }

        // Model
        for (int ii = 0; ii < carriageData.Length; ii++)
        {
            Carriage carriage = carriageData[ii];
            // Each carriage model and collision reserves 3 entries, and each pickup model reserves
            // pickupCount × 3, so pickupCount 2 gives 6.
            if(pAssetCounts.ContainsKey(carriage.carriageModel))
                pAssetCounts[carriage.carriageModel] += 2 + 1;
            else
                pAssetCounts.Add(carriage.carriageModel, 2 + 1);

            if (!string.IsNullOrEmpty(carriage.carriageCollision))
            {
                if(pAssetCounts.ContainsKey(carriage.carriageCollision))
                    pAssetCounts[carriage.carriageCollision] += 2 + 1;
                else
                    pAssetCounts.Add(carriage.carriageCollision, 2 + 1);
            }

            if (!string.IsNullOrEmpty(carriage.pickupModel))
            {
                if (pAssetCounts.ContainsKey(carriage.pickupModel))
                    pAssetCounts[carriage.pickupModel] += carriage.pickupCount * (2 + 1);
                else
                    pAssetCounts.Add(carriage.pickupModel, carriage.pickupCount * (2 + 1));
            }
        }
    }

    public override void AddObjectTypeRequirements(ref Dictionary<Type, int> pObjectCounts, Dictionary<string, TrackLayerCache> pTrackCaches)
    {
        base.AddObjectTypeRequirements(ref pObjectCounts, pTrackCaches);

        // Adds one view instance per train data, of whatever type the factory returns for it.
        var viewType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(this);

        if (pObjectCounts.ContainsKey(viewType))
            pObjectCounts[viewType] += 1;
        else
            pObjectCounts.Add(viewType, 1);
    }

    /// <summary>
    /// Sums carriageLength over the array, skipping null entries; an empty array gives 0.
    /// </summary>
    public static float GetTotalTrainLength(TrainCarriageCollision[] pCarriages)
    {
        float totalLength = 0;
        for (int ii = 0; ii < pCarriages.Length; ii++)
        {
            if (pCarriages[ii] == null)
                continue;

            totalLength += pCarriages[ii].carriageLength;
        }

        return totalLength;
    }

    /// <summary>
    /// The sign of speedFactor as ±1, with zero counted as negative.
    /// </summary>
    public float direction        { get { return this.speedFactor > 0 ? 1f : -1f; } }
 
    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();

        // Carriage is a class, so each out value written to a carriage's fields updates the entry
        // stored in carriageData.
        foreach (var carriage in carriageData)
        {
            TrackSystemHelper.TryMirrorAssetPath(carriage.carriageModel, out carriage.carriageModel);
            TrackSystemHelper.TryMirrorAssetPath(carriage.carriageCollision, out carriage.carriageCollision);
            TrackSystemHelper.TryMirrorAssetPath(carriage.pickupModel, out carriage.pickupModel);
        }
    }

    public override void RunValidation()
    {
        base.RunValidation();

        if (this.carriageData != null)
        {
            for (int ii = 0; ii < this.carriageData.Length; ii++)
            {
                // Throws at the first carriage missing a model or collision, naming its index. A
                // null array passes.
                if (string.IsNullOrEmpty(this.carriageData[ii].carriageModel))
                {
                    throw new ValidationException("Train carriage " + ii + " has not had a model set", this, null);
                }
                if (string.IsNullOrEmpty(this.carriageData[ii].carriageCollision))
                {
                    throw new ValidationException("Train carriage " + ii + " has not had collision set", this, null);
                }
            }
        }
    }
}
