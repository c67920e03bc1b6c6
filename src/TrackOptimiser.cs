/*
 * Counts, for each frame and each track object data type, how many objects were enabled and
 * disabled, and answers whether a type is still under its per-frame limit. Counts go into the
 * current slot of a ring of FrameInfo records. Each LateUpdate folds that slot into a running
 * peak, moves to the next slot and clears it. The checks count nothing, so callers check first and
 * then report the action through OnTrackObjectEnabled or OnTrackObjectDisabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TrackOptimiser : SingletonMonoBehaviour<TrackOptimiser>
{
	public enum eObjectType
	{
		TrackObject,
		Breakable,
		JumpPath,
		LaneWalker,
		PickupPath,
		RespawnTrigger,
		SidePopper,
		Train,
		TriggerObject,
        PlaceholderPickup,
        GrindObject,
    }
    /// <summary>
    /// Position i must match value i of eObjectType, because Awake maps each type to the enum by
    /// index. Lookups use the exact runtime type, so subclasses are not found.
    /// </summary>
    public static Type[] kObjectDataTypes = new Type[]
    {
        typeof(TrackObjectData),
        typeof(BreakableObjectData),
        typeof(JumpPathData),
        typeof(LaneWalkerDataV2),
        typeof(PickupPathData),
        typeof(RespawnTriggerData),
        typeof(SidePopperData),
        typeof(TrainDataV2),
        typeof(TriggerObjectData),
        typeof(PlaceholderPickupData),
        typeof(GrindObjectData),
    };

	private Dictionary<Type, eObjectType> objectTypeMap;

    /// <summary>
    /// Holds the per-type peak of every frame since the last Reset, not just the frames still in
    /// the ring.
    /// </summary>
    [HideInInspector][SerializeField] public FrameInfo frameHistoryMax;
    [HideInInspector][SerializeField] private FrameInfo[] frameHistory;
    private int frameHistoryPos;

    [Serializable]
    public class TypeCounts
    {
        [SerializeField] public int[] typeCounts = new int[kObjectDataTypes.Length];

		public void Reset()
		{
			for (int i = 0; i < typeCounts.Length; i++)
			{
				typeCounts[i] = 0;
			}
		}

		public void Max(TypeCounts pOther)
		{
			for (int i = 0; i < typeCounts.Length; i++)
			{
				if (pOther.typeCounts[i] > typeCounts[i])
				{
					typeCounts[i] = pOther.typeCounts[i];
				}
			}
		}
	}


    [Serializable]
	public class FrameInfo
    {
        [SerializeField] public int totalEnabled;
        [SerializeField] public int totalDisabled;
        [SerializeField] public int[] enabled = new int[kObjectDataTypes.Length];
        [SerializeField] public int[] disabled = new int[kObjectDataTypes.Length];

		/// <summary>
		/// This also zeroes both totals, which the public Reset relies on.
		/// </summary>
		private void Reset( ref int[] counts )
		{
			totalEnabled = totalDisabled = 0;
			for (int i = 0; i < counts.Length; i++)
			{
				counts[i] = 0;
			}
		}

		public void Max(ref int[] pTarget, int[] pReference)
		{
			for (int i = 0; i < pTarget.Length; i++)
			{
				if (pReference[i] > pTarget[i])
				{
					pTarget[i] = pReference[i];
				}
			}
		}

		public void Reset()
		{
            Reset(ref enabled);
            Reset(ref disabled);
		}

		public void Max(FrameInfo pOther)
		{
			if (pOther.totalEnabled > totalEnabled)
			{
				totalEnabled = pOther.totalEnabled;
			}
			if (pOther.totalDisabled > totalDisabled)
			{
				totalDisabled = pOther.totalDisabled;
			}
            Max(ref enabled, pOther.enabled); 
            Max(ref disabled, pOther.disabled);
		}
	}

    /// <summary>
    /// Sizes the ring in Awake; later changes do not resize it.
    /// </summary>
    public int frameHistorySize = 20;
    [NonSerialized] public bool useLimits = true;
	/// <summary>
	/// A value of -1 means no limit. Any other value is how many actions of that type a frame
	/// allows, so 0 blocks the type. Left at their initial zeros, these arrays block every known
	/// type while useLimits is on.
	/// </summary>
	[HideInInspector] public int[] enableLimits = new int[kObjectDataTypes.Length];
	[HideInInspector] public int[] disableLimits = new int[kObjectDataTypes.Length];

    public override void Awake()
    {
		base.Awake();

        objectTypeMap = new Dictionary<Type, eObjectType>();
        // Dictionary.Add throws on a repeated key, so each type may appear only once in the list.
        for (int i = 0; i < kObjectDataTypes.Length; ++i)
        {
            objectTypeMap.Add(kObjectDataTypes[i], (eObjectType)i);
        }

		frameHistory = new FrameInfo[frameHistorySize];

        for (int i = 0; i < frameHistorySize; ++i)
        {
            frameHistory[i] = new FrameInfo();
        }

        frameHistoryMax = new FrameInfo();

	}

	public void	OnTrackObjectEnabled(ITrackObjectData pData)
	{
		eObjectType lObjectType;
		if (!objectTypeMap.TryGetValue(pData.GetType(), out lObjectType))
		{
			DebugUtil.LogError("[Track] TrackOptimiser Unknown type: " + pData.GetType() + " For object:" + pData.gameObject.name);
			return;
		}

        FrameInfo lFrameInfo = PeekFrameInfo();

        lFrameInfo.totalEnabled++;
        lFrameInfo.enabled[(int)lObjectType]++;
	}

	public bool CanEnableThisFrame(ITrackObjectData pData)
    {
        if (useLimits == false)
            return true;

		eObjectType lObjectType;
		if (!objectTypeMap.TryGetValue(pData.GetType(), out lObjectType))
		{
			DebugUtil.LogError("[Track] TrackOptimiser Unknown type: " + pData.GetType() + " For object:" + pData.gameObject.name);
			// Here unknown types are logged and allowed. In the reporting methods they are logged
			// and not counted.
			return true;
		}

        // With a limit of 3, counts 0 to 2 pass. Once three enables are reported this frame,
        // further checks return false.
        return enableLimits[(int)lObjectType] == -1 || enableLimits[(int)lObjectType] > PeekFrameInfo().enabled[(int)lObjectType];
	}

	public bool CanDisableThisFrame(ITrackObjectData pData)
    {
        if (useLimits == false)
            return true;

        eObjectType lObjectType;
		if (!objectTypeMap.TryGetValue(pData.GetType(), out lObjectType))
        {
			DebugUtil.LogError("[Track] TrackOptimiser Unknown type: " + pData.GetType() + " For object:" + pData.gameObject.name);
			return true;
		}

        return disableLimits[(int)lObjectType] == -1 || disableLimits[(int)lObjectType] > PeekFrameInfo().disabled[(int)lObjectType];
    }

	public void	OnTrackObjectDisabled(ITrackObjectData pData)
	{
		eObjectType lObjectType;
		if (!objectTypeMap.TryGetValue(pData.GetType(), out lObjectType))
		{
			DebugUtil.LogError("[Track] TrackOptimiser Unknown type: " + pData.GetType() + " For object:" + pData.gameObject.name);
			return;
		}

        FrameInfo lFrameInfo = PeekFrameInfo();

        lFrameInfo.disabled[(int)lObjectType]++;
        lFrameInfo.totalDisabled++;
	}

    public FrameInfo PeekFrameInfo()
    {
        return frameHistory[frameHistoryPos];
    }

    private FrameInfo DequeueFrameInfo()
    {
		// Folds the finished frame into the peak before moving on.
		frameHistoryMax.Max(PeekFrameInfo());

		frameHistoryPos++;

        // The position wraps to slot 0. The slot being reused holds the oldest frame in the ring
        // and is cleared for the new frame.
        if (frameHistoryPos >= frameHistory.Length)
        {
            frameHistoryPos = 0;
        }

        FrameInfo lLastFrame = frameHistory[frameHistoryPos];
        lLastFrame.Reset();

        return lLastFrame;
    }

    private void LateUpdate()
    {
        DequeueFrameInfo();
    }

    /// <summary>
    /// Clears the peak and every slot but leaves the current position unchanged.
    /// </summary>
    public void Reset()
    {
		frameHistoryMax.Reset();

        for (int i = 0; i < frameHistorySize; ++i)
        {
            frameHistory[i].Reset();
        }
    }

}
