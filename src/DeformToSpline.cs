/*
 * Bends reference meshes and game objects along a spline. Each vertex or object is read in a
 * reference space, where world z minus a start value is the distance along the path and x/y
 * relative to a centre is a cross-section offset. That offset is placed at the position and
 * orientation sampled from the spline at that distance. CalculateScaleAndIterations turns the
 * chosen Mode into a copy count and a length scale. DeformMesh uses both to lay out copies in one
 * new mesh and to place object clones. The DeformSplineToSpline overloads sample a guide spline to
 * position another spline's control points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Must set in editor our ref mesh renderers. Duplicate mesh along spline path. 
/// </summary>
[ExecuteInEditMode]
public class DeformToSpline : MonoBehaviour {

	#region data structures
	/// <summary>
	/// Chooses how the reference length is fitted into the target spline length; the resulting copy
	/// count and scale for each value are computed in CalculateScaleAndIterations.
	/// </summary>
	public enum Mode {
		RepeatAndScale,
		OnceNoScale,
		ScaleToFill,
		RepeatNoScale
	}

	/// <summary>
	/// Groups an object with a distance along a reference spline and a position and rotation
	/// offset.
	/// </summary>
	public class PrefabRef {
		public GameObject obj;
		public float refSplineDistance;
		public Vector3 positionOffset;
		public Quaternion rotationOffset;
	}
	#endregion
		
	#region config
	/// <summary>
	/// TF margin at each end of the spline. Samples whose TF falls within it take the first or last
	/// control point's pose instead of an interpolated one. The static helpers and DeformMesh share
	/// this value; DeformMeshSimple takes its own parameter of the same name.
	/// </summary>
	const float clampDistance = 0.001f;
	/// <summary>
	/// When true, every refresh of the assigned spline sets rebuild through OnSplineRefreshed.
	/// </summary>
	public bool autoRebuild;
	public bool  rebuild;

	/// <summary>
	/// Serialized backing field for the spline property; it is hidden so the inspector does not
	/// bypass the event subscription done in the setter.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	CurvySpline _spline;

	public CurvySpline spline {
		get {
			return _spline;
		}
		// Unsubscribes from the previous spline before replacing it, so a spline that is no longer
		// assigned stops raising rebuild. Assigning the spline already held does nothing, which
		// keeps the handler from being added twice. Assigning null only removes the old
		// subscription.
		set {
			if (_spline != null && _spline != value) {
				_spline.OnRefresh -= OnSplineRefreshed;
			}
			if(_spline != value) {
				_spline = value;
				if(_spline != null) {
					_spline.OnRefresh += OnSplineRefreshed;
				}
			}
		}
	}

	/// <summary>
	/// Reference whose mesh is laid along the spline.
	/// </summary>
	public DeformToSplineReference referenceMesh;	//this mesh will be extruded along a spline curve

	[Range(0f,1f)]
	public float blendIntoNextCurveSize;

	/// <summary>
	/// When true, OnDrawGizmos refreshes the spline and draws it as line segments; the spline must
	/// then be assigned.
	/// </summary>
	public bool drawSpline;

	//Do we need to duplicate collider with our mesh
	public bool addMeshCollider;

	//Do we need to keep reference and source mesh visible
	public bool hideMesh;

	//Mesh deformation mode
	public Mode mode;

	#endregion

	#region implementation

	//Triggers on every spline refresh
	public void OnSplineRefreshed(CurvySplineBase sender) {
		// Only raises the flag; the deformation itself runs wherever rebuild is consumed, not
		// inside the refresh callback.
		if(autoRebuild) {
			rebuild = true;
		}
	}

	/// <summary>
	/// Only in editor
	/// </summary>
	public void OnDrawGizmos() {
		// Samples Granularity+1 evenly spaced TF values and joins consecutive samples, giving
		// Granularity segments. For example, Granularity 4 samples TF 0, 0.25, 0.5, 0.75 and 1,
		// and draws four lines. The casts keep the division in floating point.
		if(drawSpline) {
			spline.RefreshImmediately(true, true, false);
			Vector3 prevPos = Vector3.zero;
			for(int i=0; i<=spline.Granularity; i++) {
				float tf = (float)i/(float)spline.Granularity;
				Vector3 pos = spline.Interpolate(tf);
				if(i>0) {
					Gizmos.DrawLine(prevPos, pos);
				}
				// Stores this sample so the next iteration can draw from it.
				prevPos.Set(pos.x, pos.y, pos.z);
			}
		}
	}
		
	/// <summary>
	/// Passes a null mesh filter, so DeformMesh skips its mesh branch and only clones and places
	/// refObjs under parentObjectsTo.
	/// </summary>
	public static void DuplicateObjectsAlong(Transform parentObjectsTo, Mode mode, ICurvyBaked spline,
		IEnumerable<GameObject> refObjs, float refCenterX, float refCenterY, float refMinZ, float refLengthZ, float targetStartTf = 0f, float targetLengthTf = 1f) {
		DeformMesh(null, parentObjectsTo, mode,
			spline, null, false, refCenterX, refCenterY, refMinZ, refLengthZ, targetStartTf, targetLengthTf, refObjs);
	}

	/// <summary>
	/// Returns the number of reference copies and the factor applied to reference distances.
	/// OnceNoScale gives one unscaled copy. RepeatNoScale truncates: target 25 and ref 10 give 2
	/// copies at scale 1, leaving 5 units empty. ScaleToFill stretches a single copy: 25/10 gives
	/// scale 2.5. RepeatAndScale rounds and then stretches or squeezes copies to fit exactly:
	/// target 27 and ref 10 round to 3 copies, diff = 27 - 30 = -3, scale = 1 + (-3/10/3) = 0.9,
	/// and 3 × 10 × 0.9 = 27.
	/// </summary>
	public static void CalculateScaleAndIterations(Mode mode, float targetLength, float refLength, out float lengthScale, out int iterations) {
		switch(mode) {
		case Mode.OnceNoScale:
			lengthScale = 1f;
			iterations = 1;
			break;
		case Mode.RepeatNoScale:
			iterations = (int)(targetLength / refLength);
			// A target shorter than one reference length would give zero copies; at least one copy
			// is always produced.
			if(iterations == 0) {
				iterations = 1;
			}
			lengthScale = 1f;
			break;
		case Mode.ScaleToFill:
			lengthScale = targetLength / refLength;
			iterations = 1;
			break;
		case Mode.RepeatAndScale:
			iterations = Mathf.RoundToInt(targetLength / refLength);
			if(iterations == 0) {
				iterations = 1;
			}
			float diff = targetLength - refLength * iterations;
			lengthScale = 1f + (diff/refLength/iterations);
			break;
		default:
			// With zero iterations and zero scale, callers lay out no copies.
			iterations = 0;
			lengthScale = 0f;
			return;
		}
	}

	/// <summary>
	/// Computes the TF of one object in each repeated copy. Copy i sits at (objectRefSplineDist +
	/// i·refSplineLength)·refSplineScale past targetStartDist. For example, offset 2, ref length
	/// 10, scale 0.9 and target 27 give 1.8, 10.8 and 19.8 for three copies. The first copy that
	/// lands beyond targetLength ends the list, so the result can hold fewer than refRepeat
	/// entries.
	/// </summary>
	public static List<float> DuplicatedObjectTFValues(float objectRefSplineDist, ICurvyBaked targetSpline,
		float targetStartDist, float targetLength, float refSplineScale, int refRepeat, float refSplineLength) {
		
		List<float> toReturn = new List<float>(refRepeat);
		for(int i=0; i<refRepeat; i++) {
			float splnDist = (objectRefSplineDist + (i*refSplineLength)) * refSplineScale;
			// Distances grow with i for a positive scale, so once one copy passes the target end,
			// all later ones do too.
			if(splnDist > targetLength) {
				return toReturn;
			}
			float tf = targetSpline.DistanceToTF(targetStartDist + splnDist);
			toReturn.Add(tf);
		}
		return toReturn;
	}

	/// <summary>
	/// Builds one combined mesh from refMeshFilter when it is given, and clones refObjs when they
	/// are given; either part can be absent. refCenterX, refCenterY, refMinZ and refLengthZ
	/// describe the reference in world units: z minus refMinZ is the distance along one copy, and
	/// x/y minus the centre is the cross-section offset. The target range runs from targetStartTf
	/// over targetLengthTf of the spline. The new mesh object is parented to parentMeshesTo, and
	/// the clones to parentObjectsTo.
	/// </summary>
	public static void DeformMesh(Transform parentMeshesTo, Transform parentObjectsTo, Mode mode, ICurvyBaked spline,
		MeshFilter refMeshFilter, bool hideMesh, 
		float refCenterX, float refCenterY, float refMinZ, float refLengthZ, float targetStartTf = 0f, float targetLengthTf = 1f, IEnumerable<GameObject> refObjs = null) {

		Mesh refMesh = null;
		Matrix4x4 meshToLocal = Matrix4x4.identity;
		MeshRenderer refMeshRenderer = null;
		MeshCollider refMeshCollider = null;
		if(refMeshFilter != null) {
			refMesh = refMeshFilter.sharedMesh;
			// Despite its name, this holds the filter's local-to-world matrix. Vertices are
			// therefore compared with the world-space refCenter and refMinZ values.
			meshToLocal = refMeshFilter.transform.localToWorldMatrix;
			refMeshRenderer = refMeshFilter.GetComponent<MeshRenderer>();
			refMeshCollider = refMeshFilter.GetComponent<MeshCollider>();
		}

		// The start position becomes the new mesh object's position, and every vertex is stored
		// relative to it.
		Vector3 targetStartPos = spline.Interpolate(targetStartTf);
		float targetStartDist = spline.TFToDistance(targetStartTf);
		// Target length is measured in spline distance. With the default 0 and 1, it is the
		// distance from TF 0 to TF 1, the whole spline.
		float targetLength = spline.TFToDistance(targetStartTf+targetLengthTf) - targetStartDist;

		float refSplineScale;
		int refRepeat;
		CalculateScaleAndIterations(mode, targetLength, refLengthZ, out refSplineScale, out refRepeat);
		if(refMesh != null) {
			float minX = 0f, minY = 0f, minZ = 0f, maxX = 0f, maxY = 0f, maxZ = 0f;

			//unity (pro only?) mesh has different attributes activation flags (since mesh data can be shared with same content sizes we need some data structures)
			int meshFields = 0;
			// Records which vertex attributes the reference mesh actually carries. The per-vertex
			// loop then only copies arrays that are non-empty, avoiding index errors on absent
			// attributes.
			meshFields |= (refMesh.normals.Length > 0 ? (int)MeshFields.Normals : (int)MeshFields.None);
			meshFields |= (refMesh.uv.Length > 0 ? (int)MeshFields.UV0 : (int)MeshFields.None);
			meshFields |= (refMesh.uv2.Length > 0 ? (int)MeshFields.UV2 : (int)MeshFields.None);
			meshFields |= (refMesh.uv2.Length > 0 ? (int)MeshFields.UV3 : (int)MeshFields.None);
			meshFields |= (refMesh.tangents.Length > 0 ? (int)MeshFields.Tangents : (int)MeshFields.None);
			meshFields |= (refMesh.colors.Length > 0 ? (int)MeshFields.Colors : (int)MeshFields.None);
			meshFields |= (refMesh.colors32.Length > 0 ? (int)MeshFields.Colors32 : (int)MeshFields.None);
			meshFields |= (refMesh.bindposes.Length > 0 ? (int)MeshFields.BindPoses : (int)MeshFields.None);

			// Each output array is the reference attribute length times the copy count. An
			// attribute the mesh lacks yields an empty array, which is assigned as-is later.
			Vector3[] vertices = new Vector3[refMesh.vertexCount * refRepeat];
			Vector3[] normals = new Vector3[refMesh.normals.Length * refRepeat];
			Vector2[] uv0 = new Vector2[refMesh.uv.Length * refRepeat];
			Vector4[] tangents = new Vector4[refMesh.tangents.Length * refRepeat];
			Vector2[] uv2 = new Vector2[refMesh.uv2.Length * refRepeat];
			Vector2[] uv3 = new Vector2[refMesh.uv2.Length * refRepeat];
			Color[] colors = new Color[refMesh.colors.Length * refRepeat];
			Color32[] colors32 = new Color32[refMesh.colors32.Length * refRepeat];
			Matrix4x4[] bindPoses = new Matrix4x4[refMesh.bindposes.Length * refRepeat];

			// Unity's Mesh array properties return new arrays on each read, so they are fetched
			// once here rather than inside the vertex loop.
			Vector3[] v1_refVert = refMesh.vertices;
			Vector3[] v1_refNorm = refMesh.normals;
			Vector2[] v1_refUV0 = refMesh.uv;
			Vector4[] v1_refTangents = refMesh.tangents;
			Vector2[] v1_refUV2 = refMesh.uv2;
			Vector2[] v1_refUV3 = refMesh.uv2;
			Color[] v1_refColors = refMesh.colors;
			Color32[] v1_refColors32 = refMesh.colors32;
			Matrix4x4[] v1_refBindposes = refMesh.bindposes;

			// One-entry cache of the last spline lookup. It starts at +infinity so the first
			// vertex always computes. Vertices sharing a distance, such as a ring of vertices at
			// the same z, then reuse the previous position and orientation instead of querying the
			// spline again.
			float lastTfValue = float.PositiveInfinity;
			float lastTfResult = 0f;
			Vector3 lastPosResult = Vector3.zero;
			Quaternion lastOrResult = Quaternion.identity;
			int extraCounter = 0;
			//for each copy
			for(int rc=0; rc<refRepeat; rc++) {
				//modify all mesh verticles
				for(int vc=0; vc<refMesh.vertexCount; vc++) {
					Vector3 wsPos = meshToLocal.MultiplyPoint(v1_refVert[vc]);
					// Distance along the target from its start, with copy rc shifted by whole
					// reference lengths. For example, world z 3, refMinZ 0, copy 2, refLengthZ 10
					// and scale 0.9 give (3 + 20) × 0.9 = 20.7.
					float dist = (wsPos.z - refMinZ + (rc * refLengthZ)) * refSplineScale;
					//vertex offset in mesh-local space
					Vector3 meshOffset = new Vector3(wsPos.x - refCenterX, wsPos.y - refCenterY, 0f);

					// The z component is dropped from the offset because it has already been
					// consumed as distance along the spline.
					float posInSplineTf;

					Vector3 newInterPointWorld;
					Quaternion newInterLookWorld;

					float valueTf = targetStartDist + dist;
					// Exact float comparison, so only bit-identical distances hit the cache.
					if(valueTf != lastTfValue) {
						posInSplineTf = spline.DistanceToTF(targetStartDist + dist);
	
						//OPTIMIZATION [Interpolate(), GetOrientationFast()]
						if(posInSplineTf <= clampDistance) {
							//prevent slight clamping on loop
							newInterPointWorld = spline.GetControlPointPos(0);
							newInterLookWorld = spline.GetControlPointRot(0);
						} else if(posInSplineTf >= 1f-clampDistance) {
							//prevent slight clamping on loop
							newInterPointWorld = spline.GetControlPointPos(spline.ControlPointCount - 1);
							newInterLookWorld = spline.GetControlPointRot(spline.ControlPointCount - 1);
						} else {
							newInterPointWorld = spline.Interpolate(posInSplineTf);
							newInterLookWorld = spline.GetOrientationFast(posInSplineTf);
						}

						//OPTIMIZATION
						lastTfValue = valueTf;
						lastTfResult = posInSplineTf;
						lastPosResult = newInterPointWorld;
						lastOrResult = newInterLookWorld;
					} else {
						posInSplineTf = lastTfResult;
						newInterPointWorld = lastPosResult;
						newInterLookWorld = lastOrResult;
						extraCounter++;
					}

					// Rotates the cross-section offset into the spline's frame at this point and
					// adds the spline point. Subtracting targetStartPos makes the vertex relative
					// to the object placed at targetStartPos below.
					Vector3 vertLocalpos = newInterLookWorld * meshOffset + newInterPointWorld - targetStartPos;

					//count min/max
					minX = (vertLocalpos.x < minX ? vertLocalpos.x : minX);
					minY = (vertLocalpos.y < minY ? vertLocalpos.y : minY);
					minZ = (vertLocalpos.z < minZ ? vertLocalpos.z : minZ);
					maxX = (vertLocalpos.x > maxX ? vertLocalpos.x : maxX);
					maxY = (vertLocalpos.y > maxY ? vertLocalpos.y : maxY);
					maxZ = (vertLocalpos.z > maxZ ? vertLocalpos.z : maxZ);

					// Copy rc occupies its own block of vertexCount entries. For example, with 100
					// vertices per copy, vertex 5 of copy 2 lands at 205.
					int ixm = vc + rc * refMesh.vertexCount;
					vertices[ixm] = vertLocalpos;
					if((meshFields & (int)MeshFields.Normals) != 0) {
						// Normals turn with the same spline orientation as the positions, so
						// shading follows the bend.
						normals[ixm] = newInterLookWorld * v1_refNorm[vc];
					}
					if((meshFields & (int)MeshFields.UV0) != 0) {
						uv0[ixm] = v1_refUV0[vc];
					}
					if((meshFields & (int)MeshFields.Tangents) != 0) {
						tangents[ixm] = v1_refTangents[vc];
					}
					if((meshFields & (int)MeshFields.UV2) != 0) {
						uv2[ixm] = v1_refUV2[vc];
					}
					if(meshFields > (int)MeshFields.UV2) {
						if((meshFields & (int)MeshFields.UV3) != 0) {
							uv3[ixm] = v1_refUV3[vc];
						}
						if((meshFields & (int)MeshFields.Colors) != 0) {
							colors[ixm] = v1_refColors[vc];
						}
						if((meshFields & (int)MeshFields.Colors32) != 0) {
							colors32[ixm] = v1_refColors32[vc];
						}
						if((meshFields & (int)MeshFields.BindPoses) != 0) {
							bindPoses[ixm] = v1_refBindposes[vc];
						}
					}
				}
			}

			//generate mesh from our config
			Mesh mesh = new Mesh();
			// refMesh is only non-null when refMeshFilter was given, so the filter is safe to read
			// here.
			mesh.name = refMeshFilter.name + ":" + refMesh.name;

			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uv0;
			mesh.tangents = tangents;
			mesh.uv2 = uv2;
			mesh.uv2 = uv3;
			mesh.colors = colors;
			mesh.colors32 = colors32;
			mesh.bindposes = bindPoses;
			Vector3 boundsMin = new Vector3(minX, minY, minZ);
			Vector3 boundsMax = new Vector3(maxX, maxY, maxZ);
			// Bounds are built from the accumulated extremes: the centre is min plus half the
			// size, and the size is max minus min.
			mesh.bounds = new Bounds((boundsMax - boundsMin) * 0.5f + boundsMin, boundsMax - boundsMin);

			int vertexCount = v1_refVert.Length;
			// Each submesh is rebuilt separately with the same index, so materials keep lining up
			// with their triangle sets.
			for(int thisSubmesh=0; thisSubmesh<refMesh.subMeshCount; thisSubmesh++) {
				int[] triangles = refMesh.GetTriangles(thisSubmesh);
				int triangleCount = triangles.Length;
				int[] triangles2 = new int[triangleCount * refRepeat];
				for(int rc=0; rc<refRepeat; rc++) {
					for(int tr=0; tr<triangleCount; tr++) {
						//restore vertices from copies
						int triVert = triangles[tr];

						//shift vertices by copy index for this copy
						triangles2[tr + rc * triangleCount] = triVert + rc * vertexCount;
					}
				}
			
				mesh.SetTriangles(triangles2, thisSubmesh);
			}

			// With hideMesh set, no renderer reference is passed, so the new object gets no
			// MeshRenderer. A MeshCollider on the reference is still mirrored.
			MeshFilter newMf = CreateMeshFilterForMesh(mesh, hideMesh ? null : refMeshRenderer, refMeshCollider);
			if(refMeshRenderer != null) {
				newMf.name = refMeshRenderer.name;
			} else {
				newMf.name = refMeshFilter.name;
			}
			newMf.tag = refMeshFilter.gameObject.tag;
			newMf.gameObject.layer = refMeshFilter.gameObject.layer;

			// The world position is set after parenting, so the object ends at targetStartPos
			// whatever the parent's transform.
			newMf.transform.parent = parentMeshesTo;
			newMf.transform.position = targetStartPos;
		}

		if(refObjs != null) {
			foreach(GameObject srcObj in refObjs) {
				for(int i=0; i<refRepeat; i++) {
					// Same reference-to-spline distance mapping as the vertices, based on the
					// source object's world z.
					float posInSplineDist = (srcObj.transform.position.z - refMinZ + (i * refLengthZ)) * refSplineScale;
					// The check is against the whole spline length, not the target range. Clones
					// can therefore be placed past targetStartTf + targetLengthTf, up to the
					// spline end.
					if(posInSplineDist + targetStartDist > spline.Length) {
						//move in BakedSpline will perform clamp over Length
						continue;
					}

					float posInSplineTf = spline.DistanceToTF(targetStartDist + posInSplineDist);

					//apply offset from source transform values
					Vector3 srcObjRefSpaceOffset = new Vector3(srcObj.transform.position.x - refCenterX, srcObj.transform.position.y - refCenterY, 0f);
					//apply reference spline transformation values to that position
					Vector3 rslt = Interpolate(spline, posInSplineTf);
					Quaternion or = GetOrientationFast(spline, posInSplineTf);

					GameObject newObj = (GameObject) Instantiate(srcObj);

					Transform t = newObj.transform;
					// The clone keeps its cross-section offset, rotated into the spline frame, and
					// its own rotation is composed after the spline orientation.
					t.position = or * srcObjRefSpaceOffset + rslt;
					t.rotation = or * t.rotation;
					// Assigning Transform.parent keeps the world pose just set.
					t.parent = parentObjectsTo;
				}
			}		
		}
	}
	
	/// <summary>
	/// Makes subject mirror the guide. It moves the subject's transform to the guide's first
	/// control point. It then matches control point counts by trimming from the end or appending.
	/// Finally, it places the points evenly in TF over the guide range, shifted sideways by offset.
	/// For example, with 5 points, start 0.2 and length 0.5, the points land at TF 0.2, 0.325,
	/// 0.45, 0.575 and 0.7.
	/// </summary>
	public static void DeformSplineEqualPoints(ICurvyBaked guide, CurvySpline subject, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f, bool refreshSubject = true) {
		if(guide.ControlPointCount > 0) {
			subject.Transform.position = guide.GetControlPointPos(0);
			subject.Transform.rotation = guide.GetControlPointRot(0);
		}

		//drop last  elements
		while(subject.ControlPointCount > guide.ControlPointCount) {
			subject.Delete(subject.GetLastControlPoint(), false);
		}
		//add new ones
		while(subject.ControlPointCount < guide.ControlPointCount) {
			subject.Add(null, false);
		}

		//move
		for(int cp=0; cp < subject.ControlPointCount; cp++) {
			// The first point maps to guideStartTf and the last to guideStartTf + guideTfLength.
			float guideTf = (float)cp / (float)(subject.ControlPointCount-1);
			float splineTfValue = guideStartTf + guideTfLength * guideTf;
			
			Vector3 newInterPointWorld = Interpolate(guide, splineTfValue);
			Quaternion newInterLookWorld = GetOrientationFast(guide, splineTfValue);
			CurvySplineSegment cc = subject.ControlPoints[cp];
			// The offset is expressed in the guide's local x/y, so it stays perpendicular to the
			// path as it turns.
			cc.Transform.position = newInterPointWorld + newInterLookWorld * new Vector3(offset.x, offset.y, 0f);
			cc.Transform.rotation = newInterLookWorld;
		}
		
		// Pass false to batch several edits and refresh once afterwards.
		if(refreshSubject) {
			subject.RefreshImmediately();
		}
	}

	/// <summary>
	/// Like DeformSplineEqualPoints, but it keeps the subject's existing control point count and
	/// does not move the subject's own transform.
	/// </summary>
	public static void DeformSplineToSpline(ICurvyBaked guide,
		CurvySpline subject, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f, bool refreshSubject = true) {

		//move
		for(int cp=0; cp < subject.ControlPointCount; cp++) {
			float guideTf = (float)cp / (float)(subject.ControlPointCount-1);
			float splineTfValue = guideStartTf + guideTfLength * guideTf;
			
			Vector3 newInterPointWorld = Interpolate(guide, splineTfValue);
			Quaternion newInterLookWorld = GetOrientationFast(guide, splineTfValue);
			
			Transform t = subject.ControlPoints[cp].transform;
			t.position = newInterPointWorld + newInterLookWorld * new Vector3(offset.x, offset.y, 0f);
			t.rotation = newInterLookWorld;
		}
		
		if(refreshSubject) {
			subject.RefreshImmediately();
		}
	}

	/// <summary>
	/// Creates a new instance of curvy spline
	/// </summary>
	/// <returns>The spline to spline.</returns>
	/// <param name="guide">Deformation method.</param>
	/// <param name="reference">Reference curvy spline that defines control clount and granularity.</param>
	/// <param name="guideStartTf">Guide start tf.</param>
	/// <param name="guideTfLength">Guide tf length.</param>
	/// <param name="granularityOveride">Overrides reference curvy spline granularity value.</param>
	public static ICurvyBaked DeformSplineToSpline(ICurvyBaked guide,
		ICurvyBaked reference, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f, int granularityOveride = -1) {
		// Samples the guide once per reference control point, evenly in TF over the guide range.
		// It then builds a new baked spline from these poses rather than modifying any existing
		// spline.
		Vector3[] srcPoss = new Vector3[reference.ControlPointCount];
		Quaternion[] srcOrts = new Quaternion[reference.ControlPointCount];
		for(int cp=0; cp < reference.ControlPointCount; cp++) {
			float guideTf = (float)cp / (float)(reference.ControlPointCount-1);
			float splineTfValue = guideStartTf + guideTfLength * guideTf;
			
			Vector3 newInterPointWorld = Interpolate(guide, splineTfValue);
			Quaternion newInterLookWorld = GetOrientationFast(guide, splineTfValue);
			srcPoss[cp] = newInterPointWorld + newInterLookWorld * new Vector3(offset.x, offset.y, 0f);
			srcOrts[cp] = newInterLookWorld;
		}
		
		// -1 means the reference's granularity is kept.
		return CurvyBakedFactory.Create(srcPoss, srcOrts, (granularityOveride == -1) ? reference.Granularity : granularityOveride);
	}

	public static ICurvyBaked DeformSplineToSpline(ICurvyBaked guide,
		int controlPoints, int granularity, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f) {
		// The caller chooses the control point count and the granularity of the new baked spline
		// directly.
		Vector3[] srcPoss = new Vector3[controlPoints];
		Quaternion[] srcOrts = new Quaternion[controlPoints];
		for(int cp=0; cp < controlPoints; cp++) {
			float guideTf = (float)cp / (float)(controlPoints-1);
			float splineTfValue = guideStartTf + guideTfLength * guideTf;
			
			Vector3 newInterPointWorld = Interpolate(guide, splineTfValue);
			Quaternion newInterLookWorld = GetOrientationFast(guide, splineTfValue);
			srcPoss[cp] = newInterPointWorld + newInterLookWorld * new Vector3(offset.x, offset.y, 0f);
			srcOrts[cp] = newInterLookWorld;
		}

		return CurvyBakedFactory.Create(srcPoss, srcOrts, granularity);
	}

	public static ICurvyBaked DeformSplineToSpline(ICurvyBaked guide, Vector2 offset, int granularity = -1) {
		// Covers the whole guide with as many evenly spaced samples as the guide has control
		// points. The new spline gets the same count, shifted by offset.
		Vector3[] srcPoss = new Vector3[guide.ControlPointCount];
		Quaternion[] srcOrts = new Quaternion[guide.ControlPointCount];
		for(int cp=0; cp < guide.ControlPointCount; cp++) {
			float guideTf = (float)cp / (float)(guide.ControlPointCount-1);
			
			Vector3 newInterPointWorld = Interpolate(guide, guideTf);
			Quaternion newInterLookWorld = GetOrientationFast(guide, guideTf);
			srcPoss[cp] = newInterPointWorld + newInterLookWorld * new Vector3(offset.x, offset.y, 0f);
			srcOrts[cp] = newInterLookWorld;
		}
		
		// The default -1 keeps the guide's granularity.
		return CurvyBakedFactory.Create(srcPoss, srcOrts, (granularity == -1) ? guide.Granularity : granularity);
	}

	public static void DeformSplineToSpline(CurvySpline guide,
		CurvySpline subject, Vector2 offset, 
		float guideStartTf = 0f, float guideTfLength = 1f, bool refreshSubject = true) {
		// Unlike the evenly spaced overloads, each subject point keeps its own TF on the subject.
		// Uneven spacing between points is therefore carried onto the guide.
		Vector3[] srcPoss = new Vector3[subject.ControlPointCount];
		Quaternion[] srcOrts = new Quaternion[subject.ControlPointCount];
		for(int cp=0; cp < subject.ControlPointCount; cp++) {
			CurvySplineSegment cc = subject.ControlPoints[cp];
			float subjTf;
			if(cc != subject.GetLastControlPoint()) {
				// A point's TF is the start of its segment; the last control point has no segment
				// after it, so it is pinned to 1.
				subjTf = cc.LocalFToTF(0f);
			} else {
				subjTf = 1f;
			}
			float splineTfValue = guideStartTf + guideTfLength * subjTf;

			Vector3 tPos = Interpolate(guide, splineTfValue);
			Quaternion tRot = GetOrientationFast(guide, splineTfValue);
			srcPoss[cp] = tPos + tRot * new Vector3(offset.x, offset.y, 0f);
			srcOrts[cp] = tRot;
		}
		
		// All targets are computed before any point moves, so every sample is taken against the
		// unmodified splines.
		for(int cp=0; cp < subject.ControlPointCount; cp++) {
			subject.ControlPoints[cp].transform.position = srcPoss[cp];
			subject.ControlPoints[cp].transform.rotation = srcOrts[cp];
		}
		
		if(refreshSubject) {
			subject.RefreshImmediately();
		}
	}


	//C# generic array copy
	public T[] CopyArraySelection<T>(T[] source, int[] indices) {
		if(source == null) return null;
		if(source.Length == 0) return new T[0];
		T[] NewArray = new T[indices.Length];
		for(int i = 0; i < indices.Length; i++) {
			NewArray[i] = source[indices[i]];
		}
		return NewArray;
	}

	/// <summary>
	/// Builds a standalone mesh from one submesh, with one new vertex per index entry; vertices
	/// shared between triangles are duplicated. For example, indices [0,1,2,2,1,3] give six
	/// vertices. The map then sends old 0→0, 1→4, 2→3 and 3→5, because a later use of an old index
	/// overwrites the earlier one.
	/// </summary>
	public Mesh ExtractSubMesh(Mesh source, int subMesh) {
		int[] indices = source.GetIndices(subMesh);
		int[] submeshIndicies = new int[indices.Length];
		Vector3[] submeshVertices = new Vector3[indices.Length];

		int resCounter = source.vertexCount;
		int[] oldVertexIndexToNew = new int[resCounter];
		Vector3 boundsMin = Vector3.zero, boundsMax = Vector3.zero;
		for(int j=0; j < submeshVertices.Length; j++) {
			submeshVertices[j] = source.vertices[indices[j]];
			oldVertexIndexToNew[indices[j]] = j;
			if(j == 0) {
				// Bounds start at the first vertex, so they fit the submesh tightly rather than
				// including the origin.
				boundsMax = boundsMin = submeshVertices[j];
			} else {
				boundsMin = Vector3.Min(boundsMin, submeshVertices[j]);
				boundsMax = Vector3.Max(boundsMax, submeshVertices[j]);
			}
			submeshIndicies[j] = j;
		}
		
		int[] submeshTriangles = source.GetTriangles(subMesh);
		for (int i=0; i<(submeshTriangles.Length); i++) {
			// Rewrites triangle indices from the source numbering to the new vertex slots.
			submeshTriangles[i] = oldVertexIndexToNew[submeshTriangles[i]];
		}
		
		Mesh newSubMesh = new Mesh();
		newSubMesh.bounds = new Bounds((boundsMax-boundsMin)*0.5f+boundsMin, (boundsMax-boundsMin));
		newSubMesh.vertices = submeshVertices;
		newSubMesh.SetIndices(submeshIndicies, source.GetTopology(subMesh), 0);
		newSubMesh.SetTriangles(submeshTriangles, 0);
		// Per-vertex attributes are gathered with the same indices as the vertices, so each stays
		// aligned with its vertex.
		newSubMesh.boneWeights = CopyArraySelection(source.boneWeights, indices);
		newSubMesh.colors = CopyArraySelection(source.colors, indices);
		newSubMesh.colors32 = CopyArraySelection(source.colors32, indices);
		newSubMesh.normals = CopyArraySelection(source.normals, indices);
		newSubMesh.tangents = CopyArraySelection(source.tangents, indices);
		newSubMesh.uv = CopyArraySelection(source.uv, indices);
		newSubMesh.uv2 = CopyArraySelection(source.uv2, indices);
		newSubMesh.uv2 = CopyArraySelection(source.uv2, indices);
		// Bind poses are per bone, not per vertex, so they are copied whole.
		newSubMesh.bindposes = source.bindposes;
		return newSubMesh;
	}

	/// <summary>
	/// Creates a new GameObject holding m, with optional collider and renderer settings copied from
	/// references. The mesh is also handed to a MeshDestroyer component on the same object. The
	/// caller receives the filter and sets the name, parent and position.
	/// </summary>
	public static MeshFilter CreateMeshFilterForMesh(Mesh m, MeshRenderer rendererRef, Collider colliderRef) {
		GameObject newObj = new GameObject();
		MeshFilter newFilter = newObj.AddComponent<MeshFilter>();
		
		//setting mesh on active filter is not optimal
		bool meshFilterActive = newFilter.gameObject.activeSelf;
		// The mesh is assigned while the object is inactive, then the previous active state is
		// restored.
		newFilter.gameObject.SetActive(false);
		newFilter.mesh = m;
		newFilter.gameObject.SetActive(meshFilterActive);
		
		//make active meshFilter destroy it's mesh when not needed
		MeshDestroyer destroyer = newObj.AddComponent<MeshDestroyer>();
		destroyer.meshToDestroy = m;
		
		if(colliderRef != null && colliderRef is MeshCollider) {
			MeshCollider mc = ((MeshCollider)colliderRef);
			// Only the trigger, convex and sphere-smoothing flags are copied from the reference
			// collider.
			MeshCollider newCollider = newObj.AddComponent<MeshCollider>();
			newCollider.isTrigger = mc.isTrigger;
			newCollider.convex = mc.convex;
			newCollider.smoothSphereCollisions = mc.smoothSphereCollisions;
		} else {
			//no collider is required
		}
		
		MeshRenderer newRenderer = null;
		if(rendererRef != null) {
			// Shadow, light probe and shared material settings come from the reference. Sharing
			// the materials keeps one material instance per slot.
			newRenderer = newObj.AddComponent<MeshRenderer>();
			
			newRenderer.castShadows = rendererRef.castShadows;
			newRenderer.receiveShadows = rendererRef.receiveShadows;
			newRenderer.useLightProbes = rendererRef.useLightProbes;
			newRenderer.sharedMaterials = rendererRef.sharedMaterials;
		}

		return newFilter;
	}

	#region Spline inter- and extra-polations

	/// <summary>
	/// Near either end, returns the end control point's position instead of interpolating; the
	/// other overloads below use the same clamping.
	/// </summary>
	public static Vector3 Interpolate(CurvySpline spline, float tf) {
		if(tf <= DeformToSpline.clampDistance) {
			//prevent slight clamping on loop
			return spline.GetFirstControlPoint().transform.position;
		} else if(tf >= 1f-DeformToSpline.clampDistance) {
			//prevent slight clamping on loop
			return spline.GetLastControlPoint().Position;	
		}
		return spline.Interpolate(tf);
	}

	public static Vector3 Interpolate(ICurvyBaked spline, float tf) {
		if(tf <= DeformToSpline.clampDistance) {
			//prevent slight clamping on loop
			return spline.GetFirstControlPointPos();
		} else if(tf >= 1f-DeformToSpline.clampDistance) {
			//prevent slight clamping on loop
			return spline.GetLastControlPointPos();
		}
		return spline.Interpolate(tf);
	}

	public static Quaternion GetOrientationFast(CurvySpline spline, float tf) {
		if(tf <= DeformToSpline.clampDistance) {
			//prevent slight clamping on loop
			return spline.GetFirstControlPoint().transform.rotation;
		} else if(tf >= 1f-DeformToSpline.clampDistance) {
			//prevent slight clamping on loop
			return spline.GetLastControlPoint().transform.rotation;
		}
		return spline.GetOrientationFast(tf);
	}

	public static Quaternion GetOrientationFast(ICurvyBaked spline, float tf) {
		if(tf <= DeformToSpline.clampDistance) {
			//prevent slight clamping on loop
			return spline.GetFirstControlPointRot();
		} else if(tf >= 1f-DeformToSpline.clampDistance) {
			//prevent slight clamping on loop
			return spline.GetLastControlPointRot();
		}
		return spline.GetOrientationFast(tf);
	}

	#endregion
	
	/// <summary>
	/// Deforms the mesh by simple spline path.
	/// </summary>
	/// <returns>Instantiated deformed mesh.</returns>
	/// <param name="refMesh">Reference mesh as source.</param>
	/// <param name="meshToSpline">Spline space boundary mapping where x and y are object space, z is [0 .. spline length] in world space.</param>
	/// <param name="spline">Target spline itself.</param>
	/// <param name="splineStartTf">Spline move pointer position of the mesh center.</param>
	/// <param name="splineScale">Spline units to [0..1] fraction.</param>
	/// <param name="meshCenter">Mesh center shift inside the mesh local space.</param>
	public static Mesh DeformMeshSimple(Mesh refMesh, Matrix4x4 meshToSpline,  ICurvyBaked spline, float splineStartTf, float splineScale, 
		Vector3 meshCenter, float clampDistance = 0.001f) {
		float splineStartDist = spline.TFToDistance(splineStartTf);
		
		int cloneCount = 1;
		{
			float minX = 0f, minY = 0f, minZ = 0f, maxX = 0f, maxY = 0f, maxZ = 0f;
			
			//unity (atleast unity pro) mesh has different attributes activation flags (since mesh data can be shared with different content sizes we need some data structures)
			int meshFields = 0;
			meshFields |= (refMesh.normals.Length > 0 ? (int)MeshFields.Normals : (int)MeshFields.None);
			meshFields |= (refMesh.uv.Length > 0 ? (int)MeshFields.UV0 : (int)MeshFields.None);
			meshFields |= (refMesh.uv2.Length > 0 ? (int)MeshFields.UV2 : (int)MeshFields.None);
			meshFields |= (refMesh.uv2.Length > 0 ? (int)MeshFields.UV3 : (int)MeshFields.None);
			meshFields |= (refMesh.tangents.Length > 0 ? (int)MeshFields.Tangents : (int)MeshFields.None);
			meshFields |= (refMesh.colors.Length > 0 ? (int)MeshFields.Colors : (int)MeshFields.None);
			meshFields |= (refMesh.colors32.Length > 0 ? (int)MeshFields.Colors32 : (int)MeshFields.None);
			meshFields |= (refMesh.bindposes.Length > 0 ? (int)MeshFields.BindPoses : (int)MeshFields.None);
			
			Vector3[] vertices = new Vector3[refMesh.vertexCount * cloneCount];
			Vector3[] normals = new Vector3[refMesh.normals.Length * cloneCount];
			Vector2[] uv0 = new Vector2[refMesh.uv.Length * cloneCount];
			Vector4[] tangents = new Vector4[refMesh.tangents.Length * cloneCount];
			Vector2[] uv2 = new Vector2[refMesh.uv2.Length * cloneCount];
			Vector2[] uv3 = new Vector2[refMesh.uv2.Length * cloneCount];
			Color[] colors = new Color[refMesh.colors.Length * cloneCount];
			Color32[] colors32 = new Color32[refMesh.colors32.Length * cloneCount];
			Matrix4x4[] bindPoses = new Matrix4x4[refMesh.bindposes.Length * cloneCount];
			
			Vector3[] v1_refVert = refMesh.vertices;
			Vector3[] v1_refNorm = refMesh.normals;
			Vector2[] v1_refUV0 = refMesh.uv;
			Vector4[] v1_refTangents = refMesh.tangents;
			Vector2[] v1_refUV2 = refMesh.uv2;
			Vector2[] v1_refUV3 = refMesh.uv2;
			Color[] v1_refColors = refMesh.colors;
			Color32[] v1_refColors32 = refMesh.colors32;
			Matrix4x4[] v1_refBindposes = refMesh.bindposes;

			float lastTfValue = float.PositiveInfinity;
			float lastTfResult = 0f;
			Vector3 lastPosResult = Vector3.zero;
			Quaternion lastOrResult = Quaternion.identity;
			int extraCounter = 0;
			//for each copy
			for(int rc=0; rc<cloneCount; rc++) {
				//modify all mesh verticles
				for(int vc=0; vc<refMesh.vertexCount; vc++) {
					//mesh position in spline space
					Vector3 wsPos = meshToSpline.MultiplyPoint(v1_refVert[vc]);
					float dist;
					//vertex offset in mesh-local space
					Vector3 meshOffset = new Vector3(wsPos.x, wsPos.y, 0);
					
					float posInSplineTf;
					
					Vector3 newInterPointWorld;
					Quaternion newInterLookWorld;

					dist = splineStartDist + splineScale * wsPos.z;
					if(dist != lastTfValue) {
						posInSplineTf = spline.DistanceToTF(dist);
						
						//OPTIMIZATION [Interpolate(), GetOrientationFast()]
						if(posInSplineTf <= 0.0f+clampDistance) {
							//prevent slight clamping on loop
							newInterPointWorld = spline.GetControlPointPos(0);
							newInterLookWorld = spline.GetControlPointRot(0);
						} else if(posInSplineTf >= 1f-clampDistance) {
							//prevent slight clamping on loop
							newInterPointWorld = spline.GetControlPointPos(spline.ControlPointCount - 1);
							newInterLookWorld = spline.GetControlPointRot(spline.ControlPointCount - 1);
						} else {
							newInterPointWorld = spline.InterpolateFast(posInSplineTf);
							newInterLookWorld = spline.GetOrientationFast(posInSplineTf);
						}
						
						//OPTIMIZATION
						lastTfValue = dist;
						lastTfResult = posInSplineTf;
						lastPosResult = newInterPointWorld;
						lastOrResult = newInterLookWorld;
					} else {
						posInSplineTf = lastTfResult;
						newInterPointWorld = lastPosResult;
						newInterLookWorld = lastOrResult;
						extraCounter++;
					}
					
					Vector3 vertLocalpos = newInterLookWorld * meshOffset + newInterPointWorld - meshCenter;
					
					//count min/max
					minX = (vertLocalpos.x < minX ? vertLocalpos.x : minX);
					minY = (vertLocalpos.y < minY ? vertLocalpos.y : minY);
					minZ = (vertLocalpos.z < minZ ? vertLocalpos.z : minZ);
					maxX = (vertLocalpos.x > maxX ? vertLocalpos.x : maxX);
					maxY = (vertLocalpos.y > maxY ? vertLocalpos.y : maxY);
					maxZ = (vertLocalpos.z > maxZ ? vertLocalpos.z : maxZ);
					
					int ixm = vc + rc * refMesh.vertexCount;
					vertices[ixm] = vertLocalpos;
					if((meshFields & (int)MeshFields.Normals) != 0) {
						normals[ixm] = newInterLookWorld * v1_refNorm[vc];
					}
					if((meshFields & (int)MeshFields.UV0) != 0) {
						uv0[ixm] = v1_refUV0[vc];
					}
					if((meshFields & (int)MeshFields.Tangents) != 0) {
						tangents[ixm] = v1_refTangents[vc];
					}
					if((meshFields & (int)MeshFields.UV2) != 0) {
						uv2[ixm] = v1_refUV2[vc];
					}
					if(meshFields > (int)MeshFields.UV2) {
						if((meshFields & (int)MeshFields.UV3) != 0) {
							uv3[ixm] = v1_refUV3[vc];
						}
						if((meshFields & (int)MeshFields.Colors) != 0) {
							colors[ixm] = v1_refColors[vc];
						}
						if((meshFields & (int)MeshFields.Colors32) != 0) {
							colors32[ixm] = v1_refColors32[vc];
						}
						if((meshFields & (int)MeshFields.BindPoses) != 0) {
							bindPoses[ixm] = v1_refBindposes[vc];
						}
					}
				}
			}
			
			//generate mesh from our config
			Mesh mesh = new Mesh();
			mesh.name = refMesh.name;
			
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uv0;
			mesh.tangents = tangents;
			mesh.uv2 = uv2;
			mesh.uv2 = uv3;
			mesh.colors = colors;
			mesh.colors32 = colors32;
			mesh.bindposes = bindPoses;
			Vector3 boundsMin = new Vector3(minX, minY, minZ);
			Vector3 boundsMax = new Vector3(maxX, maxY, maxZ);
			mesh.bounds = new Bounds((boundsMax - boundsMin) * 0.5f + boundsMin, boundsMax - boundsMin);
			
			int vertexCount = v1_refVert.Length;
			for(int thisSubmesh=0; thisSubmesh<refMesh.subMeshCount; thisSubmesh++) {
				int[] triangles = refMesh.GetTriangles(thisSubmesh);
				int triangleCount = triangles.Length;
				int[] triangles2 = new int[triangleCount * cloneCount];
				for(int rc=0; rc<cloneCount; rc++) {
					for(int tr=0; tr<triangleCount; tr++) {
						//restore vertices from copies
						int triVert = triangles[tr];
						
						//shift vertices by copy index for this copy
						triangles2[tr + rc * triangleCount] = triVert + rc * vertexCount;
					}
				}
				
				mesh.SetTriangles(triangles2, thisSubmesh);
			}
			
			return mesh;
		}
	}
	#endregion
}
