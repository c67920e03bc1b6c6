using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class TrackLayer : MonoBehaviour, ValidationUtility.IValidatable
{
	#region Properties

	public const float speedRangeSliderMax = 18f;

	[SerializeField]
	[HideInInspector]
	TrackRefBase _refTrack = null;
	[HideInInspector]
	public bool hideGizmos = false;

	/// <summary>
	/// This is the ref track that previews of this track would have.
	/// If your preview track would have multiple references to this
	/// track then you will likely need a different structure of layers.
	/// </summary>
	public TrackRefBase refTrack { get { return _refTrack; } }

	/// <summary>
	/// When this is 0 (by default), this alignment's splines will be used.
	/// <para/>
	/// When bit 'i' is set (to 1), then configuration 'i' is visible.
	/// This is used in the editor to make it easier to see your objects.
	/// </summary>
	[NonSerialized] // <- does not need to be serialized, should default to 0 at start of edit session every time!
	public int visualisationConfigMask = 0;
	public DecorationLevel visualisationQuality;

	[SerializeField]
	[Multiline]
	string notes;

	[System.Obsolete("Speed is the defining factor of difficulty now and these are defined per TrackLayer configuration.")]
	[HideInInspector]
	public float difficultyRating;

	[HideInInspector]
	public LayerCategory categoryFlags = LayerCategory.None;

	/// <summary>
	/// This layer is not meant to be used with the given themes.
	/// Track modelling tools will show these to designers so the follow the intended theme.
	/// <see href="http://www.unity3dstudent.com/2013/01/extending-the-editor-a-guide-to-custom-inspectors/"/>
	/// </summary>
	[ResourceMan.ResManThemePopupAttribute(false)]
	public string[] excludeThemes;

	/// <summary>
	/// This layer was meant to be used only with the given requiredThemes.
	/// Track modelling tools should show that these are intended to be used with certain themes.
	/// </summary>
	[ResourceMan.ResManThemePopupAttribute(false)]
	public string[] requiredThemes;

	[SerializeField]
	List<Configuration> configurations = new List<Configuration>();

	/// <summary>
	/// Configuration for a layer
	/// </summary>
	[Serializable]
	public class Configuration
	{
		/// <summary>
		/// The name - should appear in the editor to help designers know what the configuration is for.
		/// </summary>
		public string name;

		/// <summary>
		/// Whether to ignore this configuration for runtime - useful to disable a configuration and see what the others behave like.
		/// </summary>
		public bool ignore;

		/// <summary>
		/// The minimum speed that this configuration should be used for - defines a speed range.
		/// </summary>
		public float minSpeed;
		/// <summary>
		/// The maximum speed that this configuration should be used for
		/// </summary>
		public float maxSpeed;

		/// <summary>
		/// Whether this config can be mirrored with <see cref="TrackLayer.MirrorConfigs"/>. Tends to be true for all [CW] configs.
		/// <para/>
		/// Tells the track layer optimisation tool to mirror this config if the track is CCW and the layer tries to use this config.
		/// </summary>
		public bool mirrorable = true;

		/// <summary>
		/// Set all values to those of this configuration.
		/// </summary>
		/// <param name="pSrc">Source.</param>
		public void CopyFrom(Configuration pSrc)
		{
			name = pSrc.name;
			ignore = pSrc.ignore;
			minSpeed = pSrc.minSpeed;
			maxSpeed = pSrc.maxSpeed;
			mirrorable = pSrc.mirrorable;
		}

		/// <summary>
		/// Determines whether this configuration is suited to the specified speed.
		/// </summary>
		/// <returns><c>true</c> if this configuration is suited to the specified speed; otherwise, <c>false</c>.</returns>
		/// <param name="pSpeed">Miderel&apos;s velocity to test.</param>
		public bool IsSpeedInRange(float pSpeed)
		{
			return minSpeed <= pSpeed && pSpeed <= maxSpeed;
		}
	}

	public enum FillMode
	{
		RepeatAndScale,
		FillOnceNoScale,
		ScaleToFill
	}

	public int configurationCount { get { return configurations.Count; } }

	/// <summary>
	/// Determines if this layer has a configuration that is compatible with the given speed.
	/// </summary>
	/// <returns><c>true</c> if this instance has configurations for speed the specified speed; otherwise, <c>false</c>.</returns>
	public bool HasConfigurationsForSpeed(float pSpeed)
	{
		for (int i = 0; i < configurations.Count; i++)
		{
			if (configurations[i].IsSpeedInRange(pSpeed))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether this instance meets layer requirements.
	/// </summary>
	/// <returns><c>true</c> if this instance meets layer requirements; otherwise, <c>false</c>.</returns>
	/// <param name="pLayerCatsRequire">All categories that must be included.</param>
	/// <param name="pLayerCatsExclude">All categories that must not all be included.</param>
	public bool MeetsLayerRequirements(LayerCategory pLayerCatsRequire, LayerCategory pLayerCatsExclude)
	{
		if (pLayerCatsRequire != LayerCategory.None && (pLayerCatsRequire & categoryFlags) == 0)
			return false;
		if (pLayerCatsExclude != LayerCategory.None && (pLayerCatsExclude & categoryFlags) != 0)
			return false;
		return true;
	}

	public bool HasCategories(LayerCategory pCat)
	{
		return ((categoryFlags & pCat) == pCat);
	}

	public Configuration GetConfiguration(int pConfigurationIdx)
	{
		return configurations[pConfigurationIdx];
	}

	public Configuration GetFirstActiveConfiguration()
	{
		return GetFirstActiveConfiguration(this.visualisationConfigMask);
	}

	public Configuration GetFirstActiveConfiguration(int pConfigurationMask)
	{
		for (int i = 0; i < configurationCount; i++)
		{
			int currentlyOnBitFlag = 1 << i;
			if ((currentlyOnBitFlag & pConfigurationMask) != 0)
				//is on
				return configurations[i];
		}
		return null;
	}

	public int GetFirstActiveConfigurationIdx(int pConfigurationMask)
	{
		for (int i = 0; i < configurationCount; i++)
		{
			int currentlyOnBitFlag = 1 << i;
			if ((currentlyOnBitFlag & pConfigurationMask) != 0)
				//is on
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Adds a configuration.
	/// <para/>
	/// This will move TrackObjectDatas from above this configuration's index up one (excludes the new configuration's index).
	/// <para/>
	/// The new config will have max speed of 100 and be mirrorable.
	/// </summary>
	/// <param name="pName">Name of the new configuration.</param>
	/// <param name="pIndex">Index to insert configuration. If <c>-1</c> appended.</param>
	public int AddConfiguration(string pName, int pIndex = -1)
	{
		var config = new Configuration();
		config.name = pName;
		config.maxSpeed = 100f;
		configurations.Add(config);

		if (pIndex == -1)
			pIndex = configurations.Count - 1;

		for (int i = configurationCount - 1; i > pIndex; i--)
		{
			this.SwapConfiguration(i, i - 1);
		}
		return pIndex;
	}

	public void RemoveConfiguration(int pConfigurationIdx)
	{
		this.configurations.RemoveAt(pConfigurationIdx);

		ITrackObjectData[] dataItems = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(this.gameObject, true);

		int bitShiftMask = 0xFFFF; //start with the low 16 bits on
		for (int i = 0; i <= pConfigurationIdx; i++)
		{
			bitShiftMask &= ~(1 << (i & 0x1F));
		}
		for (int i = 0; i < dataItems.Length; i++)
		{
			//shift bits
			var newBitsForAbove = (dataItems[i].activeConfigs & bitShiftMask) >> 1;
			dataItems[i].activeConfigs &= ~bitShiftMask; //clear top bits
			dataItems[i].activeConfigs &= ~(1 << (pConfigurationIdx & 0x1F)); //clear configIdx
			dataItems[i].activeConfigs |= newBitsForAbove; //set bits
			dataItems[i].activeConfigs |= 0x40000000; //set data as dirty (1<<30)
		}
	}

	/// <summary>
	/// Swaps two configurations - they exchange positions entirely.
	/// </summary>
	/// <param name="pConfigIdxA">Existing configuration A.</param>
	/// <param name="pConfigIdxB">Existing configuration B.</param>
	public void SwapConfiguration(int pConfigIdxA, int pConfigIdxB)
	{
		var configA = configurations[pConfigIdxA];
		configurations[pConfigIdxA] = configurations[pConfigIdxB];
		configurations[pConfigIdxB] = configA;

		ITrackObjectData[] dataItems = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(this.gameObject, true);
		for (int i = 0; i < dataItems.Length; i++)
		{
			dataItems[i].activeConfigs = SwapBit(dataItems[i].activeConfigs, pConfigIdxA, pConfigIdxB);
		}

		this.visualisationConfigMask = SwapBit(this.visualisationConfigMask, pConfigIdxA, pConfigIdxB);
	}

	/// <summary>
	/// Cycles through the configuration mask bits.
	/// </summary>
	public void CycleConfiguration()
	{
		if (this.configurationCount == 0)
			return;
		int cfgI = GetFirstActiveConfigurationIdx(this.visualisationConfigMask);
		cfgI++;
		if (cfgI >= this.configurationCount)
			cfgI = 0;
		this.visualisationConfigMask = 1 << cfgI;
	}

	/// <summary>
	/// Swaps any two bits.
	/// </summary>
	/// <returns>The bit.</returns>
	/// <param name="pValue">Bit mask.</param>
	/// <param name="pBitA">Position of A.</param>
	/// <param name="pBitB">Position of B.</param>
	private int SwapBit(int pValue, int pBitA, int pBitB)
	{
		var bitA = 1 << pBitA;
		var bitB = 1 << pBitB;
		var newBitMask = pValue;
		if ((pValue & bitA) != 0) //was set
			newBitMask |= bitB; //set
		else
			newBitMask &= ~bitB; //reset

		if ((pValue & bitB) != 0)
			newBitMask |= bitA; //set
		else
			newBitMask &= ~bitA; //reset

		return newBitMask;
	}

	public void SetRefTrack(TrackRefBase track)
	{
		if (track != null && !track.ValidateSetupForReference(true))
			return;

		_refTrack = track;
		if (Application.isPlaying)
			cachedLocalSplines = null; //on start, will check refTrack (done for runtime prefabs...)
		else
			BuildCachedSplines(); //editor request (done just for visualisation)
	}

	/// <summary>
	/// Indicates whether this instance has a <see cref="DynamicTrackRef"/>.
	/// </summary>
	/// <value><c>true</c> if is ref track dynamic; otherwise, <c>false</c>.</value>
	public bool isRefTrackDynamic { get { return refTrack is DynamicTrackRef; } }

	/// <summary>
	/// The length of the track from start to end. This can be used for <see cref="DynamicTrackRef"/>.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	int _dynamicLength = 50;
	public int dynamicLength
	{
		get { return this._dynamicLength; }
		set
		{
			if (value != this._dynamicLength)
			{
				this._dynamicLength = value;
				cachedLocalSplines = null;
			}
		}
	}

	/// <summary>
	/// What mode to use when layer is longer than splines.
	/// <para/>
	/// Only uses scale when the DynamicTrackRef is used and OnceNoScale
	/// </summary>
	[HideInInspector]
	public DeformToSpline.Mode dynamicFillMode = DeformToSpline.Mode.OnceNoScale;

	public ThemeEnum visualisationTheme;
	public ResourceMan.Context visualisationThemeOverride;

	public ResourceMan.Context visualisationThemeContext
	{
		get
		{
			if (visualisationThemeOverride != null && visualisationThemeOverride.count > 0)
				return visualisationThemeOverride;
			return GameController.GetInstanceOrPrefab().GetActiveThemeData().GetThemeContext(this.visualisationTheme);
		}
	}

	[HideInInspector]
	[SerializeField]
	Transform _trackObjects;

	/// <summary>
	/// Returns/creates, the transform containing all <see cref="ITrackObjectData"/>.
	/// <para/>
	/// Does not guarantee it will be a child of the track.
	/// </summary>
	public Transform trackObjects
	{
		get
		{
			if (_trackObjects == null)
				_trackObjects = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, "Track Objects");
			return _trackObjects;
		}
	}

	/// <summary>
	/// Lists all TrackObjects, or <c>null</c> if none exist.
	///
	/// Pass SORTED = true, to get points sorted by nearest to furthest kind-of using current position
	/// </summary>
	/// <returns>The asset array.</returns>
	/// <param name="pSorted">Whether to sort the assets based on position.</param>
	public ITrackObjectData[] GetAllTrackData(bool pSorted)
	{
		ITrackObjectData[] temp = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(this.trackObjects.gameObject, true);
		if (pSorted)
		{
			if (refTrack is DynamicTrackRef)
			{
				Array.Sort(temp, (ITrackObjectData x, ITrackObjectData y) => x.layerSplineDist.CompareTo(y.layerSplineDist));
			}
			else
				temp = temp.OrderBy(d =>
				{
#pragma warning disable 0618
					return Vector3.Distance(d.transform.position, transform.position);
#pragma warning restore 0618
				}).ToArray();
		}
		return temp;
	}

	public static bool IsTrackDataActive(ITrackObjectData pData, int pLayerConfigFlags, DecorationLevel pDecorationLevel)
	{
		return IsTrackDataActive(pData, pLayerConfigFlags, (DecorationLevelFlags)(1 << (int)pDecorationLevel));
	}

	public static bool IsTrackDataActive(ITrackObjectData pData, int pLayerConfigFlags, DecorationLevelFlags pDecorationLevelFlag)
	{
		if (!pData.gameObject.activeSelf)
			return false;
		if ((pData.activeConfigs & pLayerConfigFlags) == 0)
			return false;
		if ((pData.activeQualityFlags & pDecorationLevelFlag) == (DecorationLevelFlags)0)
			return false;
		return true;
	}

	/// <summary>
	/// Finds all splines connected to this layer.
	/// </summary>
	/// <returns>All splines in the alignment (and connected tracks).</returns>
	public List<CurvySpline> GetAllSplines()
	{
		var splines = new List<CurvySpline>();
		if (refTrack)
		{
			var reffSplines = new List<TrackRefSpline>();
			refTrack.FindAllConnectedSplines(ref reffSplines);
			for (var c = 0; c < reffSplines.Count; c++)
			{
				splines.Add(reffSplines[c]);
			}
		}
		return splines;
	}

	/// <summary>
	/// Finds all lane splines connected to this layer.
	/// </summary>
	/// <returns>All lane splines in the alignment (and connected tracks).</returns>
	public List<CurvySpline> GetAllLaneSplines()
	{
		var splines = new List<CurvySpline>();
		if (refTrack)
		{
			var reffSplines = new List<TrackRefSpline>();
			refTrack.FindConnectedLaneSplines(ref reffSplines);
			for (var c = 0; c < reffSplines.Count; c++)
			{
				splines.Add(reffSplines[c]);
			}
		}
		return splines;
	}

	/// <summary>
	/// Space using local coordinates, scaled by scale.
	/// <para/>
	/// This is used by <see cref="DynamicTrackRef"/> too.
	/// </summary>
	[System.NonSerialized]
	public Dictionary<string, ICurvyBaked> cachedLocalSplines;

	public ICurvyBaked FindCachedLocalSpline(string splineName)
	{
		ICurvyBaked spline;
		if (cachedLocalSplines != null && !string.IsNullOrEmpty(splineName) && cachedLocalSplines.TryGetValue(splineName, out spline))
			return spline;

		return null;
	}

	/// <summary>
	/// Loads a  prefab from ResMan and assigns the given scale and parent.
	/// <para/>
	/// Use only for prefabs that are meant to be instantiated by this layer.
	/// </summary>
	/// <returns>The themed prefab.</returns>
	/// <param name="pResManPath">Path from resources root, leave off the first theme element of the path.</param>
	/// <typeparam name="T">The type of the prefab.</typeparam>
	public T LoadThemedPrefab<T>(string pResManPath) where T : UnityEngine.Object
	{
		return ResourceMan.ResMan.Instance.LoadObjectWithContext<T>(visualisationThemeContext, pResManPath);
	}

	/// <summary>
	/// Adds a Track object view TO the game object given and returns it (for convenience)
	/// </summary>
	/// <param name="data"></param>
	public ITrackObjectLayerView AddLayerViewForData(ITrackObjectData data)
	{
		var view = TrackObjectLayerViewFactory.Instance.AddViewForData(data.gameObject, data);
		data.transform.parent = this.trackObjects;
		data.transform.localPosition = Vector3.zero;
		data.transform.localRotation = Quaternion.identity;
		return view;
	}

	public string GetDefaultSpline()
	{
		if (refTrack is DynamicTrackRef)
			return ((DynamicTrackRef)refTrack).alignmentSpline.name;
		else
			return refTrack.inputs[0].alignmentSplineCP.Spline.name;
	}

	/// <summary>
	/// Builds cached splines (localspace, 0,0,desiredLength)
	/// This is used for the dynamic length track too, so it must be built before objects are placed.
	/// </summary>
	public void BuildCachedSplines()
	{
		if (refTrack == null)
		{
			this.cachedLocalSplines = null;
			return;
		}
		if (this.cachedLocalSplines == null)
			this.cachedLocalSplines = new Dictionary<string, ICurvyBaked>();
		else
			this.cachedLocalSplines.Clear();

		const int ITERATIONS = 1000;
		if (this.refTrack is DynamicTrackRef)
		{
			var track = (DynamicTrackRef)this.refTrack;
			var reffSplines = new List<TrackRefSpline>();
			track.FindAllConnectedSplines(ref reffSplines);
			var newSpline = CurvyBakedFactory.Create(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, this.dynamicLength) }, null, 20);
			for (var c = 0; c < reffSplines.Count; c++)
			{
				if (this.cachedLocalSplines.ContainsKey(reffSplines[c].name))
				{
					Debug.LogError("Did not expect splines with duplicate names:" + reffSplines[c].name + " in refTrack:" + refTrack.name, refTrack.gameObject);
				}
				else
				{
					reffSplines[c].RefreshImmediately();
					var cp = CurvySpline_GetLastControlPoint.GetFirstControlPoint(reffSplines[c]).transform;
					Vector3 p = refTrack.transform.InverseTransformPoint(cp.position);
					Quaternion r = Quaternion.Inverse(refTrack.transform.rotation) * cp.rotation;
					Vector3[] plocal = new Vector3[] { p, p + new Vector3(0, 0, this.dynamicLength) };
					Quaternion[] rlocal = new Quaternion[] { r, r };
					newSpline = CurvyBakedFactory.Create(plocal, rlocal, 1);
					newSpline.ShowControlPoints = false;
					newSpline.ShowApproximation = false;
					newSpline.ShowOrientation = false;
					newSpline.ShowTangents = false;
					this.cachedLocalSplines.Add(reffSplines[c].name, newSpline);
				}
			}
		}
		else
		{
			var reffSplines = new List<TrackRefSpline>();
			this.refTrack.FindAllConnectedSplines(ref reffSplines);
			for (var c = 0; c < reffSplines.Count; c++)
			{
				if (this.cachedLocalSplines.ContainsKey(reffSplines[c].name))
				{
					Debug.LogError("Did not expect splines with duplicate names:" + reffSplines[c].name + " in refTrack:" + refTrack.name, refTrack.gameObject);
				}
				else
				{
					reffSplines[c].RefreshImmediately();
					var newS = CurvyBakedFactory.Create(reffSplines[c], this.refTrack.transform.worldToLocalMatrix, ITERATIONS);
					newS.ShowControlPoints = false;
					newS.ShowApproximation = false;
					newS.ShowOrientation = false;
					newS.ShowTangents = false;

					this.cachedLocalSplines.Add(reffSplines[c].name, newS);
				}
			}
		}
	}

	#region gizmo
	/// <summary>
	/// Draws selected gizmo for the layer's control points
	/// </summary>
	public void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	/// <summary>
	/// Draws a gizmo for the layer's control points
	/// </summary>
	public void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	/// <summary>
	/// Also see: <see cref="DynamicTrackRef.OnDrawGizmosSelected"/>
	/// </summary>
	/// <param name="selected"></param>
	public void DrawGizmos(bool selected)
	{
		if(refTrack)
		{
			Gizmos.color = Color.red;
			Gizmos.matrix = transform.localToWorldMatrix;

			if (refTrack is DynamicTrackRef)
			{
				Gizmos.DrawLine(Vector3.zero, new Vector3(0, 0, dynamicLength));
			}

			if (cachedLocalSplines != null)
			{
				foreach (var spl in cachedLocalSplines.Values)
					spl.DrawGizmos(selected, Color.green, -1);
			}

			if (showPipeBend)
			{
				float pipeTiltMax = MiderelController.GetInstanceOrPrefab().m_PipeTiltMax;
				float total_width = pipeTiltMax * 2;
				const int steps = 30;
				for (int i = 0; i < steps; i++)
				{
					float w = total_width * i / (float)steps - total_width / 2;
					float w2 = total_width * (i + 1) / (float)steps - total_width / 2;
					Vector3 pp1, pp2;
					Quaternion pr;
					TrackObjectData.GetPipeOffset(w, out pp1, out pr);
					TrackObjectData.GetPipeOffset(w2, out pp2, out pr);
					Gizmos.matrix = transform.localToWorldMatrix;
					Gizmos.DrawLine(pp1, pp2);
					Gizmos.matrix = Matrix4x4.identity;
					Vector3 ppn = (pp2 - pp1) / 2 + pp1;
					Gizmos.DrawLine(ppn, ppn + (pr * Vector3.up));
				}
			}
		}
	}

	/// <summary>
	/// Draws a lineset in the given color
	/// </summary>
	/// <param name="pPoints"></param>
	public static void GizmosDrawLine(IList<Vector3> pPoints)
	{
		for (int i = 1; i < pPoints.Count; i++)
			Gizmos.DrawLine(pPoints[i - 1], pPoints[i]);
	}

	public static void DrawHandle(Matrix4x4 mat, Vector3 offset, string label)
	{
	}

	#endregion
	#endregion

	/// <summary>
	/// Lists all assets in the track layer.
	///
	/// Some may be empty / null
	/// </summary>
	/// <returns>The assets listed.</returns>
	public string[] ListAssets(int pLayerConfiguration = int.MaxValue, int pDecorationLevelFlags = int.MaxValue)
	{
		var temp = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(this.gameObject, true);

		var uses = new Dictionary<string, int>();
		for (int i = 0; i < temp.Length; i++)
		{
			if (IsTrackDataActive(temp[i], pLayerConfiguration, (DecorationLevelFlags)pDecorationLevelFlags))
			{
				temp[i].AddAssetPoolRequirements(ref uses, 200f);
			}
		}
		return uses.Keys.ToArray();
	}
	/// <summary>
	/// Constructs the required asset counts for objects active at the given track layer iteration and asset decoration level.
	/// </summary>
	/// <returns>The asset counts - asset path, max required count for the asset.</returns>
	/// <param name="pLevel">The asset decoration level required.</param>
	public Dictionary<string, int> ConstructAssetCounts(DecorationLevel pLevel, Dictionary<string, TrackLayerCache> pTrackCaches, float pMaxViewableDistance)
	{
		var result = new Dictionary<string, int>();
		var temp = GetAllTrackData(false);

		//step 1 - find max required instance counts for any configuration
		for (int c = 0; c < this.configurationCount; c++)
		{
			var bitMask = 1 << c;
			var maxs = ConstructAssetCounts(temp.Where(d => IsTrackDataActive(d, bitMask, pLevel)), pTrackCaches, pMaxViewableDistance);
			foreach (var kv in maxs)
			{
				int bestCaseCount;
				if (result.TryGetValue(kv.Key, out bestCaseCount))
					result[kv.Key] = Mathf.Max(bestCaseCount, kv.Value);
				else
					result.Add(kv.Key, kv.Value);
			}
		}

		return result;
	}

	/// <summary>
	/// Constructs the required asset counts for the given objects.
	/// </summary>
	/// <returns>The asset counts - asset path, max required count for the asset.</returns>
	public Dictionary<string, int> ConstructAssetCounts(IEnumerable<ITrackObjectData> data, Dictionary<string, TrackLayerCache> pTrackCaches, float pMaxViewableDistance)
	{
		var result = new Dictionary<string, int>();
		using (var it = data.GetEnumerator())
			while (it.MoveNext())
			{
				it.Current.AddAssetPoolRequirements(ref result, pMaxViewableDistance);
			}

		int maxIterations;
		float maxLength;
		GetMaxIterationsAndLength(pTrackCaches, out maxIterations, out maxLength);

		//divisor * multiplier * pMaxViewableDistance
		var result2 = new Dictionary<string, int>();
		foreach (var kv in result)
		{
			float multiplier = (float)(kv.Value * maxIterations) / maxLength; //converts to max in a worst case scenario of maxIterations
			float resultFloat = multiplier * pMaxViewableDistance;
			result2.Add(kv.Key, (int)(resultFloat + 0.999f));
		}

		return result2;
	}

	void GetMaxIterationsAndLength(Dictionary<string, TrackLayerCache> pTrackCaches, out int pMaxIterations, out float pMaxLength)
	{
		pMaxIterations = 0;
		pMaxLength = 0;
		foreach (var kv in pTrackCaches)
		{
			pMaxIterations = Mathf.Max(pMaxIterations, kv.Value.iterations);
			pMaxLength = Mathf.Max(pMaxLength, kv.Value.trackLength);
		}
	}

	/// <summary>
	/// Constructs the required TrackObject counts for objects active at the given track layer iteration and asset decoration level.
	/// </summary>
	/// <returns>The object type to count.</returns>
	/// <param name="pLevel">The asset decoration level required.</param>
	public Dictionary<Type, int> ConstructObjectCounts(DecorationLevel pLevel, Dictionary<string, TrackLayerCache> pTrackCaches, float pMaxObjectDistance)
	{
		//get max required count of objects in any configuration
		int maxIterations;
		float maxLength;
		GetMaxIterationsAndLength(pTrackCaches, out maxIterations, out maxLength);

		var result = new Dictionary<Type, int>();
		var temp = GetAllTrackData(false);
		for (int c = 0; c < this.configurationCount; c++)
		{
			var bitMask = 1 << c;
			var maxs = ConstructObjectCounts(temp.Where(d => IsTrackDataActive(d, bitMask, pLevel)), pTrackCaches);
			foreach (var kv in maxs)
			{
				int bestCaseCount;
				if (result.TryGetValue(kv.Key, out bestCaseCount))
					result[kv.Key] = Mathf.Max(bestCaseCount, kv.Value);
				else
					result.Add(kv.Key, kv.Value);
			}
		}

		//anticipate max count of possible objects to use the given maxObjectDistance and whatever max iterations of the track caches were using
		var result2 = new Dictionary<Type, int>();
		foreach (var kv in result)
		{
			float multiplier = (float)(kv.Value * maxIterations) / maxLength; //converts to max in a worst case scenario of maxIterations - divide by the track length to get number per meter
			float resultFloat = multiplier * pMaxObjectDistance;
			result2.Add(kv.Key, (int)(resultFloat + 0.999f));
		}
		return result2;
	}

	/// <summary>
	/// Constructs the required TrackObject counts..
	/// </summary>
	/// <returns>The object type to count.</returns>
	public Dictionary<Type, int> ConstructObjectCounts(IEnumerable<ITrackObjectData> data, Dictionary<string, TrackLayerCache> pTrackCaches)
	{
		var result = new Dictionary<Type, int>();
		using (var it = data.GetEnumerator())
			while (it.MoveNext())
			{
				var viewType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(it.Current);
				int maxCount;
				if (result.TryGetValue(viewType, out maxCount))
					result[viewType] = maxCount + 1;
				else
					result.Add(viewType, 1);

				it.Current.AddObjectTypeRequirements(ref result, pTrackCaches);
			}

		if (DebugUtil.enabled)
		{
			foreach (var kv in result)
			{
			}
		}
		return result;
	}


	/// <summary>
	/// Test this layer with the given settings
	/// </summary>
	/// <param name="pTrack">The TrackInstance - may be null.</param>
	/// <param name="pAssFactory">ThemedAssetPool.</param>
	/// <param name="pDecorationLevel">Decoration level.</param>
	public void TestBuildLayer(TrackBase pTrack, IThemedAssetPool pAssFactory, DecorationLevel pDecorationLevel, Transform pTargetTransform)
	{
		Transform[] list = new Transform[] { trackObjects };

		var cache = new TrackLayerCache(string.Empty, this, string.Empty, pTrack, pTrack);

		float trackLayerIncrement;
		if (this.isRefTrackDynamic)
		{
			trackLayerIncrement = this.dynamicLength;
		}
		else
		{
			trackLayerIncrement = 0;
		}

		for (int j = 0; j < list.Length; j++)
		{
			var li = list[j];
			if (li == null)
				continue;
			var items = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(li.gameObject, true);
			foreach (var sitem in items)
			{
				if (!sitem.gameObject.activeSelf)
					continue;
				for (int i = 0; i < cache.iterations; i++)
				{
					var item = new GameObject(sitem.name);
					item.transform.parent = pTargetTransform;
					var trackView = TrackObjectTrackViewFactory.Instance.AddViewForData(item, sitem);
					trackView.OnAppliedToTrackV2(pTrack, pAssFactory, cache, sitem, cache.scale * i * trackLayerIncrement, cache.trackLength, cache.scale);
					trackView.UpdateAssetsInRangeV2(0, float.MaxValue, float.MaxValue);
				}
			}
		}
	}

	/// <summary>
	/// Determines if this layer is compatible for use with the given track.
	/// </summary>
	/// <returns><c>true</c> if this layer is compatible with the specified track; otherwise, <c>false</c>.</returns>
	/// <param name="track">Track.</param>
	public bool IsTrackCompatible(TrackBase track)
	{
		return this.refTrack == track.reference;
	}

	/// <summary>
	/// Refreshes the data.
	/// </summary>
	void RefreshDataImmediately()
	{
		this.BuildCachedSplines();
		ITrackObjectLayerView[] objs = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectLayerView>(this.gameObject, true);
		for (int c = 0; c < objs.Length; c++)
		{
			objs[c].RefreshAll(true);
		}
	}


	#region performance
	public enum RangeType
	{
		Complete,
		Partial
	}

	/// <param name="pData">The data whose pooling range is tested.</param>
	/// <param name="pTrackLayerScale">Scale of the track layer.</param>
	/// <param name="pDistToMiderel">Distance to miderel.</param>
	/// <param name="pRangeAhead">Range ahead to accept.</param>
	/// <param name="pRangeBehind">Range behind to accept.</param>
	/// <param name="pRangeType">Complete: Both ends must be inside ranges otherwise false. Partial: Any end may be inside ranges otherwise false.</param>
	public static bool IsInRange(ITrackObjectData pData, float pTrackLayerScale, float pDistToMiderel, float pRangeAhead, float pRangeBehind, RangeType pRangeType)
	{
		if (pRangeType == RangeType.Partial)
		{
			return (pDistToMiderel - pRangeBehind) < pTrackLayerScale * pData.poolingRangeMax &&
				(pDistToMiderel + pRangeAhead) > pTrackLayerScale * pData.poolingRangeMin;
		}
		else
		{
			return (pDistToMiderel - pRangeBehind) < pTrackLayerScale * pData.poolingRangeMin &&
				(pDistToMiderel + pRangeAhead) > pTrackLayerScale * pData.poolingRangeMax;
		}
	}

	/// <summary>
	/// Deprecated.
	/// </summary>
	public static bool IsInRange(float pAssetStart, float pAssetEnd, float pTrackLayerScale, float pDistToMiderel, float pRangeAhead, float pRangeBehind, RangeType pRangeType = RangeType.Partial)
	{
		if (pRangeType == RangeType.Partial)
		{
			return (pDistToMiderel - pRangeBehind) < pTrackLayerScale * pAssetEnd &&
				(pDistToMiderel + pRangeAhead) > pTrackLayerScale * pAssetStart;
		}
		else
		{
			return (pDistToMiderel - pRangeBehind) < pTrackLayerScale * pAssetStart &&
				(pDistToMiderel + pRangeAhead) > pTrackLayerScale * pAssetEnd;
		}
	}
	#endregion
	#region fastupdate

	public void ClearAllObjectsConfigFlags(int pConfigFlag)
	{
		var objects = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(this.gameObject, true);
		objects.ToList().ForEach(d => d.activeConfigs &= (~pConfigFlag));
	}

	public void SetAllObjectsConfigFlags(int pConfigFlag)
	{
		var objects = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(this.gameObject, true);
		objects.ToList().ForEach(d => d.activeConfigs |= pConfigFlag);
	}
	#endregion
	#region MirrorConfig


	/// <summary>
	/// Indicates whether this track layer can be mirrored with the exporter.
	/// </summary>
	/// <value><c>true</c> if this instance is mirrorable; otherwise, <c>false</c>.</value>
	public bool IsMirrorable()
	{
		if (this.refTrack is DynamicTrackRef)
			return true;

		if (this.refTrack.inputs.Count == 1 && this.refTrack.outputs.Count == 1 && this.refTrack.inputs[0].laneCount == this.refTrack.outputs[0].laneCount)
		{
			//Ensure all splines are the same (or null)
			if (this.refTrack.inputs[0].GetAlignment() != this.refTrack.outputs[0].GetAlignment())
				return false;
			for (int c = 0; c < this.refTrack.inputs[0].laneCount; c++)
			{
				if (this.refTrack.inputs[0].GetLane(c) != this.refTrack.outputs[0].GetLane(c))
					return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Duplicates items on other side of the vertical split axis, configured at cwconfigs size
	/// </summary>
	public int MirrorConfigs()
	{
		var translate = new Dictionary<ITrackObjectData, ITrackObjectData>();
		var objects = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(this.gameObject, true);
		int configsOutput = 0;
		int l = this.configurationCount;
		for (int i = 0; i < l; i++)
		{
			var config = this.GetConfiguration(i);
			if (!config.mirrorable)
				continue;
			//Build counter config
			int newConfigI = this.AddConfiguration(string.Empty);
			int newConfigBit = 1 << newConfigI;
			int cwConfigBit = 1 << i;
			//Take from CW config
			Configuration newConfigC = this.GetConfiguration(newConfigI);
			newConfigC.CopyFrom(config);
			newConfigC.name = config.name + "(Mirrored)";


			for (int v = 0; v < objects.Length; v++)
			{
				var currObject = objects[v];
				//Remove incompatible asset pooling setting
				currObject.activeConfigs &= ~newConfigBit;
				//Ignore assets without diverse activeConfigs
				if ((currObject.activeConfigs & cwConfigBit) == cwConfigBit)
				{
					if (!string.IsNullOrEmpty(currObject.splineName) && !currObject.splineName.StartsWith("Align"))
					{
						Debug.LogError("[TrackBuilder] Mirroring will probably not be about the track center if the object's spline:" + currObject.splineName + " is not a central alignment spline. TrackObjectData: " + currObject.name + " in layer:" + this.name, currObject.gameObject);
					}
					else
					{
						//Take from CCWConfigs
						ITrackObjectData mirror;
						if (!translate.TryGetValue(currObject, out mirror))
						{
							//Copy to make Mirrored object
							var copy = (GameObject)GameObject.Instantiate(currObject.gameObject);
							copy.name = currObject.name; //make sure layerSplineDist is copied
							copy.transform.parent = currObject.transform.parent;
							copy.transform.position = currObject.transform.position;
							copy.transform.rotation = currObject.transform.rotation;
							mirror = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(copy, true)[0];
							translate.Add(currObject, mirror);
							mirror.activeConfigs = 0;

							//Reflect copy through given plane
							mirror.MirrorAboutSpline();
						}
						mirror.activeConfigs |= newConfigBit;
					}
				}
			}
			configsOutput++;
		}

		return configsOutput;
	}


	#endregion


	public string[] FindMissingAssets(ResourceMan.Context pTheme)
	{
		var inds = this.ListAssets();
		var missing = new List<string>();
		for (int c = 0; c < inds.Length; c++)
		{
			if (string.IsNullOrEmpty(inds[c]))
				continue;
			if (!ResourceMan.ResMan.Instance.HasFile(pTheme, inds[c]))
			{
				if (!missing.Contains(inds[c]))
					missing.Add(inds[c]);
			}
		}
		return missing.ToArray();
	}

	public bool HasExcludedTheme(ResourceMan.Context pContext)
	{
		if (this.excludeThemes == null || this.excludeThemes.Length == 0)
			return false;
		for (int i = 0; i < pContext.count; i++)
		{
			//if any matching themes were found
			if (Array.IndexOf(this.excludeThemes, pContext[i]) != -1)
				return true;
		}
		return false;
	}

	public bool HasAnyThemeExclusions()
	{
		return this.excludeThemes != null && this.excludeThemes.Length > 0;
	}

	public bool HasAnyThemeRequirements()
	{
		return this.requiredThemes != null && this.requiredThemes.Length > 0;
	}

	public bool HasRequiredTheme(ResourceMan.Context pContext)
	{
		if (this.requiredThemes == null || this.requiredThemes.Length == 0)
			return true;
		for (int i = 0; i < pContext.count; i++)
		{
			//if any matching themes were found
			if (Array.IndexOf(this.requiredThemes, pContext[i]) != -1)
				return true;
		}
		return false;
	}

	public void ValidateForThemes(ResourceMan.Context[] pContexts)
	{
		var missing = new Dictionary<ResourceMan.Context, string[]>();
		int missingCount = 0;
		for (int i = 0; i < pContexts.Length; i++)
		{
			if (!this.HasRequiredTheme(pContexts[i]))
				continue;
			if (this.HasExcludedTheme(pContexts[i]))
				continue;
			if (!missing.ContainsKey(pContexts[i]))
			{
				var temp = this.FindMissingAssets(pContexts[i]);
				if (temp.Length > 0)
				{
					missing.Add(pContexts[i], temp);
					missingCount += temp.Length;
				}
			}
		}
		if (missingCount > 0)
		{
			var aeHem = new System.Text.StringBuilder(this.name + " is missing " + missingCount + " assets in themes:\n");
			foreach (var kv in missing)
			{
				aeHem.AppendLine(kv.Key.ToString());
				var arr = kv.Value;
				for (int i = 0; i < arr.Length; i++)
				{
					aeHem.Append("  ");
					aeHem.AppendLine(arr[i]);
				}
			}
			throw new ValidationException(aeHem.ToString(), this.gameObject, null);
		}
	}

	public void RunValidation()
	{
		float minSpeed = MiderelController.GetInstanceOrPrefab().m_MinVelocity;
		float maxSpeed = MiderelController.GetInstanceOrPrefab().m_MaxVelocity;

		for (float t = 0; t < 1.0f; t += 0.05f)
		{
			var speed = Mathf.Lerp(minSpeed, maxSpeed, t);

			bool anyInRange = false;
			for (int i = 0; i < configurations.Count; i++)
			{
				if (!GetConfiguration(i).ignore && GetConfiguration(i).IsSpeedInRange(speed))
					anyInRange = true;
			}

			if (!anyInRange)
				throw new ValidationException("Expected all TrackLayers to have a config for all speed ranges between:" + minSpeed + " and " + maxSpeed + " But there was no config for speed: " + speed + " Or it is set to be ignored.", this.gameObject, null);
		}
	}

	#region deprecated (keep for assets still referencing the old properties)
	[HideInInspector]
	public bool showPipeBend = false;
	#endregion
}
