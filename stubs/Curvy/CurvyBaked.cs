// Stand-in for Curvy's baked splines (ICurvyBaked, CurvyBakedFactory): a fixed Catmull-Rom spline through given points,
// sampled evenly in TF (Granularity samples a segment) with the arc length at each sample.
using UnityEngine;

public interface ICurvyBaked
{
	float Length { get; }
	int ControlPointCount { get; }
	int Granularity { get; }
	bool ShowControlPoints { get; set; }
	bool ShowApproximation { get; set; }
	bool ShowOrientation { get; set; }
	bool ShowTangents { get; set; }

	Vector3 Interpolate(float tf);
	Vector3 InterpolateFast(float tf);
	Quaternion GetOrientationFast(float tf);
	float TFToDistance(float tf);
	float DistanceToTF(float distance);
	Vector3 GetControlPointPos(int index);
	Quaternion GetControlPointRot(int index);
	Vector3 GetFirstControlPointPos();
	Vector3 GetLastControlPointPos();
	Quaternion GetFirstControlPointRot();
	Quaternion GetLastControlPointRot();
	float GetNearestPointTFCatmulRom(Vector3 point);
	Vector3 GetNearestPointOnApproximation(Vector3 point, out float distance);
	Bounds GetBounds(Matrix4x4 matrix);
	void DrawGizmos(bool selected, Color color, int granularity);
}

public static class CurvyBakedFactory
{
	public static ICurvyBaked Create(CurvySpline spline)
	{
		return Create(spline, Matrix4x4.identity, spline.Granularity);
	}

	public static ICurvyBaked Create(Vector3[] positions, Quaternion[] rotations, int granularity)
	{
		return new CurvyBaked(positions, rotations, granularity, false);
	}

	// The spline's control points taken through matrix (e.g. into a local space), sampled with the given granularity.
	public static ICurvyBaked Create(CurvySpline spline, Matrix4x4 matrix, int granularity)
	{
		int n = spline.ControlPointCount;
		var pos = new Vector3[n];
		var rot = new Quaternion[n];
		Quaternion matrixRot = Quaternion.LookRotation(matrix.MultiplyVector(Vector3.forward), matrix.MultiplyVector(Vector3.up));
		for (int i = 0; i < n; i++)
		{
			pos[i] = matrix.MultiplyPoint(spline.ControlPoints[i].transform.position);
			rot[i] = matrixRot * spline.ControlPoints[i].transform.rotation;
		}
		return new CurvyBaked(pos, spline.Orientation == CurvyOrientation.ControlPoints ? rot : null, granularity, spline.Closed);
	}
}

public class CurvyBaked : ICurvyBaked
{
	readonly Vector3[] m_Pos;
	readonly Quaternion[] m_Rot;
	readonly bool m_RotFromPoints;
	readonly bool m_Closed;
	readonly int m_Granularity;
	readonly int m_Segments;
	readonly Vector3[] m_Samples;
	readonly float[] m_Distances;

	public CurvyBaked(Vector3[] positions, Quaternion[] rotations, int granularity, bool closed)
	{
		m_Pos = (Vector3[])positions.Clone();
		m_RotFromPoints = rotations != null;
		m_Closed = closed && positions.Length > 2;
		m_Granularity = Mathf.Max(1, granularity);
		m_Segments = Mathf.Max(1, m_Pos.Length - (m_Closed ? 0 : 1));
		m_Samples = new Vector3[m_Segments * m_Granularity + 1];
		m_Distances = new float[m_Samples.Length];
		for (int i = 0; i < m_Samples.Length; i++)
		{
			m_Samples[i] = Interpolate((float)i / (m_Samples.Length - 1));
			m_Distances[i] = i == 0 ? 0f : m_Distances[i - 1] + Vector3.Distance(m_Samples[i - 1], m_Samples[i]);
		}
		m_Rot = rotations != null ? (Quaternion[])rotations.Clone() : new Quaternion[m_Pos.Length];
		for (int i = 0; rotations == null && i < m_Pos.Length; i++)
		{
			m_Rot[i] = LookAlong(Tangent(m_Pos.Length > 1 ? (float)i / (m_Pos.Length - (m_Closed ? 0 : 1)) : 0f), Vector3.up);
		}
	}

	public float Length { get { return m_Distances[m_Distances.Length - 1]; } }
	public int ControlPointCount { get { return m_Pos.Length; } }
	public int Granularity { get { return m_Granularity; } }
	public bool ShowControlPoints { get; set; }
	public bool ShowApproximation { get; set; }
	public bool ShowOrientation { get; set; }
	public bool ShowTangents { get; set; }

	// Whether these are still the control points this was baked from.
	public bool Matches(System.Collections.Generic.List<CurvySplineSegment> points)
	{
		if (points.Count != m_Pos.Length)
		{
			return false;
		}
		for (int i = 0; i < m_Pos.Length; i++)
		{
			if (points[i].transform.position != m_Pos[i] || (m_RotFromPoints && points[i].transform.rotation != m_Rot[i]))
			{
				return false;
			}
		}
		return true;
	}

	Vector3 Point(int i)
	{
		int n = m_Pos.Length;
		if (m_Closed)
		{
			return m_Pos[((i % n) + n) % n];
		}
		if (i < 0)
		{
			return n > 1 ? 2f * m_Pos[0] - m_Pos[1] : m_Pos[0];
		}
		if (i >= n)
		{
			return n > 1 ? 2f * m_Pos[n - 1] - m_Pos[n - 2] : m_Pos[n - 1];
		}
		return m_Pos[i];
	}

	void Locate(float tf, out int segment, out float f)
	{
		float s = Mathf.Clamp01(tf) * m_Segments;
		segment = Mathf.Min((int)s, m_Segments - 1);
		f = s - segment;
	}

	public Vector3 Interpolate(float tf)
	{
		if (m_Pos.Length == 0)
		{
			return Vector3.zero;
		}
		Locate(tf, out int i, out float t);
		Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	public Vector3 InterpolateFast(float tf)
	{
		float s = Mathf.Clamp01(tf) * (m_Samples.Length - 1);
		int i = Mathf.Min((int)s, m_Samples.Length - 2);
		return m_Samples.Length == 1 ? m_Samples[0] : Vector3.LerpUnclamped(m_Samples[i], m_Samples[i + 1], s - i);
	}

	Vector3 Tangent(float tf)
	{
		float step = 0.5f / (m_Samples.Length - 1);
		Vector3 d = Interpolate(Mathf.Min(1f, tf + step)) - Interpolate(Mathf.Max(0f, tf - step));
		return d.sqrMagnitude > 0f ? d : Vector3.forward;
	}

	static Quaternion LookAlong(Vector3 forward, Vector3 up)
	{
		return Quaternion.LookRotation(forward, Vector3.Cross(forward, up).sqrMagnitude > 1e-8f ? up : Vector3.forward);
	}

	// Looks along the spline, with the up of the control points' rotations turned in between.
	public Quaternion GetOrientationFast(float tf)
	{
		Locate(tf, out int i, out float f);
		Quaternion between = Quaternion.Slerp(m_Rot[i % m_Rot.Length], m_Rot[(i + 1) % m_Rot.Length], f);
		return LookAlong(Tangent(tf), between * Vector3.up);
	}

	public float TFToDistance(float tf)
	{
		float s = Mathf.Clamp01(tf) * (m_Samples.Length - 1);
		int i = Mathf.Min((int)s, m_Samples.Length - 2);
		return m_Samples.Length == 1 ? 0f : Mathf.Lerp(m_Distances[i], m_Distances[i + 1], s - i);
	}

	public float DistanceToTF(float distance)
	{
		if (distance <= 0f || m_Samples.Length == 1)
		{
			return 0f;
		}
		if (distance >= Length)
		{
			return 1f;
		}
		int lo = 0, hi = m_Distances.Length - 1;
		while (hi - lo > 1)
		{
			int mid = (lo + hi) / 2;
			if (m_Distances[mid] <= distance) lo = mid; else hi = mid;
		}
		float span = m_Distances[hi] - m_Distances[lo];
		return (lo + (span > 0f ? (distance - m_Distances[lo]) / span : 0f)) / (m_Samples.Length - 1);
	}

	public Vector3 GetControlPointPos(int index) { return m_Pos[index]; }
	public Quaternion GetControlPointRot(int index) { return m_Rot[index]; }
	public Vector3 GetFirstControlPointPos() { return m_Pos[0]; }
	public Vector3 GetLastControlPointPos() { return m_Pos[m_Pos.Length - 1]; }
	public Quaternion GetFirstControlPointRot() { return m_Rot[0]; }
	public Quaternion GetLastControlPointRot() { return m_Rot[m_Rot.Length - 1]; }

	// The closest point of the approximation: its TF, and its distance along the spline.
	float Nearest(Vector3 point, out Vector3 nearest, out float distance)
	{
		nearest = m_Samples[0];
		distance = 0f;
		float best = float.MaxValue, tf = 0f;
		for (int i = 0; i + 1 < m_Samples.Length; i++)
		{
			Vector3 a = m_Samples[i], ab = m_Samples[i + 1] - a;
			float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
			Vector3 p = a + ab * t;
			float d = (p - point).sqrMagnitude;
			if (d < best)
			{
				best = d;
				nearest = p;
				distance = Mathf.Lerp(m_Distances[i], m_Distances[i + 1], t);
				tf = (i + t) / (m_Samples.Length - 1);
			}
		}
		return tf;
	}

	public float GetNearestPointTFCatmulRom(Vector3 point)
	{
		return Nearest(point, out Vector3 nearest, out float distance);
	}

	public Vector3 GetNearestPointOnApproximation(Vector3 point, out float distance)
	{
		Nearest(point, out Vector3 nearest, out distance);
		return nearest;
	}

	public Bounds GetBounds(Matrix4x4 matrix)
	{
		var bounds = new Bounds(matrix.MultiplyPoint(m_Samples[0]), Vector3.zero);
		foreach (Vector3 p in m_Samples)
		{
			bounds.Encapsulate(matrix.MultiplyPoint(p));
		}
		return bounds;
	}

	public void DrawGizmos(bool selected, Color color, int granularity)
	{
		Gizmos.color = color;
		for (int i = 0; i + 1 < m_Samples.Length; i++)
		{
			Gizmos.DrawLine(m_Samples[i], m_Samples[i + 1]);
		}
	}
}
