/*
 * Tracks whether each registered server link is reachable, both by polling it on a timer and by
 * inspecting the responses to its ordinary requests. LinkSelnoRelter wraps a BasicSelnoRelter in a
 * SelnoRelterLink and hooks the link's OnResponseCallback into that server's response pipeline.
 * Update then polls every link whose interval has lapsed, sending GetServerList to refresh the
 * endpoint list and the server time. Both paths flip the link online or offline, which raises the
 * up and down events that IndicatorController turns into show or hide decisions. Session
 * authentication errors from either path go to ResolveSessionErrors, which queues the failed
 * requests, asks the link's reauthentication handler for a new session and resends them if that
 * succeeds.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;
using EvneDor;
using EvneDor.Ribbit.LoadBalancing;

public class ConnectivityMonitor : SingletonMonoBehaviour<ConnectivityMonitor>
{

    /// <summary>
    /// Update compares this against the gap between Time.realtimeSinceStartup and a link's
    /// LastPollTime, so a link is polled again once more than this many seconds have passed.
    /// </summary>
    public int PollingIntervalInSeconds = 30; // Value is in seconds, not milliseconds.

    /// <summary>
    /// Link polled by CheckForInternetConnectionInstantly; it has to be assigned before that call,
    /// because PollSelnoRelter dereferences it.
    /// </summary>
    public static SelnoRelterLink Primary;
    /// <summary>
    /// Holds every link created by LinkSelnoRelter; it is created in Awake, so LinkSelnoRelter and
    /// Update depend on Awake having run first.
    /// </summary>
    protected List<SelnoRelterLink> _linkedSelnoRelters;
    /// <summary>
    /// Holds requests waiting on a reauthentication that is in progress; it is non-null exactly
    /// while a reauthentication callback is outstanding, which is how ResolveSessionErrors knows to
    /// append rather than start another attempt. There is one list for the whole monitor, not one
    /// per link.
    /// </summary>
    private List<SelnoRelRequest> m_RequestsToBeSentAfterSessionResolution;

    public delegate void ConnectivityStatusChangeDelegate(BasicSelnoRelter selnoRelter);
    public delegate void AttemptSessionReauthenticationDelegate(AuthenticatedSelnoRelter selnoRelter, System.Action<bool> sessionReauthenticationComplete);

    /// <summary>
    /// Per-server connectivity state: the online flag, the poll timestamp, the seed endpoints, and
    /// the events and reauthentication handler that other code attaches.
    /// </summary>
    public class SelnoRelterLink
    {
        /// <summary>
        /// Whole seconds of realtimeSinceStartup at the last poll; 0 means poll on the next Update,
        /// which is why OnResponseCallback zeroes it when the network looks down.
        /// </summary>
        public float LastPollTime;
        public BasicSelnoRelter SelnoRelter;
        public AttemptSessionReauthenticationDelegate OnSessionRequiresReauthentication;
        public event ConnectivityStatusChangeDelegate OnConnectionUp;
        public event ConnectivityStatusChangeDelegate OnConnectionDown;
        /// <summary>
        /// Copy of the endpoint list captured by EnableRibbit; each GetServerList result resets
        /// endpointUrls back to these before adding the returned servers, so servers learned in
        /// earlier polls do not pile up.
        /// </summary>
        public List<string> InitialSeeds;
        /// <summary>
        /// Null until the first transition; CurrentlyOnline reads null as offline, while
        /// SetToOfflineMode treats null as a change and so still fires OnConnectionDown on the
        /// first failure.
        /// </summary>
        private bool? _CurrentlyOnline;
        private bool _SupportsRibbit;

        public bool CurrentlyOnline
        {
            get { return _CurrentlyOnline ?? false; }
        }

        public bool SupportsRibbit
        {
            get
            {
                return _SupportsRibbit;
            }
        }

        /// <summary>
        /// Marks the link as pollable through GetServerList and snapshots the current endpoints as
        /// seeds; SelnoRelter must already be set. It returns the link so it can be chained after
        /// LinkSelnoRelter.
        /// </summary>
        public SelnoRelterLink EnableRibbit()
        {
            _SupportsRibbit = true;
            InitialSeeds = new List<string>(SelnoRelter.endPointUrls.ToArray());
            return this;
        }

        /// <summary>
        /// Fires OnConnectionUp only on a transition from offline or unknown, so a run of
        /// successful polls raises it once.
        /// </summary>
        public void SetToOnlineMode()
        {
            if (!CurrentlyOnline)
            {
                MoonBug.Log("[Connectivity] Connection has come up.");
                _CurrentlyOnline = true;
                if (OnConnectionUp != null)
                {
                    OnConnectionUp(SelnoRelter);
                }
                else
                {
                    MoonBug.LogWarning("[Connectivity] OnConnectionUp has no listeners.");
                }

            }
        }

        public void SetToOfflineMode()
        {
            if (_CurrentlyOnline == false)
            {
                MoonBug.Log("[Connectivity] Connection is still down.");
            }
            else { 
                MoonBug.Log("[Connectivity] Connection has gone down.");
                _CurrentlyOnline = false;
                if (OnConnectionDown != null)
                {
                    OnConnectionDown(SelnoRelter);
                }
                else
                {
                    MoonBug.LogWarning("[Connectivity] OnConnectionDown has no listeners.");
                }
            }
        }

        /// <summary>
        /// Runs for each batch of responses on the linked server. A request with neither an error
        /// nor a response counts as a network failure; SessionAuthenticationError requests are
        /// pulled out for reauthentication and later resending. For example, with three requests
        /// where one has nothing, one has a session error and one succeeded, the link goes offline,
        /// one request goes to ResolveSessionErrors and two are passed to continueProcessing.
        /// </summary>
        public void OnResponseCallback(SelnoRelRequest[] requests, BasicSelnoRelter.HandleCallbacksDelegate continueProcessing)
        {
            var handleAfter = new List<SelnoRelRequest>(requests);
            bool networkDown = false, sessionProblem = false;
            
            var sessionReqs = new List<SelnoRelRequest>();

            for(int i = 0; i < requests.Length; i ++)
            {

                if (requests[i].selnorelError == null && requests[i].selnorelResponse == null)
                {
                    networkDown = true;
                }
                if(requests[i].selnorelError != null && requests[i].selnorelError is SessionAuthenticationError)
                {
                    sessionProblem = true;
                    sessionReqs.Add(requests[i]);
                    handleAfter.Remove(requests[i]);
                }
            }
            
            if (networkDown)
            {
                SetToOfflineMode();
                LastPollTime = 0; // So if we're back up, the connectivity monitor won't wait too long to determine that
            }

            if (sessionProblem)
            {
                sessionProblem = true;
                Instance.ResolveSessionErrors(this, sessionReqs.ToArray());
            }

            // If every request in the batch was a session error, continueProcessing is not called
            // at all.
            if(handleAfter.Count > 0)
            {
                continueProcessing(handleAfter.ToArray());
            }
        }
    }


    /// <summary>
    /// Asks for the offline indicator only when the caller has flagged a displayable zone and the
    /// link is not online; this is re-evaluated whenever the zone flag is set or the link goes up
    /// or down.
    /// </summary>
    public class IndicatorController
    {
        public delegate void DisplayStatusChangeDelegate(bool showIndicator);

        public event DisplayStatusChangeDelegate OnDisplayStatusChange;

        private SelnoRelterLink _SelnoRelterLink;
        private bool _IsInsideDisplayableZone;

        public bool IsInsideDisplayableZone
        {
            get { return _IsInsideDisplayableZone; }
            set
            {
                _IsInsideDisplayableZone = value;
                // Raised even when the value is unchanged, so listeners can receive the same state
                // twice.
                StatusChangeOccured();
            }
        }

        public IndicatorController(SelnoRelterLink selnoRelterLink)
        {
            selnoRelterLink.OnConnectionDown += OnConnectionChanged;
            selnoRelterLink.OnConnectionUp   += OnConnectionChanged;
            _SelnoRelterLink = selnoRelterLink;
        }

        private void OnConnectionChanged(BasicSelnoRelter selnoRelter)
        {
            StatusChangeOccured();
        }

        private void StatusChangeOccured()
        {
            if (OnDisplayStatusChange == null)
            {
                return;
            }
            if (_IsInsideDisplayableZone && !_SelnoRelterLink.CurrentlyOnline)
            {
                OnDisplayStatusChange(true);
            }
            else
            {
                OnDisplayStatusChange(false);
            }
        }
        
    }

    public override void Awake()
    {
        base.Awake();
        _linkedSelnoRelters = new List<SelnoRelterLink>();
    }

    /// <summary>
    /// Subscribes the new link to the server's response hook so every response passes through
    /// OnResponseCallback; EnableRibbit must be called on the result, otherwise each poll only logs
    /// a warning.
    /// </summary>
    public SelnoRelterLink LinkSelnoRelter(BasicSelnoRelter selnoRelter)
    {
        var link = new SelnoRelterLink();
        link.SelnoRelter = selnoRelter;
        link.SelnoRelter.OnResponseReceivedForRequests += link.OnResponseCallback;
        _linkedSelnoRelters.Add(link);
        return link;
    }

    void Update()
    {
        for(int i = 0; i < _linkedSelnoRelters.Count; i ++)
        {
            var item = _linkedSelnoRelters[i];
            // A LastPollTime of 0 forces a poll. With a 30-second interval, a poll at 12.7s stores
            // 12, so the next poll happens once realtimeSinceStartup passes 42.
            if(Time.realtimeSinceStartup - item.LastPollTime > PollingIntervalInSeconds || item.LastPollTime == 0)
            {
               PollSelnoRelter(item);
            }
        }
    }

    private void PollSelnoRelter(SelnoRelterLink link, System.Action<bool> HasInternetCallback = null)
    {
        link.LastPollTime = (int)Time.realtimeSinceStartup;
        // Truncating to int gives 0 during the first second; storing 0.1 keeps Update from
        // treating the link as never polled and polling it every frame.
        if(link.LastPollTime == 0)
        {
            link.LastPollTime = 0.1f;
        }
        if(link.SupportsRibbit)
        {
            var getServerList = new GetServerList();

            // networkErrorAsSelnoRelError makes a network failure arrive as a
            // SelnorelNetworkAccessError, so the callback below can tell it apart by type.
            link.SelnoRelter.Send(getServerList, new BasicSelnoRelter.Options
            {
                networkErrorAsSelnoRelError = true // For this request, let's turn network errors into selnorelerrors
            });
            
            getServerList.selnorelRequestCompleteCallback = (req) =>
            {
                if (req.selnorelError != null)
                {
                    if (req.selnorelError is SelnorelNetworkAccessError)
                    {
                        // Network is down
                        link.SelnoRelter.endPointUrls = new List<string>(link.InitialSeeds.ToArray());
                        // A network failure also restores the seed endpoint list, dropping the
                        // servers learned from earlier polls.
                        link.SetToOfflineMode();
                    }
                    else if (req.selnorelError is SessionAuthenticationError)
                    {
                        MoonBug.Log("[Connectivity] Session error - may be in need of re-authentication.");
                        ResolveSessionErrors(link, new[] { req });
                    }
                    else
                    {
                        Debug.LogError("[Connectivity] An unknown connection error has occurred while updating the load balancing list.");
                    }
                    // Any error, including a session error, reports no internet to the caller.
                    if(HasInternetCallback != null)
                    {
                        HasInternetCallback.Invoke(false);
                    }
                }
                else
                {
                    var gslr = (GetServerListResponse)req.selnorelResponse;

                    // Rebuilds the endpoint list from the seeds plus the servers in this response.
                    link.SelnoRelter.endPointUrls = new List<string>(link.InitialSeeds.ToArray());

                    for(int i = 0; i < gslr.serverList.Length; i ++)
                    {
                        link.SelnoRelter.SafelyAddEndpoint(gslr.serverList[i]);
                    }
                    // Each successful poll also aligns local time with the server's clock.
                    SelnoRelTime.SynchroniseWithServerTime(gslr.dateTime);
                    link.SetToOnlineMode();
                    if(HasInternetCallback != null)
                    {
                        HasInternetCallback.Invoke(true);
                    }
                }
            };
        } 
        else
        {
            MoonBug.LogWarning("[Connectivity] Non-ribbit clusters are not currently supported - skipping SelnoRelter");
        }
    }

    /// <summary>
    /// Polls Primary at once regardless of the interval and reports true or false through the
    /// callback when GetServerList completes; this also restarts Primary's interval timer. If
    /// Primary does not support Ribbit, the callback is never invoked.
    /// </summary>
    public void CheckForInternetConnectionInstantly(System.Action<bool> hasInternetCallback)
    {
        PollSelnoRelter(Primary, hasInternetCallback);
    }

    /// <summary>
    /// Returns false, leaving the requests unsent, when the link's server is not an
    /// AuthenticatedSelnoRelter or no reauthentication handler is set. Otherwise the requests join
    /// the shared queue, and only the first caller starts reauthentication. When the handler's
    /// callback runs, success resends the whole queue and failure takes the link offline; either
    /// way the queue is cleared, so the next error starts a fresh attempt.
    /// </summary>
    private bool ResolveSessionErrors(SelnoRelterLink link, SelnoRelRequest[] requests)
    {
        var authSelnoRelter = link.SelnoRelter as AuthenticatedSelnoRelter;
        if (authSelnoRelter == null ) {
            Debug.LogError("[Connectivity] ResolveSessionErrors called on SelnoRelter which is not of type AuthenticatedSelnoRelter.");
            return false;
        }
       
        // Set session to null so if we try _again_ we _really_ get a new one.
        authSelnoRelter.Session = null;

        if (link.OnSessionRequiresReauthentication != null)
        {
            // If there's already a re-authentication attempt in progress, just append our requests into its handleafter and forget any action on it
            if (m_RequestsToBeSentAfterSessionResolution != null)
            {
                m_RequestsToBeSentAfterSessionResolution.AddRange(requests);
            }
            else
            {
                m_RequestsToBeSentAfterSessionResolution = new List<SelnoRelRequest>();
                m_RequestsToBeSentAfterSessionResolution.AddRange(requests);

                link.OnSessionRequiresReauthentication(authSelnoRelter, success =>
                {
                    if (success)
                    {
                        // Resends through the link that started the attempt, including any
                        // requests appended by other links while it was pending.
                        link.SelnoRelter.Send(m_RequestsToBeSentAfterSessionResolution.ToArray(), new BasicSelnoRelter.Options());
                    }
                    else
                    {
                        Debug.LogError("[Connectivity] OnSessionRequiresReauthentication handler was unable to restore session validity.");
                        link.SetToOfflineMode();
                    }
                    m_RequestsToBeSentAfterSessionResolution = null;
                });
            }
            return true;
        }
        else
        {
            MoonBug.LogWarning("[Connectivity] OnSessionRequiresReauthentication has no listeners.");
            return false;
        }

    }
}
