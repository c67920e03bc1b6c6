//! The geometry of a dynamic track: straight splines that the track lays along its own path
public class DynamicTrackRef : TrackRefBase
{
	public TrackRefSpline alignmentSpline { get { return inputs[0].GetAlignment(); } }
}
