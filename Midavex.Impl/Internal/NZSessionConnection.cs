/*
 * Holds one WebSocket session and matches server replies to requests. In the Unity editor it uses
 * WebSocketSharp with instance event handlers; elsewhere it uses NativeWebSocket, whose static
 * callbacks find the connection through webSocketInstances by socket id. Open stores a callback
 * that the first of open, error or close consumes; Send registers a transaction under its number
 * with a timeout; onMessage parses each frame as a JSON array of uri, header and body, hands push
 * messages to listeners and completes transactions by txNo on the main thread through NZCore.
 * Close and ResetTransactions fail every pending transaction with ServerTimeout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Threading;

using AOT;
using Midavex.Base;
using WebSocketSharp;
using UnityEngine;

using Debug = Midavex.Base.KGDebug;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

namespace Midavex.Impl.Internal
{
    public sealed class NZSessionConnection
    {
        /// <summary>
        /// Selects the native message callback and id slot used for this connection, and makes
        /// IsOpened also require isAuthorized.
        /// </summary>
        public bool isGameSession { get; private set; }
        /// <summary>
        /// Set to true on the main thread when a login reply carries status 200.
        /// </summary>
        public bool isAuthorized { get; set; }

        static readonly string keyOnlinePushMessageUri_v1 = "push://v1/online/onMessage";
        static readonly string keyOnlinePushMessageUri_v2 = "push://v2/online/onMessage";

        /// <summary>
        /// Guarded by locking the list itself whenever it is changed or copied for push delivery.
        /// </summary>
        List<Action<string, Dictionary<string, object>>> onlinePushListenerList;

        /// <summary>
        /// Pending requests keyed by transaction number; only requests sent with a callback are
        /// stored, and an entry leaves on reply, timeout or reset.
        /// </summary>
        private Dictionary<int, NZTransaction> transactions;

        private WebSocket ws;
        private NativeWebSocket native_ws;

        /// <summary>
        /// Maps a native socket id to its connection so the static native callbacks can reach
        /// instance state; filled in Open.
        /// </summary>
        static Dictionary<int, NZSessionConnection> webSocketInstances = new Dictionary<int, NZSessionConnection>();
        /// <summary>
        /// Id of the last opened non-game native socket; the native message callbacks receive no
        /// id, so replies go to whichever connection opened last.
        /// </summary>
        static int socketId = 0;
        /// <summary>
        /// The same slot for game sessions, read by NativeGameSocket_OnMessage.
        /// </summary>
        static int gameSocketId = 0;
        /// <summary>
        /// Static so the process-wide certificate callback below is attached once, not once per
        /// connection.
        /// </summary>
        static bool certificateCallbackAdded;

        /// <summary>
        /// Written and taken under lock (this), so whichever of onOpen, onError and onClose runs
        /// first reports the result and the later ones find null.
        /// </summary>
        private Action<NZResult> openCallback;

        internal NZSessionConnection(bool isGameSession = false)
        {
            transactions = new Dictionary<int, NZTransaction>();
            onlinePushListenerList = new List<Action<string, Dictionary<string, object>>>();
            this.isGameSession = isGameSession;
        }

        /// <summary>
        /// In the editor the socket must exist and be alive; natively only non-null is checked,
        /// which NativeSocket_OnClose clears. Game sessions must also be authorized.
        /// </summary>
        public bool IsOpened()
        {
            if (NZSystemInternal.IsUnityEditor())
            {
                if (ws == null)
                    return false;
                if (!ws.IsAlive)
                    return false;
                if (isGameSession && !isAuthorized)
                    return false;

                return true;
            }
            else
            {
                if (native_ws == null)
                    return false;
                if (isGameSession && !isAuthorized)
                    return false;

                return true;
            }
        }

        public void Open(string serverAddress, Action<NZResult> callback)
        {
            Debug.Verbose("NZSessionConnection::Open : " + Application.platform);
            // An already open session answers 200 synchronously on the calling thread without
            // creating a new socket.
            if (IsOpened())
            {
                callback(new NZResult(200));
                return;
            }

            if (!NZSystemInternal.IsUnityEditor())
            {
                Debug.Verbose("NativeWebSocket::ConnectAsync : begin");
                native_ws = new NativeWebSocket(serverAddress);
                native_ws.SetOnOpen(NativeSocket_OnOpen);
                // The cast gives the conditional expression a delegate type, since two method
                // groups alone have none.
                native_ws.SetOnMessage(isGameSession ? (Action<IntPtr>)NativeGameSocket_OnMessage : NativeSocket_OnMessage);
                native_ws.SetOnError(NativeSocket_OnError);
                native_ws.SetOnClose(NativeSocket_OnClose);

                lock (this)
                {
                    this.openCallback = callback;
                }

                // Dictionary.Add throws if the same id is already registered.
                webSocketInstances.Add(native_ws.Id, this);
            }
            else
            {
                // SSL
                if (!certificateCallbackAdded)
                {
                    certificateCallbackAdded = true;
                    // This validator is attached to ServicePointManager for the whole process and
                    // accepts only certificates with no SSL policy errors.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                        (sender, certificate, chain, sslPolicyErrors) =>
                        {
                            Debug.Verbose("CERT : " + certificate.Subject);
                            return sslPolicyErrors == SslPolicyErrors.None;
                        };
                }

                ws = new WebSocket(serverAddress);

                ws.OnOpen += new EventHandler(OnOpen);
                ws.OnMessage += new EventHandler<MessageEventArgs>(OnMessage);
                ws.OnError += new EventHandler<ErrorEventArgs>(OnError);
                ws.OnClose += new EventHandler<CloseEventArgs>(OnClose);

                lock (this)
                {
                    this.openCallback = callback;
                }

                Debug.Verbose("WebSocket::ConnectAsync : begin");
                // Only wss addresses get WebSocketSharp's own validator, with the same no-errors
                // rule.
                if (ws.IsSecure) ws.SslConfiguration.ServerCertificateValidationCallback =
                    (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                ws.Log.Level = WebSocketSharp.LogLevel.Trace;
                ws.Log.Output = ((logData, path) =>
                {
                    Debug.Verbose(logData.Message);
                });

                // Connect blocks until the handshake ends, so it runs on a pool thread and Open
                // returns at once.
                var socket = ws; ThreadPool.QueueUserWorkItem(_ => socket.Connect()); // ConnectAsync/CloseAsync use delegate BeginInvoke, which Mono has and .NET lacks
            }
        }

        public void Close()
        {
            // Pending requests are failed before the socket is dropped, so none keeps waiting for
            // a reply on it.
            ResetTransactions();

            if (NZSystemInternal.IsUnityEditor())
            {
                if (ws != null)
                {
                    Debug.Debug("WebSocket::CloseSession : ");
                    // The local copy keeps the queued close pointing at this socket after the
                    // field is nulled on the next line.
                    var socket = ws; ThreadPool.QueueUserWorkItem(_ => socket.Close());
                }
                ws = null;
            }
            else
            {
                if (native_ws != null)
                {
                    Debug.Debug("WebSocket::CloseSession : ");
                    native_ws.CloseAsync();
                }
                // The field is cleared at once; a later NativeSocket_OnClose for this id then
                // finds it already null.
                native_ws = null;
            }
        }

        public void ResetTransactions()
        {
            /* 트랜잭션을 Timeout 처리한다 */
            Dictionary<int, NZTransaction> oldTransactions = transactions;
            // A fresh dictionary takes new sends, while late replies or timeouts for the old
            // requests find no entry and are ignored.
            transactions = new Dictionary<int, NZTransaction>();
            foreach (var item in oldTransactions)
            {
                NZTransaction transaction = item.Value;
                // Timers stop right away on the calling thread, but the callbacks wait for the
                // main thread.
                transaction.StopTimeoutTimer();
            }

            NZCore.instance.RunOnMainThread(() =>
            {
                foreach (var item in oldTransactions)
                {
                    NZTransaction transaction = item.Value;
                    Action<NZResult, Dictionary<string, object>> cb = transaction.callback;
                    if (cb != null)
                    {
                        try
                        {
                            // Each callback gets ServerTimeout and null content; one that throws
                            // does not stop the others.
                            cb(new NZResult(NZResult.NZResultCode.ServerTimeout), null);
                        }
                        catch (System.Exception e)
                        {
                            Debug.Exception(e);
                        }
                    }
                    transaction.StopTimeoutTimer();
                }
            });
        }

        private void OnOpen(System.Object sender, EventArgs eventArgs)
        {
            Debug.Debug("NZSessionConnection::OnOpen : " + eventArgs.ToString());

            onOpen();
        }

        private void OnClose(object sender, CloseEventArgs e)
        {
            Debug.Verbose("WebSocket::OnClose - ");

            onClose();
        }

        private void OnMessage(System.Object sender, MessageEventArgs e)
        {
            string data = e.Data;
            Debug.Debug("NZSessionConnection::OnMessage : " + data);

            onMessage(data);
        }

        private void OnError(System.Object sender, WebSocketSharp.ErrorEventArgs errorEventArgs)
        {
            Debug.Error("NZSessionConnection::OnError : " + errorEventArgs.Message.ToString());
            onError();
        }

        public void onOpen()
        {
            lock (this)
            {
                // The callback is taken and cleared under the lock and then queued for the main
                // thread; a second open event only logs a warning.
                if (this.openCallback != null)
                {
                    var callback = openCallback;
                    openCallback = null;

                    NZCore.instance.asyncManager.QueueOnMainThread(() =>
                    {
                        callback(new NZResult(200, ""));
                    });
                }
                else
                {
                    Midavex.Base.KGDebug.Warning("NZSessionConnection::OpenCallback -> null");
                }
            }
        }

        [MonoPInvokeCallback(typeof(Action<int>))]
        public static void NativeSocket_OnOpen(int id)
        {
            Debug.Verbose("[UnityWebSocket] Web socket on open.");
            // Throws KeyNotFoundException for an id that Open never registered.
            webSocketInstances[id].onOpen();

            // Recording the id here makes this connection the target of all later native messages
            // of its kind.
            if (webSocketInstances[id].isGameSession) gameSocketId = id; else socketId = id;
        }

        void onMessage(string msg)
        {
            try
            {
                List<object> msgObj = KGJson.JsonToObject<List<object>>(msg);
                string uri = (string)msgObj[0];
                Dictionary<string, object> header = (Dictionary<string, object>)msgObj[1];
                Dictionary<string, object> body = (Dictionary<string, object>)msgObj[2];

                // Push URIs match either version case-insensitively; the return keeps push frames
                // out of transaction matching.
                if (uri.Equals(keyOnlinePushMessageUri_v1, StringComparison.OrdinalIgnoreCase)
                    || uri.Equals(keyOnlinePushMessageUri_v2, StringComparison.OrdinalIgnoreCase))
                {
                    Action<string, Dictionary<string, object>>[] listeners;
                    lock (onlinePushListenerList)
                    {
                        // Copied under the lock so that listeners added or removed meanwhile do
                        // not disturb delivery; each listener gets its own main-thread action.
                        listeners = onlinePushListenerList.ToArray();
                    }
                    foreach (var listener in listeners)
                    {
                        NZCore.instance.RunOnMainThread(() =>
                        {
                            if (listener != null)
                            {
                                try
                                {
                                    listener(uri, body);
                                }
                                catch (System.Exception e)
                                {
                                    Debug.Exception(e);
                                }
                            }
                        });
                    }

                    return;
                }

                NZCore.instance.RunOnMainThread(() =>
                {
                    // Compared exactly and case-sensitively, unlike the push URIs.
                    if (uri == "session://v2/app/login")
                    {
                        if (body.ContainsKey("status"))
                        {
                            if (Convert.ToInt32(body["status"]) == 200)
                            {
                                isAuthorized = true;
                                Debug.Debug("PririLixession::Authorized");
                            }
                            else
                            {
                                Debug.Error("PririLixession::Authorization failed : " + body["status"].ToString());
                            }
                        }
                    }
                    // A frame without txNo does nothing beyond the login check above.
                    if (header.ContainsKey("txNo"))
                    {
                        int txNo = Convert.ToInt32(header["txNo"]);
                        // Adding txNo to body lets listeners of unmatched game messages see the
                        // number; the reply callback receives only the content entry.
                        body.Add("txNo", txNo);

                        if (transactions.ContainsKey(txNo))
                        {
                            NZTransaction transaction = transactions[txNo];
                            if (transaction != null)
                            {
                                Action<NZResult, Dictionary<string, object>> cb = transaction.callback;
                                transaction.StopTimeoutTimer();
                                transactions.Remove(txNo);
                                // The entry was already removed, so a reply lacking status or desc
                                // completes the transaction silently without calling back.
                                if (cb != null && body.ContainsKey("status") && body.ContainsKey("desc"))
                                {
                                    int statusCode = Convert.ToInt32(body["status"]);
                                    string description = (string)body["desc"];
                                    Dictionary<string, object> content = null;
                                    if (body.ContainsKey("content"))
                                        content = (Dictionary<string, object>)body["content"];

                                    try
                                    {
                                        cb(new NZResult(statusCode, description), content);
                                    }
                                    catch (System.Exception e)
                                    {
                                        Debug.Exception(e);
                                    }
                                }
                            }
                        }
                        else if (isGameSession)
                        {
                            // On a game session, a txNo with no pending request is treated as a
                            // server message and passed to the push listeners directly from this
                            // action.
                            Debug.Debug("GameServerMessage : " + uri);
                            foreach (var listener in onlinePushListenerList)
                            {
                                listener(uri, body);
                            }
                        }
                    }
                });
            }
            catch (System.Exception e)
            {
                Debug.Exception(e);
            }
        }

        [MonoPInvokeCallback(typeof(Action<IntPtr>))]
        public static void NativeSocket_OnMessage(IntPtr ptr)
        {
            Debug.Verbose("[UnityWebSocket] Web socket on message.");
            // Always routed to the last opened non-game connection, since the callback carries no
            // id.
            String msg = Marshal.PtrToStringAuto(ptr);
            Debug.Debug("NZSessionConnection::OnMessage : " + msg);

            webSocketInstances[socketId].onMessage(msg);
        }

        [MonoPInvokeCallback(typeof(Action<IntPtr>))]
        public static void NativeGameSocket_OnMessage(IntPtr ptr)
        {
            webSocketInstances[gameSocketId].onMessage(Marshal.PtrToStringAuto(ptr));
        }

        private void onError()
        {
            lock (this)
            {
                // After a successful open openCallback is already null, so an error then does
                // nothing here.
                if (this.openCallback != null)
                {
                    var callback = openCallback;
                    openCallback = null;
                    NZCore.instance.asyncManager.QueueOnMainThread(() =>
                    {
                        // native_ws is read when the action runs and is null in the editor, so the
                        // message may be empty.
                        callback(new NZResult(NZResult.NZResultCode.NetworkFailure, native_ws != null ? native_ws.Error : ""));
                    });
                }
            }
        }

        [MonoPInvokeCallback(typeof(Action<int>))]
        public static void NativeSocket_OnError(int id)
        {
            Debug.Verbose("[UnityWebSocket] Web socket on error.");
            webSocketInstances[id].onError();
        }
        private void onClose()
        {
            lock (this)
            {
                // Likewise, a close after a successful open reports nothing here, and pending
                // transactions are left to their timeouts.
                if (this.openCallback != null)
                {
                    var callback = openCallback;
                    openCallback = null;
                    NZCore.instance.asyncManager.QueueOnMainThread(() =>
                    {
                        callback(new NZResult(NZResult.NZResultCode.NetworkFailure));
                    });
                }
            }
        }

        [MonoPInvokeCallback(typeof(Action<int, int>))]
        public static void NativeSocket_OnClose(int code, int id)
        {
            Debug.Verbose("[UnityWebSocket] Web socket on close.");
            CloseError error = CloseError.Get(code);
            NZSessionConnection connection = webSocketInstances[id];
            // The id check keeps a late close for an older socket from clearing a newer one on the
            // same connection.
            if (connection.native_ws != null && connection.native_ws.Id == id) connection.native_ws = null;
            connection.onClose();
        }

        public void SendPing()
        {
            try
            {
                Debug.Debug("NZSessionConnection::SendPing()");

                // Pings go out only through the editor socket; native builds return without
                // sending.
                if (!NZSystemInternal.IsUnityEditor())
                {
                    return;
                }

                bool result = ws.Ping();
                Debug.Debug("NZSessionConnection::SendPing() result : " + (result == true ? "true" : "false"));
            }
            catch (Exception e)
            {
                Debug.Exception(e);
            }
        }

        public void Send(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
        {
            try
            {
                NZTransaction transaction = new NZTransaction(request, callback);
                // Requests sent without a callback are fire-and-forget: they are not tracked and
                // get no timer.
                if (callback != null)
                {
                    /* 트랜잭션 추적 */
                    transactions[transaction.transactionNo] = transaction;
                    Debug.Verbose("transaction registered : " + transaction.ToString());
                }

                /* 패킷 전송 */
                string requestString = transaction.request.RequestString();
                Debug.Debug("NZSessionConnection::Send(" + requestString + ")");

                if (callback != null)
                {
                    /* 트랜잭셕 타임아웃 처리 */
                    transaction.StartTimeoutTimer(this.OnTimeout);
                }

                // Tests the editor platforms directly instead of calling IsUnityEditor as Open
                // does; the socket used here is the one Open created only when both tests agree.
                if (Application.platform != RuntimePlatform.WindowsEditor
                    && Application.platform != RuntimePlatform.LinuxEditor
                    && Application.platform != RuntimePlatform.OSXEditor)
                {
                    native_ws.SendAsync(requestString);
                }
                else
                {
                    ws.Send(requestString);
                }
            }
            catch (Exception e)
            {
                // A send failure is only logged; the callback is not told about it here.
                Debug.Exception(e);
            }
        }

        void OnTimeout(NZTransaction transaction)
        {
            try
            {
                Debug.Error("NZSessionConnection::OnTimeout(" + transaction.ToString() + ")");
                NZCore.instance.RunOnMainThread(() =>
                {
                    int txNo = transaction.transactionNo;
                    // Only a still-pending request gets ServerTimeout, so a reply processed first
                    // wins; the entry is removed either way.
                    if (transactions.ContainsKey(txNo))
                    {
                        var cb = transaction.callback;
                        if (cb != null)
                        {
                            try
                            {
                                cb(new NZResult(NZResult.NZResultCode.ServerTimeout), null);
                            }
                            catch (System.Exception e)
                            {
                                Debug.Exception(e);
                            }
                        }
                    }
                    transactions.Remove(txNo);
                });
            }
            catch (Exception e)
            {
                Debug.Exception(e);
            }
        }

        public void AddOnlinePushListener(Action<string, Dictionary<string, object>> listener)
        {
            try
            {
                lock (onlinePushListenerList)
                {
                    // Taken under the same lock as the snapshot in onMessage; adding the same
                    // delegate twice makes it run twice per push.
                    onlinePushListenerList.Add(listener);
                }
            }
            catch (Exception e)
            {
                Debug.Exception(e);
            }
        }
        public void RemoveOnlinePushListener(Action<string, Dictionary<string, object>> listener)
        {
            try
            {
                lock (onlinePushListenerList)
                {
                    // Removes one matching occurrence; removing an absent listener changes
                    // nothing.
                    onlinePushListenerList.Remove(listener);
                }
            }
            catch (Exception e)
            {
                Debug.Exception(e);
            }
        }
    }
}
