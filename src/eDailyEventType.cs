//! What a daily event does (from the class of its bulletin)
public enum eDailyEventType
{
	/// <summary>
	/// Each value is numbered by its position from 0, so inserting one here renumbers those below.
	/// </summary>
	CharacterBonus,
	TemporaryItem,
	MysteryBoxBonus,
	ItemTrial,
	ItemDiscount,
	FootballCoinBonus,
}
