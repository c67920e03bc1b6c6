/*
 * Drives the mission system: three MissionGroup queues, whose top missions receive gameplay
 * events, plus one separate mission tied to the in-app pack the shop currently offers.
 * LoadActiveMissionGroups fills the pool from the difficulty lists the level unlocks, restores or
 * generates the groups from user settings, and scores completions that were saved but never
 * processed. The gameplay methods forward each event to every top mission with a matching
 * objective and then call CheckForComplete. CheckForComplete replaces finished missions with
 * random pool missions, records clones of them, saves and returns the old missions to the pool.
 * Those completions later award points and bonuses, which raise the level and add harder lists to
 * the pool.
 */
using PowerUps;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EvneDor.MiderelTrollRace2.StoreItems;
using MiniJSON;
using EvneDor.Store.Core;

public class MissionManager : SingletonMonoBehaviour<MissionManager>
{
    #region Mission Generation
    /// <summary>
    /// Points needed to level up, indexed by the level divided by five; see PointsForCurrentLevel.
    /// </summary>
    [SerializeField]
    private int[] m_ScoreThresholds;
                    
    const int MISSION_GROUP_COUNT = 3;

    /// <summary>
    /// Missions that can be handed out. PopRandomPooledMission and GetMissionFromPool remove what
    /// they return, and RepoolMission puts it back.
    /// </summary>
    private List<Mission> m_MissionPool = new List<Mission>();

    [SerializeField]
    private List<Mission> m_EasyPool = new List<Mission>();
    [SerializeField]
    private List<Mission> m_MediumPool = new List<Mission>();
    [SerializeField]
    private List<Mission> m_HardPool = new List<Mission>();
    [SerializeField]
    private List<Mission> m_IAPPackPool = new List<Mission>();

    /// <summary>
    /// Levels at which IncreaseMissionScore adds the medium and hard lists to the pool.
    /// LoadActiveMissionGroups checks the levels 15 and 30 directly, so changing these values in
    /// the inspector affects only the level-up path.
    /// </summary>
    [SerializeField]
    private int[] DifficultyThresholds = { 15, 30 };

    [SerializeField]
    private int m_MissionBaseSkipCost = 1600;
    [SerializeField]
    private int m_MissionCostIncrement = 200;
    #endregion

	/// <summary>
	/// Group i is stored under this prefix followed by its index, from MissionGroup_0 to
	/// MissionGroup_2.
	/// </summary>
	const string MISSION_GROUP_KEY = "MissionGroup_";
    const string LEVEL_KEY = "MissionLevel";
    const string SCORE_KEY = "MissionManager_CurrentScore";
    const string COMPLETE_COUNT_KEY = "MissionManager_CompleteCount";
    /// <summary>
    /// Holds completed missions that have not yet been scored, so a run's completions survive until
    /// QuietlyProcessCompletedMissions and ClearSessionList handle them.
    /// </summary>
    const string COMPLETE_LIST_KEY = "MissionManager_Outstanding";

	MissionGroup[] m_MissionGroups;

    [SerializeField]
    [Multiline]
    private string m_SavedJson;
    /// <summary>
    /// Setting this in the inspector makes the next Update clear it and force a save of the groups.
    /// </summary>
    [SerializeField]
    private bool m_TriggerSave;

    /// <summary>
    /// One builder is shared by every save method; each use clears it first, so two saves must not
    /// fill it at the same time.
    /// </summary>
    private JSONBuilder m_JsonBuilder = new JSONBuilder(8192);

    /// <summary>
    /// The value -1 means not yet read; the properties below load these fields lazily from user
    /// settings.
    /// </summary>
    int m_CurrentScore = -1;
    int m_CurrentLevel = -1;

    /// <summary>
    /// The skip price grows linearly with level: with the default values, level 1 costs 1600 and
    /// level 4 costs 1600 + 200 × 3 = 2200. It reads the field rather than CurrentLevel, so the
    /// level must already have been loaded.
    /// </summary>
    public int CurrentCost { get { return m_MissionBaseSkipCost + m_MissionCostIncrement * (m_CurrentLevel - 1); } }

    public int CurrentScore
    {
        get
        {
            // Reads the stored score only the first time; if no score is stored, it starts at 0.
            if(m_CurrentScore == -1 && !User.Instance.GetSetting(SCORE_KEY, out m_CurrentScore))
            {
                m_CurrentScore = 0;
            }
            return m_CurrentScore;
        }
    }
    public int CurrentLevel
    { 
        get
        {
            // Reads the stored level only the first time; if no level is stored, it starts at 1.
            if(m_CurrentLevel == -1 && !User.Instance.GetSetting(LEVEL_KEY, out m_CurrentLevel))
            {
                m_CurrentLevel = 1;
            }
            return m_CurrentLevel;
        }
    }

    public int PointsForCurrentLevel
    {
        get
        {
            // The index is the level divided by 5, floored and clamped to the array: level 7 uses
            // index 1, and every level past the last band uses the last entry. A level of -1
            // floors to -1 and clamps to index 0.
            return m_ScoreThresholds[Mathf.Clamp(Mathf.FloorToInt(m_CurrentLevel / 5f), 0, m_ScoreThresholds.Length - 1)];
        }
    }

    public void Start()
    {
        // Passes true so the Endless check in SaveActiveMissionGroups cannot skip this save, and
        // progress made during the run is written once the run state is left.
        GameController.Instance.OnDidExitState +=
            (pOldState, pNewState) =>
            {
                if(pOldState == GameController.State.Endless)
                {
                    SaveActiveMissionGroups (true);
                }
            };
    }

    public void GetFromServer()
    {
        LoadActiveMissionGroups();
    }

    /// <summary>
    /// Removes and returns the first pooled mission with this name. A match whose m_ChinaSafe flag
    /// is false is still removed but not returned, and the search goes on; null is returned when
    /// nothing qualifies.
    /// </summary>
    internal Mission GetMissionFromPool(string lMissionName)
    {
        for (int i = 0; i < m_MissionPool.Count; ++i)
        {
            if (m_MissionPool[i].m_Name.Equals(lMissionName))
            {
                Mission pooledMission = m_MissionPool[i];
                m_MissionPool.RemoveAt(i);
                Debug.Log("Popped mission from pool: " + pooledMission.m_Name);

                if (!pooledMission.m_ChinaSafe)
                {
                    continue;
                }

                return pooledMission;
            }
        }

        return null;
    }

    /// <summary>
    /// Draws random pool indices until one holds a mission with m_ChinaSafe set, so the pool must
    /// contain such a mission for the loop to end. For group 0 it keeps drawing until that mission
    /// is also Easy or Medium, which needs at least one mission matching both conditions. The
    /// chosen mission is removed from the pool and may be turned Rare.
    /// </summary>
    internal Mission PopRandomPooledMission(int lGroupIndex)
    {
        Mission pooledMission = null;
        int chosenIndex = 0;

        while(pooledMission == null)
        {
            chosenIndex = Random.Range(0, m_MissionPool.Count);
            pooledMission = m_MissionPool[chosenIndex];
            if(!pooledMission.m_ChinaSafe)
            {
                pooledMission = null;
            }
        }

        if(lGroupIndex == 0)
        {
            while (pooledMission == null || (pooledMission.m_MissionType != Mission.EMissionType.Easy && pooledMission.m_MissionType != Mission.EMissionType.Medium))
            {
                chosenIndex = Random.Range(0, m_MissionPool.Count);
                pooledMission = m_MissionPool[chosenIndex];
                if (!pooledMission.m_ChinaSafe)
                {
                    pooledMission = null;
                }
            }
        }

        // chosenIndex still holds the index of the last draw, which is the mission being returned.
        m_MissionPool.RemoveAt(chosenIndex);

        // Counts Rare missions across every slot of every loaded group, skipping null groups and
        // null slots, since this runs while groups are still being built.
        int currentRareCount = 0;
        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if(m_MissionGroups[i] != null && m_MissionGroups[i].Missions != null)
            {                
                for (int j = 0; j < m_MissionGroups[i].Missions.Length; ++j)
                {
                    if(m_MissionGroups[i].Missions[j] != null && m_MissionGroups[i].Missions[j].m_MissionType == Mission.EMissionType.Rare)
                    {
                        currentRareCount++;
                    }
                }
            }            
        }

        // A float below 1 out of 0..10 gives about a one-in-ten chance. Because the check is <=, a
        // mission can still turn Rare when the count already equals m_MaxConcurrentRares; with a
        // cap of 1 and one active rare, a second one can appear.
        if(currentRareCount <= m_MaxConcurrentRares && Random.Range(0f, 10f) < 1f)
        {
            pooledMission.m_MissionType = Mission.EMissionType.Rare;
        }

        return pooledMission;
    }    
    
    /// <summary>
    /// Resets the mission before it goes back, so the next group that takes it starts from zero.
    /// </summary>
    internal void RepoolMission(Mission lMission)
    {
        lMission.ResetMission();
        m_MissionPool.Add(lMission);
    }

    /// <summary>
    /// Each frame, this advances the pack mission's timer. Once that mission completes, it
    /// announces and logs the pack, then saves before clearing the field. The stored
    /// ActiveIAPMission therefore holds the completed state, and FindActiveMissionForIAPPack drops
    /// it on the next load.
    /// </summary>
    public void Update()
    {
        if(m_ActiveIAPPackMission != null)
        {
            m_ActiveIAPPackMission.UpdateTimedMission();
            if (m_ActiveIAPPackMission.IsComplete())
            {
                var completedPack = ShopBaseSingleton<ShopPage>.Instance.GetActiveIAPPack();
                PushIAPPackToast(completedPack);

                Dictionary<string, string> eventParams = new Dictionary<string, string>();
                eventParams.Add("Product", completedPack.Name);
                eventParams.Add("ProductID", completedPack.ItemId.ToString());
                MetricsManager.LogEventWithParameters("IAP_Pack_Unlocked", eventParams, false);

                SaveActiveMissionGroups(true);
                m_ActiveIAPPackMission = null;
            }
        }

        // The groups exist only after LoadActiveMissionGroups has run.
        if(m_MissionGroups == null)
        {
            return;
        }

        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            // Timed missions advance here, and any top mission that finishes is replaced through
            // CheckForComplete.
            m_MissionGroups[i].TopMission.UpdateTimedMission();
            if (m_MissionGroups[i].TopMission.IsComplete())
            {
                CheckForComplete();
            }
        }
        if (m_TriggerSave)
        {
            m_TriggerSave = false;
            SaveActiveMissionGroups(true);
        }
    }

	/// <summary>
	/// Must run before the gameplay methods, which do nothing while m_MissionGroups is null. Each
	/// call appends the difficulty lists to the pool again.
	/// </summary>
	public void LoadActiveMissionGroups()
    {
		m_MissionPool.AddRange(m_EasyPool);
        // The pool holds the easy list always, the medium list from level 15 and the hard list
        // from level 30.
        if(CurrentLevel >= 15)
        {
            m_MissionPool.AddRange(m_MediumPool);
        }
        if (CurrentLevel >= 30)
        {
            m_MissionPool.AddRange(m_HardPool);
        }

        m_MissionGroups = new MissionGroup[MISSION_GROUP_COUNT];

		string groupString;		
		// A missing setting, or a stored string that is empty, leaves the group null for the
		// generation loop below.
		for(int i = 0; i < MISSION_GROUP_COUNT; ++i)
        {
			if(User.Instance.GetSetting(MISSION_GROUP_KEY + i.ToString(), out groupString))
            {
				m_MissionGroups[i] = new MissionGroup();
				if(m_MissionGroups[i].FromJSON(groupString) == false)
                {
					m_MissionGroups[i] = null;
				}
			}
            else
            {
				m_MissionGroups[i] = null;
			}
		}

		bool needsSaving = false;
        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
			if(m_MissionGroups[i] == null)
            {
				Debug.LogWarning("Failed to load existing data for mission group " + i + " Generating new mission group");
				m_MissionGroups[i] = new MissionGroup();
				
                for(int j = 0; j < MissionGroup.MISSIONS_PER_GROUP; ++j)
                {
					// Three pushes fill every slot; group index 0 receives only Easy or Medium
					// missions.
					m_MissionGroups[i].PushMission( PopRandomPooledMission(i) );
				}
                needsSaving = true;
            }

            // Also runs for loaded groups, filling the slots whose saved mission was not found in
            // the pool.
            m_MissionGroups[i].PopulateNulls();
        }

        if (needsSaving)
        {
            // The save is not forced, so freshly generated groups are not written while the game
            // is in Endless.
            SaveActiveMissionGroups(false);
        }

        // Completions stored during an earlier session are scored now, and the stored list is then
        // removed.
        m_CompletedThisRun = LoadOutstandingCompletedMissions();
        if(m_CompletedThisRun != null && m_CompletedThisRun.Count > 0)
        {
            QuietlyProcessCompletedMissions();
            ClearSessionList();
        }

        FindActiveMissionForIAPPack();
    }

    //! The mission of the pack the shop offers next, with its saved progress; none once it is complete (its pack waits
    //! to be bought)
    public void FindActiveMissionForIAPPack()
    {
        StoreItem pack = ShopBaseSingleton<ShopPage>.Instance.GetActiveIAPPack();
        // The pack's rewards must include an ObjectTagRewardPackage whose tag names a mission in
        // m_IAPPackPool.
        m_ActiveIAPPackMission = pack == null ? null : GetMissionFromStoreItem(pack);
        string json;
        if (m_ActiveIAPPackMission != null && User.Instance.GetSetting("ActiveIAPMission", out json))
        {
            // Reapplies the progress saved by SaveActiveMissionGroups onto the pool entry.
            m_ActiveIAPPackMission.RestoreFromJSON(Json.Deserialize(json) as Dictionary<string, object>);
        }
        if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.IsComplete())
        {
            m_ActiveIAPPackMission = null;
        }
    }


	/// <summary>
	/// Writes each group under its own key and the pack mission under ActiveIAPMission. It does
	/// nothing before loading, and nothing during Endless unless forced.
	/// </summary>
	public void SaveActiveMissionGroups(bool pForceInEndless = false)
	{
		if(m_MissionGroups == null)
        {
			return;
		}

        if(!pForceInEndless && GameController.Instance.state == GameController.State.Endless)
        {
            return;
        }

		m_JsonBuilder.Clear();
		for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
			// Cleared for each group, so every setting holds only that group's JSON.
			m_JsonBuilder.Clear();
			m_MissionGroups[i].ToJSON(m_JsonBuilder);

            User.Instance.SetSetting(MISSION_GROUP_KEY + i.ToString(), m_JsonBuilder.ToString());
        }


        if (m_ActiveIAPPackMission != null)
        {
            m_JsonBuilder.Clear();
            m_ActiveIAPPackMission.ParametersToJSON(m_JsonBuilder);
            User.Instance.SetSetting("ActiveIAPMission", m_JsonBuilder.ToString());
        }
    }

    /// <summary>
    /// Stores each completed mission as its own JSON string inside a JSON list, so the value is
    /// JSON holding strings of JSON; LoadOutstandingCompletedMissions decodes both levels. Skipped
    /// during Endless unless forced.
    /// </summary>
    private void SaveOutstandingCompletedList(bool pForceInEndless = false)
    {
        if (!pForceInEndless && GameController.Instance.state == GameController.State.Endless)
        {
            return;
        }

        m_JsonBuilder.Clear();

        List<string> jsonList = new List<string>();
        for (int i = 0; i < m_CompletedThisRun.Count; ++i)
        {
            m_JsonBuilder.Clear();
            m_CompletedThisRun[i].ParametersToJSON(m_JsonBuilder);
            jsonList.Add(m_JsonBuilder.ToString());
        }

        User.Instance.SetSetting(COMPLETE_LIST_KEY, Json.Serialize(jsonList));
    }

    /// <summary>
    /// Returns an empty list when nothing is stored. Entries become new Mission objects, not pool
    /// entries, so they exist only to be scored.
    /// </summary>
    public List<Mission> LoadOutstandingCompletedMissions()
    {
        List<Mission> completeList = new List<Mission>();

        string jsonString = null;
        if (User.Instance.GetSetting(COMPLETE_LIST_KEY, out jsonString))
        {
            var list = Json.Deserialize(jsonString) as List<object>;
            for (int i = 0; i < list.Count; ++i)
            {
                Mission m = new Mission();
                m.RestoreFromJSON(Json.Deserialize(list[i] as string) as Dictionary<string, object>);
                completeList.Add(m);
            }
        }

        return completeList;
    }

	/// <summary>
	/// Adds to every top mission with this objective and to the pack mission. Completion is checked
	/// only when a group mission matched, so a pack mission that finishes is noticed by Update
	/// instead. Returns true when some group mission completed, and false before the tutorial is
	/// complete.
	/// </summary>
	public bool IncrementMissionScore( Mission.EObjectiveType type, int inc)
    {
		if(m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
        {
			return false;
		}

		bool foundMatch = false;
        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if(m_MissionGroups[i].TopMission.m_ObjectiveType == type)
            {
				m_MissionGroups[i].TopMission.IncrementMissionScore(inc);
				foundMatch = true;
			}
		}

        if(m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == type)
        {
            m_ActiveIAPPackMission.IncrementMissionScore(inc);
        }

		return foundMatch ? CheckForComplete() : false;
    }

    /// <summary>
    /// Follows the same pattern as IncrementMissionScore, but for collect-specific-pickup missions,
    /// passing the pickup type on.
    /// </summary>
    public bool UsedPickup(ePickups pickupType, int inc)
    {
        if (m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
        {
            return false;
        }

        bool foundMatch = false;
        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == Mission.EObjectiveType.k_collectSpeficicPickup)
            {
                m_MissionGroups[i].TopMission.UsedPickup(pickupType, inc);
                foundMatch = true;
            }
        }

        if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == Mission.EObjectiveType.k_collectSpeficicPickup)
        {
            m_ActiveIAPPackMission.UsedPickup(pickupType, inc);
        }

        return foundMatch ? CheckForComplete() : false;
    }

    /// <summary>
    /// Follows the same pattern for skateboard-no-crash missions.
    /// </summary>
    public bool StartSkateboard()
    {
        if (m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
        {
            return false;
        }

        bool foundMatch = false;
        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == Mission.EObjectiveType.k_skateboardNoCrash)
            {
                m_MissionGroups[i].TopMission.StartSkateboard();
                foundMatch = true;
            }
        }

        if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == Mission.EObjectiveType.k_skateboardNoCrash)
        {
            m_ActiveIAPPackMission.StartSkateboard();
        }

        return foundMatch ? CheckForComplete() : false;
    }

	/// <summary>
	/// Follows the same pattern as StartSkateboard, cancelling instead of starting.
	/// </summary>
	public bool CancelSkateboard()
	{
		if (m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
		{
			return false;
		}

		bool foundMatch = false;
		for (int i = 0; i < m_MissionGroups.Length; ++i)
		{
			if (m_MissionGroups[i].TopMission.m_ObjectiveType == Mission.EObjectiveType.k_skateboardNoCrash)
			{
				m_MissionGroups[i].TopMission.CancelSkateboard();
				foundMatch = true;
			}
		}

		if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == Mission.EObjectiveType.k_skateboardNoCrash)
		{
			m_ActiveIAPPackMission.CancelSkateboard();
		}

        return foundMatch ? CheckForComplete() : false;
	}

    /// <summary>
    /// Resets the progress of no-coins-distance missions. It returns false because a reset cannot
    /// complete anything.
    /// </summary>
    public bool FailNoGoldRun()
    {
        if (m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
        {
            return false;
        }

        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == Mission.EObjectiveType.k_noCoinsDistance)
            {
                m_MissionGroups[i].TopMission.ResetProgress();
            }
        }

        if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == Mission.EObjectiveType.k_noCoinsDistance)
        {
            m_ActiveIAPPackMission.ResetProgress();
        }

        return false;
    }

    /// <summary>
    /// Follows the same pattern as IncrementMissionScore for grind-combo missions, handing the
    /// combo to SetGrindComboMax.
    /// </summary>
    internal bool SetGrindCombo(int pGrindRailCombo)
    {
        if (m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
        {
            return false;
        }

        bool foundMatch = false;
        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == Mission.EObjectiveType.k_grindCombo)
            {
                m_MissionGroups[i].TopMission.SetGrindComboMax(pGrindRailCombo);
                foundMatch = true;
            }
        }

        if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == Mission.EObjectiveType.k_grindCombo)
        {
            m_ActiveIAPPackMission.SetGrindComboMax(pGrindRailCombo);
        }

        return foundMatch ? CheckForComplete() : false;
    }

    /// <summary>
    /// The timed-mission controls do not check for completion; the per-frame loop in Update does
    /// that.
    /// </summary>
    internal void StartTimedMission(Mission.EObjectiveType type)
    {
        if (m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
        {
            return;
        }

        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == type)
            {
                m_MissionGroups[i].TopMission.StartTimedMission();
            }
        }

        if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == type)
        {
            m_ActiveIAPPackMission.StartTimedMission();
        }
    }

    internal void StopTimedMission(Mission.EObjectiveType type)
    {
        if (m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
        {
            return;
        }

        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == type)
            {
                m_MissionGroups[i].TopMission.StopTimedMission();
            }
        }

        if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == type)
        {
            m_ActiveIAPPackMission.StopTimedMission();
        }
    }

    internal void ResetTimedMission(Mission.EObjectiveType type)
    {
        if (m_MissionGroups == null || GameController.Instance.tutorialComplete == false)
        {
            return;
        }

        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == type)
            {
                m_MissionGroups[i].TopMission.ResetTimedMission();
            }
        }

        if (m_ActiveIAPPackMission != null && m_ActiveIAPPackMission.m_ObjectiveType == type)
        {
            m_ActiveIAPPackMission.ResetTimedMission();
        }
    }

    #region Actions
    /// <summary>
    /// Raised with the finished mission and its replacement, after the replacement is already in
    /// the group.
    /// </summary>
    public event System.Action<Mission, Mission> OnMissionComplete;
    #endregion

    public void ToastCurrentProgress()
    {
        if(m_MissionGroups != null)
        {
            for (int i = 0; i < m_MissionGroups.Length; ++i)
            {
                m_MissionGroups[i].TopMission.PushToast();
            }
        }
    }

	/// <summary>
	/// For each group whose top mission is complete, this force-completes it, pushes a random
	/// replacement, raises OnMissionComplete and stores a clone for scoring. It then saves and
	/// returns the finished mission to the pool. Returns true if any group completed.
	/// </summary>
	private bool CheckForComplete()
    {
		bool isComplete = false;

        if(m_MissionGroups != null)
        {
            for (int i = 0; i < m_MissionGroups.Length; ++i)
            {
                if (m_MissionGroups[i].TopMission.IsComplete())
                {
                    isComplete = true;

                    Mission prevMission = m_MissionGroups[i].TopMission;
                    prevMission.ForceComplete();

                    Mission lTopMission = PopRandomPooledMission(i);
                    m_MissionGroups[i].PushMission(lTopMission);

                    if (OnMissionComplete != null)
                    {
                        OnMissionComplete(prevMission, lTopMission);
                    }

                    if(m_CompletedThisRun == null)
                    {
                        m_CompletedThisRun = new List<Mission>();
                    }

                    // A clone is stored because the original is reset by RepoolMission a few steps
                    // later.
                    m_CompletedThisRun.Add(prevMission.Clone());

                    m_MissionGroups[i].TopMission.PushToast();
                    // Neither save is forced, so both are skipped during Endless.
                    SaveOutstandingCompletedList();
                    SaveActiveMissionGroups();

                    // Repooled only after the clone and the saves, so neither sees the reset
                    // state.
                    RepoolMission(prevMission);

                    // While running, same-lane missions among the new top missions start timing at
                    // once instead of waiting for the next run.
                    if (MiderelController.Instance.MiderelState == MiderelController.eState.Running)
                    {
                        MissionManager.Instance.StartTimedMission(Mission.EObjectiveType.k_runInSameLane);
                    }

                    User.Instance.IncrementSetting(COMPLETE_COUNT_KEY, 1);

                    Dictionary<string, string> eventParams = new Dictionary<string, string>();
                    eventParams.Add("MissionType", prevMission.m_MissionType.ToString());
                    // The field is logged as it is, so it reads -1 if the level has not been
                    // loaded yet.
                    eventParams.Add("UserLevel", m_CurrentLevel.ToString());
                    MetricsManager.LogEventWithParameters("Mission_Complete", eventParams, false);
                    MetricsManager.LogGoogleEvent("NewMissionComplete", "MissionID", prevMission.m_Name, 1L);
                }
            }
        }

		return isComplete;
	}

    public void ResetSessionProgress()
    {
        if (m_MissionGroups != null)
        {
            for (int i = 0; i < m_MissionGroups.Length; ++i)
            {
                m_MissionGroups[i].ResetSessionProgress();
            }
        }
    }

    /// <summary>
    /// Scores one completed mission by adding its points and paying any rare bonus.
    /// </summary>
    public void PostGameComplete(Mission lMission)
    {
        IncreaseMissionScore(lMission.GetPoints());
        AwardBonus(lMission);
    }

    public void AwardBonus(Mission lMission)
    {
        // Only Rare missions pay a bonus, in coins or in gems depending on m_Bonus; other bonus
        // kinds pay nothing.
        if (lMission.m_MissionType == Mission.EMissionType.Rare)
        {
            switch (lMission.m_Bonus)
            {
                case Mission.EMissionBonus.Coins:
                    User.Instance.IncrementSetting("Currency_Coins", lMission.m_BonusCount);
                    break;
                case Mission.EMissionBonus.Gems:
                    User.Instance.IncrementSetting("Currency_Gems", lMission.m_BonusCount);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Adds points and levels up at most once per call. With 80 points stored, a threshold of 100
    /// and 50 added, the score becomes 130, the level rises by one and 30 carries over, even if
    /// that is more than the next threshold. The level is capped at the controller's
    /// m_maxScoreMultiplier, and the score multiplier rises only while below that cap.
    /// </summary>
    public void IncreaseMissionScore(int lValue)
    {
        m_CurrentScore = CurrentScore + lValue;
        User.Instance.SetSetting(SCORE_KEY, m_CurrentScore);

        int levelUpThreshold = PointsForCurrentLevel;
        if (m_CurrentScore >= levelUpThreshold)
        {
            Debug.Log("Level up triggered!");
            if (m_CurrentLevel < MiderelController.Instance.m_maxScoreMultiplier)
            {
                MiderelController.Instance.CurrentScoreMultiplierRaw++;
            }
            m_CurrentLevel = Mathf.Min(m_CurrentLevel + 1, MiderelController.Instance.m_maxScoreMultiplier);
            m_CurrentScore -= levelUpThreshold;
            User.Instance.SetSetting(SCORE_KEY, m_CurrentScore);
            User.Instance.SetSetting(LEVEL_KEY, m_CurrentLevel);

            // Requires that the previous level was below the threshold, so a list is added only on
            // the level-up that reaches it; going from 14 to 15 with the defaults adds the medium
            // list.
            if(CurrentLevel >= DifficultyThresholds[0] && ((CurrentLevel - 1) < DifficultyThresholds[0]))
            {
                m_MissionPool.AddRange(m_MediumPool);
            }
            else if (CurrentLevel >= DifficultyThresholds[1] && ((CurrentLevel - 1) < DifficultyThresholds[1]))
            {
                m_MissionPool.AddRange(m_HardPool);
            }
        }
    }

    /// <summary>
    /// Scores every stored completion, then empties only the list in memory; ClearSessionList
    /// removes the stored copy.
    /// </summary>
    public void QuietlyProcessCompletedMissions()
    {
        if(m_CompletedThisRun != null)
        {
            for (int i = 0; i < m_CompletedThisRun.Count; ++i )
            {
                PostGameComplete(m_CompletedThisRun[i]);
            }

            m_CompletedThisRun.Clear();
        }
    }

    /// <summary>
    /// When no list exists yet, this creates one and leaves the stored setting untouched.
    /// </summary>
    public void ClearSessionList()
    {
        if (m_CompletedThisRun != null)
        {
            m_CompletedThisRun.Clear();
            User.Instance.ClearSetting(COMPLETE_LIST_KEY);
        }
        else
        {
            m_CompletedThisRun = new List<Mission>();
        }
    }

    public List<Mission> GetCompletedLastRun()
    {
        return m_CompletedThisRun ?? new List<Mission>();
    }

	internal MissionGroup[] GetActiveMissions()
    {
		return m_MissionGroups;
	}

    /// <summary>
    /// Finds the first group holding a mission with the same name. If coins cover CurrentCost, it
    /// counts the spend toward spend-coins missions, deducts the coins, pushes a replacement,
    /// repools the skipped mission and saves. Otherwise it opens the coin popup with the retry
    /// callback and returns null.
    /// </summary>
    public Mission SkipMission(Mission lMission, System.Action pRetryCallback)
    {
        if(lMission == null)
        {
            return null;
        }

        for (int i = 0; i < m_MissionGroups.Length; ++i)
        {
            if(m_MissionGroups[i].GetMission(lMission.m_Name) != null)
            {
                int currency = 0;
                User.Instance.GetSetting("Currency_Coins", out currency);

                if(currency >= CurrentCost)
                {
                    if(lMission.m_ObjectiveType != Mission.EObjectiveType.k_spendCoins)
                    {
                        // The spend is counted before the coins are deducted. CurrentCost cannot
                        // change in between, because completion checks do not change the level.
                        IncrementMissionScore(Mission.EObjectiveType.k_spendCoins, CurrentCost);
                    }                    

                    currency -= CurrentCost;
                    User.Instance.SetSetting("Currency_Coins", currency);

                    Mission newMission = PopRandomPooledMission(i);
                    m_MissionGroups[i].PushMission(newMission);

                    RepoolMission(lMission);

                    SaveActiveMissionGroups();

                    UI.Instance.RefreshCurrency("Shop", "Sprite ShopBG");

                    MetricsManager.LogGoogleEvent("Purchase", "MissionSkip", lMission.GetMissionText(), 0);

                    return newMission;
                }
                else
                {
                    NeedMorePopup.Instance.DisplayPanel(NeedMorePopup.ECurrencyType.Coins, CurrentCost, pRetryCallback);
                    return null;
                }
            }
        }

        Debug.LogError("Something went very wrong, you're attempting to skip a mission that cannot be found in the active mission groups.");
        return null;
    }

    public int GetTotalCompleteMissions()
    {
        int complete = 0;
        User.Instance.GetSetting(COMPLETE_COUNT_KEY, out complete);
        return complete;
    }

    #region IAP Packs
    [SerializeField]
    private int m_MaxConcurrentRares;
    /// <summary>
    /// Clones of missions completed since the last scoring; it stays null until first created.
    /// </summary>
    private List<Mission> m_CompletedThisRun;

    private void _ForceCompleteActiveMissions()
    {
    }

    /// <summary>
    /// Kept separate from the groups and not taken from the pool. It is null when no pack is
    /// offered or when the pack's mission is done.
    /// </summary>
    private Mission m_ActiveIAPPackMission;

    /// <summary>
    /// Queues an unlock toast with the localised pack name, then marks the path to the pack in the
    /// shop with a badge.
    /// </summary>
    public void PushIAPPackToast(StoreItem pack)
    {
        string text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Generic_Unlock), LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}", pack.Name)));

        ToastManager.Instance.QueueToast(ToastMessageData.CreateMessage(text, pack.GetSpriteName()));

        CreateIAPPackBadgePath(pack);
    }

    private static void CreateIAPPackBadgePath(StoreItem pack)
    {
        BadgeManager.Instance.AddPath("MainMenu", "Store", BadgeManager.EBadgeType.BasicBadge)
            .AddPath("Shop Menu", "IAPPacksButton")
            .AddPath("Shop Window", string.Format("Expand_{0}", pack.ItemId))
            .AddPath("Shop Window", string.Format("Pack_{0}", pack.ItemId))
            .FinalizePath();
    }

    public Mission GetMissionFromStoreItem(StoreItem activePack)
    {
        Mission item = null;
        // Uses the first ObjectTagRewardPackage among the rewards; a pack without one returns null
        // without logging.
        var rewardTag = activePack.Rewards.FirstOrDefault(r => r is ObjectTagRewardPackage) as ObjectTagRewardPackage;
        if (rewardTag != null)
        {
            // The returned object is the pool entry itself, so later lookups for the same pack
            // share its progress.
            item = m_IAPPackPool.FirstOrDefault(p => p.m_Name == rewardTag.Tag);
            if (item == null)
            {
                Debug.LogError("Unable to find mission with name " + rewardTag.Tag);
            }
        }

        return item;
    }
    #endregion
}
