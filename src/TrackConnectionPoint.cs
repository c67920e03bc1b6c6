/*
 * A Unity component for one input or output end of a track. It finds its reference data by
 * direction and index in the parent track instance's connection list, and reads lane and spline
 * data from there. ConnectTo and Disconnect keep a two-way link with a partner point.
 */
using UnityEngine;

public class TrackConnectionPoint : MonoBehaviour
{	
	public TrackBase parentTrack;
	
	[SerializeField, HideInInspector]
	private int _connectionId;
	public int connectionId{
		get{
			return _connectionId;
		}
	}
	
	public TrackConnectionPoint other = null;
	
	public TrackConnectionDirection direction;
	
	public int laneCount 
	{ 
		get 
		{
			return GetRefConnectionPoint ().laneCount;
		}
	}

	public TrackRefSpline GetAlignSplineSpline ()
	{
		return (TrackRefSpline)GetRefConnectionPoint ().alignmentSplineCP.Spline;
	}

	//helper functions to get spline data without having to get the ref connection point first
	public TrackRefSpline GetLaneSpline (int laneIndex)
	{
		return (TrackRefSpline)GetRefConnectionPoint ().laneCPs [laneIndex].Spline;
	}

	public TrackRefConnectionPoint GetRefConnectionPoint ()
	{
		// Needs parentTrack and its instance to be set, and connectionId must be a valid index
		// into that direction's connections.
		return parentTrack.instance.GetConnections (direction)[this.connectionId];
	}

	public void Setup (TrackBase parentTrack, TrackConnectionDirection direction, int connectionId)
	{
		this.parentTrack = parentTrack;
		this.direction = direction;
		// Going through SetConnectionId also renames the GameObject, for example to "Output 2".
		SetConnectionId (connectionId);
	}
	
	public void SetConnectionId (int id)
	{
		this._connectionId = id;
		UpdateName ();
	}
	
	public void UpdateName ()
	{	
		this.gameObject.name = (direction == TrackConnectionDirection.Input ? "Input" : "Output") + " " + this.connectionId;
	}
	
	public void ConnectTo (TrackConnectionPoint other)
	{
		this.other = other;
		// Both sides are set, so each point refers to the other.
		other.other = this;
	}
	
	public void UpdatePosition ()
	{
	    TrackRefConnectionPoint refCP = this.parentTrack.instance.GetConnections (this.direction) [this.connectionId];
		this.transform.position = refCP.alignmentSplineCP.Position;
	}

    public void Disconnect()
    {
        if (HasConnection())
        {
            // The partner's back-link is cleared first, because nulling other first would lose the
            // reference needed to reach it.
            other.other = null;
            other = null;
        }
    }

    public bool HasConnection()
    {
        return (other != null);
    }
}
