namespace EvneDor.MiderelTrollRace2.Leaderboard
{
	// The game's leaderboards; the name is the leaderboard key and the setting of the player's best.
	public enum LeaderboardType
	{
		BestScore,
		BestDistance,
		BestCoins
	}
}
