/*
 * Shows a progress value two ways at once: setting progress fills the sprite and rotates the dial.
 */
using UnityEngine;

public class PickupBar : MonoBehaviour
{
	[SerializeField] private UISprite progressBar;
	private float _progress;
	[SerializeField] private UIWidget _dialPivot;

	public UISprite icon;
	public UILabel quantity;
	public TweenPosition tweenPosition;
	public TweenAlpha tweenAlpha;

	public float progress 
	{
		get { return _progress; }

		set 
		{
			_progress = value;
			progressBar.fillAmount = _progress;
			// For example, progress 0.25 turns the dial 90 degrees on Z, and 1 gives a full turn.
			_dialPivot.transform.eulerAngles = new Vector3( 0, 0, _progress * 360 );
		}
	}
}
