/*
 * Keeps a fixed-size queue of missions in which slot 0 is the active (top) mission. PushMission
 * drops slot 0, shifts the remaining slots forward and appends the new mission at the end. A group
 * is saved as JSON holding a version number, a debug name and each mission's parameters. FromJSON
 * restores it by taking each mission by name out of the MissionManager pool and reapplying its
 * saved parameters. Slots whose mission could not be found stay null until PopulateNulls fills
 * them with random pool missions.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

[System.Serializable]
public class MissionGroup
{
    /// <summary>
    /// This is the default slot count, but FromJSON resizes the array to match the saved data, so
    /// the methods below loop over m_missions.Length rather than this constant.
    /// </summary>
    public const int MISSIONS_PER_GROUP = 3; 

    public const int kVersion = 1;
    public string m_debugName = string.Empty;
    public Mission[] m_missions = new Mission[MISSIONS_PER_GROUP];

    public MissionGroup()
    {
        m_missions = new Mission[MISSIONS_PER_GROUP];
    }

    public Mission TopMission
    {
        get { return m_missions[0]; }
    }

    public Mission[] Missions
    {
        get
        {
            return m_missions;
        }
    }

    /// <summary>
    /// Resets the incoming mission, then shifts every slot forward so the old top mission leaves
    /// the group; with three slots, [A,B,C] pushed with D becomes [B,C,D]. A null argument leaves
    /// the group unchanged.
    /// </summary>
    public void PushMission(Mission lNewMission)
    {
        if (lNewMission == null)
        {
            return;
        }

		lNewMission.ResetMission ();
        for (int i = 0; i < m_missions.Length - 1; ++i)
        {
            m_missions[i] = m_missions[i + 1];
        }

        m_missions[m_missions.Length - 1] = lNewMission;
    }

    public Mission GetMission(string lMissionName)
    {
        for (int i = 0; i < m_missions.Length; ++i)
        {
            if (m_missions[i].m_Name.Equals(lMissionName))
            {
                return m_missions[i];
            }
        }

        return null;
    }

    public string[] GetGroupIDs()
    {
        string[] lRtnArray = new string[m_missions.Length];

        for (int i = 0; i < m_missions.Length; ++i)
        {
            lRtnArray[i] = m_missions[i].m_Name;
        }

        return lRtnArray;
    }

    /// <summary>
    /// Only missions whose length is Run lose their progress here; missions of any other length
    /// keep counting across runs.
    /// </summary>
    public void ResetSessionProgress()
    {
        for (int i = 0; i < m_missions.Length; ++i)
        {
            if (m_missions[i].m_MissionLength == Mission.EMissionLength.Run)
            {
                m_missions[i].ResetProgress();
            }
        }
    }

    #region JSON
    public void ToJSON(JSONBuilder builder)
    {
        builder.BeginObject();
        builder.AppendValue("kVersion", kVersion);
        builder.AppendValue("m_debugName", m_debugName);
        builder.BeginArray("m_missions");

        for (int i = 0; i < m_missions.Length; ++i)
        {
            builder.BeginArrayElement();
            m_missions[i].ParametersToJSON(builder);
            builder.EndArrayElement();
        }

        builder.EndArray();
        builder.EndObject();
    }

    /// <summary>
    /// Returns false only for null or empty input; otherwise the JSON is expected to hold all three
    /// keys.
    /// </summary>
    public bool FromJSON(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return false;
        }

        Dictionary<string, object> dic = Json.Deserialize(json) as Dictionary<string, object>;
        int version = (int)((long)dic["kVersion"]);

        m_debugName = dic["m_debugName"] as string;
        List<object> missions = dic["m_missions"] as List<object>;
        m_missions = new Mission[missions.Count];

        for (int i = 0; i < m_missions.Length; ++i)
        {
            Dictionary<string, object> mission = missions[i] as Dictionary<string, object>;
            // Taking the mission out of the pool means it cannot also be handed out at random; a
            // name not in the pool leaves the slot null for PopulateNulls.
            m_missions[i] = MissionManager.Instance.GetMissionFromPool(mission["m_Name"] as string);

            if (m_missions[i] != null)
            {
                m_missions[i].RestoreFromJSON(mission);
            }
        }

        return true;
    }
    #endregion

    public void PopulateNulls()
    {
        for (int i = 0; i < m_missions.Length; ++i)
        {
            if (m_missions[i] == null)
            {
                // Passes group index 0 whichever group this is, so filled slots get the
                // Easy-or-Medium restriction that PopRandomPooledMission applies to that index.
                m_missions[i] = MissionManager.Instance.PopRandomPooledMission(0);
                m_missions[i].ResetMission();
            }
        }
    }
}
