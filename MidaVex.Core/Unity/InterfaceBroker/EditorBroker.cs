/*
 * Looks up the editor SDK's InterfaceBrokerManager by reflection once, in the constructor, and
 * keeps delegates that call its RequestSync and RequestAsync with the request's Tube-protocol
 * JSON. Synchronous calls parse the reply directly. Asynchronous ones go through a request pool:
 * its OnRequest sends them, and their replies come back through OnResponse. Parsed replies marked
 * as notifications also go to the notification handler. When the editor SDK is absent or a call
 * throws, a failure reply is built as JSON, so callers still get an ordinary TubeResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MidaVex.Core.Unity.InterfaceBroker
{
    // Editor broker: hands the request JSON to the editor SDK's InterfaceBrokerManager, found by reflection.
    // Without the editor SDK every request is answered at once with NotSupported.
    internal sealed class EditorBroker : IBroker
    {
        private static readonly string TAG = "EditorBroker";
        private static readonly int NotSupported = 5001;

        /// <summary>
        /// These stay null when the editor SDK was not found; both request paths check for that
        /// before calling.
        /// </summary>
        private Func<string, string> RequestSyncExt { get; set; }
        private Action<string, Action<string>> RequestAsyncExt { get; set; }
        private NotificationHandler NotiHandler { get; set; }
        private EditorRequestPool Pool { get; set; }

        public EditorBroker()
        {
            GameLog.Verbose(TAG, "Constructor");
            // Created before the lookup so they exist even when the constructor returns early.
            Pool = new EditorRequestPool(this);
            NotiHandler = new NotificationHandler();

            // Searches every loaded assembly by full type name and takes the first match.
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(x => x.GetType("MidaVex.Editor.Core.Unity.InterfaceBroker.InterfaceBrokerManager"))
                .FirstOrDefault(x => x != null);
            // The type must expose a public static Instance property; a missing type, a missing
            // property or a null value each end the lookup.
            var instance = type?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            if (instance == null)
            {
                GameLog.Information(TAG, "Constructor - the editor SDK doesn't exist.");
                return;
            }

            // InvokeMember wraps an exception thrown by the target in a TargetInvocationException,
            // and that is what the callers' catch blocks receive.
            RequestSyncExt = (json) => (string)type.InvokeMember("RequestSync",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, instance, new object[] { json });
            RequestAsyncExt = (json, onResponse) => type.InvokeMember("RequestAsync",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, instance, new object[] { json, onResponse });
        }

        public TubeResult SynchronousRequest(TubeRequest request)
        {
            GameLog.Verbose(TAG, $"SynchronousRequest: {request}");
            // Without the editor SDK the reply is built locally as JSON and then parsed like a
            // real one.
            if (RequestSyncExt == null)
                return TubeResult.CreateFromJson(FailureReply(request, NotSupported, $"Not supported: {request.Scheme}"));
            try
            {
                return TubeResult.CreateFromJson(RequestSyncExt(request.BuildForTubeProtocol()));
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return TubeResult.CreateFromException($"{TAG}::SynchronousRequest", e);
            }
        }

        public void AsynchronousRequest(TubeRequest request, Action<TubeResult> callback)
        {
            GameLog.Verbose(TAG, $"AsynchronousRequest: {request}");
            Pool.Request(request, callback);
        }

        public void RegisterNotiHandler(string uri, Action<TubeResult> callback)
        {
            NotiHandler.RegisterNotificationHandler(uri, callback);
        }

        public void UnregisterNotiHandler(string uri)
        {
            NotiHandler.UnregisterNotificationHandler(uri);
        }

        public void OnResponse(string response)
        {
            GameLog.Verbose(TAG, "OnResponse: " + response);
            // Empty replies are dropped and never reach the pool.
            if (string.IsNullOrEmpty(response))
                return;

            Pool.ProcessResponse(response);
        }

        public void OnNotification(TubeResult result)
        {
            NotiHandler.Notify(result);
        }

        private static string FailureReply(TubeRequest request, int code, string message)
        {
            // The resulting shape is [scheme, {"txNo": n}, {"code": code, "message": message,
            // "content": {}}].
            return JsonUtil.ObjectToJson(new List<object>
            {
                request.Scheme,
                new Dictionary<string, object> { { "txNo", request.TxNo } },
                new Dictionary<string, object> { { "code", code }, { "message", message }, { "content", new Dictionary<string, object>() } }
            });
        }

        private class EditorRequestPool : RequestPool
        {
            private EditorBroker parent;

            public EditorRequestPool(EditorBroker _parent)
            {
                parent = _parent;
            }

            public override void OnRequest(TubeRequest request)
            {
                // With no editor SDK, the failure reply goes straight back through OnResponse, so
                // the pool receives an answer without any request being sent.
                if (parent.RequestAsyncExt == null)
                {
                    parent.OnResponse(FailureReply(request, NotSupported, $"Not supported: {request.Scheme}"));
                    return;
                }
                try
                {
                    // parent.OnResponse is the reply callback; the editor SDK calls it with the
                    // reply JSON.
                    parent.RequestAsyncExt(request.BuildForTubeProtocol(), parent.OnResponse);
                }
                catch (Exception e)
                {
                    GameLog.Exception(e);
                    parent.OnResponse(FailureReply(request, TubeResult.ApiResultCode.ClientException, e.Message));
                }
            }

            public override TubeResult OnResponse(string response)
            {
                var result = TubeResult.CreateFromJson(response);
                // Notifications are passed to the registered handlers and are still returned to
                // the pool.
                if (result.IsNotiMessage)
                    parent.OnNotification(result);
                return result;
            }
        }
    }
}
