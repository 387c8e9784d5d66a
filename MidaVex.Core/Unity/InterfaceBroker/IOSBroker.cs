/*
 * Bridges requests to a native iOS extension found by reflection when the broker is built.
 * Synchronous requests call the extension directly and parse its JSON reply. Asynchronous ones go
 * through a request pool. The pool stores the callback by transaction number, calls the extension,
 * and hands the reply to the scene object named SdkGameObject on the main thread. Replies fed back
 * through OnResponse are parsed by the pool, notification results go to the notification handler,
 * and the stored callback runs on the main thread.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MidaVex.Core.Unity.InterfaceBroker
{
    internal sealed class IOSBroker : IBroker
    {
        private static readonly string TAG = "IOSBroker";

        /// <summary>
        /// Static, so it is shared by all instances and set by whichever constructor last found the
        /// extension type; it stays null if none was found.
        /// </summary>
        private static Func<string, string> MILATRAInterfaceBrokerRequest { get; set; }
        private IOSRequestPool Pool { get; set; }
        private NotificationHandler NotiHandler { get; set; }

        public IOSBroker()
        {
            GameLog.Verbose(TAG, "Constructor");
            Pool = new IOSRequestPool(this);
            NotiHandler = new NotificationHandler();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.FullName.Contains("MidaVex.IOS"))
                    continue;

                // Only assemblies whose full name contains MidaVex.IOS are searched, and the first
                // matching type is bound; the break then ends the loop, so any later match is
                // ignored.
                var type = assembly.GetTypes()
                    .Where(x => x.Namespace == "MidaVex.IOS")
                    .Where(x => x.Name.Contains("IOSBrokerExt"))
                    .FirstOrDefault();

                if (type != null)
                {
                    // Each call invokes the public static Request method of that type by
                    // reflection, passing the request JSON and casting the reply to string.
                    MILATRAInterfaceBrokerRequest = (json) => {
                            var result = (string)type.InvokeMember("Request",
                            BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
                            null, null, new object[] { json });
                            return result;
                    };

                    break;
                }
            }
        }

        public TubeResult SynchronousRequest(TubeRequest request)
        {
            try
            {
                GameLog.Verbose(TAG, $"SynchronousRequest: {request}");
                // If the delegate was never set, this call throws; like any other failure here, it
                // is logged and returned as an exception result rather than rethrown.
                var result = MILATRAInterfaceBrokerRequest(request.BuildForTubeProtocol());
                return TubeResult.CreateFromJson(result);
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
            GameLog.Verbose(TAG, "RegisterNotiHandler: " + uri);
            NotiHandler.RegisterNotificationHandler(uri, callback);
        }

        public void UnregisterNotiHandler(string uri)
        {
            GameLog.Verbose(TAG, "UnregisterNotiHandler: " + uri);
            NotiHandler.UnregisterNotificationHandler(uri);
        }

        public void OnResponse(string response)
        {
            GameLog.Verbose(TAG, "OnResponse: " + response);

            Pool.ProcessResponse(response);
        }

        public void OnNotification(TubeResult result)
        {
            GameLog.Verbose(TAG, $"OnNotification: {result}");
            NotiHandler.Notify(result);
        }

        private class IOSRequestPool : RequestPool
        {
            private IOSBroker parent;

            public IOSRequestPool(IOSBroker _parent)
            {
                parent = _parent;
            }

            public override void OnRequest(TubeRequest request)
            {
                // Calls the extension on the caller's thread, and a null or empty reply is
                // dropped, so the callback stays pending. A non-empty reply is queued to the main
                // thread and sent with Unity SendMessage to OnResponse methods on the object named
                // SdkGameObject. That step is skipped if no such object exists.
                var response = MILATRAInterfaceBrokerRequest(request.BuildForTubeProtocol());

                if (!string.IsNullOrEmpty(response))
                {
                    AsyncManager.Instance.QueueOnMainThread(() =>
                    {
                        var SdkGameObject = GameObject.Find("SdkGameObject");
                        SdkGameObject?.SendMessage("OnResponse", response);
                    });
                }
            }

            public override TubeResult OnResponse(string response)
            {
                GameLog.Verbose(TAG, "OnResponse: " + response);
                var result = TubeResult.CreateFromJson(response);

                // Notifications are still returned, so ProcessResponse also looks up their TxNo;
                // with none pending it only logs a warning.
                if (result.IsNotiMessage)
                    parent.OnNotification(result);

                return result;
            }
        }
    }
}
