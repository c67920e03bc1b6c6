using System.Collections.Generic;
using UnityEngine;

public class BoostPickupController : SingletonMonoBehaviour<BoostPickupController>
{
	private const int kMaxBoosts = 3;
	private const float kBoostDestroyLaneItemDistance = 80f;
	private const int kMaxActivePickups = 3;

	[SerializeField] [Header( "~ Debug Internal ~" )]
	private float _startDistanceUnscaled;
	public float startDistanceUnscaled { get { return _startDistanceUnscaled; } private set { _startDistanceUnscaled = value; } }
	[SerializeField]
	private float boostLength;
	[SerializeField]
	private float boostLengthExtension;
	[SerializeField]
	private float boostOutroLength;
	[SerializeField]
	private float skyCoinCoolDown;
	[SerializeField]
	private PickupState pickupState;
	[SerializeField]
	private int startBoostCount;
	private List<AssetToken> activePickups;
	private float activePickupDistance;
	private PickupPathPool[] boostPickupPathPools;

	public float endDistanceUnscaled { get { return _startDistanceUnscaled + boostLength + boostLengthExtension; } }
	public float boostLengthExtended { get { return boostLength + boostLengthExtension; } }
	public bool isBoostEndDecided { get { return boostLengthExtension != 0; } }
	public bool shouldShowSkyCoins { get { return skyCoinCoolDown > 0; } }


	[Header( "~ Boost ~" )]
	[SerializeField] private float boostStartBufferTime = 0.5f;
	public float approximateBoostFallTime = 1.5f;
	public float landingSiteDestroyRangeAhead = 5.0f;
	public float landingSiteDestroyRangeBehind = 5.0f;

	[Header( "~ Start Boost ~" )]
	[SerializeField] private PickupPathPoolData[] boostPickups = new PickupPathPoolData[kMaxBoosts];
	int[] pickupLaneIds_3Lanes = { 0, 1, 2 }; // 3-lane tracks
	int[] pickupLaneIds_5Lanes = { 1, 2, 3 }; // 5-lane tracks


	[System.Serializable]
	class PickupPathPoolData
	{
		public ePickups[] pickups;
	}
	class PickupPathPool
	{
		private List<string> pool;
		private int poolPos;
		
		public void SetPickups( PickupPathPoolData pData )
		{
			pool = new List<string>();
			for(int i=0;i<pData.pickups.Length;i++)
			{
				string modelPath = PickupManager.Instance.GetPickup( pData.pickups[i] ).m_PlaceholderPickupData.modelPath;
				if(string.IsNullOrEmpty(modelPath))
				{
					Debug.LogError( "BoostPickupController requires pickups with models! " + pData.pickups[i] + " did not have a model" );
				} else
				{
					pool.Add( modelPath );
				}
			}
			Random_Shuffle.Shuffle<string>( pool );
			poolPos = 0;
		}

		public string GetNextPickupPath()
		{
			poolPos++;
			if( poolPos >= pool.Count) {
				poolPos = 0;
			}
			return pool[poolPos];
		}

		public void Shuffle()
		{
			Random_Shuffle.Shuffle<string>(pool);
			poolPos = 0;
		}
	}
	
	public enum PickupState: int
	{
		Done = 0,
		PendingPlacement = 1,
		InTrack = 2,
	}

	private void InitPickupPathPool()
	{
		activePickups = new List<AssetToken>(kMaxActivePickups);

		boostPickupPathPools = new PickupPathPool[boostPickups.Length];
		for(int i=0;i<boostPickupPathPools.Length;i++)
		{
			boostPickupPathPools[i] = new PickupPathPool();
			boostPickupPathPools[i].SetPickups( boostPickups[i] );
		}

		pickupState = PickupState.Done;
	}
	private void ShufflePickupPools()
	{
		for(int i=0;i<boostPickupPathPools.Length;i++)
		{
			boostPickupPathPools[i].Shuffle();
		}
	}
	private string GetNextPickupPath(int pBoostCount)
	{
		return boostPickupPathPools[pBoostCount-1].GetNextPickupPath();
	}

	private void ReturnActivePickups()
	{
		while(activePickups.Count > 0)
		{
			activePickups[activePickups.Count-1].Return();
			activePickups.RemoveAt(activePickups.Count-1);
		}
		activePickupDistance = -1f;
	}


	public override void Awake()
	{
		base.Awake();
	}

	void Start()
	{
		PickupManager.Instance.AddPickupEventDelegate( ePickups.BoostStart, OnPickupStateChanged );
		PickupManager.Instance.AddPickupEventDelegate( ePickups.Rocket, OnPickupStateChanged );

		SingletonMonoBehaviour<GameController>.Instance.OnDidBeginState += OnGameStateBegan;
		InitPickupPathPool();
	}

	void Update()
	{
		if( SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.Endless ) return;
		if( SingletonMonoBehaviour<MiderelController>.Instance.IsTutorialState ) return;

		bool rocketActive = PickupManager.Instance.IsPickupEnabled( ePickups.Rocket );
		bool boostActive = PickupManager.Instance.IsPickupEnabled( ePickups.BoostStart );
		if( rocketActive || boostActive )
		{
			TryCalculateBoostEnd();

			SingletonMonoBehaviour<GameController>.Instance.endlessController.DestroyLaneItems( boostLength + boostLengthExtension + boostOutroLength - kBoostDestroyLaneItemDistance, 0f, startDistanceUnscaled - SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled + kBoostDestroyLaneItemDistance, TrackNodeLayerMgr.DestroyType.UnderBoost, TrackLayer.RangeType.Partial );

			float distanceTowardsBoostLanding = endDistanceUnscaled - SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled;
			if( isBoostEndDecided && distanceTowardsBoostLanding < 120f )
			{
				SingletonMonoBehaviour<GameController>.Instance.endlessController.DestroyLaneItems( landingSiteDestroyRangeAhead, landingSiteDestroyRangeBehind, distanceTowardsBoostLanding + boostOutroLength, TrackNodeLayerMgr.DestroyType.BoostLandingPoint, TrackLayer.RangeType.Partial );
			}
		}

		if( rocketActive ) // Other PickupStateChangedEvents will automatically correct to Boost or Done once the rocket ends.
		{
			skyCoinCoolDown = 3;
			if( pickupState != PickupState.Done )
				SetPickupState( PickupState.Done );
		} else
		{
			skyCoinCoolDown -= Time.deltaTime;
			if( skyCoinCoolDown < 0 ) skyCoinCoolDown = 0;
		}

		UpdatePickupState();
	}



	private void OnGameStateBegan( GameController.State pOldState, GameController.State pNewState )
	{
		if( pOldState == GameController.State.Endless )
		{
			Reset();
		}
	}

	private void OnPickupStateChanged( ePickups pPickup, bool pNewState )
	{
		if( pNewState )
		{
			AddBoost( pPickup );
		}
	}


	private void Reset()
	{
		if( pickupState != PickupState.Done )
		{
			SetPickupState( PickupState.Done );
		}
		ShufflePickupPools();

		startDistanceUnscaled = 0;
		boostLength = 0;
		boostLengthExtension = 0;
		skyCoinCoolDown = 0;
		startBoostCount = 0;
	}
	private void AddBoost( ePickups pPickup )
	{
		PickupManager.PickupHandler handler = PickupManager.Instance.GetActivePickupHandler( pPickup );
		float initialDuration = PickupManager.Instance.GetUpgradedDuration( handler.Pickup );
		boostLengthExtension = 0;

		if( handler.Pickup == ePickups.BoostStart )
		{
			startBoostCount++;

			SingletonMonoBehaviour<MiderelController>.Instance.CalculateStartBoostDistances( initialDuration, out boostLength );
			startDistanceUnscaled = SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled;
			SetPickupState( PickupState.PendingPlacement );
		} else // Rocket
		{
			SingletonMonoBehaviour<MiderelController>.Instance.CalculateSkyCoinDistances( initialDuration, boostStartBufferTime, out _startDistanceUnscaled, out boostLength );
		}

		TryCalculateBoostEnd();
	}
	private bool TryCalculateBoostEnd()
	{
		if( isBoostEndDecided ) return true;

		bool rocketActive = PickupManager.Instance.IsPickupEnabled( ePickups.Rocket );
		float boostSpeed = rocketActive ? SingletonMonoBehaviour<MiderelController>.Instance.m_RocketBoostSpeed : SingletonMonoBehaviour<MiderelController>.Instance.m_BoostStartBaseVelocity;


		TrackNode closestNode = SingletonMonoBehaviour<GameController>.Instance.endlessController.currentNode;
		float miderelTravelInTrack = closestNode.GetApproximateTravelInTrack( SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position );
		float miderelUnscaledDistToTrackPoint = SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled - closestNode.GetApproximateDistanceFromTravelInTrack( miderelTravelInTrack );
		boostOutroLength = approximateBoostFallTime * boostSpeed;


		// Find the first TrackNode that has an approx length (Not a queued, undetermined TrackNode)
		bool shouldExtend = false;
		TrackNode selectedNode = closestNode;
		float totalApproxLengthAhead = miderelUnscaledDistToTrackPoint;
		float approxBoostArea = startDistanceUnscaled + boostLength + boostOutroLength;
		while( selectedNode != null )
		{
			totalApproxLengthAhead += selectedNode.GetApproxLength();
			if( totalApproxLengthAhead < approxBoostArea )
			{
				selectedNode = selectedNode.GetAnyChildNode();
				continue;
			} else
			{
				shouldExtend = true;
				break;
			}
		}
		if( !shouldExtend )
		{
			// Check next few queued nodes, too
			var trackQueue = SingletonMonoBehaviour<GameController>.Instance.endlessController;
			int trackQueueCount = trackQueue.trackQueueCount;
			for( int i = 0 ; i < trackQueueCount ; i++ )
			{
				// If approxLength is zero, we don't know their lengths yet.
				if( trackQueue.GetTrackQueueItem( i ).approxLength <= 0 ) break;

				totalApproxLengthAhead += trackQueue.GetTrackQueueItem( i ).approxLength;
				if( totalApproxLengthAhead >= approxBoostArea )
				{
					shouldExtend = true;
					break;
				}
			}
		}


		if( shouldExtend )
		{
			boostLengthExtension = totalApproxLengthAhead - approxBoostArea;
			float extraBoostTime = boostLengthExtension / boostSpeed;
			MoonBug.Log( string.Format( "[StartBoost] Extended to end of TrackNode: {0} by {1} unscaledMeters and {2} seconds of boost pickup", selectedNode != null ? selectedNode.name : "(Queued)", boostLengthExtension, extraBoostTime ), false );
			PickupManager.PickupHandler pickupHandler;
			if( rocketActive )
				pickupHandler = PickupManager.Instance.GetActivePickupHandler( ePickups.Rocket );
			else
				pickupHandler = PickupManager.Instance.GetActivePickupHandler( ePickups.BoostStart );

			pickupHandler.AddTime( extraBoostTime );
		}

		return shouldExtend;
	}


	private void UpdatePickupState()
	{
		// do we need to place start boost pickups?
		if( pickupState == PickupState.Done ) return;
		if( !isBoostEndDecided ) return;

		EndlessTrackController track = SingletonMonoBehaviour<GameController>.Instance.endlessController;
		TrackNode itemNode;
		float inNodeDistance;
		bool foundPickupTrackDistance = track.FindDistanceInTrack( endDistanceUnscaled, out itemNode, out inNodeDistance );

		//
		// PickupStates
		// PendingPlacement -> InTrack -> Done
		switch( pickupState )
		{
		case PickupState.PendingPlacement:
			if( !foundPickupTrackDistance ) break;

			if( itemNode.isDynamicTrack )
			{
				DynamicTrack trackInstance = (DynamicTrack) itemNode.trackInstance;
				int[] pickupLaneIds;
				if( trackInstance.inputConnections[ 0 ].laneCount == 3 )
					pickupLaneIds = pickupLaneIds_3Lanes;
				else
					pickupLaneIds = pickupLaneIds_5Lanes;

				for( int i = 0 ; i < pickupLaneIds.Length ; i++ )
				{
					ICurvyBaked laneSpline = trackInstance.inputConnections[ 0 ].GetLaneSpline( pickupLaneIds[ i ] ).GetCachedFromTrack();
					Vector3 splinePosition = laneSpline.InterpolateFast( inNodeDistance );
					Quaternion splineRotation = laneSpline.GetOrientationFast( inNodeDistance );
					Vector2 skyCoinPosition = new Vector2( 0, SingletonMonoBehaviour<MiderelController>.Instance.m_SkyCoins_Height );

					AssetToken pickupToken;
					string pickupPath = GetNextPickupPath( startBoostCount );
					if( track.builder.layerAssetPools.TryTakeWithContext( pickupPath, itemNode.themeContext, out pickupToken ) )
					{
						pickupToken.assetTransform.position = ( splineRotation * skyCoinPosition ) + splinePosition;
						pickupToken.assetTransform.rotation = splineRotation;
						pickupToken.assetTransform.localScale.Set( 1, 1, 1 );
						pickupToken.assetTransform.parent = m_Transform;

						pickupToken.assetGameObject.SetActive( true );

						activePickups.Add( pickupToken );
					} else
					{
						#if UNITY_EDITOR
						Debug.LogWarning( "BoostPickupController -> Failed to take an object pickup.", pickupToken.assetGameObject );
						#endif
					}
				}
				SetPickupState( PickupState.InTrack );
			}
			break;
		case PickupState.InTrack:
			if( !foundPickupTrackDistance )
			{
				SetPickupState( PickupState.Done );
			}
			break;
		}
	}
	private void SetPickupState( PickupState pNewState )
	{
		switch( pickupState )
		{
		case PickupState.InTrack:
			ReturnActivePickups();
			break;
		}
		pickupState = pNewState;
	}
}
