using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The game's small helpers for hierarchies, and calls by name after some frames or seconds.
public static class Generic
{
	private class Pending
	{
		public MonoBehaviour target;
		public string method;
		public Coroutine routine;
	}

	private static readonly List<Pending> s_Pending = new List<Pending>();

	public static void DestroyChildren(Transform lParent)
	{
		for (int i = lParent.childCount - 1; i >= 0; i--)
		{
			Transform child = lParent.GetChild(i);
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	public static void DestroyChildren(GameObject lParent) { DestroyChildren(lParent.transform); }

	public static void ObjectAttach(this Transform lChild, Transform lParent)
	{
		lChild.parent = lParent;
		lChild.localPosition = Vector3.zero;
		lChild.localRotation = Quaternion.identity;
		lChild.localScale = Vector3.one;
	}

	public static void HideChildren(this Transform lParent, bool lActive)
	{
		foreach (Transform child in lParent)
		{
			child.gameObject.SetActive(lActive);
		}
	}

	public static void ForceLayer(GameObject lObject, int lLayer)
	{
		lObject.layer = lLayer;
		foreach (Transform child in lObject.transform)
		{
			ForceLayer(child.gameObject, lLayer);
		}
	}

	// Calls the method (public or not) after that many frames.
	public static void InvokeFrameFF(this MonoBehaviour lTarget, string lMethod, int lFrames, object lArg = null)
	{
		Start(lTarget, lMethod, Frames(lFrames), lArg == null ? new object[0] : new[] { lArg });
	}

	// Calls the method (public or not) after that many seconds.
	public static void InvokeFF(this MonoBehaviour lTarget, string lMethod, float lTime, object[] lArgs = null)
	{
		Start(lTarget, lMethod, new WaitForSeconds(lTime), lArgs ?? new object[0]);
	}

	public static void CancelInvokeFF(this MonoBehaviour lTarget, string lMethod)
	{
		foreach (Pending p in Find(lTarget, lMethod))
		{
			lTarget.StopCoroutine(p.routine);
			s_Pending.Remove(p);
		}
	}

	public static bool CheckInvokeFF(this MonoBehaviour lTarget, string lMethod) { return Find(lTarget, lMethod).Count > 0; }

	private static List<Pending> Find(MonoBehaviour lTarget, string lMethod)
	{
		s_Pending.RemoveAll(p => p.target == null);
		return s_Pending.FindAll(p => p.target == lTarget && p.method == lMethod);
	}

	private static IEnumerator Frames(int lFrames)
	{
		for (int i = 0; i < lFrames; i++)
		{
			yield return null;
		}
	}

	private static void Start(MonoBehaviour lTarget, string lMethod, object lWait, object[] lArgs)
	{
		Pending p = new Pending { target = lTarget, method = lMethod };
		s_Pending.Add(p);
		p.routine = lTarget.StartCoroutine(CallAfter(p, lWait, lArgs));
		if (p.routine == null)
		{
			s_Pending.Remove(p);
		}
	}

	private static IEnumerator CallAfter(Pending lPending, object lWait, object[] lArgs)
	{
		yield return lWait;
		s_Pending.Remove(lPending);
		MethodInfo method = null;
		for (System.Type t = lPending.target.GetType(); t != null && method == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == lPending.method && m.GetParameters().Length == lArgs.Length)
				{
					method = m;
					break;
				}
			}
		}
		if (method == null)
		{
			Debug.LogError("Trying to invoke method: " + lPending.target.GetType().Name + "." + lPending.method + " couldn't be called.");
			yield break;
		}
		method.Invoke(lPending.target, lArgs);
	}
}
