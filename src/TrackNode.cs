/*
 * Wraps one TrackBase piece as a node in a tree of connected track pieces, and streams that
 * piece's view assets by distance through four TrackNodeLayerMgr components, one per LayerMgrId.
 * Initialise must run before anything else, because it builds the track instance, bakes the
 * connection caches and creates the layer managers that the other methods index without null
 * checks. Tree-wide operations first walk up to the root with FindRoot, adding each ancestor's
 * length to the distance. They then recurse down through childNodes, subtracting each node's
 * length so every child gets the distance measured from its own start. Two static evaluator
 * instances are shared by every node for searches.
 */
using System.Collections.Generic;

using UnityEngine;
using Debug = UnityEngine.Debug;

public class TrackNode : MonoBehaviour
{
	/// <summary>
	/// Size of layerMgrs. It must equal the number of LayerMgrId values, because Initialise casts
	/// each index to LayerMgrId for the manager's name and the flag tests use bit ii for slot ii.
	/// </summary>
	public const int						kLayerIdMax			= 4;
	
	// ================================================================================

	public interface IEvaluator<T>
	{
		bool Evaluate(T value);
	}

	public enum LayerMgrId
	{
		BaseMesh,
		Decoration,
		LaneItem,
		BoostLayer,
	}

	/// <summary>
	/// Bit ii selects layerMgrs[ii], for example LaneItem = 1 &lt;&lt; 2 = 4. All = 0x7FFF sets the
	/// low 15 bits, so it covers all four layers.
	/// </summary>
	[System.Flags]
	public enum LayerMgrFlags
	{
		BaseMesh											= (1 << (int)LayerMgrId.BaseMesh),
		Decoration											= (1 << (int)LayerMgrId.Decoration),
		LaneItem											= (1 << (int)LayerMgrId.LaneItem),
		BoostLayer											= (1 << (int)LayerMgrId.BoostLayer),
		All													= 0x7FFF,
	}

	// ================================================================================

	public TrackBuilder							parentBuilder;
	public TrackNodePool						parentPool;
	public TrackNode							parentNode;
	public TrackNode[]							childNodes;

	public TrackBase							trackInstance;

	public float								speed;

	/// <summary>
	/// Set by AddTrackLayers and pushed onto the builder's asset pools around every in-range view
	/// update.
	/// </summary>
	public ResourceMan.Context					themeContext			{ get { return _themeContext; } private set { _themeContext = value; } }

	/// <summary>
	/// Read through parentPool on each access, so it needs Initialise to have assigned a pool.
	/// </summary>
	public string								trackPrefabPath			{ get { return parentPool.trackPrefabInfo.trackPrefabPath; } }

	[ SerializeField ]
	private ResourceMan.Context					_themeContext;

	/// <summary>
	/// Indexed by (int)LayerMgrId. The entries stay null until Initialise fills them.
	/// </summary>
	TrackNodeLayerMgr[]							layerMgrs				= new TrackNodeLayerMgr[kLayerIdMax];
	
	// cache for efficient calculations
	float[][]									connectionLengths;

	/// <summary>
	/// Per input/output pair, the rotation that takes the input connection's rotation to the
	/// output's, baked alongside connectionDeltaPositions.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private Quaternion[][]						connectionDeltaRotations;
	[HideInInspector]
	[SerializeField]
	private Vector3[][]							connectionDeltaPositions;

	/// <summary>
	/// Cached in Initialise. It selects spline-based or bounds-based measurement in the length and
	/// travel methods.
	/// </summary>
	public bool									isDynamicTrack;

	// ================================================================================


	// ----------------------------------------------------------------------
	// evaluaters
	// ----------------------------------------------------------------------
	
	private class EvaluateIsTrackBase : IEvaluator<TrackNode>
	{
		/// <summary>
		/// Set through Reset. Matching compares this reference with a node's trackInstance.
		/// </summary>
		public TrackBase				target;
		
		public EvaluateIsTrackBase()
		{
		}
		
		/// <summary>
		/// Returns itself so the shared instance can be retargeted and passed inline, as
		/// FindNodeWithTrack does.
		/// </summary>
		public EvaluateIsTrackBase Reset(TrackBase track)
		{
			target = track;
			return this;
		}
		
		public bool Evaluate(TrackNode node)
		{
			return target == node.trackInstance;
		}
	}
	
	private class EvaluateHasEmptyOutputs : IEvaluator<TrackNode>
	{
		public EvaluateHasEmptyOutputs()
		{
		}
		
		/// <summary>
		/// True when any output slot is unconnected, which marks a tip. A node with no outputs
		/// returns false.
		/// </summary>
		public bool Evaluate(TrackNode node)
		{
			for(int idx = 0; idx < node.childNodes.Length; ++idx)
			{
				if(node.childNodes[idx] == null)
					return true;
			}
			
			return false;
		}
	}

	/// <summary>
	/// Shared by all nodes. EvaluatorIsTrackBase keeps its last target between calls.
	/// </summary>
	private static EvaluateIsTrackBase			EvaluatorIsTrackBase		= new EvaluateIsTrackBase();
	private static EvaluateHasEmptyOutputs		EvaluatorHasEmptyOutputs	= new EvaluateHasEmptyOutputs();

	/// <summary>
	/// Must run before the other members are used. The layer managers are created here, after the
	/// instance is built and its deltas baked.
	/// </summary>
	public void Initialise(TrackBuilder		pParentBuilder,
							TrackNodePool	pParentPool,
							TrackBase		pInstance)
	{
		parentBuilder						= pParentBuilder;
		parentPool							= pParentPool;
		trackInstance						= pInstance;
		// One child slot per output connection. A null slot means that output is open.
		childNodes							= new TrackNode[pInstance.outputConnections.Count];
		isDynamicTrack						= pInstance is DynamicTrack;

		// Reparents the track under this node and resets its local transform, so the piece sits at
		// the node's origin.
		trackInstance.transform.parent		= transform;
		trackInstance.transform.localPosition	= Vector3.zero;
		trackInstance.transform.localScale	= Vector3.one;
		trackInstance.transform.localRotation	= Quaternion.identity;

		trackInstance.parentNode			= this;

		// Any existing built instance is destroyed before BuildInstance creates a fresh one.
		if(trackInstance.HasInstance())
		{
			trackInstance.DestroyInstance();
		}
	
		trackInstance.BuildInstance();
		trackInstance.SetSplineAutoRefresh(false);

		// cache connection lengths
		BakeConnectionDeltas();

		// Each call creates four new child GameObjects, named after their LayerMgrId, and stores
		// them in layerMgrs.
		for(int idx = 0; idx < layerMgrs.Length; ++idx)
		{
			layerMgrs[idx]					= new GameObject("LayerMgr:" + (LayerMgrId)idx).AddComponent<TrackNodeLayerMgr>();
			layerMgrs[idx].transform.parent	= transform;
			layerMgrs[idx].transform.localPosition = Vector3.zero;
			layerMgrs[idx].transform.localRotation = Quaternion.identity;

			layerMgrs[idx].parentNode		= this;
		}
	}

	/// <summary>
	/// Speed and theme are always stored. A null meta leaves that layer manager untouched, and the
	/// config indices pass straight to SetLayer, defaulting to -1.
	/// </summary>
	public void AddTrackLayers(	float				pSpeed,
								ResourceMan.Context	pThemeContext,
								TrackLayerMeta		pLaneItemMeta,
								TrackLayerMeta		pBaseMeshMeta,
								TrackLayerMeta		pBoostLayerMeta		= null,
								TrackLayerMeta		pDecorationMeta		= null,
								int					pLaneItemConfigIdx	= -1,
								int					pBaseMeshConfigIdx	= -1,
								int					pDecorationConfigIdx= -1,
								int					pBoostLayerConfigIdx= -1)
	{
		speed							= pSpeed;
		themeContext					= pThemeContext;

		if(pLaneItemMeta != null)
		{
			layerMgrs[(int)LayerMgrId.LaneItem].SetLayer(pLaneItemMeta, pThemeContext, pLaneItemConfigIdx);
		}

		if(pBaseMeshMeta != null)
		{
			layerMgrs[(int)LayerMgrId.BaseMesh].SetLayer(pBaseMeshMeta, pThemeContext, pBaseMeshConfigIdx);
		}

		if(pDecorationMeta != null)
		{
			layerMgrs[(int)LayerMgrId.Decoration].SetLayer(pDecorationMeta, pThemeContext, pDecorationConfigIdx);
		}

		if(pBoostLayerMeta != null)
		{
			layerMgrs[(int)LayerMgrId.BoostLayer].SetLayer(pBoostLayerMeta, pThemeContext, pBoostLayerConfigIdx);
		}
	}

	/// <summary>
	/// Indexes layerMgrs directly, so it returns null until Initialise has run.
	/// </summary>
	public TrackNodeLayerMgr GetLayerMgr(LayerMgrId id)
	{
		return layerMgrs[(int)id];
	}

	public void OnTrackTakenFromPool()
	{
	}

	/// <summary>
	/// Clears the content of every existing layer manager. Parent and child connections are left as
	/// they are.
	/// </summary>
	public void OnTrackReturnToToPool()
	{
		for(int ii = 0; ii < layerMgrs.Length; ++ii)
		{
			if(layerMgrs[ii] != null)
			{
				layerMgrs[ii].ClearLayer();
			}
		}
	}

	/// <summary>
	/// Skips layers whose bit is missing from pLayers, as well as managers with no layerMeta
	/// assigned.
	/// </summary>
	public void ReturnAllViewObjects(LayerMgrFlags pLayers)
	{
		for(int ii = 0; ii < layerMgrs.Length; ++ii)
		{
			int			testFlag		= (1 << ii);
			if((testFlag & (int)pLayers) != testFlag || layerMgrs[ii].layerMeta == null)
				continue;

			layerMgrs[ii].ReturnAllViewObjects();
		}
	}

	/// <summary>
	/// The node counts as out of range when Miderel is more than pObjectRangeAhead before its
	/// start, or more than pObjectRangeBehind past its end. For example, with length 50 and behind
	/// range 15, a distance of 70 gives 70 - 50 = 20 &gt; 15, so all views are returned. With ahead
	/// range 20, a distance of -30 is below -20, so it is out of range as well.
	/// </summary>
	public void UpdateViewAssetsInRange(float							pMiderelDistanceToThisTrack,
        								float							pObjectRangeAhead,
        								float							pObjectRangeBehind,
        								float							pAssetRangeAhead,
        								float							pAssetRangeBehind,
        								TrackLayer.RangeType			pRangeType,
        								LayerMgrFlags					pUpdateLayers)
	{
		// out of range (either range?)
        if(pMiderelDistanceToThisTrack < -pObjectRangeAhead
            || pMiderelDistanceToThisTrack - GetApproxLength() > pObjectRangeBehind)
		{
			// return all view objects
			ReturnAllViewObjects(pUpdateLayers);
		}
		else
		{
			// The push and pop bracket every layer update, so each update resolves assets from
			// this node's theme. The two calls must stay paired.
			parentBuilder.layerAssetPools.PushThemeContext(themeContext);

			for(int ii = 0; ii < layerMgrs.Length; ++ii)
			{
				int			testFlag		= (1 << ii);
				// Only layers whose bit is set in pUpdateLayers are updated.
				if((testFlag & (int)pUpdateLayers) != testFlag)
					continue;

				if(layerMgrs[ii].layerMeta != null)
				{
					layerMgrs[ii].UpdateViewAssetsInRange(parentBuilder.layerAssetPools, pMiderelDistanceToThisTrack, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType);
				}
			}

			parentBuilder.layerAssetPools.PopThemeContext();
		}
	}

	// this is to help facilitate updating the track as it moves without
	// having to go back to the root of the tree each update
	// this function must be updated if any different way of updating any layer is added.
	void UpdateDownTree(float							pMiderelDistanceToThisTrack,
						float							pObjectRangeAhead,
						float							pObjectRangeBehind,
						float							pAssetRangeAhead,
						float							pAssetRangeBehind,
						TrackLayer.RangeType			pRangeType,
						LayerMgrFlags					pUpdateLayers)
	{
		UpdateViewAssetsInRange(pMiderelDistanceToThisTrack, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType, pUpdateLayers);

		// A child starts where this node ends, so its distance is this node's distance minus this
		// node's length. For example, 10 - 50 gives -40, which means Miderel is 40 before the
		// child.
		float				pChildDistance		= pMiderelDistanceToThisTrack - GetApproxLength();

		// run down the whole tree
		for(int idx = 0; idx < childNodes.Length; ++idx)
		{
			// Unity's bool conversion on an object is false for null and for destroyed objects, so
			// empty slots are skipped.
			if(childNodes[idx])
			{
				childNodes[idx].UpdateDownTree(pChildDistance, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType, pUpdateLayers);
			}
		}
	}

	// This fuctions handles refreshing an entire tree of TrackNodes.
	// The tree is refreshed according to the miderelDistanceToThisTrack.
	// pMiderelDistanceToThisTrack should be negative is Miderel is before this TrackNode
	// or greater than 0 if Miderel is after this TrackNode.
	//
	// This function works by following the parent node until it finds the 'root'
	// node. From there everythign is done down the tree until all nodes have been updated.

	public void UpdateNodeTree(float							pMiderelDistanceToThisTrack,
								float							pObjectRangeAhead,
								float							pObjectRangeBehind,
								float							pAssetRangeAhead,
								float							pAssetRangeBehind,
								TrackLayer.RangeType			pRangeType = TrackLayer.RangeType.Partial,
								LayerMgrFlags					pUpdateLayers = LayerMgrFlags.All)
	{
		float				rootTrackToMiderelDist;
		// Converts the distance to be relative to the root, so the downward pass reaches the
		// entire tree.
		var					root				= FindRoot(pMiderelDistanceToThisTrack, out rootTrackToMiderelDist);

		// Asset ranges are clamped so they never exceed the object ranges. For example, an asset
		// range ahead of 200 with an object range ahead of 120 becomes 120.
		root.UpdateDownTree(rootTrackToMiderelDist, pObjectRangeAhead, pObjectRangeBehind, Mathf.Min(pAssetRangeAhead, pObjectRangeAhead), Mathf.Min(pAssetRangeBehind, pObjectRangeBehind), pRangeType, pUpdateLayers);
	}

	/// <summary>
	/// Applies the layer mask with the same bit-per-slot test as ReturnAllViewObjects, then passes
	/// the distance and destroy ranges to each selected manager.
	/// </summary>
	void DestroyViewsInRange(	float							pTrackToMiderelDistance,
								float							pDestroyDistanceAhead,
								float							pDestroyDistanceBehind,
								TrackLayer.RangeType			pRangeType,
								LayerMgrFlags					pLayers,
								TrackNodeLayerMgr.DestroyType	pDestroyType)
	{
		for(int ii = 0; ii < layerMgrs.Length; ++ii)
		{
			LayerMgrFlags			testFlag	= (LayerMgrFlags)(1 << ii);
			if((pLayers & testFlag) != testFlag || layerMgrs[ii].layerMeta == null)
				continue;

			layerMgrs[ii].DestroyViewsInRange(pTrackToMiderelDistance, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pDestroyType);
		}
	}

	void DestroyViewsInRangeDownTree(	float							pTrackToMiderelDistance,
										float							pDestroyDistanceAhead,
										float							pDestroyDistanceBehind,
										TrackLayer.RangeType			pRangeType,
										LayerMgrFlags					pLayers,
										TrackNodeLayerMgr.DestroyType	pDestroyType)
	{
		DestroyViewsInRange(pTrackToMiderelDistance, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);

		// Shifted by this node's length, just as in UpdateDownTree, so each child receives a
		// distance relative to its own start.
		float		nextDistance		= pTrackToMiderelDistance - GetApproxLength();

		for(int idx = 0; idx < childNodes.Length; ++idx)
		{
			if(childNodes[idx])
			{
				childNodes[idx].DestroyViewsInRangeDownTree(nextDistance, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);
			}
		}
	}

	/// <summary>
	/// Same root-then-down pattern as UpdateNodeTree, here destroying views instead of updating
	/// them.
	/// </summary>
	public void DestroyViewsInRangeFromTreeRoot(	float							pTrackToMiderelDistance,
													float							pDestroyDistanceAhead,
													float							pDestroyDistanceBehind,
													TrackLayer.RangeType			pRangeType,
													LayerMgrFlags					pLayers,
													TrackNodeLayerMgr.DestroyType	pDestroyType)
	{
		float				rootTrackToMiderelDist;
		var					root				= FindRoot(pTrackToMiderelDistance, out rootTrackToMiderelDist);

		root.DestroyViewsInRangeDownTree(rootTrackToMiderelDist, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);
	}

	/// <summary>
	/// Dynamic tracks return the distance reported for the nearest point on the first alignment
	/// spline's cached approximation. Static tracks return a 0..1 fraction along local z. For
	/// example, with bounds min z -5 and size 20, a point at local z 5 gives (5 + 5) / 20 = 0.5.
	/// </summary>
	public float GetApproximateTravelInTrack(Vector3 pPos)
	{
		if(isDynamicTrack)
		{
			DynamicTrack		dynTrack	= (DynamicTrack)trackInstance;
			ICurvyBaked			bspline		= dynTrack.GetCachedSpline((CurvySpline)dynTrack.alignmentSplines[0]);

			float				dist;

			bspline.GetNearestPointOnApproximation(pPos, out dist);

			return dist;
		}
		else
		{
			return Mathf.Clamp01((trackInstance.transform.InverseTransformPoint(pPos).z - trackInstance.localBounds.min.z)
															/ trackInstance.localBounds.size.z);
		}
	}

	/// <summary>
	/// In the static branch the fraction is clamped to 0..1 and scaled by the length, so 0.5 on a
	/// piece 20 deep gives 10. The dynamic branch converts through the cached spline's
	/// TFToDistance.
	/// </summary>
	public float GetApproximateDistanceFromTravelInTrack(float pTravelT)
	{
		if(isDynamicTrack)
		{
			DynamicTrack		dynTrack	= (DynamicTrack)trackInstance;
			ICurvyBaked			bspline		= dynTrack.GetCachedSpline((CurvySpline)dynTrack.alignmentSplines[0]);

			return bspline.TFToDistance(pTravelT);
		}
		else
		{
			return Mathf.Clamp01(pTravelT) * GetApproxLength();
		}
	}

	/// <summary>
	/// Returns the first connected child in output order, or null if none is connected.
	/// </summary>
	public TrackNode GetAnyChildNode()
	{
		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] != null)
				return childNodes[ii];
		}

		return null;
	}

	/// <summary>
	/// Dynamic tracks use their path length. Static tracks use the depth of their local bounds
	/// along z.
	/// </summary>
	public float GetApproxLength()
	{
		if(isDynamicTrack)
		{
			DynamicTrack		dynTrack	= (DynamicTrack)trackInstance;
			return dynTrack.dynamicPath.Length;
		}
		else
		{
			return trackInstance.localBounds.size.z;
		}
	}

	/// <summary>
	/// Fills all three caches for every input/output pair. StaticTrack pieces get straight-line
	/// lengths. Any other piece is cast to DynamicTrack, and only its [0][0] length is set, to the
	/// path length, so such a piece needs at least one input and one output.
	/// </summary>
	public void BakeConnectionDeltas()
	{
		int			numInputs		= trackInstance.inputConnections.Count;
		int			numOutputs		= trackInstance.outputConnections.Count;

		connectionDeltaRotations	= new Quaternion[numInputs][];
		connectionDeltaPositions	= new Vector3[numInputs][];
		connectionLengths			= new float[numInputs][];

		bool		uniformLength	= trackInstance is StaticTrack;

		for(int ii = 0; ii < numInputs; ++ii)
		{
			connectionDeltaRotations[ii]	= new Quaternion[numOutputs];
			connectionDeltaPositions[ii]	= new Vector3[numOutputs];
			connectionLengths[ii]			= new float[numOutputs];

			for(int jj = 0; jj < numOutputs; ++jj)
			{
				Vector3			inputPos, outputPos;
				Quaternion		inputRot, outputRot;

				trackInstance.GetConnectionPosRot(TrackConnectionDirection.Input, ii, out inputPos, out inputRot);
				trackInstance.GetConnectionPosRot(TrackConnectionDirection.Output, jj, out outputPos, out outputRot);

				// The delta satisfies inputRot * delta = outputRot.
				connectionDeltaRotations[ii][jj]= Quaternion.Inverse(inputRot) * outputRot;
				connectionDeltaPositions[ii][jj]= outputPos - inputPos;

				if(uniformLength)
				{
					connectionLengths[ii][jj]	= connectionDeltaPositions[ii][jj].magnitude;
				}
			}
		}

		if(!uniformLength)
		{
			connectionLengths[0][0]			= ((DynamicTrack)trackInstance).dynamicPath.Length;
		}
	}

	/// <summary>
	/// Returns the cached value with no bounds check. For non-static pieces, only [0][0] is set by
	/// BakeConnectionDeltas.
	/// </summary>
	public float GetConnectionLength(int pInputId, int pOutputId)
	{
		return connectionLengths[pInputId][pOutputId];
	}

	/// <summary>
	/// Returns -1 when pChild is not connected to any output.
	/// </summary>
	public int GetOutputIdOfChild(TrackNode pChild)
	{
		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] == pChild)
				return ii;
		}

		return -1;
	}

	/// <summary>
	/// Records the link both ways, then moves the child's track so that its input connection lands
	/// exactly on this node's output connection.
	/// </summary>
	public void ConnectChild(TrackNode childNode, int outputId, int childTrackInputId)
	{
		childNodes[outputId] = childNode;
		childNode.parentNode = this;

		// get connection matrices
		Vector3					outputP, inputP;
		Quaternion				outputR, inputR;

		trackInstance.GetConnectionPosRot(TrackConnectionDirection.Output, outputId, out outputP, out outputR);
		Matrix4x4				outputC			= Matrix4x4.TRS(outputP, outputR, Vector3.one);

		childNode.trackInstance.GetConnectionPosRot(TrackConnectionDirection.Input, childTrackInputId, out inputP, out inputR);
		Matrix4x4				inputC			= Matrix4x4.TRS(inputP, inputR, Vector3.one);

		// Undoes the child's input connection frame, then applies this node's output frame.
		// Multiplying the child's current position and rotation by this matrix aligns the two
		// connections.
		Matrix4x4				newTrackMatrix	= outputC * inputC.inverse;

		Transform				childTransform	= childNode.trackInstance.transform;

		childTransform.position					= newTrackMatrix.MultiplyPoint(childTransform.position);
		childTransform.rotation					= Matrix44_GetRotation.GetRotation(newTrackMatrix) * childTransform.rotation;

		// The track-level link is made after the child has been positioned, and the child is then
		// told its move is complete.
		trackInstance.ConnectOutput(outputId, childNode.trackInstance, childTrackInputId);

		// tell all nodes to notify the track of the change
		childNode.FinaliseNodeMovement();
	}

	public void FinaliseNodeMovement()
	{
		trackInstance.OnTrackMoveCompleted();
	}

	/// <summary>
	/// Unlinks this node from its parent and from all its children. Each former child becomes the
	/// root of its own subtree, and the track's connections are also cleared.
	/// </summary>
	public void Disconnect()
	{
		if(parentNode)
			parentNode.DisconnectChild(this);

		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] != null)
			{
				childNodes[ii].parentNode	= null;
				childNodes[ii]				= null;
			}
		}

		trackInstance.DisconnectAll();
	}

	/// <summary>
	/// Only the first slot holding the child is cleared.
	/// </summary>
	protected void DisconnectChild(TrackNode child)
	{
		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] == child)
			{
				childNodes[ii].parentNode = null;
				childNodes[ii] = null;
				break;
			}
		}
	}

	public TrackNode FindRoot()
	{
		TrackNode			node	= this;
		
		while(true)
		{
			if(node.parentNode == null)
				return node;
			
			node					= node.parentNode;
		}
	}

	/// <summary>
	/// Adds each ancestor's length while climbing, which inverts the subtraction done on the way
	/// down. For example, a distance of -10 with a parent of length 30 and a grandparent of 40
	/// gives 60 at the root.
	/// </summary>
	public TrackNode FindRoot(float pMiderelDistanceToThisTrack, out float pMiderelDistanceToRoot)
	{
		pMiderelDistanceToRoot			= pMiderelDistanceToThisTrack;
		TrackNode			node	= this;

		while(node.parentNode != null)
		{
			pMiderelDistanceToRoot		+= node.parentNode.GetApproxLength();
			node					= node.parentNode;
		}

		return node;
	}

	/// <summary>
	/// Searches the whole tree. The root is tested first, then its descendants.
	/// </summary>
	public TrackNode FindNode(IEvaluator<TrackNode> func)
	{
		TrackNode				rootNode		= FindRoot();
		if(func.Evaluate(rootNode))
			return rootNode;
		return rootNode.FindNodeInDescendants(func);
	}

	/// <summary>
	/// Tests all direct children before recursing into any of them, so a matching child wins over
	/// deeper matches. The node itself is never tested.
	/// </summary>
	public TrackNode FindNodeInDescendants(IEvaluator<TrackNode> func)
	{
		//================================================================
		// verify if any of the immediate children match
		//================================================================
		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] == null)
				continue;
				
			if(func.Evaluate(childNodes[ii]))
				return childNodes[ii];
		}
		
		{
			for(int ii = 0; ii < childNodes.Length; ++ii)
			{
				if(childNodes[ii] == null)
					continue;
				
				TrackNode				node		= childNodes[ii].FindNodeInDescendants(func);
				if(node != null)
					return node;
			}
		}
		
		return null;
	}

	//================================================================
	// these yield worst case performance when looking for previous explicitly
	// because a search is performed from the root, but each check itterates
	// from the source node to the root.
	//================================================================
	public List<TrackNode> FindAllPrevious(ref List<TrackNode> prev)
	{
		TrackNode			root				= FindRoot();
		
		// node is its own parent, no need to search
		if(root != this)
		{
			prev.Add(root);
			root.FindAllDescendants(ref prev, this);
		}

		return prev;
	}

	/// <summary>
	/// Appends nodes depth-first. When a child equals exclude, that child and its whole subtree are
	/// skipped.
	/// </summary>
	public void FindAllDescendants(ref List<TrackNode> outChildNodes, TrackNode exclude = null)
	{
		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] != null && childNodes[ii] != exclude)
			{
				outChildNodes.Add(childNodes[ii]);
				childNodes[ii].FindAllDescendants(ref outChildNodes, exclude);
			}
		}
	}

	/// <summary>
	/// Appends the matches among the direct children first, then recurses into each child in slot
	/// order. The list is not cleared.
	/// </summary>
	public void FindNodesInDescendants(ref List<TrackNode> found, IEvaluator<TrackNode> func)
	{
		//================================================================
		// verify if any of the immediate children match
		//================================================================
		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] == null)
				continue;
				
			if(func.Evaluate(childNodes[ii]))
				found.Add(childNodes[ii]);
		}

		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] == null)
				continue;
				
			childNodes[ii].FindNodesInDescendants(ref found, func);
		}
	}

	/// <summary>
	/// Counts this node as currentDepth + 1. For example, FindMaxDepth(0) on a root with a chain of
	/// two children returns 3.
	/// </summary>
	public int FindMaxDepth(int currentDepth)
	{
		++currentDepth;
		int						maxDepth		= currentDepth;
		
		for(int ii = 0; ii < childNodes.Length; ++ii)
		{
			if(childNodes[ii] == null)
				continue;
				
			maxDepth					= Mathf.Max(maxDepth, childNodes[ii].FindMaxDepth(currentDepth));
		}

		return maxDepth;
	}

	/// <summary>
	/// Retargets the shared evaluator and then searches from this node's root.
	/// </summary>
	public TrackNode FindNodeWithTrack(TrackBase track)
	{
		return FindNode(EvaluatorIsTrackBase.Reset(track));
	}

	/// <summary>
	/// Collects every node with an open output slot, including this node itself, followed by its
	/// descendants.
	/// </summary>
	public void FindTips(ref List<TrackNode> nodes)
	{
		if(EvaluatorHasEmptyOutputs.Evaluate(this))
		{
			nodes.Add(this);
		}

		FindNodesInDescendants(ref nodes, EvaluatorHasEmptyOutputs);
	}
}
