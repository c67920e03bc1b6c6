/*
 * A coin pickup that registers with PickupManager on Awake and deregisters on destroy. It can swap
 * its coin model for a football model, and it records its horizontal distance from the world
 * origin each time it is enabled.
 */
using UnityEngine;

public class CoinPickup : PickupBase
{
    public static float rotationSpeed = 180f;

	public static float offsetFactor = 10f;

	[Header( "~ Setup ~" )]
	public Transform coinTransform;
	public MeshRenderer glowRenderer;
	public GameObject coinModel;
	public GameObject footballModel;

	[System.NonSerialized]
	[Header( "~Internal~" )]
	public Transform glowTrans;
	public float distance;
	public float localRotOffset;

	/// <summary>
	/// Caches the glow transform and switches to coin mode before registering, so the manager
	/// receives a coin that is already set up.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		m_CoinPickup = this;

		//UNITY GET COMPONENT IS VERY SLOW
		//Fetching Required components here...
		glowTrans = glowRenderer.transform;
		SetFootballMode( false );
		PickupManager.Instance.RegisterCoin( this );
	}


	public override void OnDestroy()
	{
		PickupManager.Instance.DeregisterCoin(this);

		base.OnDestroy();	
	}

	public void SetFootballMode( bool pEnabled )
	{
		coinModel.SetActive( !pEnabled );
		footballModel.SetActive( pEnabled );
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Y is zeroed so the distance is measured in the XZ plane only; for example, a coin at (3,
		// 10, 4) gets a distance of 5.
		distance = Vector3.Distance( new Vector3( coinTransform.position.x, 0, coinTransform.position.z ), Vector3.zero );
	}


	public override void OnDisable()
	{
		base.OnDisable();
	}

}
