//! The geometry of a static track: splines fixed in its prefab
public class StaticTrackRef : TrackRefBase
{
}
