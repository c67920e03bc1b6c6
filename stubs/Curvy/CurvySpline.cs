// Stand-in for the Curvy spline package (1.x): splines through their control points (Catmull-Rom), with positions,
// orientations, arc lengths, nearest points and bounds taken from a baked approximation that follows the control points.
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void CurvySplineEvent(CurvySplineBase sender);

public enum CurvyOrientation
{
	None,
	Tangent,
	ControlPoints
}

public class CurvySplineBase : MonoBehaviour
{
}

public class CurvySpline : CurvySplineBase
{
	public enum GizmoVisibility
	{
		Never,
		Selected,
		Always
	}

	[SerializeField] List<CurvySplineSegment> m_ControlPoints = new List<CurvySplineSegment>();
	[SerializeField] int m_Granularity = 20;
	[SerializeField] bool m_Closed;
	[SerializeField] bool m_AutoRefresh = true;
	[SerializeField] CurvyOrientation m_Orientation = CurvyOrientation.ControlPoints;
	[NonSerialized] CurvyBaked m_Baked;

	public event CurvySplineEvent OnRefresh;

	public bool AutoRefresh { get { return m_AutoRefresh; } set { m_AutoRefresh = value; } }
	public GizmoVisibility ShowGizmos { get; set; }
	public bool Closed { get { return m_Closed; } set { m_Closed = value; m_Baked = null; } }
	public CurvyOrientation Orientation { get { return m_Orientation; } set { m_Orientation = value; m_Baked = null; } }
	public int Granularity { get { return m_Granularity; } set { m_Granularity = Mathf.Max(1, value); m_Baked = null; } }
	public bool IsInitialized { get { return m_Baked != null; } }
	public Transform Transform { get { return transform; } }
	public List<CurvySplineSegment> ControlPoints { get { return m_ControlPoints; } }
	public int ControlPointCount { get { return m_ControlPoints.Count; } }
	public float Length { get { return Baked.Length; } }

	// The approximation follows the control points: it is baked again when one of them has moved.
	CurvyBaked Baked
	{
		get
		{
			if (m_Baked == null || !m_Baked.Matches(m_ControlPoints))
			{
				RefreshImmediately();
			}
			return m_Baked;
		}
	}

	public Vector3 Interpolate(float tf) { return Baked.Interpolate(tf); }
	public Vector3 InterpolateFast(float tf) { return Baked.InterpolateFast(tf); }
	public Quaternion GetOrientationFast(float tf) { return Baked.GetOrientationFast(tf); }
	public float TFToDistance(float tf) { return Baked.TFToDistance(tf); }
	public float DistanceToTF(float distance) { return Baked.DistanceToTF(distance); }

	public void RefreshImmediately()
	{
		var pos = new Vector3[m_ControlPoints.Count];
		var rot = new Quaternion[m_ControlPoints.Count];
		for (int i = 0; i < pos.Length; i++)
		{
			pos[i] = m_ControlPoints[i].transform.position;
			rot[i] = m_ControlPoints[i].transform.rotation;
		}
		m_Baked = new CurvyBaked(pos, m_Orientation == CurvyOrientation.ControlPoints ? rot : null, m_Granularity, m_Closed);
		if (OnRefresh != null)
		{
			OnRefresh(this);
		}
	}

	public void RefreshImmediately(bool controlPoints, bool segments, bool skipIfInitialized)
	{
		if (!skipIfInitialized || m_Baked == null)
		{
			RefreshImmediately();
		}
	}

	public void Refresh() { RefreshImmediately(); }

	protected virtual void OnDisable() { m_Baked = null; }

	public void Clear()
	{
		foreach (CurvySplineSegment cp in m_ControlPoints)
		{
			DestroyImmediate(cp.gameObject);
		}
		m_ControlPoints.Clear();
		m_Baked = null;
	}

	// A new control point after insertAfter (at the end when null), where insertAfter is.
	public CurvySplineSegment Add(CurvySplineSegment insertAfter, bool refresh)
	{
		int index = insertAfter == null ? m_ControlPoints.Count : m_ControlPoints.IndexOf(insertAfter) + 1;
		var go = new GameObject("CP");
		go.transform.SetParent(transform, false);
		if (insertAfter != null)
		{
			go.transform.position = insertAfter.Position;
			go.transform.rotation = insertAfter.transform.rotation;
		}
		CurvySplineSegment cp = go.AddComponent<CurvySplineSegment>();
		m_ControlPoints.Insert(index, cp);
		for (int i = 0; i < m_ControlPoints.Count; i++)
		{
			m_ControlPoints[i].name = "CP" + i.ToString("D4");
		}
		m_Baked = null;
		if (refresh)
		{
			RefreshImmediately();
		}
		return cp;
	}

	public CurvySplineSegment[] Add(params Vector3[] positions)
	{
		var added = new CurvySplineSegment[positions.Length];
		for (int i = 0; i < positions.Length; i++)
		{
			added[i] = Add(null, false);
			added[i].Position = positions[i];
		}
		RefreshImmediately();
		return added;
	}

	public void Delete(CurvySplineSegment controlPoint, bool refresh)
	{
		m_ControlPoints.Remove(controlPoint);
		DestroyImmediate(controlPoint.gameObject);
		m_Baked = null;
		if (refresh)
		{
			RefreshImmediately();
		}
	}
}

public class CurvySplineSegment : MonoBehaviour
{
	public Vector3 Position { get { return transform.position; } set { transform.position = value; } }
	public Transform Transform { get { return transform; } }
	public CurvySpline Spline { get { return transform.parent == null ? null : transform.parent.GetComponent<CurvySpline>(); } }

	// The spline's TF of a point at localF (0..1) along the segment that starts here.
	public float LocalFToTF(float localF)
	{
		CurvySpline spline = Spline;
		int segments = Mathf.Max(1, spline.ControlPointCount - (spline.Closed ? 0 : 1));
		return (spline.ControlPoints.IndexOf(this) + localF) / segments;
	}
}

// Keeps the control points' local placement, so that a spline moved with its parent can be put back as it was.
public class CurvySplineLocalCache
{
	Vector3[] m_Positions;
	Quaternion[] m_Rotations;

	public void Capture(CurvySpline spline)
	{
		m_Positions = new Vector3[spline.ControlPointCount];
		m_Rotations = new Quaternion[spline.ControlPointCount];
		for (int i = 0; i < m_Positions.Length; i++)
		{
			m_Positions[i] = spline.ControlPoints[i].transform.localPosition;
			m_Rotations[i] = spline.ControlPoints[i].transform.localRotation;
		}
	}

	public void Restore(CurvySpline spline)
	{
		for (int i = 0; i < m_Positions.Length && i < spline.ControlPointCount; i++)
		{
			spline.ControlPoints[i].transform.localPosition = m_Positions[i];
			spline.ControlPoints[i].transform.localRotation = m_Rotations[i];
		}
		spline.RefreshImmediately();
	}
}

public static class CurvySpline_GetLastControlPoint
{
	public static CurvySplineSegment GetFirstControlPoint(this CurvySpline spline)
	{
		return spline.ControlPointCount == 0 ? null : spline.ControlPoints[0];
	}

	public static CurvySplineSegment GetLastControlPoint(this CurvySpline spline)
	{
		return spline.ControlPointCount == 0 ? null : spline.ControlPoints[spline.ControlPointCount - 1];
	}
}

public static class CurvySpline_CopyProperties
{
	public static void CopyPropertiesFrom(this CurvySpline spline, CurvySpline source, bool includeGizmos)
	{
		spline.Closed = source.Closed;
		spline.Orientation = source.Orientation;
		spline.Granularity = source.Granularity;
		spline.AutoRefresh = source.AutoRefresh;
		if (includeGizmos)
		{
			spline.ShowGizmos = source.ShowGizmos;
		}
	}
}
