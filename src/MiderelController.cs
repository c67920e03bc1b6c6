using UnityEngine;

//! The runner. In a run it runs forward along the track at CurrentVelocity (the track controller sets it from the speed
//! curve by distance), faster when boosting (high over the track), on three lanes; swipes move it across, make it jump,
//! dive, or step on a skateboard. On a skateboard it grinds the rails it touches. Touching a pickup picks it up,
//! touching an obstacle kills it unless it is boosting, recovering, or on a skateboard (which the crash breaks).
//! Each metre run scores one point times the score multiplier, which grows with the mission level and in a run; the
//! lane missions are timed while it runs (again from nought on each change of lane), the no-coin ones count the metres
//! run before the run's first coin.
//! Its animations play by name on its model.
public class MiderelController : SingletonMonoBehaviour<MiderelController>
{
	public enum eState { Idle, Running, Dead }
	public enum eControlState { Off, Normal }
	//! The set of animations the model plays (the outfits' poses on the menus)
	public enum eAnimationPrefix { Outfits }

	public float m_MinVelocity = 15f;
	public float m_MaxVelocity = 30f;
	public float m_BoostStartBaseVelocity = 40f;
	public float m_RocketBoostSpeed = 45f;
	//! The height the runner flies at while boosting, where the sky coins are
	public float m_SkyCoins_Height = 8f;
	public float m_LaneWidth = 3f;
	public float m_LaneChangeSpeed = 20f;
	public float m_JumpVelocity = 10f;
	public float m_Gravity = 25f;
	//! After a crash on the skateboard or a save me, obstacles do not kill for that long
	public float m_RecoveryTime = 2f;
	//! A grind combo lasts while the runner is back on a rail within that time
	public float m_GrindComboTime = 2f;
	//! The HUD shows the distance each time the runner passes a multiple of it
	public float m_DistanceMilestone = 500f;
	//! Half the width of the pipe the runner can lean across
	public float m_PipeTiltMax = 4f;
	public float m_PipeRadius = 6f;
	public int m_maxScoreMultiplier = 30;
	//! The controls a new player's first run teaches, in turn (each the panel UI shows by that name), and the swipe each asks for
	private static readonly string[] k_TutorialSteps = { "Tutorial_SwipeLeft", "Tutorial_SwipeRight", "Tutorial_SwipeUp", "Tutorial_SwipeDown" };
	private static readonly Vector2[] k_TutorialSwipes = { Vector2.left, Vector2.right, Vector2.up, Vector2.down };

	public Transform m_MiderelTransform;
	public Transform m_MiderelAnimationTransform;
	public Transform m_FloorTransform;
	public Animation m_Animation;
	public GameObject m_CutsceneMysteryBox;
	public ParticleSystem TrailEmitter;

	private int m_SessionScoreMultiplier;
	private Vector3 m_Start;
	private int m_Lane = 1;
	private float m_X;
	private float m_Y;
	private float m_VerticalVelocity;
	private bool m_CanAirJump;
	private int m_ScoredMetres;
	private float m_RecoveryLeft;
	private float m_AirTime;
	private float m_GrindTime;
	private float m_GrindScore;
	private float m_GrindMetresLeft;
	private string m_GrindGroup;
	private bool m_Grinding;
	private int m_GrindRails;
	private float m_GrindComboLeft;
	private int m_TutorialStep = -1;

	public float Distance { get; private set; }
	public float DistanceUnscaled { get; private set; }
	public float CurrentVelocity { get; set; }
	public float DrivingVelocity { get; private set; }
	//! The distance run this frame
	public float DrivingVelocityDelta { get; private set; }
	public eState MiderelState { get; private set; }
	public eControlState ControlState { get; set; }
	public eAnimationPrefix AnimationPrefix { get; set; }
	//! In a zone of the track that teaches the controls
	public bool IsTutorialState { get; private set; }
	//! The multiplier the mission level gives, and the one of the run on top of it
	public int CurrentScoreMultiplierRaw { get; set; }
	public int CurrentScoreMultiplier { get { return Mathf.Max(1, CurrentScoreMultiplierRaw + m_SessionScoreMultiplier); } }
	//! The score of the grind combo going on
	public int SubGrindComboScore { get { return (int)m_GrindScore; } }
	public int GrindComboSessionMax { get; private set; }
	public int AirTime { get { return (int)m_AirTime; } }
	public int GrindTime { get { return (int)m_GrindTime; } }
	public int GiftBoxesCollected { get; set; }
	public int MysteryBoxesCollected { get; set; }
	public int SuperMysteryBoxesCollected { get; set; }

	bool OnSkateboard { get { return PickupManager.Instance.IsPickupEnabled(ePickups.Skateboard); } }
	bool Invincible { get { return PickupManager.Instance.Boosting || m_RecoveryLeft > 0f; } }

	public static MiderelController GetInstanceOrPrefab()
	{
		return Instance;
	}

	void Start()
	{
		int level;
		User.Instance.GetSetting("MissionLevel", out level);
		CurrentScoreMultiplierRaw = Mathf.Max(1, level);
		SwipeInterpreter.Instance.OnSwipe += OnSwipe;
		// The board gone (its time run out, a crash, the run's end) stops the skateboard goals' timer
		PickupManager.Instance.AddPickupEventDelegate(ePickups.Skateboard, (pPickup, pEnabled) => { if (!pEnabled) MissionManager.Instance.StopTimedMission(Mission.EObjectiveType.k_skateboardNoCrash); });
	}

	public Vector3 GetMiderelCollisionFront()
	{
		return transform.position + transform.forward * 0.5f;
	}

	//! The point at pOffsetX across the pipe, on a circle of radius m_PipeRadius that rises to the sides, and its lean
	public void PipeCurve(float pOffsetX, out Vector3 pPos, out Quaternion pRot)
	{
		float angle = pOffsetX / m_PipeRadius;
		pPos = new Vector3(Mathf.Sin(angle), 1f - Mathf.Cos(angle), 0f) * m_PipeRadius;
		pRot = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
	}

	//! The distance a start boost of that duration covers
	public void CalculateStartBoostDistances(float pDuration, out float pLength)
	{
		pLength = pDuration * m_BoostStartBaseVelocity;
	}

	//! Where the sky coins of a rocket of that duration start (after the climb, pBuffer seconds) and how far they go
	public void CalculateSkyCoinDistances(float pDuration, float pBuffer, out float pStart, out float pLength)
	{
		pStart = DistanceUnscaled + pBuffer * m_RocketBoostSpeed;
		pLength = Mathf.Max(0f, pDuration - pBuffer) * m_RocketBoostSpeed;
	}

	void Update()
	{
		if (MiderelState != eState.Running)
		{
			DrivingVelocity = DrivingVelocityDelta = 0f;
			return;
		}
		float dt = Time.deltaTime;
		bool boosting = PickupManager.Instance.Boosting;
		DrivingVelocity = !boosting ? CurrentVelocity : PickupManager.Instance.IsPickupEnabled(ePickups.Rocket) ? m_RocketBoostSpeed : m_BoostStartBaseVelocity;
		DrivingVelocityDelta = DrivingVelocity * dt;
		Distance += DrivingVelocityDelta;
		DistanceUnscaled += DrivingVelocityDelta;
		m_RecoveryLeft -= dt;

		m_X = Mathf.MoveTowards(m_X, (m_Lane - 1) * m_LaneWidth, m_LaneChangeSpeed * dt);
		if (boosting)
		{
			m_Y = Mathf.MoveTowards(m_Y, m_SkyCoins_Height, m_JumpVelocity * dt);
			m_VerticalVelocity = 0f;
		}
		else if (m_Y > 0f || m_VerticalVelocity > 0f)
		{
			m_AirTime += dt;
			m_VerticalVelocity -= m_Gravity * dt;
			m_Y = Mathf.Max(0f, m_Y + m_VerticalVelocity * dt);
			if (m_Y == 0f)
			{
				m_VerticalVelocity = 0f;
				PlayAnimation(OnSkateboard ? "BoardCycle" : "Run");
			}
		}
		transform.position = m_Start + transform.rotation * new Vector3(m_X, m_Y, DistanceUnscaled);

		int metres = (int)Distance;
		if (metres > m_ScoredMetres)
		{
			UI.Instance.AddScoreMultiplier(metres - m_ScoredMetres);
			if ((int)UI.Instance.m_Coins == 0)
			{
				MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_noCoinsDistance, metres - m_ScoredMetres);
			}
			if ((int)(metres / m_DistanceMilestone) > (int)(m_ScoredMetres / m_DistanceMilestone))
			{
				UI.Instance.GetHUDEndlessPage.ShowDistance((int)(metres / m_DistanceMilestone) * m_DistanceMilestone);
			}
			m_ScoredMetres = metres;
		}
		UpdateGrind(dt);
	}

	// ---- Controls ----

	void OnSwipe(Vector2 pDirection)
	{
		if (MiderelState != eState.Running || ControlState != eControlState.Normal || Time.timeScale <= 0f)
		{
			return;
		}
		if (m_TutorialStep >= 0 && pDirection == k_TutorialSwipes[m_TutorialStep])
		{
			NextTutorialStep();
		}
		if (pDirection.x != 0f)
		{
			int lane = Mathf.Clamp(m_Lane + (int)pDirection.x, 0, 2);
			if (lane != m_Lane)
			{
				m_Lane = lane;
				MissionManager.Instance.ResetTimedMission(Mission.EObjectiveType.k_runInSameLane);
			}
		}
		else if (pDirection.y > 0f)
		{
			Jump();
		}
		else if (m_Y > 0f)
		{
			m_VerticalVelocity = -m_JumpVelocity;
		}
		else
		{
			UseSkateboard();
		}
	}

	//! The step of the tutorial done: the next one shows; after the last the tutorial is complete and the HUD shows all it has
	void NextTutorialStep()
	{
		DisplayTutorialStep(false);
		if (++m_TutorialStep < k_TutorialSteps.Length)
		{
			DisplayTutorialStep(true);
			return;
		}
		m_TutorialStep = -1;
		User.Instance.SetSetting("Tutorial_Tilt", 1);
		UI.Instance.GetHUDEndlessPage.TutorialComplete();
	}

	//! The panel of the tutorial's step shown or hidden, when a step is on
	void DisplayTutorialStep(bool lShow)
	{
		if (m_TutorialStep < 0)
		{
			return;
		}
		if (lShow)
		{
			UI.Instance.TutorialDisplay(k_TutorialSteps[m_TutorialStep]);
		}
		else
		{
			UI.Instance.DisplayPanel(k_TutorialSteps[m_TutorialStep], false);
		}
	}

	//! Off the ground (or off a rail); once more in the air with the double jump, higher with the coin jump
	void Jump()
	{
		bool grounded = m_Y <= 0f || m_Grinding;
		if (PickupManager.Instance.Boosting || (!grounded && !m_CanAirJump))
		{
			return;
		}
		m_CanAirJump = grounded && PickupManager.Instance.IsPickupEnabled(ePickups.DoubleJump);
		m_VerticalVelocity = m_JumpVelocity * (PickupManager.Instance.IsPickupEnabled(ePickups.CoinJump) ? 1.5f : 1f);
		m_Y = Mathf.Max(m_Y, 0.01f);
		LeaveRail();
		PlayAnimationInstant("Jump");
	}

	void UseSkateboard()
	{
		if (OnSkateboard)
		{
			return;
		}
		if (!UI.Instance.UseSkateboard())
		{
			// The bar is on the HUD's left side, which shows once the tutorial is done
			if (GameController.Instance.tutorialComplete)
			{
				UI.Instance.GetHUDEndlessPage.ShowNoSkateboards();
			}
			return;
		}
		PickupManager.Instance.OnPickup(null, "Pickup_Skateboard", true);
		MissionManager.Instance.StartSkateboard();
		PlayAnimationInstant("BoardTransitionIn");
		PlayAnimationQueued("BoardCycle");
	}

	//! A skateboard bought during a run comes into use
	public void SetSkateboardCallback()
	{
		UI.Instance.UpdateValues();
		UseSkateboard();
	}

	// ---- What the runner touches ----

	void OnTriggerEnter(Collider pOther)
	{
		if (MiderelState != eState.Running)
		{
			return;
		}
		PickupBase pickup = pOther.GetComponentInParent<PickupBase>();
		if (pickup != null)
		{
			if (pickup.IsCollectable && (pickup.m_BehaviourFlags & PickupBase.eBehaviour.IgnoredByPickup) == 0)
			{
				if (pickup.m_CoinPickup != null)
				{
					PickupManager.Instance.CollectCoin(pickup.m_CoinPickup);
				}
				else
				{
					pickup.OnPickup();
				}
			}
			return;
		}
		string rail = TrackObjectCollision.FindGrindGroup(pOther);
		if (rail != null && OnSkateboard)
		{
			GrindRail(rail);
		}
		else if (pOther.CompareTag("Obstacle"))
		{
			Crash();
		}
		else if (pOther.CompareTag("ObstacleNoKill") && !Invincible)
		{
			Stumble();
		}
		else if (pOther.CompareTag("Trigger_Tutorial"))
		{
			IsTutorialState = true;
		}
	}

	void OnTriggerExit(Collider pOther)
	{
		if (TrackObjectCollision.FindGrindGroup(pOther) == m_GrindGroup && m_Grinding)
		{
			LeaveRail();
		}
		else if (pOther.CompareTag("Trigger_Tutorial"))
		{
			IsTutorialState = false;
		}
	}

	void Crash()
	{
		if (Invincible)
		{
			return;
		}
		if (OnSkateboard)
		{
			EndGrindCombo(true);
			PickupManager.Instance.EndPickup(ePickups.Skateboard);
			MissionManager.Instance.CancelSkateboard();
			m_RecoveryLeft = m_RecoveryTime;
			PlayAnimationInstant("BoardTransitionOut");
			PlayAnimationQueued("Run");
			return;
		}
		Die();
	}

	//! A knock that does not kill: the chaser catches up, and catches the runner if it was close already
	void Stumble()
	{
		if (Scylla.Instance.IsChasing)
		{
			Die();
			return;
		}
		Scylla.Instance.Chase();
		PlayAnimationInstant("Stumble");
		PlayAnimationQueued("Run");
	}

	void Die()
	{
		EndGrindCombo(true);
		MiderelState = eState.Dead;
		ControlState = eControlState.Off;
		DrivingVelocity = DrivingVelocityDelta = 0f;
		MissionManager.Instance.StopTimedMission(Mission.EObjectiveType.k_runInSameLane);
		PlayAnimationInstant("Death");
		DisplayTutorialStep(false);
		GameController.Instance.Death();
	}

	// ---- Grinding (on the skateboard, along the rails of a grind group) ----

	void GrindRail(string pRail)
	{
		if (m_GrindRails == 0)
		{
			m_GrindScore = 0f;
			UI.Instance.GetHUDEndlessPage.GrindComboStart();
		}
		if (pRail != m_GrindGroup)
		{
			m_GrindRails++;
			GrindComboSessionMax = Mathf.Max(GrindComboSessionMax, m_GrindRails);
			MissionManager.Instance.SetGrindCombo(m_GrindRails);
			UI.Instance.GetHUDEndlessPage.GrindComboMultiplier(m_GrindRails);
		}
		UI.Instance.GetHUDEndlessPage.GrindNewRail();
		m_GrindGroup = pRail;
		m_Grinding = true;
		m_VerticalVelocity = 0f;
		PlayAnimationInstant("Grind");
	}

	void LeaveRail()
	{
		if (m_Grinding)
		{
			m_Grinding = false;
			m_GrindComboLeft = m_GrindComboTime;
			UI.Instance.GetHUDEndlessPage.GrindEnd();
		}
	}

	void UpdateGrind(float pDt)
	{
		if (m_Grinding)
		{
			m_GrindTime += pDt;
			m_GrindScore += DrivingVelocityDelta * m_GrindRails;
			m_GrindMetresLeft += DrivingVelocityDelta;
			UI.Instance.m_GrindDistance += (int)m_GrindMetresLeft;
			m_GrindMetresLeft -= (int)m_GrindMetresLeft;
		}
		else if (m_GrindRails > 0)
		{
			m_GrindComboLeft -= pDt;
			UI.Instance.GetHUDEndlessPage.GrindManualProgress(Mathf.Clamp01(m_GrindComboLeft / m_GrindComboTime));
			if (m_GrindComboLeft <= 0f)
			{
				EndGrindCombo(false);
			}
		}
	}

	//! The combo ends: its score counts unless the runner crashed
	void EndGrindCombo(bool pFail)
	{
		if (m_GrindRails == 0)
		{
			return;
		}
		if (!pFail)
		{
			UI.Instance.AddScoreMultiplier(SubGrindComboScore);
		}
		UI.Instance.GetHUDEndlessPage.GrindComboEnd(pFail);
		m_GrindRails = 0;
		m_Grinding = false;
		m_GrindGroup = null;
		m_GrindScore = 0f;
	}

	// ---- The run ----

	public void SetInitialPositionAndRotation(Vector3 lPosition, Quaternion lRotation)
	{
		transform.position = lPosition;
		transform.rotation = lRotation;
	}

	//! A new run from where the runner stands: nothing run, nothing collected, waiting for the intro to end
	public void NewGame()
	{
		m_Start = transform.position;
		Distance = DistanceUnscaled = 0f;
		m_SessionScoreMultiplier = 0;
		m_Lane = 1;
		m_X = m_Y = m_VerticalVelocity = m_RecoveryLeft = m_AirTime = m_GrindTime = 0f;
		m_ScoredMetres = m_GrindRails = 0;
		m_Grinding = false;
		GrindComboSessionMax = GiftBoxesCollected = MysteryBoxesCollected = SuperMysteryBoxesCollected = 0;
		MiderelState = eState.Idle;
		ControlState = eControlState.Off;
	}

	//! The intro is over: the run begins; a new player's (or one who asked to replay it) teaches the controls first
	public void StartRunning()
	{
		MiderelState = eState.Running;
		ControlState = eControlState.Normal;
		PlayAnimation("Run");
		m_TutorialStep = GameController.Instance.tutorialComplete ? -1 : 0;
		DisplayTutorialStep(true);
		MissionManager.Instance.StartTimedMission(Mission.EObjectiveType.k_runInSameLane);
	}

	//! Out of the run: standing, nothing run (the track behind the menu starts again from its start)
	public void EndGame()
	{
		EndGrindCombo(true);
		DisplayTutorialStep(false);
		MissionManager.Instance.StopTimedMission(Mission.EObjectiveType.k_runInSameLane);
		m_TutorialStep = -1;
		CurrentVelocity = Distance = DistanceUnscaled = 0f;
		MiderelState = eState.Idle;
		ControlState = eControlState.Off;
	}

	public void IncrementSessionScoreMultiplier(int lAmount)
	{
		m_SessionScoreMultiplier += lAmount;
	}

	//! Saved: running again where it died, the obstacles just ahead cleared
	public void SaveMeResumeGame()
	{
		MiderelState = eState.Running;
		m_Y = m_VerticalVelocity = 0f;
		MissionManager.Instance.StartTimedMission(Mission.EObjectiveType.k_runInSameLane);
		GameController.Instance.endlessController.DestroyLaneItems(30f, 2f, 0f, TrackNodeLayerMgr.DestroyType.SkateboardCollision, TrackLayer.RangeType.Partial);
		PlayAnimation("Run");
		DisplayTutorialStep(true);
	}

	//! Back in control, unharmed by obstacles for a while
	public void StartMiderelRecovery()
	{
		ControlState = eControlState.Normal;
		m_RecoveryLeft = m_RecoveryTime;
	}

	// ---- Animations by name on the model ----

	public void PlayAnimation(string lName)
	{
		m_Animation.CrossFade(lName);
	}

	public void PlayAnimationInstant(string lName)
	{
		m_Animation.Play(lName);
	}

	public void PlayAnimationQueued(string lName)
	{
		m_Animation.PlayQueued(lName);
	}

	public bool IsAnimationPlaying(string lName)
	{
		return m_Animation.IsPlaying(lName);
	}

	public float AnimationTime(string lName)
	{
		return m_Animation[lName].length;
	}

	public AnimationState GetAnimationState(string lName)
	{
		return m_Animation[lName];
	}
}
