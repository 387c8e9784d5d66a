/*
 * Bridges requests to a native Windows extension. The constructor finds the extension type by
 * reflection, binds static delegates to its methods, then loads the native library beside the
 * game's data folder and initializes it. Each request is stamped with the active window handle
 * before it is serialized. Synchronous requests return the parsed reply directly. Asynchronous
 * ones store the callback in a request pool by transaction number and send the JSON without
 * waiting; the reply later fed to OnResponse is parsed, and its callback runs on the main thread.
 * Notifications are dispatched by URI only when OnNotification is called.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace MidaVex.Core.Unity.InterfaceBroker
{
    internal sealed class WindowsBroker : IBroker
    {
        private static readonly string TAG = "WindowsBroker";

        /// <summary>
        /// Public and static so other code can read the active window handle; like the other
        /// delegates, it is null until a constructor finds the extension type.
        /// </summary>
        public static Func<IntPtr> GetActiveWindow { get; set; }
        private static Action InitializeExt { get; set; }
        private static Func<string, bool> LoadDLL { get; set; }
        private static Func<bool> UnloadDLL { get; set; }
        private static Func<string, string> RequestSync { get; set; }
        private static Action<string> RequestAsync { get; set; }
        private NotificationHandler NotiHandler { get; set; }
        private WindowsRequestPool Pool { get; set; }

        public WindowsBroker()
        {
            GameLog.Verbose(TAG, "Constructor");
            Pool = new WindowsRequestPool(this);
            NotiHandler = new NotificationHandler();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.FullName.Contains("MidaVex.Windows"))
                    continue;

                // Only assemblies whose full name contains MidaVex.Windows are searched, and the
                // first matching type is bound; the break then ends the loop, so any later match
                // is ignored.
                var type = assembly.GetTypes()
                    .Where(x => x.Namespace == "MidaVex.Windows")
                    .Where(x => x.Name.Contains("WindowsBrokerExt"))
                    .FirstOrDefault();

                if (type != null)
                {
                    // Each delegate calls the public static method of the same name on that type
                    // by reflection and casts its return value, so a missing method fails only
                    // when that delegate is first invoked.
                    InitializeExt = () => {
                        type.InvokeMember("Initialize",
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
                        null, null, new object[] { });
                    };

                    GetActiveWindow = () => {
                        var result = (IntPtr)type.InvokeMember("GetActiveWindow",
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
                        null, null, new object[] { });
                        return result;
                    };

                    LoadDLL = (path) => {
                        var result = (bool)type.InvokeMember("LoadDLL",
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
                        null, null, new object[] { path });
                        return result;
                    };

                    RequestSync = (json) => {
                        var result = (string)type.InvokeMember("RequestSync",
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
                        null, null, new object[] { json });
                        return result;
                    };

                    RequestAsync = (json) => {
                        type.InvokeMember("RequestAsync",
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
                        null, null, new object[] { json });
                    };

                    UnloadDLL = () => {
                        var result = (bool)type.InvokeMember("UnloadDLL",
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
                        null, null, new object[] { });
                        return result;
                    };

                    // Application.dataPath is the game's data folder, so with dataPath
                    // C:/Game/Game_Data the path resolves to C:/Game/MidaVexWin/MidaVex.dll;
                    // GetFullPath collapses the .. segment.
                    var libraryPath = System.IO.Path.GetFullPath(
                                        System.IO.Path.Combine(UnityEngine.Application.dataPath, "../MidaVexWin/MidaVex.dll"));
                    var isOk = LoadDLL(libraryPath);
                    // A failed load is only logged, and initialization still runs.
                    if (!isOk)
                    {
                        GameLog.Error(TAG, "Constructor - Failed to initialize");
                    }

                    InitializeExt();
                    break;
                }
            }
        }


        public TubeResult SynchronousRequest(TubeRequest request)
        {
            try
            {
                // The handle is converted to a 64-bit number and stored on the request before
                // serialization; if the delegate is unset, this throws and is returned as an
                // exception result.
                request.HwndNum = ((IntPtr)GetActiveWindow()).ToInt64();
                GameLog.Verbose(TAG, $"SynchronousRequest: {request}");
                var result = RequestSync(request.BuildForTubeProtocol());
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
            // Null or empty replies are ignored, so nothing is parsed and no pending callback is
            // removed.
            if (string.IsNullOrEmpty(response))
                return;

            Pool.ProcessResponse(response);
        }

        public void OnNotification(TubeResult result)
        {
            GameLog.Verbose(TAG, $"OnNotification: {result}");
            NotiHandler.Notify(result);
        }

        private class WindowsRequestPool : RequestPool
        {
            private WindowsBroker parent;

            public WindowsRequestPool(WindowsBroker _parent)
            {
                parent = _parent;
            }

            public override void OnRequest(TubeRequest request)
            {
                // Sent without waiting for a reply; the callback stays in the pool until a reply
                // with the same TxNo reaches OnResponse.
                request.HwndNum = ((IntPtr)GetActiveWindow()).ToInt64();
                RequestAsync(request.BuildForTubeProtocol());
            }

            public override TubeResult OnResponse(string response)
            {
                GameLog.Verbose(TAG, "OnResponse: " + response);

                // A null reply yields a null result; replies reaching this method through the
                // broker's OnResponse are never null or empty.
                if (response == null)
                {
                    return null;
                }
                else
                {
                    var result = TubeResult.CreateFromJson(response);
                    return result;
                }
            }
        }
    }
}
