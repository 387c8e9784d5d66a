/*
 * The bridge between the public SDK and the platform's native SDK. A request is the JSON object
 * {"uri", "txNo", "params"}; an answer is {"uri", "txNo", "result": {"code", "description", "message"}, "contents"}.
 * Sync forms take the answer from the native call itself; async answers come back later through
 * KGApplication.OnResponse* (UnitySendMessage) into NotifyResponse, are matched to their request by txNo and handed to
 * the caller on the main thread. Answers whose uri starts with "Noti://" carry no txNo and go to the registered handlers.
 * Android and iOS talk to the native SDK; the desktop and the Editor answer from Midavex.Impl (EditorInterfaceBroker).
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Midavex.Base;
using Midavex.Base.Unity;
using UnityEngine;

namespace Midavex.SDK.Internal
{
    /// <summary>The native side of the bridge.</summary>
    public interface IInterfaceBrokerImpl
    {
        bool isAsyncSupported { get; }
        string protocolVersion { get; }

        /// <summary>Sends the request and returns the answer.</summary>
        string RequestSync(string request);

        /// <summary>Sends the request; its answer comes back through InterfaceBroker.NotifyResponse.</summary>
        void RequestAsync(string request);
    }

    public static class InterfaceBroker
    {
        /// <summary>
        /// Send adds an entry before the request leaves, and NotifyResponse removes it on the first
        /// answer with that txNo. A second answer with the same txNo is then logged as unknown and
        /// dropped.
        /// </summary>
        private static readonly Dictionary<int, Action<KGResult, Dictionary<string, object>>> pending =
            new Dictionary<int, Action<KGResult, Dictionary<string, object>>>();
        /// <summary>
        /// One handler per uri; registering the same uri again replaces the earlier handler.
        /// </summary>
        private static readonly Dictionary<string, Action<int, string, Dictionary<string, object>>> notiHandlers =
            new Dictionary<string, Action<int, string, Dictionary<string, object>>>();
        /// <summary>
        /// Changed only through Interlocked.Increment, so the first txNo is 1, and 0 is not issued
        /// until the counter wraps from int.MaxValue through int.MinValue back up.
        /// </summary>
        private static int lastTxNo;
        private static IInterfaceBrokerImpl _impl;

        public static IInterfaceBrokerImpl impl
        {
            get
            {
                // Created on first use, so a call to the internal setter before any request
                // decides the implementation; otherwise Initialize picks one by platform.
                if (_impl == null) Initialize();
                return _impl;
            }
            internal set { _impl = value; }
        }

        /// <summary>Picks the native SDK of Android or iOS, or Midavex.Impl on any other platform.</summary>
        public static void Initialize()
        {
            if (Application.platform == RuntimePlatform.Android) _impl = new AndroidInterfaceBroker();
            else if (Application.platform == RuntimePlatform.IPhonePlayer) _impl = new IOSInterfaceBroker();
            else _impl = new EditorInterfaceBroker();
            KGDebug.Debug("InterfaceBroker::Initialize -> " + _impl.GetType().Name);
        }

        public static T RequestGet<T>(string uri)
        {
            return RequestGet<T>(uri, null);
        }

        /// <summary>A value the native side answers at once (contents "value"); default(T) on failure.</summary>
        public static T RequestGet<T>(string uri, Dictionary<string, object> parameters)
        {
            KGResult result;
            Dictionary<string, object> contents;
            // The txNo is drawn only so the request is well formed, since the answer comes back as
            // the call's value. ReadAnswer always yields a contents dictionary, empty when absent,
            // so TryGetValue runs on failed answers too.
            ReadAnswer(impl.RequestSync(BuildRequest(uri, NextTxNo(), parameters)), out result, out contents);
            object value;
            if (!result.isSuccess || !contents.TryGetValue("value", out value) || value == null)
                return default(T);
            // A value already of type T is returned as it is; otherwise Convert.ChangeType tries a
            // conversion. For example, a parsed number boxed as a long and asked for as int
            // becomes that int, while the text "abc" asked for as int throws and yields default(T)
            // with a warning.
            if (value is T)
                return (T)value;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                KGDebug.Warning("InterfaceBroker::RequestGet(" + uri + ") - " + value.GetType().Name + " is no " + typeof(T).Name);
                return default(T);
            }
        }

        public static KGResult RequestSync(string endPoint, Func<Dictionary<string, object>> req)
        {
            KGResult result;
            Dictionary<string, object> contents;
            // req runs on the calling thread before the request is built. The answer's contents
            // are dropped and only the result is returned.
            ReadAnswer(impl.RequestSync(BuildRequest(endPoint, NextTxNo(), req == null ? null : req())), out result, out contents);
            return result;
        }

        public static KGFuture<KGResult> Request(string endPoint, Func<Dictionary<string, object>> req, Action<KGResult> next = null)
        {
            return RequestAsync(endPoint, req, null, next);
        }

        /// <summary>On success res gets the contents and a resolver that hands the result to next.</summary>
        public static void Request(string endPoint, Func<Dictionary<string, object>> req, Action<Dictionary<string, object>, Action> res, Action<KGResult> next)
        {
            // On success with a res, next runs only when res calls the resolver it was given, so
            // res can finish its own work first; if res never calls it, next never runs. On
            // failure, or with no res, next gets the result directly.
            Send(endPoint, req, (result, contents) =>
            {
                if (result.isSuccess && res != null) res(contents, () => { if (next != null) next(result); });
                else if (next != null) next(result);
            });
        }

        public static void Request<T>(string endPoint, Func<Dictionary<string, object>> req, Action<Dictionary<string, object>, Action<T>> res, Action<KGResult, T> next)
        {
            Send(endPoint, req, (result, contents) =>
            {
                // On failure, or with no res, next gets default(T); on success it gets whatever
                // value res passes to the resolver.
                if (result.isSuccess && res != null) res(contents, value => { if (next != null) next(result, value); });
                else if (next != null) next(result, default(T));
            });
        }

        public static void Request<T1, T2>(string endPoint, Func<Dictionary<string, object>> req, Action<Dictionary<string, object>, Action<T1, T2>> res, Action<KGResult, T1, T2> next)
        {
            Send(endPoint, req, (result, contents) =>
            {
                if (result.isSuccess && res != null) res(contents, (v1, v2) => { if (next != null) next(result, v1, v2); });
                else if (next != null) next(result, default(T1), default(T2));
            });
        }

        public static KGFuture<KGResult> RequestAsync(string endPoint, Func<Dictionary<string, object>> req, Action<KGResult> next)
        {
            return RequestAsync(endPoint, req, null, next);
        }

        /// <summary>On success res gets the contents first; then next gets the result and the future is produced.</summary>
        public static KGFuture<KGResult> RequestAsync(string endPoint, Func<Dictionary<string, object>> req, Action<Dictionary<string, object>> res, Action<KGResult> next)
        {
            var future = new KGFuture<KGResult>();
            Send(endPoint, req, (result, contents) =>
            {
                try
                {
                    if (result.isSuccess && res != null) res(contents);
                    if (next != null) next(result);
                }
                finally
                {
                    // Produced in finally, so the future gets the result even when res or next
                    // throws, and that exception still leaves the callback. A throw in res skips
                    // next.
                    future.Produce(result);
                }
            });
            return future;
        }

        /// <summary>An answer of the native side (UnitySendMessage to KGApplication.OnResponse*).</summary>
        public static void NotifyResponse(string json)
        {
            Dictionary<string, object> answer;
            try
            {
                // Text that is not JSON, or that parses to null, is dropped, and no callback runs
                // for it.
                answer = KGJson.JsonToObject<Dictionary<string, object>>(json);
            }
            catch (Exception e)
            {
                KGDebug.Warning("InterfaceBroker::NotifyResponse - not JSON: " + e.Message);
                return;
            }
            if (answer == null) return;

            KGResult result;
            Dictionary<string, object> contents;
            ReadAnswer(answer, out result, out contents);
            var uri = answer.ContainsKey("uri") ? answer["uri"] as string : null;

            // Noti answers bypass pending entirely. When no handler is registered for the uri, the
            // answer is dropped without a log.
            if (uri != null && uri.StartsWith("Noti://", StringComparison.Ordinal))
            {
                Action<int, string, Dictionary<string, object>> handler;
                // The handler is read under the lock but called outside it, so a handler can
                // register or unregister handlers without waiting on this lock.
                lock (notiHandlers)
                    notiHandlers.TryGetValue(uri, out handler);
                if (handler != null) RunOnMainThread(() => handler(result.code, result.description, contents));
                return;
            }

            Action<KGResult, Dictionary<string, object>> onAnswer = null;
            // A missing txNo reads as 0, which NextTxNo does not issue before wrapping, so such an
            // answer normally finds no callback and is logged.
            int txNo = answer.ContainsKey("txNo") ? Convert.ToInt32(answer["txNo"]) : 0;
            lock (pending)
            {
                // Looking up and removing under one lock means that, of two answers with the same
                // txNo arriving on different threads, only one takes the callback.
                if (pending.TryGetValue(txNo, out onAnswer)) pending.Remove(txNo);
            }
            if (onAnswer == null)
            {
                KGDebug.Warning("InterfaceBroker::NotifyResponse - no request with txNo " + txNo + " (" + uri + ")");
                return;
            }
            // Called outside the lock, so the callback may send new requests, which take the same
            // lock in Send.
            RunOnMainThread(() => onAnswer(result, contents));
        }

        public static void RegisterNotiHandler(string uri, Action<int, string, Dictionary<string, object>> handler)
        {
            lock (notiHandlers)
                notiHandlers[uri] = handler;
        }

        public static void UnregisterNotiHandler(string uri)
        {
            lock (notiHandlers)
                notiHandlers.Remove(uri);
        }

        private static int NextTxNo()
        {
            return Interlocked.Increment(ref lastTxNo);
        }

        private static void Send(string endPoint, Func<Dictionary<string, object>> req, Action<KGResult, Dictionary<string, object>> onAnswer)
        {
            // The callback is stored before impl.RequestAsync is called, because an implementation
            // may deliver its answer inside that call, as EditorInterfaceBroker does without a
            // KGAsyncManager. req runs after the entry is stored, on the calling thread.
            int txNo = NextTxNo();
            lock (pending)
                pending[txNo] = onAnswer;
            KGDebug.Verbose("InterfaceBroker::Request(" + endPoint + ", " + txNo + ")");
            impl.RequestAsync(BuildRequest(endPoint, txNo, req == null ? null : req()));
        }

        internal static string BuildRequest(string uri, int txNo, Dictionary<string, object> parameters)
        {
            return KGJson.ObjectToJson(new Dictionary<string, object> { { "uri", uri }, { "txNo", txNo }, { "params", parameters } });
        }

        /// <summary>The answer of a request: its uri and txNo, a result, and contents (absent ones become empty).</summary>
        internal static string BuildAnswer(string uri, int txNo, int code, string description, Dictionary<string, object> contents)
        {
            // A null description becomes "" and null contents become {}, so a reader of this
            // answer always finds both fields.
            return KGJson.ObjectToJson(new Dictionary<string, object>
            {
                { "uri", uri }, { "txNo", txNo },
                { "result", new Dictionary<string, object> { { "code", code }, { "description", description ?? "" } } },
                { "contents", contents ?? new Dictionary<string, object>() },
            });
        }

        private static void ReadAnswer(string json, out KGResult result, out Dictionary<string, object> contents)
        {
            Dictionary<string, object> answer = null;
            try
            {
                // Null, empty or invalid text falls through to an empty answer, which the next
                // overload turns into a ServerInvalidResponse result with empty contents.
                answer = string.IsNullOrEmpty(json) ? null : KGJson.JsonToObject<Dictionary<string, object>>(json);
            }
            catch (Exception e)
            {
                KGDebug.Warning("InterfaceBroker - not JSON: " + e.Message);
            }
            ReadAnswer(answer ?? new Dictionary<string, object>(), out result, out contents);
        }

        private static void ReadAnswer(Dictionary<string, object> answer, out KGResult result, out Dictionary<string, object> contents)
        {
            var resultDict = answer.ContainsKey("result") ? answer["result"] as Dictionary<string, object> : null;
            // A missing "result", or one that is not an object, gives ServerInvalidResponse.
            // Contents that are missing or not an object become an empty dictionary, so callers
            // never get null contents.
            result = resultDict != null ? new KGResult(resultDict) : new KGResult(KGResultCode.ServerInvalidResponse, "no result in the answer");
            contents = (answer.ContainsKey("contents") ? answer["contents"] as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
        }

        private static void RunOnMainThread(Action action)
        {
            // Without a KGAsyncManager the action runs at once on the current thread, which may
            // not be the main thread.
            if (KGAsyncManager.instance == null || KGAsyncManager.isMainThread) action();
            else KGAsyncManager.instance.QueueOnMainThread(action);
        }
    }
}
