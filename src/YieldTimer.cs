/*
 * Tracks real time elapsed since the last resume against a budget: long-running work polls
 * ShouldYield, pauses when the budget is spent, then calls ResumedFromYield to restart the count.
 */
using UnityEngine;

public class YieldTimer
{
	public YieldTimer(float pMaxProcessTime)
	{
		maxProcessTime = pMaxProcessTime;
	}

	public static YieldTimer NeverYield {
		get {
			return new YieldTimer(float.MaxValue);
		}
	}

	public static YieldTimer AlwaysYield {
		get {
			return new YieldTimer(0f);
		}
	}

	public float processTime {
		get	{
			return Time.realtimeSinceStartup - yieldResumedTime;
		}
	}

	public bool ShouldYield()	{
		return (processTime >= maxProcessTime);
	}

	public void ResumedFromYield()	{
		yieldResumedTime = Time.realtimeSinceStartup;
	}

	public YieldTimer Copy() {
		// The copy keeps both the budget and the resume time, so its processTime matches the
		// original until either one is resumed.
		return new YieldTimer(maxProcessTime) { yieldResumedTime = this.yieldResumedTime };
	}

	private float yieldResumedTime = Time.realtimeSinceStartup;

	public float maxProcessTime;
}
