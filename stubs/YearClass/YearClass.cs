// Stand-in for Facebook's Android YearClass library behind the game's Java plug-in: it tells the year in which the
// device's memory was high-end, and sends it to the game's PerformanceDetector object, as UnitySendMessage does.
using UnityEngine;

namespace com.facebook.device.yearclass
{
	public static class YearClass
	{
		public static void calculateYearClass()
		{
			int megabytes = SystemInfo.systemMemorySize;
			int year = megabytes <= 0 ? -1 : megabytes <= 512 ? 2010 : megabytes <= 1024 ? 2012 : megabytes <= 2048 ? 2014 : megabytes <= 4096 ? 2016 : 2018;
			GameObject receiver = GameObject.Find("PerformanceDetector");
			if (receiver != null)
			{
				receiver.SendMessage("yearClassCalculated", year.ToString());
			}
		}
	}
}
