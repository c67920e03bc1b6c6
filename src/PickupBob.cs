/*
 * Moves the object vertically by a curve sampled on the time since it was enabled, and optionally
 * spins it about the Y axis.
 */
using UnityEngine;

public class PickupBob : MonoBehaviour
{
	public AnimationCurve m_YAxisCurve;

	public AnimationCurve m_YRotCurve;

	/// <summary>
	/// X and z are never set, so the local x and z positions stay at zero.
	/// </summary>
	private Vector3 _scratchPos;

	private float _animTime;

	public void OnEnable()
	{
		_animTime = 0f;
	}

	private void Update()
	{
		_animTime += Time.deltaTime;
		_scratchPos.y = m_YAxisCurve.Evaluate(_animTime);
		base.transform.localPosition = _scratchPos;
		if (m_YRotCurve != null)
		{
			base.transform.localRotation = Quaternion.Euler(0f, m_YRotCurve.Evaluate(_animTime) * 360f, 0f);
		}
	}
}
