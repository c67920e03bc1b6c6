using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//! The game's analytics: each event goes to the analytics services (the game's own and Google's); here to the log.
public static class MetricsManager
{
	public static void LogEvent(string lEvent)
	{
		LogEvent(lEvent, false, false);
	}

	public static void LogEvent(string lEvent, bool lTimed, bool lGoogle)
	{
		Debug.Log("[Metrics] " + lEvent + (lTimed ? " (timed)" : "") + (lGoogle ? " (Google)" : ""));
	}

	public static void LogEventWithParameters(string lEvent, Dictionary<string, string> lParameters, bool lTimed = false)
	{
		Debug.Log("[Metrics] " + lEvent + " {" + string.Join(", ", lParameters.Select(p => p.Key + "=" + p.Value)) + "}" + (lTimed ? " (timed)" : ""));
	}

	public static void LogGoogleEvent(string lCategory, string lAction, string lLabel, long lValue)
	{
		Debug.Log("[Metrics] Google " + lCategory + "/" + lAction + "/" + lLabel + " " + lValue);
	}

	public static void LogGoogleEvent(string lCategory, string lAction, long lValue)
	{
		LogGoogleEvent(lCategory, lAction, "", lValue);
	}
}
