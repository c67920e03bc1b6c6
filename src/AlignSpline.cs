using UnityEngine;

[ExecuteInEditMode]
public class AlignSpline : MonoBehaviour {

	#region DEFAULTS
	public const int kMinCPsPerConn = 3;
	public CurvySpline incommingAlign;
	public CurvySpline outgoingAlign;
	CurvySpline targetSpline;

	public bool execute =false;
	public bool executeAlways = false;
	public float	alignDistance = 5;
	#endregion


	void Start () {
	}

	void Update() {
		if (execute || executeAlways) {
			Align(alignDistance);
			execute = false;
		}
	}

	public void Align( float distance)
	{
		targetSpline = transform.GetComponent<CurvySpline>();
		Align( targetSpline, incommingAlign, outgoingAlign, distance, kMinCPsPerConn);
	}

	/// <summary>
	/// Aligns the target spline to the position and rotation parameters. Particular information is available for which entry/exit direction to set  
	/// </summary>
	/// <param name="targetSpline">Target spline.</param>
	/// <param name="alignIn">If set to <c>true</c> align in.</param>
	/// <param name="posIncomming">Position incomming.</param>
	/// <param name="rotIncomming">Rot incomming.</param>
	/// <param name="alignOut">If set to <c>true</c> align out.</param>
	/// <param name="posOutgoing">Position outgoing.</param>
	/// <param name="rotOutgoing">Rot outgoing.</param>
	/// <param name="alignDistanceIn">Align distance in.</param>
	/// <param name="alignDistanceOut">Align distance out.</param>
	/// <param name="minCPsPerConn">Minimum of control points (CPs) handled per connection. Should be at least 3 to be able to make correct tangents. If aligned both directions a total of twiche this amount is added to the spline</param>
	public static void Align(CurvySpline targetSpline, 
		bool alignIn,Vector3 posIncomming,Quaternion rotIncomming,
		bool alignOut, Vector3 posOutgoing, Quaternion rotOutgoing, float alignDistanceIn, float alignDistanceOut, int minCPsPerConn = kMinCPsPerConn)	{

		if (targetSpline == null) {
			return;
		}

		if (!alignIn && !alignOut) {
			return;
		}

		// we need at least # CP per spline direction to create some
		int alignCPs = 0;
		if (alignIn) alignCPs++;
		if (alignOut) alignCPs++;

		//spline must be already initialized
		if (!targetSpline.IsInitialized) {
			targetSpline.RefreshImmediately ();
		}

		int CPsToHave = alignCPs*minCPsPerConn;
		if (alignCPs == 1) CPsToHave++; // orientate the bezieris

		int CPsToAdd = CPsToHave-targetSpline.ControlPointCount;

		//check if we need to add CVs to the target spline?
		if (CPsToAdd > 0) {
			while(CPsToAdd-- > 0) {
				targetSpline.Add(
					CurvySpline_GetLastControlPoint.GetFirstControlPoint(targetSpline) ,
					false );
			}
		}


		// change position and rot of the target cps (first and last)
		if (alignIn ) {
			AlignToIncommingSpline(targetSpline, posIncomming, rotIncomming, minCPsPerConn, alignDistanceIn);
		}

		if (alignOut ) {
			AlignToOutgoingSpline(targetSpline, posOutgoing, rotOutgoing, minCPsPerConn, alignDistanceOut);
		}

		targetSpline.RefreshImmediately ();
	}

	// align with incomming and outgoing spline instead of position and rotation
	public static void Align(CurvySpline targetSpline, CurvySpline incommingAlign, CurvySpline outgoingAlign, float alignDistance, int minCPsPerConn = kMinCPsPerConn) {
		if (targetSpline == null) return;
		if (incommingAlign == null && outgoingAlign == null) return;

		Vector3 vin;
		Vector3 vout;
		Quaternion rin;
		Quaternion rout;

		if (incommingAlign != null) {
			if (!incommingAlign.IsInitialized) incommingAlign.RefreshImmediately();
			vin = CurvySpline_GetLastControlPoint.GetLastControlPoint(incommingAlign).Position;
			rin = CurvySpline_GetLastControlPoint.GetLastControlPoint(incommingAlign).transform.rotation;
		} else {
			vin = Vector3.zero;
			rin = Quaternion.identity;
		}

		if (outgoingAlign != null) {
			if (!outgoingAlign.IsInitialized) outgoingAlign.RefreshImmediately();
			vout = CurvySpline_GetLastControlPoint.GetFirstControlPoint(outgoingAlign).Position; 
			rout = CurvySpline_GetLastControlPoint.GetFirstControlPoint(outgoingAlign).transform.rotation;
		} else {
			vout = Vector3.zero;
			rout = Quaternion.identity;
		}

		Align(targetSpline, 
			incommingAlign!=null, vin, rin, 
			outgoingAlign!=null, vout,  rout, 
			alignDistance, alignDistance,
			minCPsPerConn);
	}

	public static void AlignToIncommingSpline	(CurvySpline target, Vector3 posIn, Quaternion rotIn, int alignCPs, float alignDistance) {
		Vector3 forwardDir = rotIn * Vector3.forward;
		forwardDir.Normalize();
		for(int i =0; i < alignCPs; i++) {
			float t = (float)i/(float)(alignCPs-1);
			float dist = alignDistance*t*t;
			target.ControlPoints[i].transform.position = posIn + new Vector3(forwardDir.x*dist, forwardDir.y*dist, forwardDir.z*dist);
			if ( i == 0 ) {
				target.ControlPoints[i].transform.rotation = rotIn;
			}
		}
	}

	public static void AlignToOutgoingSpline(CurvySpline target, Vector3 posOut, Quaternion rotOut, int alignCPs, float alignDistance){
		Vector3 forwardDir = rotOut * Vector3.back;
		forwardDir.Normalize();

		for (int i = 0; i < alignCPs; i++) {
			float t = (float)i/(float)(alignCPs-1);
			float dist = alignDistance*t*t;
			int index = target.ControlPointCount-1-i;
			target.ControlPoints[index].transform.position = posOut + new Vector3(forwardDir.x*dist, forwardDir.y*dist, forwardDir.z*dist);
			if ( index == target.ControlPointCount-1 ) {
				target.ControlPoints[index].transform.rotation = rotOut;
			}
		}
	}

}
