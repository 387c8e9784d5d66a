/*
 * Runs a periodic heartbeat on a System.Threading.Timer: each tick sends a numbered presence
 * message without waiting for a reply, then starts a token refresh through AuthManager.
 * StartHeartbeat and StopHeartbeat share one lock around the timer, and a tick stops the timer
 * itself once the platform login is gone. By default the heartbeat API has only a session URI;
 * UseHttpHeartbeat adds an HTTP URI and a fixed interval.
 */
using MidaVex.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Server.WebSocket;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Authentication;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace MidaVex.Editor.SDK.Service
{
    internal static class HeartbeatService
    {
        private static readonly string TAG = typeof(HeartbeatService).Name;
        private static readonly ServerApiInfo heartbeatApiInfo;
        /// <summary>
        /// Used as the timer period in milliseconds. It stays 0 until Infodesk or UseHttpHeartbeat
        /// sets it, and a zero period makes the timer fire only once.
        /// </summary>
        public static long HeartbeatInterval { get; set; }

        private static readonly string heartbeatOpenApi;

        private static Timer heartbeatTimer;
        private static readonly object _lock = new object();

        /// <summary>
        /// Raised atomically for each heartbeat, so the first message after a fresh start carries
        /// 1.
        /// </summary>
        private static long sequenceId;
        static HeartbeatService()
        {
            heartbeatApiInfo = new ServerApiInfo($"presence://v2/player/heartbeat", ServerConstants.NotUsed, HttpMethod.Post);
            
            heartbeatOpenApi = $"v3/player/heartbeat";
        }

        public static void UseHttpHeartbeat()
        {
            // Changes the shared API info, so every later heartbeat has an HTTP URI; 120000 ms is
            // a two-minute interval.
            heartbeatApiInfo.OpenApiUri = heartbeatOpenApi;
            HeartbeatInterval = 120000L;
        }

        public static void StartHeartbeat()
        {
            if (LazySingleton<SdkManager>.Instance.Infodesk == null)
            {
                GameLog.Warning(TAG, "StartHeartbeat - Doesn't get Infodesk Data");
                return;
            }

            lock (_lock)
            {
                // A reconnect flag set by SdkManager is used up here: it is cleared, and the
                // running timer is left as is.
                if (WebSocketManager.Instance.IsReconnect)
                {
                    WebSocketManager.Instance.IsReconnect = false;
                    return;
                }

                // A restart keeps the sequence counting on; only a start with no existing timer
                // resets it to 0.
                if (heartbeatTimer != null)
                {
                    StopHeartbeat();
                }
                else
                {
                    sequenceId = 0L;
                }

                // A due time of 0 sends the first heartbeat at once, then one every
                // HeartbeatInterval milliseconds.
                heartbeatTimer = new Timer(ExecuteTask, null, 0, HeartbeatInterval);
            }
        }

        public static void StopHeartbeat()
        {
            lock (_lock)
            {
                heartbeatTimer?.Dispose();
                heartbeatTimer = null;
            }
        }

        private static void ExecuteTask(object state)
        {
            SendHeartbeat();
            // The token refresh is started on each tick without being awaited.
            LazySingleton<AuthManager>.Instance.RefreshTokenAsync();
        }

        private static void SendHeartbeat()
        {
            GameLog.Verbose(TAG, $"SendHeartbeat - {LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn}");

            // Once the login ends, the heartbeat ends too; the timer is disposed from inside its
            // own callback.
            if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn)
            {
                StopHeartbeat();
                return;
            }

            var body = new Dictionary<string, dynamic>()
            {
                {ServerConstants.keySequence, Interlocked.Increment(ref sequenceId) },
                {ServerConstants.keyAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId},
                {ServerConstants.keyPlayerId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId},
                {ServerConstants.keyMarket, LazySingleton<SdkManager>.Instance.Configuration.Market},
                {ServerConstants.keyOs, LazySingleton<LocaleManager>.Instance.Os},
                {ServerConstants.keyCountry, LazySingleton<LocaleManager>.Instance.CountryCode },
                {ServerConstants.keyHeartbeatIntervals, HeartbeatInterval },
                {ServerConstants.keyClientTime, TimeUtil.CurrentTimeMillis()}
            };

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(heartbeatApiInfo)
                .AddBody(body)
                .Build();

            // Sent over the WebSocket protocol with no response expected, so nothing comes back to
            // the tick.
            ServerManager.Instance.SendRequestWithoutResponse(serverRequest, ServerManager.ProtocolType.WebSocket);
        }
    }
}
