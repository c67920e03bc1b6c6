using System;

//! The game's controller: here only what the track asks of it (its theme, its track controller and the game's layers).
public class GameController : SingletonMonoBehaviour<GameController>
{
	//! Unity layers of the game's colliders
	public enum GameLayers
	{
		Obstacle = 8,
		ObstacleTrigger = 9,
	}

	[Flags]
	public enum GameLayersFlags
	{
		kNone = 0,
	}

	[Serializable]
	public class Stats
	{
		public float vegasDayDistance;
	}

	public EndlessTrackController endlessController;
	public ThemeData activeTheme;
	public Stats stats = new Stats();

	public static GameController GetInstanceOrPrefab()
	{
		return Instance;
	}

	public ThemeData GetActiveThemeData()
	{
		return activeTheme;
	}
}
