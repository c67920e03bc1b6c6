using System.Text.RegularExpressions;
using UnityEngine;

//! Asset path conventions of the track system: variations "Name_0" .. "Name_9" of an asset, and mirrored Left/Right assets
public static class TrackSystemHelper
{
	static readonly Regex kVariation = new Regex(@"_(\d)(\.[^/]*)?$");

	public static bool hideTrackGizmos;

	//! The variation number of the path, -1 when it has none
	public static int GetAssetPathVariation(string pPath)
	{
		Match match = string.IsNullOrEmpty(pPath) ? Match.Empty : kVariation.Match(pPath);
		return match.Success ? match.Groups[1].Value[0] - '0' : -1;
	}

	public static void SetAssetPathVariation(string pPath, int pVariation, out string pVariationPath)
	{
		if (GetAssetPathVariation(pPath) != -1)
		{
			pVariationPath = kVariation.Replace(pPath, "_" + pVariation + "$2");
			return;
		}
		int dot = pPath.IndexOf('.', pPath.LastIndexOf('/') + 1);
		pVariationPath = dot < 0 ? pPath + "_" + pVariation : pPath.Insert(dot, "_" + pVariation);
	}

	//! The path of the asset's mirror image (Left and Right swapped): null for no path, false when it names no side
	public static bool? TryMirrorAssetPath(string pPath, out string pMirroredPath)
	{
		pMirroredPath = pPath;
		if (string.IsNullOrEmpty(pPath))
		{
			return null;
		}
		if (!pPath.Contains("Left") && !pPath.Contains("Right"))
		{
			return false;
		}
		pMirroredPath = pPath.Replace("Left", "\u0001").Replace("Right", "Left").Replace("\u0001", "Right");
		return true;
	}

	public static string TryGetPrefabPath(GameObject pGameObject)
	{
		return pGameObject == null ? "(none)" : pGameObject.name;
	}
}
