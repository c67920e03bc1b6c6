/*
 * A track piece built from a copy of a static reference track. Create makes a new object with this
 * component and initializes it. Building a pass instance clones the reference under this transform
 * and refreshes its splines. Connection poses are read from the reference's alignment control
 * points and mapped into instance space. While no instance exists, a wire box around the reference
 * splines is drawn as a gizmo.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class StaticTrack : TrackBase 
{
	public static StaticTrack Create()
	{
		GameObject go = new GameObject("Static Track");
		StaticTrack track = go.AddComponent<StaticTrack>();
		track.Initialize();

		return track;
	}

	public StaticTrackRef staticReference
	{
		get
		{
			return (StaticTrackRef)reference;
		}
	}

	public StaticTrackRef staticInstance
	{
		get
		{
			return (StaticTrackRef)instance;
		}
	}

	protected override TrackRefBase BuildPassInstance()
	{
        //Create the static track
		StaticTrackRef staticRef = (StaticTrackRef)Object.Instantiate(staticReference );
		staticRef.transform.parent = transform;
		staticRef.transform.localPosition = Vector3.zero;
		staticRef.transform.localRotation = Quaternion.identity;
		// Reuses the reference name, since Instantiate would otherwise add "(Clone)" to it.
		staticRef.name = staticReference.name;

        //Force the alignment on the controlpoint in local space position.
        List<TrackRefSpline> splines= new List<TrackRefSpline>();
        // Both finds fill one list, so alignment and lane splines are refreshed together in the
        // loop below.
        staticRef.FindConnectedAlignmentSplines(ref splines, true);
        staticRef.FindConnectedLaneSplines(ref splines, true);

        foreach (var spline in splines)
        {
            spline.RefreshImmediately();
        }

        return staticRef;
	}

	void PositionARelativeToB( Transform a , Transform aReference , Transform b , Transform bReference )
	{
		Vector3 offset = b.position - bReference.position;
		Quaternion rotOffset = Quaternion.Inverse(bReference.rotation) * b.rotation;

		a.position = aReference.position + offset;
		a.rotation = rotOffset * aReference.rotation;
	}

	public override void GetConnectionPosRot( TrackConnectionDirection dir , int connId , out Vector3 pos , out Quaternion rot )
	{
		Transform connPoint;
		if( dir == TrackConnectionDirection.Input )
		{
			connPoint = reference.inputs[connId].alignmentSplineCP.transform;
		}
		else
		{
			connPoint = reference.outputs[connId].alignmentSplineCP.transform;
		}

		// Connection points are read on the reference, so their world pose goes through the
		// reference-to-instance matrix to land on this track's instance.
		Matrix4x4 refToInst = GetReferenceToInstanceMatrix( );

		pos = refToInst.MultiplyPoint( connPoint.position );
		rot = Matrix44_GetRotation.GetRotation(refToInst) * connPoint.rotation;
	}


	protected override void DrawGizmos( bool selected )
	{
		base.DrawGizmos(selected);

		if( reference != null && HasInstance() == false )
		{
			Bounds bounds = new Bounds();
			// The first point sets the center, so the default zero-size box at the origin is not
			// pulled into the bounds.
			bool firstPointAdded = true;

			List<TrackRefSpline> splines = new List<TrackRefSpline>();
			reference.FindAllConnectedSplines( ref splines , true );
			foreach( TrackRefSpline spline in splines )
			{
				if( spline == null )
				{
					continue;
				}

				foreach( CurvySplineSegment segment in spline.ControlPoints )
				{
					if( firstPointAdded )
					{
						bounds.center = segment.Position;
						firstPointAdded = false;
					}
					else
					{
						bounds.Encapsulate( segment.Position );
					}
				}
			}


			// Moves the box by translation only, from the reference's position to this track's:
			// with the reference at (10,0,0) and the track at (0,0,5), a center of (12,0,0)
			// becomes (2,0,5).
			bounds.center = transform.position + bounds.center - reference.transform.position;


			if( selected )
			{
				Gizmos.color = new Color( 1.0f , 1.0f , 1.0f );
			}
			else
			{
				Gizmos.color = new Color( 0.75f , 0.75f , 0.75f );
			}

			Gizmos.DrawWireCube( bounds.center , bounds.size );
		}
	}
}
