/*
 * Tracks the connection type reported by an injected component and republishes it in two forms. A
 * raw IsConnected value is raised through ConnectivityChangedEvent on each reported change. A
 * display value is sent through RateLimitedConnectivityCallback. Start must be called once to
 * initialise the component, subscribe to it and push the current state as a change from None.
 * Going offline updates the display value at once. Coming online defers the update on a
 * thread-pool work item until five seconds after the previous change, then re-reads the component.
 * Changes that lasted long enough are also recorded as troubleshooting events.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Threading;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public class ConnectivityService
    {
        /// <summary>
        /// Time of the previous reported change. It gives how long the old state lasted and
        /// shortens the online delay. It is set at construction, so the first change measures from
        /// then.
        /// </summary>
        private DateTime _timeAtLastConnectionChange;

        /// <summary>
        /// Starts true, so online is shown until the first status arrives.
        /// </summary>
        public bool IsConnectedForDisplay { get; private set; } = true;
        public bool IsConnected { get; private set; } = true;
        /// <summary>
        /// Set while a queued work item sleeps, so online events during the wait do not queue
        /// another item.
        /// </summary>
        private bool _threadRunning = false;

        public event Action<bool> ConnectivityChangedEvent;
        /// <summary>
        /// A public field, so assigning it replaces any earlier handler rather than adding one.
        /// </summary>
        public Action<bool> RateLimitedConnectivityCallback;
        private IConnectivityComponent _connectivityComponent;

        /// <summary>
        /// 5000 ms minimum gap between a change and the delayed online display update.
        /// </summary>
        private const int RateLimitMilliseconds = 1000 * 5;
        private const int ConnectionDelayMilliseconds = 200;
        private const int OfflineLoggingDelayMilliseconds = 3000;

        public ConnectivityService(IConnectivityComponent connectivityComponent)
        {
            _connectivityComponent = connectivityComponent;
            _timeAtLastConnectionChange = DateTime.Now;

        }

        public void Start()
        {
            _connectivityComponent.Initialise();
            _connectivityComponent.ConnectionStatusChanged += ConnectionStatusChanged;
            // Feeds the current type through the normal handler as a change from None. A connected
            // start therefore logs "Time offline", measured from construction, if more than 200 ms
            // have passed.
            ConnectionStatusChanged(_connectivityComponent, new ConnectionStatusChangeEventArgs(ConnectionType.None, _connectivityComponent.ConnectionType));
        }

        public void ConnectionStatusChanged(object sender, ConnectionStatusChangeEventArgs e)
        {
            TimeSpan timeSinceLastConnectionChange = (DateTime.Now - _timeAtLastConnectionChange);
            _timeAtLastConnectionChange = DateTime.Now;

            IsConnected = e.NewType != ConnectionType.None;

            if (IsConnected)
            {
                if (!_threadRunning)
                {
                    // Example: a change 1200 ms after the previous one sleeps 3800 ms. A change
                    // 6000 ms after it gets Max(0, -1000) = 0 and updates at once on the pool
                    // thread.
                    ThreadPool.QueueUserWorkItem((w) =>
                    {
                        // Checked again inside the item, because another event may have queued an
                        // item before the flag was set.
                        if (_threadRunning)
                        {
                            return;
                        }

                        _threadRunning = true;
                        Thread.Sleep(Math.Max(0, RateLimitMilliseconds - (int)timeSinceLastConnectionChange.TotalMilliseconds));
                        _threadRunning = false;

                        // Reads the component's current type, not e.NewType, so a drop during the
                        // sleep keeps the display offline.
                        IsConnectedForDisplay = _connectivityComponent.ConnectionType != ConnectionType.None;
                        RateLimitedConnectivityCallback?.Invoke(IsConnectedForDisplay);
                    });
                }
            }
            else
            {
                IsConnectedForDisplay = false;
                RateLimitedConnectivityCallback?.Invoke(IsConnectedForDisplay);
            }

            // Raised on the caller's thread for every change, including a switch between two
            // connected types, before any delayed display update.
            ConnectivityChangedEvent?.Invoke(IsConnected);

            ConnectedStateLogging(e.OldType, e.NewType, timeSinceLastConnectionChange);
        }

        void ConnectedStateLogging(ConnectionType oldType, ConnectionType newType, TimeSpan timeSpan)
        {
            if (IsConnected)
            {

                // A switch such as one connected type to another logs "Connection available" plus
                // the time spent on the old type. A repeat of the same type, or a change within
                // 200 ms of the last, is not logged.
                if (newType != oldType && timeSpan > TimeSpan.FromMilliseconds(ConnectionDelayMilliseconds))
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.General, "Connection available", newType.Description());

                    if (oldType != ConnectionType.None)
                    {
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.General, $"Time connected to {oldType.Description()}", timeSpan.GetHumanReadableTimeSpan());
                    }
                    else
                    {
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.General, $"Time offline", timeSpan.GetHumanReadableTimeSpan());
                    }
                }
            }
            // Offline
            else
            {
                // The online state must have lasted over 3000 ms: a drop after 2 s online is not
                // logged, one after 4 s is.
                if (timeSpan > TimeSpan.FromMilliseconds(OfflineLoggingDelayMilliseconds))
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.General, "Connection lost", oldType.Description());

                    if (oldType != ConnectionType.None)
                    {
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.General, $"Time connected to {oldType.Description()}", timeSpan.GetHumanReadableTimeSpan());
                    }
                }
            }
        }

        /// <summary>
        /// Sets both values and fires both notifications at once, bypassing the delay. It leaves
        /// the component and timestamp untouched, so the next real status change overrides it.
        /// </summary>
        public void ForceOnlineStatus(bool online = true)
        {
            IsConnected = online;
            IsConnectedForDisplay = online;
            RateLimitedConnectivityCallback?.Invoke(IsConnectedForDisplay);

            ConnectivityChangedEvent?.Invoke(IsConnected);
        }
    }
}
