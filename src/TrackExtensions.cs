using System;
using System.Collections.Generic;
using UnityEngine;

public static class Transform_FindOrCreateChildTransform
{
	//! The child at pPath ("A/B"), making the missing parts
	public static Transform FindOrCreateChildTransform(this Transform pParent, string pPath)
	{
		Transform current = pParent;
		foreach (string part in pPath.Split('/'))
		{
			Transform child = current.Find(part);
			if (child == null)
			{
				child = new GameObject(part).transform;
				child.SetParent(current, false);
			}
			current = child;
		}
		return current;
	}
}

public static class GameObject_GetInterfacesInChildren
{
	public static T[] GetInterfacesInChildren<T>(this GameObject pGameObject, bool pIncludeInactive)
	{
		return pGameObject.GetComponentsInChildren<T>(pIncludeInactive);
	}
}

public static class Matrix44_GetRotation
{
	public static Quaternion GetRotation(this Matrix4x4 pMatrix)
	{
		return Quaternion.LookRotation(pMatrix.GetColumn(2), pMatrix.GetColumn(1));
	}
}

public static class Bounds_ToPoints
{
	public static Vector3[] ToPoints(this Bounds pBounds)
	{
		var points = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			points[i] = pBounds.center + Vector3.Scale(pBounds.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
		}
		return points;
	}

	//! The bounds scaled about pOrigin
	public static Bounds Scale(this Bounds pBounds, Vector3 pScale, Vector3 pOrigin)
	{
		return new Bounds(pOrigin + Vector3.Scale(pBounds.center - pOrigin, pScale), Vector3.Scale(pBounds.size, new Vector3(Mathf.Abs(pScale.x), Mathf.Abs(pScale.y), Mathf.Abs(pScale.z))));
	}

	internal static Bounds Enclose(IList<Vector3> pPoints)
	{
		var bounds = new Bounds(pPoints[0], Vector3.zero);
		foreach (Vector3 p in pPoints)
		{
			bounds.Encapsulate(p);
		}
		return bounds;
	}
}

public static class Bounds_Tranform
{
	//! The axis-aligned bounds of these bounds' corners taken through pMatrix
	public static Bounds Tranform(this Bounds pBounds, Matrix4x4 pMatrix)
	{
		Vector3[] points = pBounds.ToPoints();
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = pMatrix.MultiplyPoint(points[i]);
		}
		return Bounds_ToPoints.Enclose(points);
	}
}

public static class Bounds_Rotate
{
	//! The axis-aligned bounds of these bounds' corners turned about pOrigin
	public static Bounds Rotate(this Bounds pBounds, Quaternion pRotation, Vector3 pOrigin)
	{
		Vector3[] points = pBounds.ToPoints();
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = pOrigin + pRotation * (points[i] - pOrigin);
		}
		return Bounds_ToPoints.Enclose(points);
	}
}

public static class Random_Shuffle
{
	//! Fisher-Yates
	public static void Shuffle<T>(this System.Random pRandom, IList<T> pList)
	{
		for (int i = pList.Count - 1; i > 0; i--)
		{
			int j = pRandom.Next(i + 1);
			T swap = pList[i];
			pList[i] = pList[j];
			pList[j] = swap;
		}
	}

	//! Seeded from the engine's random numbers
	public static void Shuffle<T>(IList<T> pList)
	{
		Shuffle(new System.Random(UnityEngine.Random.Range(0, int.MaxValue)), pList);
	}
}

public static class Random_NextExt
{
	public static int NextInt(this System.Random pRandom, int pMin, int pMaxExclusive) { return pRandom.Next(pMin, pMaxExclusive); }
	public static float NextFloat(this System.Random pRandom, float pMin, float pMax) { return pMin + (float)pRandom.NextDouble() * (pMax - pMin); }
}

public static class QuaternionExtenstions
{
	//! The rotation seen in a mirror on the YZ plane (x flipped)
	public static Quaternion MirrorYZPlane(this Quaternion pRotation)
	{
		return new Quaternion(pRotation.x, -pRotation.y, -pRotation.z, pRotation.w);
	}
}

public static class Vector3Utilities
{
	public static float SignedAngle(Vector3 pFrom, Vector3 pTo, Vector3 pAxis)
	{
		float angle = Vector3.Angle(pFrom, pTo);
		return Vector3.Dot(pAxis, Vector3.Cross(pFrom, pTo)) < 0f ? -angle : angle;
	}
}
