using System;
using System.Collections.Generic;
using UnityEngine;

//! The geometry of a track: its alignment and lane splines, and the connection points where they meet other tracks.
/** The reference is a prefab shared by the tracks and layers made for it; each track builds an instance of it. */
public class TrackRefBase : MonoBehaviour
{
	public List<TrackRefConnectionPoint> inputs = new List<TrackRefConnectionPoint>();
	public List<TrackRefConnectionPoint> outputs = new List<TrackRefConnectionPoint>();

	//! The track this is the instance of (null for a reference)
	public TrackBase owner { get; set; }

	public List<TrackRefConnectionPoint> GetConnections(TrackConnectionDirection pDir)
	{
		return pDir == TrackConnectionDirection.Input ? inputs : outputs;
	}

	//! The splines met at the connection points, each once; with pThisTrackOnly false, also those of the tracks connected to it
	public void FindAllConnectedSplines(ref List<TrackRefSpline> pFound, bool pThisTrackOnly = false)
	{
		FindSplines(pFound, true, true, pThisTrackOnly ? null : new HashSet<TrackRefBase>());
	}

	public void FindConnectedLaneSplines(ref List<TrackRefSpline> pFound, bool pThisTrackOnly = false)
	{
		FindSplines(pFound, false, true, pThisTrackOnly ? null : new HashSet<TrackRefBase>());
	}

	public void FindConnectedAlignmentSplines(ref List<TrackRefSpline> pFound, bool pThisTrackOnly = false)
	{
		FindSplines(pFound, true, false, pThisTrackOnly ? null : new HashSet<TrackRefBase>());
	}

	void FindSplines(List<TrackRefSpline> pFound, bool pAlignment, bool pLanes, HashSet<TrackRefBase> pVisited)
	{
		if (pVisited != null && !pVisited.Add(this))
		{
			return;
		}
		foreach (List<TrackRefConnectionPoint> points in new[] { inputs, outputs })
		{
			foreach (TrackRefConnectionPoint point in points)
			{
				if (pAlignment)
				{
					AddOnce(pFound, point.GetAlignment());
				}
				for (int i = 0; pLanes && i < point.laneCount; i++)
				{
					AddOnce(pFound, point.GetLane(i));
				}
				if (pVisited != null && point.connectedTrack != null)
				{
					point.connectedTrack.FindSplines(pFound, pAlignment, pLanes, pVisited);
				}
			}
		}
	}

	static void AddOnce(List<TrackRefSpline> pFound, TrackRefSpline pSpline)
	{
		if (pSpline != null && !pFound.Contains(pSpline))
		{
			pFound.Add(pSpline);
		}
	}

	public bool AreAllConnectionsSetup(bool pLogErrors)
	{
		foreach (List<TrackRefConnectionPoint> points in new[] { inputs, outputs })
		{
			for (int i = 0; i < points.Count; i++)
			{
				if (points[i] == null || points[i].alignmentSplineCP == null || points[i].laneCPs.Contains(null))
				{
					if (pLogErrors)
					{
						Debug.LogError("[TrackBuilder] Connection " + i + " of " + name + " needs its alignment and lane control points", gameObject);
					}
					return false;
				}
			}
		}
		return true;
	}

	public bool ValidateSetupForReference(bool pLogErrors)
	{
		if (inputs.Count == 0 || outputs.Count == 0)
		{
			if (pLogErrors)
			{
				Debug.LogError("[TrackBuilder] A track reference needs an input and an output: " + name, gameObject);
			}
			return false;
		}
		return AreAllConnectionsSetup(pLogErrors);
	}

	public void FinaliseForReference()
	{
		SetSplineOwners();
	}

	public void FinaliseForInstance(TrackBase pOwner)
	{
		owner = pOwner;
		SetSplineOwners();
	}

	void SetSplineOwners()
	{
		var splines = new List<TrackRefSpline>();
		FindAllConnectedSplines(ref splines, true);
		foreach (TrackRefSpline spline in splines)
		{
			spline.owner = this;
		}
	}

	public void RefreshAllMySplines()
	{
		foreach (TrackRefSpline spline in GetComponentsInChildren<TrackRefSpline>(true))
		{
			spline.RefreshImmediately();
		}
	}

	//! An output can lead into an input with as many lanes
	public bool CanConnectOutputTo(int pOutputId, TrackRefBase pTarget, int pTargetInputId)
	{
		return pOutputId < outputs.Count && pTargetInputId < pTarget.inputs.Count && outputs[pOutputId].laneCount == pTarget.inputs[pTargetInputId].laneCount;
	}

	public bool CanConnectToType(TrackRefBase pOther)
	{
		for (int o = 0; pOther != null && o < outputs.Count; o++)
		{
			for (int i = 0; i < pOther.inputs.Count; i++)
			{
				if (CanConnectOutputTo(o, pOther, i))
				{
					return true;
				}
			}
		}
		return false;
	}

	public void ConnectOutputTo(int pOutputId, TrackRefBase pTarget, int pTargetInputId)
	{
		DisconnectOutput(pOutputId);
		TrackRefConnectionPoint output = outputs[pOutputId], input = pTarget.inputs[pTargetInputId];
		input.Disconnect();
		output.connectedTrack = pTarget;
		output.connection = input;
		input.connectedTrack = this;
		input.connection = output;
	}

	public void DisconnectOutput(int pOutputId)
	{
		outputs[pOutputId].Disconnect();
	}

	public void DisconnectAll()
	{
		inputs.ForEach(point => point.Disconnect());
		outputs.ForEach(point => point.Disconnect());
	}
}

//! A connection point of a track's geometry: the control points where its alignment spline and each lane spline end
[Serializable]
public class TrackRefConnectionPoint
{
	public CurvySplineSegment alignmentSplineCP;
	public List<CurvySplineSegment> laneCPs = new List<CurvySplineSegment>();
	[NonSerialized] public TrackRefBase connectedTrack;
	[NonSerialized] public TrackRefConnectionPoint connection;

	public int laneCount { get { return laneCPs.Count; } }

	public TrackRefSpline GetAlignment() { return alignmentSplineCP == null ? null : (TrackRefSpline)alignmentSplineCP.Spline; }
	public TrackRefSpline GetLane(int pLane) { return (TrackRefSpline)laneCPs[pLane].Spline; }

	public void Disconnect()
	{
		if (connection != null)
		{
			connection.connection = null;
			connection.connectedTrack = null;
		}
		connection = null;
		connectedTrack = null;
	}
}
