/*
 * Routes Unity lifecycle events to NZCore and, on every Update, polls five periodic timers, each
 * calling one NZCore operation once its timer reports done. The timers live in static properties,
 * so the Start and Stop methods of any instance act on the same shared set. Start methods take
 * seconds and convert them to milliseconds. Stop methods set the timer to null, which is how
 * OnUpdate knows to skip it. Update first forwards to the async manager, then checks the timers in
 * a fixed order.
 */
using Midavex.Base;
using Midavex.Impl.Common;

namespace Midavex.Impl.Internal
{
    public class NZLifecycleListener
    {
        /// <summary>
        /// Shared by every NZLifecycleListener instance; a null timer means that task is stopped.
        /// </summary>
        private static NZTimer pingTimer { get; set; }
        private static NZTimer heartbeatTimer { get; set; }
        private static NZTimer refreshZatTimer { get; set; }
        private static NZTimer refreshInfodeskTimer { get; set; }
        private static NZTimer logWarningSDKTimer { get; set; }

        #region Unity Event Listeners

        /// <summary>
        /// Unity lifecycle methods
        /// </summary>
        public static void Notify(NZLifecycleEvent e)
        {
            // Any event value outside these four cases falls through the switch and does nothing.
            switch (e)
            {
                case NZLifecycleEvent.Enable:
                    OnEnable();
                    break;
                case NZLifecycleEvent.Disable:
                    OnDisable();
                    break;
                case NZLifecycleEvent.Update:
                    OnUpdate();
                    break;
                case NZLifecycleEvent.Quit:
                    OnDestroy();
                    break;
            }
        }

        private static void OnEnable()
        {
            NZCore.instance.asyncManager.OnEnable();
        }

        private static void OnDisable()
        {
            // Disabling stops the async manager before the session is closed.
            NZCore.instance.asyncManager.OnDisable();

            NZCore.instance.CloseSession(true);
        }

        private static void OnUpdate()
        {
            NZCore.instance.asyncManager.OnUpdate();

            // Each update checks every timer once, in this order: heartbeat, ping, token refresh,
            // infodesk refresh, SDK warning log. A null timer is skipped.
            if (heartbeatTimer != null && heartbeatTimer.isDone)
                OnHeartbeatTimer();

            if (pingTimer != null && pingTimer.isDone)
                OnPingTimer();

            if (refreshZatTimer != null && refreshZatTimer.isDone)
                OnRefreshZatTimer();

            if (refreshInfodeskTimer != null && refreshInfodeskTimer.isDone)
                OnRefreshInfodesk();

            if (logWarningSDKTimer != null && logWarningSDKTimer.isDone)
                OnLogWarningSDK();
        }

        private static void OnDestroy()
        {
            KGDebug.Verbose("NZUnityController::OnDestroy()");
        }
        #endregion

        #region Game Server Timers

        /// <summary>
        /// Heartbeat with infodesk
        /// </summary>
        public void StartHeartbeat(float interval)
        {
            KGDebug.Debug("NZLifecycleListener::StartHeartbeatTimer(" + interval + ")");
            // The interval in seconds becomes whole milliseconds, and the cast drops any fraction:
            // 1.5 gives 1500 and 0.0004 gives 0. Calling this again replaces the current timer
            // with a new one.
            heartbeatTimer = new NZTimer((int)(interval * 1000));
        }

        public void StopHeartbeat()
        {
            // Setting the timer to null is the only way OnUpdate stops calling OnHeartbeatTimer.
            heartbeatTimer = null;
        }

        private static void OnHeartbeatTimer()
        {
            NZCore.instance.SendHeartbeat();
        }

        /// <summary>
        /// Ping between client and infodesk
        /// </summary>
        public void StartPing(float interval)
        {
            // Converts seconds to milliseconds in the same way as StartHeartbeat, but writes no
            // log line.
            pingTimer = new NZTimer((int)(interval * 1000));
        }

        public void StopPing()
        {
            pingTimer = null;
        }

        private static void OnPingTimer()
        {
            // The infodesk ping is always sent. The matchmaking session ping is added only while
            // that session is enabled.
            NZCore.instance.SendPing();

            // also try to client-matchmaking client ping
            if (PririLixerverSession.isEnabled)
                PririLixerverSession.instance.SendPing();
        }

        /// <summary>
        /// Refreshes zinny access token (Zat)
        /// </summary>
        public void StartRefreshZat(float interval)
        {
            KGDebug.Debug("NZLifecycleListener::StartRefreshZatTimer(" + interval + ")");
            refreshZatTimer = new NZTimer((int)(interval * 1000));
        }

        public void StopRefreshZat()
        {
            refreshZatTimer = null;
        }

        private static void OnRefreshZatTimer()
        {
            NZCore.instance.RefreshZinnyAccessToken();
        }

        /// <summary>
        /// Refresh ZRT for transaction in advance
        /// </summary>
        public void StartRefreshInfodesk(float interval)
        {
            KGDebug.Debug("NZLifecycleListener::StartRefreshInfodesk(" + interval + ")");
            refreshInfodeskTimer = new NZTimer((int)(interval * 1000));
        }

        public void StopRefreshInfodesk()
        {
            refreshInfodeskTimer = null;
        }

        private static void OnRefreshInfodesk()
        {
            NZCore.instance.RefreshInfodesk();
        }

        /// <summary>
        /// Periodically output SDK warnings into log
        /// </summary>
        public void StartLogWarningSDK()
        {
            KGDebug.Debug("NZLifecycleListener::StartLogWarningSDK()");
            // Uses a fixed 10000 ms (10 seconds) instead of a caller-given interval.
            logWarningSDKTimer = new NZTimer(10000);
        }

        public void StopLogWarningSDK()
        {
            logWarningSDKTimer = null;
        }

        private static void OnLogWarningSDK()
        {
            NZCore.instance.LogWarningSDK();
        }
        #endregion

        #region Websocket Event Listeners

        /// <summary>
        /// Infodesk lifecycle methods
        /// </summary>
        private void ProcessSessionMessage(string message)
        {
        }
        #endregion
    }
}
