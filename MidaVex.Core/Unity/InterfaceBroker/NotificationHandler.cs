/*
 * Keeps one callback per notification URI in a thread-safe map and dispatches each notification
 * result to the callback registered for its RequestUri.
 */
using System;
using System.Collections.Concurrent;

namespace MidaVex.Core.Unity.InterfaceBroker
{
    internal sealed class NotificationHandler
    {
        private static readonly string TAG = "NotificationHandler";
        private ConcurrentDictionary<string, Action<TubeResult>> NotiHandlers { get; set; }

        public NotificationHandler()
        {
            NotiHandlers = new ConcurrentDictionary<string, Action<TubeResult>>();
        }

        public void RegisterNotificationHandler(string uri, Action<TubeResult> callback)
        {
            // Registering an existing URI replaces the old callback and logs a warning, so only
            // the latest handler receives notifications.
            NotiHandlers.AddOrUpdate(uri, callback, (key, oldValue) =>
            {
                GameLog.Warning(TAG, $"RegisterNotificationHandler - Uri({uri}) already exists");
                return callback;
            });
        }

        public void UnregisterNotificationHandler(string uri)
        {
            Action<TubeResult> unused;
            if (!NotiHandlers.TryRemove(uri, out unused))
            {
                GameLog.Warning(TAG, $"UnregisterNotificationHandler - Failed to remove uri({uri})");
            }
        }

        public void Notify(TubeResult message)
        {
            Action<TubeResult> notiHandler;
            // The handler runs on the calling thread; a URI with no handler only logs a warning,
            // and a stored null callback is skipped.
            if (NotiHandlers.TryGetValue(message.RequestUri, out notiHandler))
                notiHandler?.Invoke(message);
            else
            {
                GameLog.Warning(TAG, $"Notify - Failed to get uri({message.RequestUri})");
            }
        }
    }
}
