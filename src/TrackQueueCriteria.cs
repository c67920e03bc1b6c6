using System;
using UnityEngine;

//! The controller that lays the track of a game mode
public interface ITrackController
{
}

//! A zone of the endless track: its approximate length and the lane item categories it requires or excludes
[Serializable]
public class ZoneDimensions
{
	public float approxZoneLength = 500f;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory laneItemsRequire;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory laneItemsExclude;
}

//! The length of a theme transition, and of the zone that follows it
[Serializable]
public class TransitionDimensions
{
	public float transitionLength = 100f;
	public float exitZoneLength = 200f;
}

//! The tracks that take the endless track from one theme to the next
[Serializable]
public class EndlessTransitionCriteria
{
	[Serializable]
	public class Section
	{
		public ThemeEnum theme;
		public EndlessTrackCriteriaData trackCriteria = new EndlessTrackCriteriaData();
	}

	public string name;
	public Section[] intro = new Section[0];
	public bool useZoneTracks;
	public Section zone = new Section();
	public Section[] outro = new Section[0];
	public ThemeEnum exitTheme;
}

//! What QueueConstructor.EnqueueTracks looks for: track and layer categories, layer paths, and which failures it reports
[Serializable]
public class EndlessTrackCriteriaData
{
	[EnumFlags(typeof(TrackCategory))] public TrackCategory trackCatsRequire;
	[EnumFlags(typeof(TrackCategory))] public TrackCategory trackCatsExclude;
	[EnumFlags(typeof(QueueConstructor.LayerType))] public QueueConstructor.LayerType layersRequired = QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory laneItemsRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory laneItemsExclude;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory baseMeshesRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory baseMeshesExclude;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory decorationsRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory decorationsExclude;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory boostLayerRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory boostLayerExclude;
	public string laneItemPathContains;
	public string baseMeshPathContains;
	[EnumFlags(typeof(QueueConstructor.ErrorReport))] public QueueConstructor.ErrorReport errorReporting = QueueConstructor.ErrorReport.Any;
}

//! The runner's speed over the time of a run
[Serializable]
public class SpeedTimeCurve
{
	public AnimationCurve speedOverTime = new AnimationCurve();

	//! The same speeds over the distance run: the distance at each of pSamples times is the integral of the speed so far
	public AnimationCurve CreateSpeedDistanceCurve(int pSamples)
	{
		Keyframe[] keys = speedOverTime.keys;
		float duration = keys.Length == 0 ? 0f : keys[keys.Length - 1].time;
		var result = new Keyframe[Mathf.Max(2, pSamples)];
		float distance = 0f, lastTime = 0f, lastSpeed = speedOverTime.Evaluate(0f);
		for (int i = 0; i < result.Length; i++)
		{
			float time = duration * i / (result.Length - 1);
			float speed = speedOverTime.Evaluate(time);
			distance += (speed + lastSpeed) * 0.5f * (time - lastTime);
			result[i] = new Keyframe(i == 0 ? 0f : Mathf.Max(distance, result[i - 1].time + 0.001f), speed);
			lastTime = time;
			lastSpeed = speed;
		}
		return new AnimationCurve(result);
	}
}
