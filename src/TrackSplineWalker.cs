//! Walks a distance along the alignment splines of connected tracks
public static class TrackSplineWalker
{
	//! From pDist along pSpline, moves pDelta (back when negative) into the tracks before or after; stops at the first or last track
	public static void WalkSpline(TrackRefSpline pSpline, float pDist, float pDelta, out TrackRefSpline pResultSpline, out float pResultDist)
	{
		pResultSpline = pSpline;
		pResultDist = pDist + pDelta;
		while (pResultDist < 0f)
		{
			TrackRefSpline previous = Neighbour(pResultSpline, TrackConnectionDirection.Input);
			if (previous == null)
			{
				pResultDist = 0f;
				return;
			}
			pResultSpline = previous;
			pResultDist += previous.Length;
		}
		while (pResultDist > pResultSpline.Length)
		{
			TrackRefSpline next = Neighbour(pResultSpline, TrackConnectionDirection.Output);
			if (next == null)
			{
				pResultDist = pResultSpline.Length;
				return;
			}
			pResultDist -= pResultSpline.Length;
			pResultSpline = next;
		}
	}

	static TrackRefSpline Neighbour(TrackRefSpline pSpline, TrackConnectionDirection pDir)
	{
		TrackBase track = pSpline.GetTrackInstance();
		if (track == null || track.GetConnections(pDir).Count == 0)
		{
			return null;
		}
		TrackConnectionPoint other = track.GetConnections(pDir)[0].other;
		return other == null ? null : other.GetAlignSplineSpline();
	}
}
