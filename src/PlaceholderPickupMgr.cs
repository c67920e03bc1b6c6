/*
 * Decides which placeholder pickup, if any, to place at a requested track distance during endless
 * runs. Each pickup keeps its own interval distance and daily and per-run counts, and the manager
 * keeps one global interval shared by pickups the global limit applies to. Initialise must follow
 * Awake: it hooks game events, builds a Pickup for each data entry, registers activation
 * callbacks, then loads saved state. Update grows the intervals while in Endless.
 * SelectAndPlaceInTrack filters the candidates, picks one at random, and resets the intervals
 * involved. Daily counts are zeroed whenever the day number changes.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PlaceholderPickupMgr : SingletonMonoBehaviour<PlaceholderPickupMgr>
{
	/// <summary>
	/// Result returned when nothing is chosen: -2 while a letter word is active, otherwise -1.
	/// </summary>
	public const int kDontUseFallbackPickup = -2;

	public const int kUseFallbackPickup = -1;

	/// <summary>
	/// Key for the manager's saved day number; each pickup saves under its own key built from its
	/// identifier.
	/// </summary>
	public const string kPrefKey = "PickupData";

	public const int kDayCheckFrequencySeconds = 180;

	private PlaceholderPickupMgr.Data data;

	/// <summary>
	/// Keyed by model path; a second pickup with the same path makes Dictionary.Add throw in
	/// AddPickupData.
	/// </summary>
	private Dictionary<string, PlaceholderPickupMgr.Pickup> pickupModelDict;

	private Dictionary<string, int> appearanceCounters;

	private Transform _transform;

	[Tooltip("Enables logging of pickup information when placeholders have been selected. It will pause the editor. Does nto work on device builds.")]
	[SerializeField]
	private bool _debug;

	[SerializeField]
	[Header("~ Internal ~")]
	private int pickupDay;

	[SerializeField]
	private float globalPickupInterval;

	[SerializeField]
	private List<PlaceholderPickupMgr.Pickup> pickupList;

	public bool debug
	{
		get
		{
			return false;
		}
	}

	private int GetDayNow()
	{
		// Whole days since DateTime tick zero, truncated.
		return (int)(DateTime.Now - new DateTime(0L)).TotalDays;
	}

	public override void Awake()
	{
		base.Awake();
		this._transform = base.transform;
		this.pickupModelDict = new Dictionary<string, PlaceholderPickupMgr.Pickup>();
		this.pickupList = new List<PlaceholderPickupMgr.Pickup>();
	}

	public void Initialise(PlaceholderPickupMgr.Data pData, IList<PlaceholderPickupMgr.PickupData> pPickupData)
	{
		this.data = pData;
		// Saves only when leaving the Endless state; a reset of an endless run rerolls per-run
		// values and checks for a new day.
		SingletonMonoBehaviour<GameController>.Instance.OnDidExitState += delegate(GameController.State pOldState, GameController.State pNewState)
		{
			if (pOldState == GameController.State.Endless)
			{
				this.Save();
			}
		};
		SingletonMonoBehaviour<GameController>.Instance.OnEndlessWillBeReset += delegate
		{
			this.ResetRun();
			this.CheckForNewDay();
		};
		for (int i = 0; i < pPickupData.Count; i++)
		{
			this.AddPickupData(pPickupData[i]);
		}
		// Loads after the pickups are added, so each one can read its own saved record.
		this.Load();
	}

	public void ResetRun()
	{
		// Starts at 0, so the first globally limited pickup of a run still waits for
		// globalMinimumPickupInterval.
		this.globalPickupInterval = 0f;
		for (int i = 0; i < this.pickupList.Count; i++)
		{
			this.pickupList[i].ResetRun();
		}
	}

	private void Update()
	{
		if (SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.Endless)
		{
			return;
		}
		// Paused pickups do not gain interval distance; the global interval always does.
		this.globalPickupInterval += SingletonMonoBehaviour<MiderelController>.Instance.DrivingVelocityDelta;
		for (int i = 0; i < this.pickupList.Count; i++)
		{
			if (!this.pickupList[i].IsPaused)
			{
				this.pickupList[i].intervalDistance += SingletonMonoBehaviour<MiderelController>.Instance.DrivingVelocityDelta;
			}
		}
	}

	private void AddPickupData(PlaceholderPickupMgr.PickupData pData)
	{
		// A pickup with a positive daily count but no curve is dropped, because EvaluateFrequency
		// would evaluate that curve.
		if (pData.intervalDailyPickupCount > 0 && pData.intervalCurve == null)
		{
			Debug.LogError(string.Format("Placeholder Pickup Mgr Skipping pickup {0} as it has no intervalCurve BUT it does have a Modelpath - is this a mistake?", pData.type));
			return;
		}
		PlaceholderPickupMgr.Pickup pickup = new PlaceholderPickupMgr.Pickup();
		pickup.SetData(pData);
		this.pickupList.Add(pickup);
		this.pickupModelDict.Add(pickup.data.modelPath, pickup);
		// Each enabled event from PickupManager counts as an activation for this specific pickup.
		SingletonMonoBehaviour<PickupManager>.Instance.AddPickupEventDelegate(pickup.data.type, delegate(ePickups pPickup, bool pEnabled)
		{
			pickup.OnStateChange(pEnabled);
		});
	}

	private void Save()
	{
		// Checks for a new day first so counts from an earlier day are zeroed before being
		// written.
		this.CheckForNewDay();
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("pickupDay", this.GetDayNow().ToString());
		SingletonMonoBehaviour<User>.Instance.SetSetting("PickupData", Json.Serialize(dictionary));
		for (int i = 0; i < this.pickupList.Count; i++)
		{
			this.pickupList[i].Save();
		}
	}

	private void Load()
	{
		string value;
		if (SingletonMonoBehaviour<User>.Instance.GetSetting("PickupData", out value))
		{
			Dictionary<string, object> dictionary = (Json.Deserialize(value) as Dictionary<string, object>);
			this.pickupDay = int.Parse(dictionary["pickupDay"].ToString());
		}
		else
		{
			// With no saved record, today counts as the stored day, so no reset happens.
			this.pickupDay = this.GetDayNow();
		}
		for (int i = 0; i < this.pickupList.Count; i++)
		{
			this.pickupList[i].Load();
		}
		// Clears counts loaded from an earlier day.
		this.CheckForNewDay();
	}

	private bool CheckForNewDay()
	{
		if (this.pickupDay != this.GetDayNow())
		{
			for (int i = 0; i < this.pickupList.Count; i++)
			{
				this.pickupList[i].pickupsToday = 0;
			}
			this.pickupDay = this.GetDayNow();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Changes only the first pickup of that type, in its shared data object; a value of 0 or less
	/// removes the per-run limit.
	/// </summary>
	public void OverrideMaxPickups(ePickups pType, int pNum)
	{
		for (int i = 0; i < this.pickupList.Count; i++)
		{
			if (this.pickupList[i].data.type == pType)
			{
				this.pickupList[i].data.maxPickupsPerRun = pNum;
				break;
			}
		}
	}

	/// <summary>
	/// Every pickup that passes all filters and is due gets weight 1, so eligible pickups are
	/// equally likely. Null or empty names are skipped; a name missing from pickupModelDict throws.
	/// </summary>
	private void SelectPickup(float currentDistance, List<string> validPickupModels, bool ignoreGlobalPickupInterval, out int chosenPickupIdx)
	{
		// How far ahead of the player the requested spot lies, added to intervals so they are
		// judged as they will be when the player arrives.
		float distanceAhead = currentDistance - SingletonMonoBehaviour<MiderelController>.Instance.Distance;
		StringBuilder stringBuilder = new StringBuilder();
		if (this.debug)
		{
			stringBuilder.AppendLine(string.Concat(new object[]
			{
				"[Pickups] Pickup requested at ",
				currentDistance,
				" ",
				distanceAhead,
				" ahead of miderel (Distance since last placeholder:",
				this.globalPickupInterval,
				"). Considered Pickups:"
			}));
		}
		float[] pickupWeights = new float[validPickupModels.Count];
		float weightSum = 0f;
		for (int i = 0; i < validPickupModels.Count; i++)
		{
			if (string.IsNullOrEmpty(validPickupModels[i]))
			{
				continue;
			}
			PlaceholderPickupMgr.Pickup pickup = this.pickupModelDict[validPickupModels[i]];
			if (pickup.IsPaused)
			{
				continue;
			}
			if (!pickup.hasAppearancesRemaining)
			{
				continue;
			}
			// The global minimum applies unless the pickup or the caller opts out.
			if (!pickup.data.unaffectedByGlobalInterval && !ignoreGlobalPickupInterval && this.globalPickupInterval < this.data.globalMinimumPickupInterval)
			{
				continue;
			}
			if (currentDistance < pickup.data.minDistance)
			{
				continue;
			}
			// Limits of 0 or less mean unlimited.
			if (pickup.data.maxPickupsPerRun > 0 && pickup.pickupsThisRun >= pickup.data.maxPickupsPerRun)
			{
				continue;
			}
			if (pickup.data.maxPickupsPerDay > 0 && pickup.pickupsToday >= pickup.data.maxPickupsPerDay)
			{
				continue;
			}
			// While a word is active and the purchase tutorial is complete, mystery boxes and gift
			// dice are excluded; otherwise letter pickups are.
			if (SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete())
			{
				if (pickup.data.type == ePickups.MysteryBox || pickup.data.type == ePickups.GiftDice)
				{
					continue;
				}
			}
			else if (pickup.data.type == ePickups.LetterPickup)
			{
				continue;
			}
			if (pickup.data.type == ePickups.Token && SingletonMonoBehaviour<WeeklyHuntManager>.Instance.IsComplete() && (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.AreAllWeeksDone() || SingletonMonoBehaviour<WeeklyHuntManager>.Instance.IsOverallComplete() || !SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CanUpsellReward()))
			{
				continue;
			}
			if (pickup.data.type == ePickups.GiftDice && (!FacebookLoginManager.Singleton.IsLoggedIn() || GiftBoxGive.FriendCount == 0))
			{
				continue;
			}
			// With maxInterval 1000, intervalDailyPickupCount 10 and 5 pickups today, the curve is
			// sampled at 0.5; the default flat curve returns 1, giving 1000.
			float targetFrequency = pickup.data.EvaluateFrequency(pickup.pickupsToday);
			// Due once the interval at arrival reaches the target: an interval of 900 with 150
			// ahead gives 1050, which is at least 1000.
			if (pickup.intervalDistance + distanceAhead >= targetFrequency)
			{
				pickupWeights[i] = 1f;
				weightSum += pickupWeights[i];
			}
			if (this.debug)
			{
				stringBuilder.AppendLine(string.Concat(new object[]
				{
					" Pickup: ",
					pickup.data.identifier,
					" Target Frequency: ",
					targetFrequency,
					"m Actual Frequency (if selected): ",
					pickup.intervalDistance + distanceAhead,
					"m  Pickups Today:",
					pickup.pickupsToday
				}));
			}
		}
		// Cumulative pick: with three eligible pickups and a roll of 1.3, the second is chosen,
		// since the running total reaches 2. With no eligible pickups the sum is 0, nothing
		// qualifies, and the sentinel remains.
		float chosenWeight = UnityEngine.Random.Range(0f, weightSum);
		weightSum = 0f;
		chosenPickupIdx = ((!SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive) ? -1 : -2);
		for (int j = 0; j < validPickupModels.Count; j++)
		{
			if (pickupWeights[j] > 0f)
			{
				weightSum += pickupWeights[j];
				if (weightSum >= chosenWeight)
				{
					chosenPickupIdx = j;
					break;
				}
			}
		}
		if (this.debug)
		{
			if (chosenPickupIdx >= 0)
			{
				stringBuilder.AppendLine("Selected:" + validPickupModels[chosenPickupIdx]);
			}
			else
			{
				stringBuilder.AppendLine("None Valid");
			}
			Debug.Log(stringBuilder.ToString());
			Debug.Break();
		}
	}

	/// <summary>
	/// Returns an index into validPickupModels, or -1 or -2 when none is placed. Ignoring the
	/// global interval also leaves it unreset.
	/// </summary>
	public int SelectAndPlaceInTrack(float pickupDistanceInTrack, List<string> validPickupModels, bool ignoreGlobalPickupInterval = false)
	{
		int chosenPickupIdx;
		this.SelectPickup(pickupDistanceInTrack, validPickupModels, ignoreGlobalPickupInterval, out chosenPickupIdx);
		if (chosenPickupIdx >= 0)
		{
			PlaceholderPickupMgr.Pickup pickup = this.pickupModelDict[validPickupModels[chosenPickupIdx]];
			pickup.OnPlace(pickupDistanceInTrack);
			if (!pickup.data.unaffectedByGlobalInterval && !ignoreGlobalPickupInterval)
			{
				this.globalPickupInterval = -(pickupDistanceInTrack - SingletonMonoBehaviour<MiderelController>.Instance.Distance);
			}
		}
		return chosenPickupIdx;
	}

	[Serializable]
	public class Data
	{
		public float globalMinimumPickupInterval;
	}

	[Serializable]
	private class Pickup
	{
		[SerializeField]
		private string editorName;

		public PlaceholderPickupMgr.PickupData data;

		public float intervalDistance;

		public int pickupsThisRun;

		public int pickupsToday;

		public float pausedDistance;

		public int appearancesRemaining;

		public bool hasAppearancesRemaining
		{
			get
			{
				// -1 means unlimited appearances.
				return this.appearancesRemaining == -1 || this.appearancesRemaining > 0;
			}
		}

		public bool IsPaused
		{
			get
			{
				return this.pausedDistance > 0f;
			}
		}

		private string prefKey
		{
			get
			{
				return "PickupData:" + this.data.identifier;
			}
		}

		public void SetData(PlaceholderPickupMgr.PickupData pData)
		{
			this.data = pData;
			this.editorName = this.data.identifier;
		}

		public void ResetRun()
		{
			if (this.data.appearancesPerRunMin != -1)
			{
				// The integer Random.Range excludes its max, so a min of 2 and a max of 5 yields 2
				// to 4.
				this.appearancesRemaining = UnityEngine.Random.Range(this.data.appearancesPerRunMin, this.data.appearancesPerRunMax);
			}
			else
			{
				this.appearancesRemaining = -1;
			}
			this.pickupsThisRun = 0;
		}

		public void OnPlace(float pPlacedDistance)
		{
			// Uses the same negative offset as the global interval, so counting effectively starts
			// once the player passes this pickup.
			this.intervalDistance = -(pPlacedDistance - SingletonMonoBehaviour<MiderelController>.Instance.Distance);
			// An unlimited count of -1 is left unchanged.
			if (this.appearancesRemaining > 0)
			{
				this.appearancesRemaining--;
			}
		}

		public void OnStateChange(bool pEnabled)
		{
			if (pEnabled)
			{
				this.pickupsToday++;
				this.pickupsThisRun++;
			}
			// When configured, an active pickup freezes its interval and an inactive one resumes
			// it.
			if (this.data.isIntervalPausedWhenPickupActive)
			{
				this.SetPaused(pEnabled);
			}
		}

		public void SetPaused(bool pPause)
		{
			if (this.IsPaused != pPause)
			{
				if (pPause)
				{
					this.pausedDistance = SingletonMonoBehaviour<MiderelController>.Instance.Distance;
				}
				else
				{
					this.pausedDistance = 0f;
				}
			}
		}

		public void Save()
		{
			Dictionary<string, int> dictionary = new Dictionary<string, int>(8);
			// Truncated to whole units when saved.
			dictionary.Add("interval", (int)this.intervalDistance);
			dictionary.Add("pickupsToday", this.pickupsToday);
			SingletonMonoBehaviour<User>.Instance.SetSetting(this.prefKey, Json.Serialize(dictionary));
		}

		public void Load()
		{
			string value;
			if (SingletonMonoBehaviour<User>.Instance.GetSetting(this.prefKey, out value))
			{
				Dictionary<string, object> dictionary = (Json.Deserialize(value) as Dictionary<string, object>);
				this.intervalDistance = (float)int.Parse(dictionary["interval"].ToString());
				if (dictionary.ContainsKey("pickupsToday"))
				{
					this.pickupsToday = int.Parse(dictionary["pickupsToday"].ToString());
				}
				else
				{
					this.pickupsToday = 0;
				}
			}
			else
			{
				// Without a saved record, a pickup starts halfway to its maximum using integer
				// division, so 1001 gives 500.
				this.intervalDistance = (float)(this.data.maxInterval / 2);
			}
		}
	}

	[Serializable]
	public class PickupData
	{
		public string identifier;

		public ePickups type;

		[ResourceMan.ResManAsset("Prefabs/Pickups/", ".prefab", null, null)]
		public string modelPath;

		[Tooltip("Minimum distance from the start")]
		public int minDistance;

		[Header("Interval based on daily pickup count")]
		public bool isIntervalPausedWhenPickupActive;

		public bool unaffectedByGlobalInterval;

		public int maxInterval;

		public int intervalDailyPickupCount;

		public int appearancesPerRunMin = -1;

		public int appearancesPerRunMax = -1;

		public int maxPickupsPerRun = -1;

		public int maxPickupsPerDay = -1;

		/// <summary>
		/// Default curve is flat at 1, so the interval stays maxInterval however many pickups occur
		/// today.
		/// </summary>
		[Tooltip("X axis = normalised intervalDailyPickupCount \nY axis = normalised maxInterval")]
		public AnimationCurve intervalCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 1f),
			new Keyframe(1f, 1f)
		});

		public float EvaluateFrequency(int pPickupsToday)
		{
			// Without a positive daily count, the interval is simply maxInterval and the curve is
			// not used.
			if (this.intervalDailyPickupCount <= 0)
			{
				return (float)this.maxInterval;
			}
			return (float)this.maxInterval * this.intervalCurve.Evaluate(((float)pPickupsToday / (float)this.intervalDailyPickupCount));
		}
	}
}
