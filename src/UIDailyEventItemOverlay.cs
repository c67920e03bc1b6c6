/*
 * Hides its own object once the daily event manager reports an event ended, and, if enabled, opens
 * the goals menu on the daily event target when pressed.
 */
using System;
using UnityEngine;

public class UIDailyEventItemOverlay : MonoBehaviour
{
	public bool showDailyEventOnClick;

	public void OnEnable()
	{
		SingletonMonoBehaviour<DailyEventManager>.Instance.OnEventEnded += new Action<DailyEvent>(this.OnEventEnded);
	}

	public void OnDisable()
	{
		// A new delegate for the same method and instance equals the one added in OnEnable, so
		// this unsubscribes it.
		SingletonMonoBehaviour<DailyEventManager>.Instance.OnEventEnded -= new Action<DailyEvent>(this.OnEventEnded);
	}

	public void OnDailyEventPressed()
	{
		if (this.showDailyEventOnClick)
		{
			UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.ShowMenuWithTarget("DailyEvent");
		}
	}

	public void OnEventEnded(DailyEvent pEvent)
	{
		base.gameObject.SetActive(false);
	}
}
