/*
 * Picks one broker for the running platform, wraps each call in a TubeRequest and converts every
 * TubeResult into the API's ResponseBody. The broker is created lazily under a lock on first use
 * and kept for the whole session; first use can be SdkGameObject.Awake or an earlier request.
 * Replies that native code sends as strings reach the broker through OnResponse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static MidaVex.Core.RawResult;

namespace MidaVex.Core.Unity.InterfaceBroker
{
    // Sends the API's Tube:// requests through the broker of the platform and hands back the response body.
    internal static class BrokerManager
    {
        private static readonly string TAG = "BrokerManager";
        private static readonly object _lock = new object();
        private static IBroker broker;

        private static IBroker Broker
        {
            get
            {
                // Every access goes through Initialize, so a request made before
                // SdkGameObject.Awake still gets a broker.
                Initialize();
                return broker;
            }
        }

        public static void Initialize()
        {
            // The lock keeps two threads from both seeing null and creating two brokers.
            lock (_lock)
            {
                if (broker != null)
                    return;

                // Order matters here. An iPhone player gets IOSBroker. A Windows player, or an
                // Editor set to use the Windows SDK, gets WindowsBroker. Every other platform, and
                // the Editor without that setting, gets EditorBroker.
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                    broker = new IOSBroker();
                else if (SdkRuntimePlatform.UseWindowsSdk())
                    broker = new WindowsBroker();
                else
                    broker = new EditorBroker();
                GameLog.Debug(TAG, $"Initialize - {broker.GetType().Name}");
            }
        }

        public static ResponseBody RequestSync(string uri, Func<Dictionary<string, object>> args = null)
        {
            // args is a factory, called once here when the request is built; a null factory sends
            // null arguments.
            var result = Broker.SynchronousRequest(new TubeRequest(uri, args?.Invoke()));
            return ToResponseBody(result);
        }

        public static T RequestSyncAndGetResult<T>(string uri, Func<Dictionary<string, object>> args = null)
        {
            return RequestSync(uri, args).GetResult<T>();
        }

        public static void RequestAsync(string uri, Action<ResponseBody> callback)
        {
            RequestAsync(uri, null, callback);
        }

        public static void RequestAsync(string uri, Func<Dictionary<string, object>> args, Action<ResponseBody> callback)
        {
            // The wrapper converts the result before calling back and tolerates a null callback.
            Broker.AsynchronousRequest(new TubeRequest(uri, args?.Invoke()), (result) => callback?.Invoke(ToResponseBody(result)));
        }

        public static void RegisterNotiHandler(string uri, Action<ResponseBody> handler)
        {
            Broker.RegisterNotiHandler(uri, (result) => handler?.Invoke(ToResponseBody(result)));
        }

        public static void UnregisterNotiHandler(string uri)
        {
            Broker.UnregisterNotiHandler(uri);
        }

        public static void OnResponse(string response)
        {
            Broker.OnResponse(response);
        }

        private static ResponseBody ToResponseBody(TubeResult result)
        {
            // A null result or body becomes a ClientException reply. Null Message and Content
            // become empty values, so callers never see them as null, while ResultValue may still
            // be null.
            var body = result?.Body ?? new TubeResult.ResponseBody { Code = TubeResult.ApiResultCode.ClientException };
            return new ResponseBody
            {
                Code = body.Code,
                Message = body.Message ?? string.Empty,
                Content = body.Content ?? new Dictionary<string, object>(),
                ResultValue = body.RawResult
            };
        }
    }
}
