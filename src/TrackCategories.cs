using System;

//! What a track prefab may be used for when the queue is planned
[Flags]
public enum TrackCategory
{
	None = 0,
	Start = 1 << 0,
	Random = 1 << 1,
	ManuallyAdded = 1 << 2,
}

//! What a track layer holds, for the queue's require/exclude filters
[Flags]
public enum LayerCategory
{
	None = 0,
	ManuallyAdded = 1 << 0,
	Tutorial = 1 << 1,
	SetPiece = 1 << 2,
	TrackSpacer = 1 << 3,
	PlayerSlide = 1 << 4,
	DebugForcePlayerSlide = 1 << 5,
}

//! Level of detail of track decorations; a track object lists the levels it shows at as DecorationLevelFlags
public enum DecorationLevel
{
	Low,
	Medium,
	High,
}

[Flags]
public enum DecorationLevelFlags
{
	Low = 1 << (int)DecorationLevel.Low,
	Medium = 1 << (int)DecorationLevel.Medium,
	High = 1 << (int)DecorationLevel.High,
}

public enum TrackConnectionDirection
{
	Input,
	Output,
}

public enum ThemeEnum
{
	None,
	Day,
	DayBridge,
	Night,
	NightBridge,
}

//! Where a track object lives: on the track, or in the sky (shown only while sky coins show)
public enum eTrackObjectSkyMode
{
	Track = 0,
	Floor = Track,
	SkyPartial,
	Sky,
}

public enum eTrackObjectBehaviour
{
	Show,
	Hide,
}

public enum eTrackObjectPickup
{
	Rocket,
	Magnet,
	ScoreMultiplier,
	CoinJump,
	DoubleJump,
	BoostStart,
	TrickGrind,
}

public enum eCollisionCutsceneType
{
	None,
}

//! The vertex channels a reference mesh carries, in the order they are copied
[Flags]
public enum MeshFields
{
	None = 0,
	Normals = 1 << 0,
	UV0 = 1 << 1,
	Tangents = 1 << 2,
	UV2 = 1 << 3,
	UV3 = 1 << 4,
	Colors = 1 << 5,
	Colors32 = 1 << 6,
	BindPoses = 1 << 7,
}
