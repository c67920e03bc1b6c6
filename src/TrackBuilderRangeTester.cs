using UnityEngine;

[ExecuteInEditMode]
public class TrackBuilderRangeTester : MonoBehaviour
{
	/// <summary>
	/// Target TrackBuilder.
	/// </summary>
	public TrackBuilder target;

	/// <summary>
	/// Radius around the character in 3d space.
	/// </summary>
	public float objectRadius;

	/// <summary>
	/// The asset radius.
	/// </summary>
	public float assetRadius;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{

	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		if (target !=null)
		{
			// Set the builder's object and asset ranges.
			target.assetRangeBehind = Mathf.Clamp(assetRadius, 0, objectRadius); 
			target.assetRangeAhead = Mathf.Clamp(assetRadius, 0, objectRadius);
			target.objectRangeAhead = objectRadius;
			target.objectRangeBehind = objectRadius;

			// Set the builder's current node based on the nearest track position.
			ClosestSplineResult closestResult;
			target.SetCurrentNode(target.FindClosestNode(this.transform.position, out closestResult), int.MaxValue);
			if (target.current != null)
			{
				ICurvyBaked cachedSpline = target.current.trackInstance.GetCachedSpline((CurvySpline)closestResult.spline);
				float travelDistance = target.current.GetApproximateTravelInTrack(cachedSpline.Interpolate(closestResult.tf)  );
				target.UpdateFromCurrentNode(travelDistance, TrackNode.LayerMgrFlags.All);
			}
		}
	}

	/// <summary>
	/// Raises the draw gizmos event.
	/// </summary>
	void OnDrawGizmos()
	{
		DoGizmos(false);
	}

	/// <summary>
	/// Raises the draw gizmos selected event.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		DoGizmos(true);
	}

	/// <summary>
	/// Does the gizmos.
	/// </summary>
	/// <param name="selected">If set to <c>true</c> selected.</param>
	void DoGizmos(bool selected)
	{
		// Draw a point.
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(transform.position, 2);

		// Calculate the position of the current track position.
		Vector3 currentTrackPosition = transform.position;
		if(target != null)
		{
			ClosestSplineResult closestSplineResult;
			target.FindClosestNode(this.transform.position, out closestSplineResult);
			if( closestSplineResult.HasResult() )
			{
				// Calculate the current track position, and draw a line to it.
				currentTrackPosition = closestSplineResult.spline.InterpolateFast(closestSplineResult.tf);
				Gizmos.color = Color.yellow;
				Gizmos.DrawRay(transform.position, currentTrackPosition - transform.position);
			}
		}

		// Draw the object radius around the track position.
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(currentTrackPosition, objectRadius);

		// Draw the asset radius around the track position.
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(currentTrackPosition, assetRadius);

		Gizmos.matrix = Matrix4x4.identity;
	}
}
