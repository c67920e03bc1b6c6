/*
 * Runs one daily event at a time: bulletins arriving from the server, from saved settings or from
 * the debug tools become a pending DailyEvent, and Update swaps it in only while the game is
 * outside the Endless, Death and Result states. A new bulletin flags the running event to end
 * early, so the swap waits for a menu frame rather than interrupting a run. Starting an event
 * saves its bulletin JSON, raises OnEventBegan, refreshes the page and may badge the menu button.
 * Ending it clears the force flag, tells the page and raises OnEventEnded with the old event.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using MiniJSON;
using System;
using System.Globalization;
using UnityEngine;

public class DailyEventManager : SingletonMonoBehaviour<DailyEventManager>
{
    /// <summary>
    /// Shared by all instances because it is static; holds the debug panel's visibility, expanded
    /// sections and input values between frames.
    /// </summary>
    private static DebugWindow debugWin = new DebugWindow();
    /// <summary>
    /// Name and JSON pairs listed in the client debug section; selectedBulletin indexes into this
    /// array.
    /// </summary>
    public DebugBulletin[] debugBulletins;

    public event Action<DailyEvent> OnEventBegan;
    public event Action<DailyEvent> OnEventEnded;
    /// <summary>
    /// Used as the seconds-per-minute factor when debug expiry minutes are turned into millisecond
    /// timestamp offsets, e.g. 5 minutes gives 5 * 60 * 1000 = 300000.
    /// </summary>
    public const float kEventEndCheckFrequency = 60f;

    /// <summary>
    /// Set in Start from the "DailyEvent" panel; EndEvent reads page.gameObject, so Start must have
    /// run before any event ends.
    /// </summary>
    private DailyEventPage page;

    /// <summary>
    /// Set by TriggerEndEvent; Update ends the current event on its next allowed frame and EndEvent
    /// clears it again.
    /// </summary>
    private bool forceEndEvent;

    public DailyEvent currentEvent { get; private set; }

    /// <summary>
    /// Holds at most one waiting event; a newer bulletin replaces it before Update promotes it.
    /// </summary>
    private DailyEvent pendingEvent { get; set; }

    public override void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        // Includes inactive children, so the page is found even when the panel is hidden; takes
        // the first match.
        page = SingletonMonoBehaviour<UI>.Instance.GetPanel("DailyEvent").GetComponentsInChildren<DailyEventPage>(true)[0];

        SingletonMonoBehaviour<GameController>.Instance.OnEndlessWillStart += OnEndlessWillStart;

        // Runs before the stored event is read, so a cleared setting means nothing is restored.
        CheckForInvalidPrefs();

        // Check for stored event
        string eventJSON;

        if (SingletonMonoBehaviour<User>.Instance.GetSetting("DailyEventManager Event", out eventJSON))
        {
            var bulletin =
                EvneDorTools.ConvertObject(Json.Deserialize(eventJSON)) as DailyEventBulletin;
            if (bulletin != null)
            {
                // Passes true so DailyEvent.Initialise knows the bulletin came from saved settings
                // rather than a fresh delivery.
                OnBulletin(bulletin, true);
            }
            else
            {
                Debug.LogError("[DailyEvent] Unable to deserialize stored bulletin:" + eventJSON);
            }
        }
    }

    public void CheckForInvalidPrefs()
    {
        // This is a client side check that we are not overwriting a pref
        // that is already set in the database.
        int accountVersion = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting("AccountVersion", out accountVersion);

        // An AccountVersion of 0 clears both the stored event and the seen identifier, so neither
        // is restored or compared later.
        if (accountVersion == 0)
        {
            SingletonMonoBehaviour<User>.Instance.ClearSetting("DailyEventManager Event");
            SingletonMonoBehaviour<User>.Instance.ClearSetting("DailyEventManager Seen");
        }
    }

    /// <summary>
    /// Before each endless run, a CharacterBonus event whose bulletin character matches the
    /// selected character adds 5 to the session score multiplier.
    /// </summary>
    void OnEndlessWillStart(ResourceMan.Context pTheme)
    {
        if (currentEvent != null)
        {
            if (currentEvent.type == eDailyEventType.CharacterBonus)
            {
                var bulletin = currentEvent.bulletin as DailyEventCharacterBonus;

                if (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex == bulletin.character)
                {
                    SingletonMonoBehaviour<MiderelController>.Instance.IncrementSessionScoreMultiplier(5);
                }
            }
        }
    }

    /// <summary>
    /// Validates a bulletin and queues it as the pending event; it never starts it directly,
    /// because Update does the swap.
    /// </summary>
    public void OnBulletin(DailyEventBulletin pBulletin, bool pFromSave)
    {
        if (pBulletin.Identifier == "debug")
        {
            Debug.Log("[DailyEvent] Received debug bulletin");

            // A "debug" bulletin gets a window from now to now plus the debug expiry in
            // milliseconds, and a random identifier so the repeat check below does not reject it.
            pBulletin.StartTimestamp = SelnoRelTime.DateTimeToEpoch(DateTime.UtcNow, false);
            pBulletin.EndTimestamp = pBulletin.StartTimestamp + (long)(debugWin.expiryTimeMinutes * kEventEndCheckFrequency * 1000f);
            pBulletin.Identifier = "Test Bulletin:" + UnityEngine.Random.Range(0, Int32.MaxValue);
        }

        // Only the running event is compared; a bulletin matching the pending event is not caught
        // here.
        if (currentEvent != null && currentEvent.bulletin.Identifier == pBulletin.Identifier)
        {
            Debug.Log(String.Format("[DailyEvent] Ignored repeat bulletin with identifier:" + pBulletin.Identifier));
            return;
        }

        var newEvent = new DailyEvent();

        if(!newEvent.Initialise(pBulletin, pFromSave))
        {
            return;
        }

        // An event whose time has already run out is dropped instead of queued.
        if (newEvent.secondsLeft < 0)
        {
            Debug.Log(String.Format("[DailyEvent] Ignored bulletin of event type: {0} with {1} seconds left",newEvent.type, newEvent.secondsLeft));
            return;
        }

        if (pendingEvent != null)
        {
            Debug.LogWarning("[DailyEvent] overwriting pending event that never triggered. Previous:"+pendingEvent.bulletin.Identifier+" "+pendingEvent.bulletin.GetType()+" Next:"+pBulletin.GetType());
        }

        pendingEvent = newEvent;

        // Flags the running event, if any, to end so the pending one can take its place; with no
        // running event Update promotes the pending one directly.
        TriggerEndEvent();
    }

    public void MarkBulletinAsSeen(DailyEventBulletin pBulletin)
    {
        // SetCurrentEvent compares against this stored identifier to decide whether to badge the
        // menu button.
        SingletonMonoBehaviour<User>.Instance.SetSetting("DailyEventManager Seen", pBulletin.Identifier);
    }

    void SetCurrentEvent(DailyEvent pEvent)
    {
        // Ends any running event first so OnEventEnded fires before OnEventBegan for the new one.
        if (currentEvent != null)
        {
            EndEvent();
        }

        currentEvent = pEvent;

        // Saves the bulletin so Start can restore this event after a restart.
        SingletonMonoBehaviour<User>.Instance.SetSetting("DailyEventManager Event", currentEvent.bulletin.Serialise());

        currentEvent.BeginEvent();

        if (OnEventBegan != null)
        {
            OnEventBegan(currentEvent);
        }

        if (page)
        {
            page.OnEventBegan();
        }

        // do we need to badge the daily event button
        string eventSaveStr;

        // Badges when no seen identifier is stored or it differs from this event's identifier.
        if (!SingletonMonoBehaviour<User>.Instance.GetSetting("DailyEventManager Seen", out eventSaveStr) ||
            eventSaveStr != currentEvent.bulletin.Identifier)
        {
            SingletonMonoBehaviour<BadgeManager>.Instance.AddPath("MainMenu", "DailyEvent",
                                                                  BadgeManager.EBadgeType.BasicBadge).FinalizePath();

        }
    }

    void Update()
    {
        // Event changes never happen during a run or its death and result screens; they wait until
        // the player is back in other states.
        switch (SingletonMonoBehaviour<GameController>.Instance.state)
        {
            case GameController.State.Endless:
            case GameController.State.Death:
            case GameController.State.Result:
                return;
            default:
                if (currentEvent != null)
                {
                    // An expired event ends here and new bulletins are requested with a zero time
                    // offset; a forced end does not request any.
                    if (currentEvent.secondsLeft < 0) // event end is pending
                    {
                        EndEvent();

                        SingletonMonoBehaviour<BulletinManager>.Instance.RequestBulletins(0);
                    }
                    else if (forceEndEvent) // event is forced to end early via TriggerEndEvent
                    {
                        EndEvent();
                    }
                }

                // Checked after the end step, so an event ended this frame is replaced in the same
                // frame.
                if (currentEvent == null && pendingEvent != null)
                {
                    SetCurrentEvent(pendingEvent);
                    pendingEvent = null;
                }
                break;
        }
    }

    public void TriggerEndEvent()
    {
        if (currentEvent != null)
        {
            // Does nothing with no running event, so the flag is never left set while currentEvent
            // is null.
            forceEndEvent = true;
        }
    }

    public void ResetSeen()
    {
        SingletonMonoBehaviour<User>.Instance.ClearSetting("DailyEventManager Seen");
    }

    /// <summary>
    /// Matches the condition Update uses to end the event.
    /// </summary>
    public bool IsEndEventPending()
    {
        if (currentEvent != null && (currentEvent.secondsLeft < 0 || forceEndEvent))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Expects currentEvent to be non-null; keeps a reference so OnEventEnded still receives the
    /// event after the field is cleared.
    /// </summary>
    void EndEvent()
    {
        Debug.Log("[DailyEvent] Event ended: " + currentEvent.type);

        currentEvent.EndEvent();

        DailyEvent oldEvent = currentEvent;

        currentEvent = null;

        forceEndEvent = false;

        if (page.gameObject.activeSelf)
        {
            page.OnEventExpired();
        }

        if (OnEventEnded != null)
        {
            OnEventEnded(oldEvent);
        }
    }

    public void RequestDebugOffsetBulletin(long pOffsetMilliseconds)
    {
        // Clears the seen identifier so the event from the requested bulletins is badged again.
        ResetSeen();

        SingletonMonoBehaviour<BulletinManager>.Instance.RequestBulletins(pOffsetMilliseconds);
    }


    public void ToggleDebugWindow()
    {
        debugWin.show = !debugWin.show;
    }

    /// <summary>
    /// Draws only for the window whose id matches debugWin.id.
    /// </summary>
    void DrawDebugWindow(int pWindowId)
    {
        if (debugWin.id == pWindowId)
        {
            GUILayout.BeginHorizontal();

            GUILayout.Label("Daily Event Manager");

            if (GUILayout.Button("Close"))
            {
                debugWin.show = false;
            }

            GUILayout.EndHorizontal();

            GUILayout.Space(2);

            if(!SingletonMonoBehaviour<BulletinManager>.Instance.bulletinsEnabled)
            {
                GUILayout.Label("[ BULLETINS DISABLED UNTIL MIDEREL UNLOCKED ]");
            } else
            {
                if (currentEvent != null)
                {
                    GUILayout.Label("CurrentEvent: " + currentEvent.type);
                    // Shows the expiry as hour:minute:second without zero padding, e.g. 9:5:3.
                    GUILayout.Label(string.Format("Expires: {0}:{1}:{2}", currentEvent.expiryTime.Hour, currentEvent.expiryTime.Minute, currentEvent.expiryTime.Second));

                    string endEventText = "End Current Event";

                    if (IsEndEventPending())
                    {
                        endEventText = "End Event Pending...";
                    }

                    if (GUILayout.Button(endEventText))
                    {
                        ResetSeen();
                        TriggerEndEvent();
                    }
                }
                else
                {
                    GUILayout.Label("No active event");
                }

                GUILayout.Space(2);

                GUILayout.BeginHorizontal();

                if (GUILayout.Button("+"))
                {
                    debugWin.expandServerBulletins = false;
                    debugWin.expandClientBulletins = false;
                    debugWin.expandOffsetBulletins = true;
                }
                GUILayout.Label("Offset bulletins");

                GUILayout.EndHorizontal();

                if (debugWin.expandOffsetBulletins)
                {
                    GUILayout.BeginVertical("Box");

                    GUILayout.BeginHorizontal();

                    GUILayout.Label("Day offset");
                    // Invalid text leaves dayOffset unchanged because the parse result is used
                    // only on success.
                    var dayOffsetString = GUILayout.TextField(debugWin.dayOffset.ToString());
                    int dayOffsetResult;

                    if (Int32.TryParse(dayOffsetString, out dayOffsetResult))
                    {
                        debugWin.dayOffset = dayOffsetResult;
                    }

                    if (GUILayout.Button("-"))
                    {
                        debugWin.dayOffset -= 1;
                    }

                    GUILayout.Space(2);

                    if (GUILayout.Button("+"))
                    {
                        debugWin.dayOffset += 1;
                    }

                    GUILayout.EndHorizontal();

                    DateTime offsetTime = DateTime.UtcNow.AddDays(debugWin.dayOffset);

                    GUILayout.Label(offsetTime.DayOfWeek + " " + offsetTime.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern));

                    if (GUILayout.Button("Request Offset Bulletin"))
                    {
                        // The long literals keep the product in 64-bit arithmetic; 2 days gives 2
                        // * 24 * 60 * 60 * 1000 = 172800000 ms.
                        RequestDebugOffsetBulletin(debugWin.dayOffset * 24L * 60L * 60L * 1000L); // day offset to millisecond
                    }


                    GUILayout.EndVertical();
                }

                GUILayout.Space(2);

                GUILayout.BeginVertical("Box");

                GUILayout.BeginHorizontal();
                if (GUILayout.Button("+"))
                {
                    debugWin.expandServerBulletins = false;
                    debugWin.expandClientBulletins = true;
                    debugWin.expandOffsetBulletins = false;
                }
                GUILayout.Label("Client debug bulletins");

                GUILayout.EndHorizontal();

                if (debugWin.expandClientBulletins)
                {
                    var bulletinList = new string[debugBulletins.Length];

                    for (int i = 0; i < debugBulletins.Length; i++)
                    {
                        bulletinList[i] = debugBulletins[i].debugName;
                    }

                    debugWin.selectedBulletin = GUILayout.SelectionGrid(debugWin.selectedBulletin, bulletinList, 2);

                    DebugLayoutCommonDetails();

                    if (GUILayout.Button("Test Debug Bulletin"))
                    {
                        // Uses the selected JSON with the expiry minutes and weekday typed in
                        // DebugLayoutCommonDetails.
                        TriggerDebugBulletin(debugBulletins[debugWin.selectedBulletin].json, debugWin.expiryTimeMinutes,
                                             (DayOfWeek)debugWin.dayOfWeek);
                    }
                }

                GUILayout.EndVertical();
            }

            GUI.DragWindow();
        }
    }

    private void DebugLayoutCommonDetails()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Expiry in minutes");

        string expiryText = GUILayout.TextField(debugWin.expiryTimeMinutes.ToString());
        float result;

        if (float.TryParse(expiryText, out result))
        {
            debugWin.expiryTimeMinutes = result;
        }

        GUILayout.EndHorizontal();


        GUILayout.BeginHorizontal();
        string dayOfWeekText = GUILayout.TextField(debugWin.dayOfWeek.ToString());
        int intResult;

        if (int.TryParse(dayOfWeekText, out intResult))
        {
            // Caps the entered value at 6, the largest DayOfWeek value, Saturday.
            debugWin.dayOfWeek = Math.Min(intResult, 6);
        }

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Builds a bulletin from JSON with a random identifier, a start of 0, the given weekday and an
    /// end of now plus the expiry in milliseconds, then feeds it through OnBulletin as a fresh
    /// delivery.
    /// </summary>
    public void TriggerDebugBulletin(string pJSON, float pExpiryMinutes, DayOfWeek pDay)
    {
        var bulletin = EvneDorTools.ConvertObject(Json.Deserialize(pJSON) as Dictionary<string, object>) as DailyEventBulletin;

        bulletin.Identifier = "Test Bulletin:" + UnityEngine.Random.Range(0, Int32.MaxValue);
        bulletin.StartTimestamp = 0;
        bulletin.EventDay = (int)pDay;
        bulletin.EndTimestamp = SelnoRelTime.DateTimeToEpoch(DateTime.UtcNow, false) + (long)(pExpiryMinutes * kEventEndCheckFrequency * 1000f);

        Debug.Log("[DailyEvent] Triggering debug event");
        SingletonMonoBehaviour<DailyEventManager>.Instance.OnBulletin(bulletin, false);
    }

    /// <summary>
    /// Plain state holder for the debug panel; expiry defaults to 5 minutes and the offset section
    /// starts expanded.
    /// </summary>
    private class DebugWindow
    {
        public int id;
        public Rect window;
        public bool show;
        public int selectedBulletin;
        public int dayOfWeek;
        public int dayOffset;
        public bool expandClientBulletins;
        public bool expandServerBulletins;
        public float expiryTimeMinutes = 5f;
        public bool expandOffsetBulletins = true;
    }


    [Serializable]
    public class DebugBulletin
    {
        public string debugName;

        [Multiline]
        public string json;
    }
}
