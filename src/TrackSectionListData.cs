/*
 * A component that holds an ordered array of track sections and a repeat count. Each section names
 * lane-item prefabs and has a repeat count, an ignore flag, a theme and category criteria.
 */
using System;
using UnityEngine;


public class TrackSectionListData : MonoBehaviour
{
	public TrackSectionData[]	sections;
	public int					repeatListCount;
}

[Serializable]
public class TrackSectionData
{
	public string						name;
	public bool                         ignore;
	public int                          repeatLaneItems;
	[ResourceMan.ResManAsset("Prefabs/Track Layers/LaneItems/", ".prefab", null, null)]
    public string[]						laneItems;
    public TrackSectionData.Criteria    laneItemCriteria;
    public ThemeEnum    				laneItemTheme = ThemeEnum.None;


    /// <summary>
    /// Holds two TrackCategory flag masks: one for required categories and one for excluded
    /// categories.
    /// </summary>
    [Serializable]
    public class Criteria
    {
        [EnumFlags(typeof(TrackCategory))]
        public TrackCategory    trackCatsRequire;
        [EnumFlags(typeof(TrackCategory))]
        public TrackCategory    trackCatsExclude;
    }
}
