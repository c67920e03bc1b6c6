/*
 * Creates GameObjects holding a spline of track-reference control points and follows the owner
 * chain from spline to reference to track. Every factory starts from Create(), which sets an open
 * spline, control-point orientation and granularity 3.
 */
using UnityEngine;

public class TrackRefSpline : SplineTBase<TrackRefBase> {
	public TrackRefSpline() : base() {
	}

	public static TrackRefSpline Create() {
		TrackRefSpline go = new GameObject("TrackRefSpline", typeof(TrackRefSpline)).GetComponent<TrackRefSpline>();
		go.Closed=false;
		go.Orientation=CurvyOrientation.ControlPoints;
		go.Granularity=3;
		return go;
	}

	public static TrackRefSpline CreateDefault() {
		TrackRefSpline go = Create();
		go.Add(new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0, 10) });
		return go;
	}

	public static TrackRefSpline Create(CurvySpline takeOptionsFrom) {
		TrackRefSpline go = Create();
		// A null or destroyed source converts to false in Unity, so the spline keeps the Create()
		// defaults.
		if (takeOptionsFrom) {
			CurvySpline_CopyProperties.CopyPropertiesFrom(go, takeOptionsFrom, true);
		}
		return go;
	}

	public static TrackRefSpline Create(TrackRefSpline takeOptionsFrom) {
		if (takeOptionsFrom) {
			TrackRefSpline go = Create((CurvySpline)takeOptionsFrom);
			return go;
		} else {
			return Create();
		}
	}

	public ICurvyBaked GetCachedFromTrack() {
		// Null unless the reference and its track both exist and the track reports HasInstance.
		if (owner && owner.owner && owner.owner.HasInstance()) {
			return owner.owner.GetCachedSpline((CurvySpline)this);
		} else {
			return null;
		}
	}

	public TrackRefBase GetTrackReference() {
		return owner;
	}

	public TrackBase GetTrackInstance() {
		if (owner) {
			return owner.owner;
		} else {
			return null;
		}
	}

}
