using UnityEngine;

public partial class TrackBase
{
	//! Builds this track's instance of its reference: a copy of the reference placed where this track is
	protected virtual TrackRefBase BuildPassInstance()
	{
		TrackRefBase refInstance = (TrackRefBase)Instantiate(reference);
		refInstance.transform.parent = transform;
		refInstance.transform.localPosition = Vector3.zero;
		refInstance.transform.localRotation = Quaternion.identity;
		refInstance.name = reference.name;
		return refInstance;
	}

	//! Where a connection head is in the world: at the control point of its alignment spline in the instance
	public virtual void GetConnectionPosRot(TrackConnectionDirection pDir, int pConnectionId, out Vector3 pPos, out Quaternion pRot)
	{
		Transform cp = instance.GetConnections(pDir)[pConnectionId].alignmentSplineCP.transform;
		pPos = cp.position;
		pRot = cp.rotation;
	}
}
