/*
 * Plays a looping sparkle effect: after a random wait, one randomly chosen sprite from the list
 * fades, spins and scales in, then fades back out, and the cycle repeats. Update counts down a
 * shared timer, and when it runs out SetState moves to the next state and sets that state's
 * length. Enabling the component restarts the cycle in the wait state with all sparkles hidden and
 * their tweens stopped.
 */
using UnityEngine;
using System.Collections.Generic;

public class RazzleDazzle : MonoBehaviour {

    public List<UISprite> m_sparkles;

    private enum EState {
        kWait,
        kFadeIn,
        kFadeOut,

        Count
    }

    private EState _state;
    private float _stateTimeRemain;
    private UISprite _currentSparkle;


    public float minTime = 2f;
    public float maxTime = 5f;


    public void OnStart() {
        ResetRazzleDazzle();
    }

    public void ResetRazzleDazzle()
    {
        for (int i = 0; i < m_sparkles.Count; ++i)
            m_sparkles[i].alpha = 0f;
    }

    public void OnEnable() {
        _stateTimeRemain = Random.Range(minTime, maxTime);
        _state = EState.kWait;

        for (int i = 0; i < m_sparkles.Count; ++i) {
            UIUtil.DisableAllTweens(m_sparkles[i].gameObject);
            m_sparkles[i].alpha = 0f;
        }
    }

    void Update() {
        _stateTimeRemain -= Time.fixedDeltaTime;
        if (_stateTimeRemain <= 0) {
            // Steps to the next enum value and wraps from kFadeOut back to kWait by way of the
            // Count sentinel.
            EState s = _state + 1;
            if (s == EState.Count) {
                s = EState.kWait;
            }
            SetState(s);
        }
    }

    public void SetActiveTrueCallback() {
        SetActive(true);
    }

    /// <summary>
    /// Restarts this object's TweenScale when activating and disables the parent UIButton while it
    /// runs; deactivating re-enables the button.
    /// </summary>
    public void SetActive(bool pActive)
    {
        TweenScale buttonTweener = GetComponent<TweenScale>();
        buttonTweener.ResetToBeginning();
        buttonTweener.enabled = pActive;
        UIButton button = GetComponentInParent<UIButton>();
        if (button != null) button.enabled = !pActive;
    }

    private void SetState(EState eState) {
        switch (eState) {
            case EState.kWait:
                _stateTimeRemain = Random.Range(minTime, maxTime);
                break;
            case EState.kFadeIn:
                _currentSparkle = m_sparkles[Random.Range(0, m_sparkles.Count)];
                TweenAlpha tweenAlpha = _currentSparkle.GetComponent<TweenAlpha>();
                tweenAlpha.ResetToBeginning();
                tweenAlpha.PlayForward();
                TweenRotation tweenRot = _currentSparkle.GetComponent<TweenRotation>();
                tweenRot.ResetToBeginning();
                tweenRot.PlayForward();
                TweenScale tweenScl = _currentSparkle.GetComponent<TweenScale>();
                tweenScl.ResetToBeginning();
                tweenScl.PlayForward();

                // The fade-in phase lasts the rotation duration minus the alpha duration, so a 2s
                // rotation with a 0.5s fade gives 1.5s before the fade-out starts.
                _stateTimeRemain = tweenRot.duration - tweenAlpha.duration;
                break;
            case EState.kFadeOut:
                TweenAlpha tweenFadeOut = _currentSparkle.GetComponent<TweenAlpha>();
                tweenFadeOut.PlayReverse();
                _stateTimeRemain = tweenFadeOut.duration;
                break;
        }
        _state = eState;
    }
}
