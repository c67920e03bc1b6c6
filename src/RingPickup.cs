/*
 * Manages a ring of child coins that spins with the player's driving speed and grows as the player
 * approaches. Awake records each coin's position relative to the ring. Each enable puts the coins
 * back there, marks them ignored by pickup and reactivates them. After the ring is picked up, the
 * coins become collectable and are pulled toward the player every frame.
 */
using UnityEngine;

public class RingPickup : PickupBase
{
	public float maxScaleDistance;
	public float scaleTransitionDistance;
	
	public AnimationCurve scaleCurve;
	
	public Transform coinRoot;
	public float rotateSpeed;
	
	private CoinPickup[] coins;
	private Transform[] coinTrans;
	private Vector3[] localCoinPositions;
	
	private bool isPickedUp = false;
	public float pickupMagnetStrength = 150.0f;
	public float pickedUpRotateFactor = 4.0f;
	
	public override void Awake()
	{
		base.Awake();
		
		coins = gameObject.GetComponentsInChildren<CoinPickup>(true);
		
		coinTrans = new Transform[coins.Length];
		localCoinPositions = new Vector3[coins.Length];
		
		for(int i = 0; i < coins.Length; i++)
		{
			coinTrans[i] = coins[i].transform;
			// Stored in ring-local space so ResetCoinPositions can restore them wherever the ring
			// is later placed.
			localCoinPositions[i] = m_Transform.InverseTransformPoint(coinTrans[i].position);
		}
	}

	// The positions of the coins may not be set properly at Awake, call this at the point of spawn if needs be.
	public void ResetCoinPositions()
	{
		for(int i = 0; i < coins.Length; ++i)
		{ 
			coinTrans[i].position = m_Transform.TransformPoint(localCoinPositions[i]);
			// The coins can't be collected on their own until OnPickup clears this flag.
			coins[i].m_BehaviourFlags |= eBehaviour.IgnoredByPickup; 
			coins[i].gameObject.SetActive(true);
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();
		ResetCoinPositions();
		isPickedUp = false;
	}
	
	public override void OnDisable()
	{
		// After pickup, OnPickup has already run the base disable logic, so it is not repeated.
		if(!isPickedUp)
		{
			base.OnDisable();
		}
	}
	
	/// <summary>
	/// Places every child coin on a circle of radius 1.5 in the ring's XY plane, starting at (0,
	/// 1.5, 0). With four coins, i = 1 gives ang = -90° and lands at (1.5, 0, 0).
	/// </summary>
	public void ArrangeChildCoins()
	{
		CoinPickup[] childCoins= transform.GetComponentsInChildren<CoinPickup>(true);
		
		const float radius = 1.5f;
		
		for(int i = 0; i < childCoins.Length; i++)
		{
			childCoins[i].name = "Coin " + i;
			childCoins[i].localRotOffset = i * 180.0f / childCoins.Length;
			
			float ang = -Mathf.Deg2Rad * (360.0f * i / childCoins.Length);
			childCoins[i].transform.localPosition = new Vector3(-Mathf.Sin(ang) * radius, Mathf.Cos(ang) * radius, 0.0f);
		}
	}

	public override void OnPickup()
	{
		base.OnPickup();
		
		isPickedUp = true;
		
		for(int i = 0; i < coins.Length; i++)
		{
			coins[i].m_BehaviourFlags &= ~eBehaviour.IgnoredByPickup;
		}
		
		base.OnDisable();
	}
	
	void Update()
	{
		float rotAmount = rotateSpeed;
		
		if(isPickedUp)
		{
			rotAmount *= pickedUpRotateFactor;
		}
		
		coinRoot.Rotate(0, 0, -rotAmount * MiderelController.Instance.DrivingVelocityDelta / MiderelController.Instance.m_MaxVelocity);
		
		float dist = (MiderelController.Instance.m_MiderelTransform.position - m_Transform.position).magnitude;
		// Gives 1 within maxScaleDistance + scaleTransitionDistance and falls to 0 one transition
		// length further out. For example, with max 10 and transition 5, a distance of 17.5 gives
		// 0.5.
		float scale = 1.0f - Mathf.Clamp01(((dist - (maxScaleDistance + scaleTransitionDistance)) / scaleTransitionDistance));
		
		float customScale = scaleCurve.Evaluate(scale);
		Vector3 scaleVec = new Vector3(customScale, customScale, customScale);
		
		for(int i = 0; i < coins.Length; i++)
		{
			coins[i].m_Transform.localScale = scaleVec;

			if(isPickedUp && coins[i].gameObject.activeSelf)
			{
				coins[i].Attract(MiderelController.Instance.m_MiderelTransform.position, pickupMagnetStrength);
			}
			
			// Sets each coin to the ring's rotation, so coinRoot's spin moves the coins around the
			// circle without turning them.
			coinTrans[i].rotation = m_Transform.rotation;
		}
	}
}
