/*
 * Fades a full-screen UI panel during a sequencer event by sampling an animation curve. Setup
 * shows the panel and tints its sprite when no panel is held, ProcessEvent writes the sampled
 * alpha, and EndEvent and UndoEvent hide the panel and drop the reference so the next Setup
 * reopens it. Panel work happens only in play mode.
 */
using System.Runtime.CompilerServices;

using UnityEngine;

using WellFired;

//
// USNGUIFadeScreenEvent
// - Sequencer event implementation for Sequencer + WFSequenceEvent fade screen.
//
[USequencerEvent("BrivaRo/NGUI Fade Screen")]
[USequencerFriendlyName("NGUI Fade Screen")]
public class USNGUIFadeScreenEvent : USEventBase {
  public static UnityEngine.Texture2D texture = null;

  public UILayer uiLayer;
  /// <summary>
  /// The default curve fades in over the first second, holds until 3, then fades out by 4.
  /// </summary>
  public AnimationCurve fadeCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f),
      new Keyframe(1.0f, 1.0f), new Keyframe(3.0f, 1.0f), new Keyframe(4.0f, 0.0f));
  public Color fadeColour = Color.black;

  private UIPanel m_FadePanel;

  private float currentCurveSampleTime = 0.0f;

  public override void FireEvent() {
    if (Application.isPlaying) {
      Setup();
      m_FadePanel.alpha = 0.0f;
    }
  }

  public override void ProcessEvent(float deltaTime) {
    if (Application.isPlaying) {
      Setup();
      // The passed value is used directly as the curve position, so 2.0 gives alpha 1 with the
      // default curve.
      currentCurveSampleTime = deltaTime;

      float alpha = fadeCurve.Evaluate(currentCurveSampleTime);
      // Keeps the alpha within 0 to 1 even if the curve goes outside that range.
      alpha = Mathf.Min(Mathf.Max(0.0f, alpha), 1.0f);
      m_FadePanel.alpha = alpha;
    }
  }

  public override void EndEvent() {
    if (Application.isPlaying) {
      UI.Instance.DisplayPanel("CutsceneFlash", false);
      m_FadePanel = null;
    }
  }

  public override void StopEvent() {
    UndoEvent();
  }

  public override void UndoEvent() {
    if (Application.isPlaying) {
      Setup();
      currentCurveSampleTime = 0.0f;
      m_FadePanel.alpha = 0.0f;

      UI.Instance.DisplayPanel("CutsceneFlash", false);
      m_FadePanel = null;
    }
  }

  // ---------------------------------------------------------------------------
  // Private methods
  // ---------------------------------------------------------------------------
  private void Setup() {
    // The colour is applied only when the panel is opened, so later changes to fadeColour wait for
    // the next reopen.
    if (m_FadePanel == null) {
      m_FadePanel = UI.Instance.DisplayPanel("CutsceneFlash", true);
      UI.Instance.GetSprite("ManagedSprite CutsceneFlash").color = fadeColour;
    }
  }
} // class USNGUIFadeScreenEvent
