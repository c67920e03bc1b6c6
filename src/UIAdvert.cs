/*
 * Holds empty ad-network callback methods and two coroutines that only wait six seconds and then
 * end, so nothing is requested or shown here.
 */
using UnityEngine;
using System.Collections;

public class UIAdvert : MonoBehaviour {

	void Start() {
	}

	private void AutoRequestChartboost(string reason)
	{
	}

	private IEnumerator AutoHideFlurry()
	{
		yield return new WaitForSeconds(6);
	}

	private IEnumerator AutoRefreshTapjoy()
	{
		yield return new WaitForSeconds(6);
	}

	public void AdColonyCallback()
	{
	}

	public void ChartboostCallback()
	{
	}

	public void FlurryBannerCallback()
	{
	}

	public void FlurryFullCallback()
	{
	}

	public void TapJoyCallback()
	{
	}

	public void VungleCallback()
	{
	}
}
