/// <summary>
/// Supplies the resource manager with a fixed resources root path and defines the name constant for
/// the core theme.
/// </summary>
public class ResManSettings : ResourceMan.IResManSettings {
    public const string kTrackResourcesRoot = "Assets/Game/Track/Resources";

    public const string kCoreTheme = "Core";

    public string GetResourcesRoot() {
        return kTrackResourcesRoot;
    }
}
