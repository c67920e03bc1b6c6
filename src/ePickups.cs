//! The pickups of a run; Count is the number of them
public enum ePickups
{
	Rocket,
	Magnet,
	ScoreMultiplier,
	CoinJump,
	DoubleJump,
	BoostStart,
	TrickGrind,
	Boost,
	GiftDice,
	LetterPickup,
	MysteryBox,
	Skateboard,
	Token,
	Count,
}
