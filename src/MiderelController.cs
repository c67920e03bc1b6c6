using UnityEngine;

//! The runner. It runs forward at CurrentVelocity (the track controller sets it from the speed curve while a track
//! is laid), counting the distance run; its animations play by name on its model; the score multiplier grows with
//! the mission level and in a run. What a run does to it (lanes, jumps, grinds, death) comes with the run.
public class MiderelController : SingletonMonoBehaviour<MiderelController>
{
	public enum eState { Idle, Running, Dead }
	public enum eControlState { Off, Normal }
	//! The set of animations the model plays (the outfits' poses on the menus)
	public enum eAnimationPrefix { Outfits }

	public float m_MinVelocity = 15f;
	public float m_MaxVelocity = 30f;
	//! Half the width of the pipe the runner can lean across
	public float m_PipeTiltMax = 4f;
	public float m_PipeRadius = 6f;
	public int m_maxScoreMultiplier = 30;

	public Transform m_MiderelTransform;
	public Transform m_MiderelAnimationTransform;
	public Transform m_FloorTransform;
	public Animation m_Animation;
	public GameObject m_CutsceneMysteryBox;
	public ParticleSystem TrailEmitter;

	private int m_SessionScoreMultiplier;

	public float Distance { get; private set; }
	public float DistanceUnscaled { get; private set; }
	public float CurrentVelocity { get; set; }
	public float DrivingVelocity { get { return CurrentVelocity; } }
	//! The distance run this frame
	public float DrivingVelocityDelta { get; private set; }
	public eState MiderelState { get; private set; }
	public eControlState ControlState { get; set; }
	public eAnimationPrefix AnimationPrefix { get; set; }
	//! The multiplier the mission level gives, and the one of the run on top of it
	public int CurrentScoreMultiplierRaw { get; set; }
	public int CurrentScoreMultiplier { get { return Mathf.Max(1, CurrentScoreMultiplierRaw + m_SessionScoreMultiplier); } }
	public int SubGrindComboScore { get; private set; }
	public int GrindComboSessionMax { get; private set; }
	public int AirTime { get; private set; }
	public int GrindTime { get; private set; }
	public int GiftBoxesCollected { get; set; }
	public int MysteryBoxesCollected { get; set; }
	public int SuperMysteryBoxesCollected { get; set; }

	public static MiderelController GetInstanceOrPrefab()
	{
		return Instance;
	}

	void Start()
	{
		int level;
		User.Instance.GetSetting("MissionLevel", out level);
		CurrentScoreMultiplierRaw = Mathf.Max(1, level);
	}

	public Vector3 GetMiderelCollisionFront()
	{
		return transform.position;
	}

	//! The point at pOffsetX across the pipe, on a circle of radius m_PipeRadius that rises to the sides, and its lean
	public void PipeCurve(float pOffsetX, out Vector3 pPos, out Quaternion pRot)
	{
		float angle = pOffsetX / m_PipeRadius;
		pPos = new Vector3(Mathf.Sin(angle), 1f - Mathf.Cos(angle), 0f) * m_PipeRadius;
		pRot = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
	}

	void Update()
	{
		float step = CurrentVelocity * Time.deltaTime;
		DrivingVelocityDelta = step;
		Distance += step;
		DistanceUnscaled += step;
		transform.position += transform.forward * step;
	}

	public void SetInitialPositionAndRotation(Vector3 lPosition, Quaternion lRotation)
	{
		transform.position = lPosition;
		transform.rotation = lRotation;
	}

	public void NewGame()
	{
		Distance = DistanceUnscaled = 0f;
		m_SessionScoreMultiplier = 0;
		SubGrindComboScore = GrindComboSessionMax = AirTime = GrindTime = 0;
		GiftBoxesCollected = MysteryBoxesCollected = SuperMysteryBoxesCollected = 0;
		MiderelState = eState.Running;
		ControlState = eControlState.Normal;
	}

	public void EndGame()
	{
		CurrentVelocity = 0f;
		MiderelState = eState.Idle;
		ControlState = eControlState.Off;
	}

	public void IncrementSessionScoreMultiplier(int lAmount)
	{
		m_SessionScoreMultiplier += lAmount;
	}

	public void SaveMeResumeGame()
	{
		MiderelState = eState.Running;
	}

	public void StartMiderelRecovery()
	{
		ControlState = eControlState.Normal;
	}

	//! A skateboard bought during a run comes into use (the run's skateboard handling comes with the run)
	public void SetSkateboardCallback()
	{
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
