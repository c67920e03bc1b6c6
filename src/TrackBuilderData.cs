/*
 * Holds a track set, four layer-matrix asset paths and node look-ahead and look-behind counts, and
 * validates that every entry in the track set names a track prefab.
 */
using UnityEngine;
using ResourceMan;

public class TrackBuilderData : MonoBehaviour, ValidationUtility.IValidatable
{
	public TrackSet trackSet;

	[ResManAsset(null, ".layermatrix.prefab", null, null)]
	public string laneitemMatrixPath;
	[ResManAsset(null, ".layermatrix.prefab", null, null)]
	public string boostLayerMatrixPath;
	[ResManAsset(null, ".layermatrix.prefab", null, null)]
	public string baseMeshMatrixPath;
	[ResManAsset(null, ".layermatrix.prefab", null, null)]
	public string decorationMatrixPath;

	public int trackNodesAhead = 2;
	public int trackNodesBehind = 1;

	public void RunValidation ()
	{
		for (int i = 0; i < this.trackSet.entries.Count; ++i)
		{
			if (string.IsNullOrEmpty(this.trackSet.entries[i].trackPrefabPath))
			{
				// Validation stops at the first empty path, so only the lowest failing entry index
				// is reported.
				throw new ValidationException("Empty Track Prefab in set:"+this.trackSet.name+" entry:"+i, this.trackSet.gameObject ,null);
			}
		}
	}
}
