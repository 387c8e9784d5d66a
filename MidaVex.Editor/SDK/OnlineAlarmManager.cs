/*
 * Runs at most one repeating notice at a time, identified by a notification ID, and writes its
 * message through GameLog.Information on every tick until its end time has passed. Start and stop
 * share one static lock, so a new notice replaces the running one, while a stop for a different ID
 * does nothing. The timer callback runs on a thread-pool thread and stops the notice itself once
 * the current time is past endTime.
 */
using MidaVex.Core;
using MidaVex.Editor.Core.Util;
using System;
using System.Threading;

namespace MidaVex.Editor.SDK
{
    internal class OnlineAlarmManager : LazySingleton<OnlineAlarmManager>
    {
        private static readonly string TAG = typeof(OnlineAlarmManager).Name;
        private static readonly object _lock = new object();

        private Timer onlineAlarmTimer;
        private string currentNotificationId = string.Empty;

        public class OnlineAlarmEventArgs : EventArgs
        {
            public string NotificationId { get; set; }

            public OnlineAlarmEventArgs(string notificationId)
            {
                NotificationId = notificationId;
            }
        }

        //----------------------------------------------------------------------------------
        // 온라인 알람 타이머 
        //----------------------------------------------------------------------------------
        public void StartOnlineAlarmTimer(string notificationId, string message, long interval, long startTime, long endTime)
        {
            lock (_lock)
            {
                // Restarting with the same ID, compared without regard to case, is ignored so its
                // schedule is not reset; any other ID stops and replaces the running timer.
                if (onlineAlarmTimer != null)
                {
                    if (string.Equals(notificationId, currentNotificationId, StringComparison.OrdinalIgnoreCase))
                    {
                        GameLog.Warning(TAG, "StartOnlineAlarmTimer - Already started.");
                        return;
                    }
                    StopOnlineAlarmTimer(currentNotificationId);
                }
                currentNotificationId = notificationId;
                long currentTime = TimeUtil.CurrentTimeMillis();
                // All times are in TimeUtil.CurrentTimeMillis milliseconds. With a start 5000 ms
                // away and an interval of 60000, the notice logs at 5 s, 65 s, 125 s and so on. A
                // past start logs once now and then waits a full interval, and a start equal to
                // now just waits one interval.
                long dueTime = interval;
                if (startTime > currentTime)
                {
                    dueTime = startTime - currentTime;
                }
                else if (startTime < currentTime)
                {
                    GameLog.Information(TAG, message ?? "");
                }

                // The end check uses the endTime captured at start, and the first tick after it
                // stops the timer instead of logging; the stop uses the notificationId this timer
                // was started with. An interval of 0 makes System.Threading.Timer fire only once.
                onlineAlarmTimer = new Timer((object _) =>
                {
                    if (TimeUtil.CurrentTimeMillis() > endTime)
                    {
                        StopOnlineAlarmTimer(notificationId);
                    }
                    else
                    {
                        GameLog.Information(TAG, message ?? "");
                    }
                }, null, dueTime, interval);
            }
        }

        /// <summary>
        /// A null or empty ID means the current notice, and an ID that does not match it, ignoring
        /// case, leaves everything running. Clearing currentNotificationId afterwards lets the same
        /// ID be started again.
        /// </summary>
        public void StopOnlineAlarmTimer(string notificationId = null)
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(notificationId)) notificationId = currentNotificationId;
                if (!string.Equals(notificationId, currentNotificationId, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                if (onlineAlarmTimer != null)
                {
                    onlineAlarmTimer.Dispose();
                    onlineAlarmTimer = null;
                }
                currentNotificationId = string.Empty;
            }
        }

        /// <summary>
        /// Does nothing; the timer is created only by StartOnlineAlarmTimer.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
