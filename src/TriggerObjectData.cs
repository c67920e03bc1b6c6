/*
 * Data for trigger volumes on the track. Each static factory builds a new GameObject with this
 * component on the ObstacleTrigger layer and fills in a tag, name and size for one kind of
 * trigger. Triggers are kept when a boost ends, and mirroring also mirrors the trigger name.
 */
using UnityEngine;

public class TriggerObjectData : TrackObjectData
{
    /// <summary>
    /// Default size is 20 wide, 50 tall and 0.1 deep; new instances start with it and knockers
    /// reuse its height.
    /// </summary>
    public static Vector3 kDefaultTriggerSize = new Vector3(20, 50, 0.1f);

    [HideInInspector]
    public int layer;

    public string triggerName;

    [HideInInspector]
    public string tag;

    [HideInInspector]
    public Vector3 size = kDefaultTriggerSize;

    public override bool destroyOnBoostEnd { get { return false; } }

    public static TriggerObjectData CreateDefault()
    {
        TriggerObjectData data = new GameObject("Trigger UNNAMED").AddComponent<TriggerObjectData>();
        data.layer = (int)GameController.GameLayers.ObstacleTrigger;

        return data;
    }

    public static TriggerObjectData CreateTutorialZone()
    {
        TriggerObjectData data = new GameObject("Tutorial UNNAMED").AddComponent<TriggerObjectData>();
        data.layer = (int)GameController.GameLayers.ObstacleTrigger;
        data.tag = "Trigger_Tutorial";

        return data;
    }

    public static TriggerObjectData CreateSkateboardWarning()
    {
        TriggerObjectData data = new GameObject("GrindAlert UNNAMED").AddComponent<TriggerObjectData>();
        data.layer = (int)GameController.GameLayers.ObstacleTrigger;
        data.tag = "Trigger_GrindRail";

        return data;
    }

    public static TriggerObjectData CreateKnocker(bool pMoveLeft)
    {
        TriggerObjectData data = new GameObject("GrindAlert UNNAMED").AddComponent<TriggerObjectData>();
        data.layer = (int)GameController.GameLayers.ObstacleTrigger;
        data.tag = "Trigger_Knocker";
        data.triggerName = "Knocker " + (pMoveLeft ? "Left" : "Right");
        // Knockers are 3 by 50 by 0.5.
        data.size = new Vector3(3, kDefaultTriggerSize.y, 0.5f);
        return data;
    }

    public static TriggerObjectData CreateTunnelEnterExit(bool pIsEntrance)
    {
        TriggerObjectData data = new GameObject("GrindAlert UNNAMED").AddComponent<TriggerObjectData>();
        data.layer = (int)GameController.GameLayers.ObstacleTrigger;
        data.tag = "Trigger_Tunnel";
        data.triggerName = "TriggerTunnel" + (pIsEntrance ? "Enter" : "Exit");
        // Entrances are 10 by 4 by 4, exits 10 by 4 by 1.
        data.size = new Vector3(10, 4, pIsEntrance ? 4 : 1);
        // Offset along y by half the height, here 2.
        data.splineOffsetPos = new Vector2(0f, data.size.y / 2f);
        return data;
    }

    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();
        // The mirrored path is written back into triggerName through the out argument.
        TrackSystemHelper.TryMirrorAssetPath(triggerName, out triggerName);
    }
}
