using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using UnityEngine;

using WellFired;

//
// CutsceneManager
// - A singleton that will manage the cinematics.
//
public class CutsceneManager : SingletonMonoBehaviour<CutsceneManager> {
  /// <summary>
  /// This is our database of Camera Sequences
  /// </summary>
  [Serializable()]
  public class CutsceneItem {
    /// <summary>
    /// This defines the sequence to play
    /// </summary>
    public WellFired.USSequencer m_Cutscene;

    /// <summary>
    /// This defines the actual name, so we can search in a list
    /// </summary>
    public string m_Name = string.Empty;
  }

  /// <summary>
  /// The parent of our cut-scene objects
  /// </summary>
  public Transform    m_CutsceneObjects;

  /// <summary>
  /// The camera we should have following us around
  /// </summary>
  public GameObject   m_CutsceneCameraGameObject;

  /// <summary>
  /// The sub cut-scene camera object
  /// </summary>
  public GameObject   m_SubCutsceneCameraGameObject;

  /// <summary>
  /// This is the actual list of all of our camera runs
  /// </summary>
  public CutsceneItem[]   m_CutsceneList;

  /// <summary>
  /// This is the holding directory
  /// </summary>
  public GameObject       m_CutsceneSequences;

  /// <summary>
  /// This is our in world live camera
  /// </summary>
  public Camera           m_CutsceneCamera;

  /// <summary>
  /// This is our in world live sub camera
  /// </summary>
  public Camera           m_SubCutsceneCamera;

  /// <summary>
  /// This is a holder for our current cut-scene
  /// </summary>
  private CutsceneItem    m_CurrentCutscene = null;

  private Matrix4x4 m_PrjectionMatrix;
  [SerializeField]
  private Vector2 m_CenterFlocalPosition = Vector2.zero;

  // ---------------------------------------------------------------------------
  // Properties
  // ---------------------------------------------------------------------------
  public bool IsPlaying {
    get { return m_CurrentCutscene == null ? false : true; }
  }

  public Camera CutsceneCamera { get { return m_CutsceneCamera; } }

  public bool CutsceneCameraGameObject {
    get { return m_CutsceneCameraGameObject.activeInHierarchy; }
    set { m_CutsceneCameraGameObject.SetActive(value); }
  }

  public Camera SubCutsceneCamera { get { return m_SubCutsceneCamera; } }

  public bool SubCutsceneCameraGameObject {
    set { m_SubCutsceneCameraGameObject.SetActive(value); }
  }

  public Vector2 CameraCenterFlocalPosition {
    get { return m_CenterFlocalPosition; }
    set {
      m_CenterFlocalPosition = value;
      UpdateCameraProjection();
    }
  }

  public void Start() {
    m_CutsceneCamera = m_CutsceneCameraGameObject.GetComponent<Camera>();

    StopCutscene();
  }

  private void LateUpdate() {
    m_CutsceneCamera.projectionMatrix = m_PrjectionMatrix;
  }

  public void PlayCutscene(string lName, bool lCamera = true) {
    CutsceneItem cutsceneItem = FindCutecene(lName);

    if (cutsceneItem != null) {
      if (m_CurrentCutscene != null) {
        StopCutscene();
      }

      if (lCamera == true) {
        m_CutsceneCamera.depth = -2.0f;
        CutsceneCameraGameObject = true;
        m_CutsceneCamera.clearFlags = CameraClearFlags.Depth;
      }

      m_CurrentCutscene = cutsceneItem;
      m_CurrentCutscene.m_Cutscene.gameObject.SetActive(true);
      m_CurrentCutscene.m_Cutscene.Stop();
      m_CurrentCutscene.m_Cutscene.Play();
    }
    else {
      Debug.LogError(string.Format("Cut-Scene {0} not found!", lName));
    }
  }

  public void StopCutscene() {
    if (m_CurrentCutscene != null) {
      m_CurrentCutscene.m_Cutscene.Stop();
      m_CurrentCutscene.m_Cutscene.gameObject.SetActive(false);
      m_CurrentCutscene = null;
    }

    if (m_CutsceneObjects != null) {
      Generic.HideChildren(m_CutsceneObjects, false);
    }

    m_CutsceneCameraGameObject.transform.localRotation = Quaternion.identity;
    m_CutsceneCameraGameObject.transform.localPosition = Vector3.zero;
    m_CutsceneCamera.clearFlags = CameraClearFlags.Depth;
    m_CutsceneCamera.targetTexture = null;
    m_CutsceneCamera.depth = -2.0f;

    CutsceneCameraGameObject = false;
    m_SubCutsceneCamera.targetTexture = null;

    SubCutsceneCameraGameObject = false;

    CameraCenterFlocalPosition = Vector2.zero;
  }

  public void PauseCutscene() {
    if (m_CurrentCutscene != null) {
      m_CurrentCutscene.m_Cutscene.Pause();
    }
  }

  public void ResumeCutscene() {
    if (m_CurrentCutscene != null) {
      m_CurrentCutscene.m_Cutscene.Play();
    }
  }

  #region "Class functions"

  private CutsceneItem FindCutecene(string lName) {
    for (int i = 0; i < m_CutsceneList.Length; i++) {
      if (m_CutsceneList[i].m_Name == lName) {
        return m_CutsceneList[i];
      }
    }

    return null;
  }

  public void SetCutsceneTime(float lTime) {
    if (m_CurrentCutscene != null) {
      m_CurrentCutscene.m_Cutscene.RunningTime = lTime;
    }
  }

  public void RestartCutscene() {
    if (m_CurrentCutscene != null) {
      m_CurrentCutscene.m_Cutscene.RunningTime = 0.0f;
    }
  }

  #endregion

  // ---------------------------------------------------------------------------
  // Utility methods
  // ---------------------------------------------------------------------------
  private void UpdateCameraProjection() {
    float top = m_CutsceneCamera.nearClipPlane * Mathf.Tan((m_CutsceneCamera.fieldOfView * 0.5f) * Mathf.Deg2Rad);
    float bottom = -1 * top;
    float left = bottom * m_CutsceneCamera.aspect;
    float right = top * m_CutsceneCamera.aspect;
    float deltaX = 0.000218f * m_CenterFlocalPosition.x;
    float deltaY = ((top - bottom) / 800) * m_CenterFlocalPosition.y;
    PerspectiveOffCenter(left - deltaX, right - deltaX, bottom - deltaY, top - deltaY,
      m_CutsceneCamera.nearClipPlane, m_CutsceneCamera.farClipPlane);
  }

  private void PerspectiveOffCenter(float lLeft, float lRight, float lBottom, float lTop, float lNear, float lFar) {
    m_PrjectionMatrix = Matrix4x4.identity;
    m_PrjectionMatrix[0, 0] = (2.0f * lNear) / (lRight - lLeft);
    m_PrjectionMatrix[1, 1] = (2.0f * lNear) / (lTop - lBottom);
    m_PrjectionMatrix[0, 2] = (lRight + lLeft) / (lRight - lLeft);
    m_PrjectionMatrix[1, 2] = (lTop + lBottom) / (lTop - lBottom);
    m_PrjectionMatrix[2, 2] = -((lFar + lNear) / (lFar - lNear));
    m_PrjectionMatrix[2, 3] = -((2.0f * lFar * lNear) / (lFar - lNear));
    m_PrjectionMatrix[3, 2] = -1.0f;
    m_PrjectionMatrix[3, 3] = 0.0f;
  }
} // public class CutsceneManager
