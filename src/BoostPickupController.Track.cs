using UnityEngine;

//! The boost's sky coins as the track's layer managers ask of them (BoostPickupController.cs has the whole controller,
//! which comes in with the run; this file goes then).
public class BoostPickupController : SingletonMonoBehaviour<BoostPickupController>
{
	[SerializeField]
	private float _startDistanceUnscaled;
	[SerializeField]
	private float boostLength;
	[SerializeField]
	private float boostLengthExtension;
	[SerializeField]
	private float skyCoinCoolDown;

	public float startDistanceUnscaled { get { return _startDistanceUnscaled; } }
	public float boostLengthExtended { get { return boostLength + boostLengthExtension; } }
	public bool shouldShowSkyCoins { get { return skyCoinCoolDown > 0; } }
}
