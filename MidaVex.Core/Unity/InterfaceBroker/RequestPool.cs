/*
 * Matches asynchronous responses to their callbacks by transaction number: subclasses send the
 * request and parse the reply, while the base stores callbacks until ProcessResponse removes and
 * runs them on the main thread.
 */
using System;
using System.Collections.Concurrent;

namespace MidaVex.Core.Unity.InterfaceBroker
{
    internal abstract class RequestPool
    {
        private static readonly string TAG = "RequestPool";

        public abstract void OnRequest(TubeRequest request);
        public abstract TubeResult OnResponse(string result);

        private ConcurrentDictionary<int, Action<TubeResult>> PendingRequests { get; set; }

        public RequestPool()
        {
            PendingRequests = new ConcurrentDictionary<int, Action<TubeResult>>();
        }

        public void Request(TubeRequest request, Action<TubeResult> callback)
        {
            // The callback is stored before OnRequest runs, so it is already waiting whenever the
            // reply comes back; a reused TxNo replaces the earlier callback, which is then never
            // run.
            PendingRequests.AddOrUpdate(request.TxNo, callback, (key, oldValue) =>
            {
                GameLog.Warning(TAG, $"Request : TxNo already exists - {request}");
                return callback;
            });

            OnRequest(request);
        }

        public void ProcessResponse(string response)
        {
            Action<TubeResult> callback;
            TubeResult result = OnResponse(response);
            bool isExist = PendingRequests.TryRemove(result.TxNo, out callback);

            if (!isExist)
            {
                GameLog.Warning(TAG, $"ProcessResponse - txNo({result.TxNo}) not registered.");
            }

            // An unmatched TxNo still queues this work, but the null callback makes it a no-op.
            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                callback?.Invoke(result);
            });
        }

        public void Dump()
        {
            GameLog.Verbose(TAG, $"pendingRequests: {PendingRequests.Count}");
        }
    }
}
