using System;

//! Times left as the menus show them
public static class TimeSpanExtensions
{
	//! "hh:mm:ss"
	public static string ToReadableString(this TimeSpan lTime)
	{
		if (lTime < TimeSpan.Zero)
		{
			lTime = TimeSpan.Zero;
		}
		return string.Format("{0:00}:{1:00}:{2:00}", (int)lTime.TotalHours, lTime.Minutes, lTime.Seconds);
	}

	//! "2d 04:05:06" when it is a day or more
	public static string ToReadableStringWithDays(this TimeSpan lTime)
	{
		return lTime.TotalDays >= 1 ? string.Format("{0}d {1:00}:{2:00}:{3:00}", lTime.Days, lTime.Hours, lTime.Minutes, lTime.Seconds) : lTime.ToReadableString();
	}
}
