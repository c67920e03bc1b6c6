/*
 * Raises one event, OnBreakableCollision, when the object or any child collider is hit or entered,
 * and checks in validation that the collider setup can deliver those hits. Child colliders report
 * through CollisionEventListener components wired up in Awake. A collider on the root reaches
 * OnCollisionEnter and OnTriggerEnter directly as Unity messages.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Basic behaviour for a breakable object
/// </summary>
public class BreakableObjectCollision : TrackObjectCollision
{
    /// <summary>
    /// Handlers receive only the sender; the Collision or Collider data is not passed on.
    /// </summary>
    public delegate void BreakableCollision(BreakableObjectCollision pSender);
	public event BreakableCollision OnBreakableCollision;

    protected override void Awake()
    {
        base.Awake();

        //Setup the colliders so they message this object
        var listeners = GetComponentsInChildren<CollisionEventListener>(true);
        for (int i = 0; i < listeners.Length; i++)
        {
            listeners[i].CollisionEnter += OnCollisionEnter;
            listeners[i].TriggerEnter += OnTriggerEnter;
        }
    }

    public override void RunValidation()
    {
        base.RunValidation();

        ValidateHasCollision();
        ValidateCollisionSetup();

    }

    public void ValidateHasCollision()
    {
        if (GetComponent<Collider>() == null)
        {
            if (GetComponentsInChildren<Collider>(true).Length == 0)
            {
                throw new System.Exception("No Colliders BreakableObjectCollision " + TrackSystemHelper.TryGetPrefabPath(gameObject));
            }
        }

        const string kObstacleTag = "Obstacle";
        const string kObstacleNoKillTag = "ObstacleNoKill";
        // Passes only if some collider, on the root or a child, has one of the two tags and also
        // sits on the Obstacle layer; a correct tag on the wrong layer does not count.
        if (!GetComponentsInChildren<Collider>(true).Any(collider => (collider.tag == kObstacleTag || collider.tag == kObstacleNoKillTag) && collider.gameObject.layer == (int)GameController.GameLayers.Obstacle))
        {
            throw new System.Exception("Expected at least one collider with tag:" + kObstacleTag + " or " + kObstacleNoKillTag + " and game layer:" + GameController.GameLayers.Obstacle);
        }
    }

    public void ValidateCollisionSetup()
    {
        ValidateHasCollision();

        // A root collider receives messages itself, so listeners are required only when the root
        // has none.
        if (GetComponent<Collider>() == null)
        {
            if (GetComponentsInChildren<CollisionEventListener>(true).Length == 0)
            {
                throw new System.Exception("No CollisionEventListener's on child colliders to pass collision message to BreakableObjectCollision " + TrackSystemHelper.TryGetPrefabPath(gameObject));
            }
        }
    }

    public void OnCollisionEnter(Collision pCollision)
    {
		if (OnBreakableCollision != null)
		{
			OnBreakableCollision(this);
		}
    }

    public void OnTriggerEnter(Collider pOtherCollider)
    {
		if (OnBreakableCollision != null)
		{
			OnBreakableCollision(this);
		}
    }
}
