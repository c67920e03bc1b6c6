using UnityEngine;

public static class Transform_FindInChildren
{
	// The first descendant of that name: the children first, then their children.
	public static Transform FindInChildren(this Transform lParent, string lName)
	{
		foreach (Transform child in lParent)
		{
			if (child.name == lName)
			{
				return child;
			}
		}
		foreach (Transform child in lParent)
		{
			Transform found = child.FindInChildren(lName);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
