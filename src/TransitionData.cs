using System;
using UnityEngine;

[Serializable]
public class TransitionData
{
	// Do not rename this to m_trasitionDistanceMeters unless you also change the name in the scene file
	public float lengthMeters;
	// Do not rename this to m_transitionCurvet unless you also change the name in the scene file
	public AnimationCurve transitionCurve;
}
