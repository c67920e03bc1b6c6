/*
 * Animates a score label that pops out and flies to the HUD. A reset places it at the clone's
 * position and gives it a random force within the min and max bounds, and it falls under physics
 * until m_physicsTime runs out. FinishAnimation tweens it onward from wherever it stopped. The
 * completion callback removes it through the endless HUD and queues its score as a spot score if
 * SpotScore was called, or as a grind score otherwise.
 */
using UnityEngine;

public class GrindScoreCarrier : MonoBehaviour
{
    public Vector2 m_minVelocity;
    public Vector2 m_maxVelocity;
    public float m_physicsTime;
    public Transform m_clone;
    public Transform m_target;
    public int m_score;

    private Vector2 _scratchVector;
    private Rigidbody2D _rigidBody;
    private TweenPosition _tweenPos;
    private TweenScale _tweenScale;
    private TweenRotation _tweenRotation;
    private float _timer;
    private UILabel _text;
    private bool _isReady;
    private bool _SpotScore;

    public void Awake()
    {
        _rigidBody = transform.GetComponent<Rigidbody2D>();
        _text = transform.GetComponent<UILabel>();
        _tweenPos = transform.GetComponent<TweenPosition>();
        _tweenPos.ResetToBeginning();
        _tweenPos.enabled = false;
        _tweenScale = transform.GetComponent<TweenScale>();
        _tweenScale.ResetToBeginning();
        _tweenScale.enabled = false;
        _tweenRotation = transform.GetComponent<TweenRotation>();
    }

    public void Start()
    {
        ResetPhysics();
    }

    public void ResetPhysics()
    {
        _rigidBody.isKinematic = false;
        _rigidBody.velocity = Vector2.zero;
        _rigidBody.angularVelocity = 0;
        // Update counts this down; once it is below zero the body turns kinematic and stops
        // responding to gravity and forces.
        _timer = m_physicsTime;
        ResetAnimations();
        transform.localPosition = new Vector3(m_clone.transform.localPosition.x,
                                              m_clone.transform.localPosition.y,
                                              m_clone.transform.localPosition.z);
        ApplyForce();
        _isReady = true;
    }

    private void ApplyForce()
    {
        _scratchVector.Set(Random.Range(m_minVelocity.x, m_maxVelocity.x), Random.Range(m_minVelocity.y, m_maxVelocity.y));
        if (_scratchVector.x > 0)
        {
            // The rotation target is flipped in place, so repeated rightward launches alternate
            // its sign, for example 30, then -30, then 30.
            _tweenRotation.to.z *= -1;
        }
        _rigidBody.AddForce(_scratchVector);
    }

    public void Update()
    {
        if (_rigidBody != null && _isReady)
        {
            _timer -= Time.deltaTime;
            if (_timer < 0)
            {
                _rigidBody.isKinematic = true;
            }
        }
    }

    public void SpotScore()
    {
        _SpotScore = true;
        // Invoke finds FinishAnimation by name one second later, so renaming that method breaks it
        // silently.
        Invoke("FinishAnimation", 1);
    }

    public void ResetAnimations()
    {
        foreach (UITweener tween in gameObject.GetComponents<UITweener>())
        {
            tween.ResetToBeginning();
            tween.enabled = false;
        }
        TweenRotation rot = gameObject.GetComponent<TweenRotation>();
        // All tweeners were just disabled; the rotation is switched back on so the label spins
        // while it falls.
        rot.enabled = true;
      
    }

    public void FinishAnimation()
    {
        // Starting from the current position makes the fly-out begin where physics left the label,
        // not at the tween's authored start.
        _tweenPos.SetStartToCurrentValue();
        _tweenPos.PlayForward();

        _tweenScale.PlayForward();
        _tweenRotation.PlayReverse();
    }

    public void AnimCompleteCallback()
    {
        HUDEndlessPage hud = UI.Instance.GetHUDEndlessPage;
        hud.DestroyCarrier(gameObject);
        ResetAnimations();

        if (!_SpotScore)
        {
            hud.QueueGrindScore(m_score);
        }
        else
        {
            hud.QueueSpotScore(m_score);
        }
    }
}
