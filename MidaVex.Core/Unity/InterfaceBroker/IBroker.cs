/*
 * Contract for a platform broker: requests sent synchronously or with a callback, raw responses
 * fed back in, and notifications routed to per-URI handlers.
 */
using System;

namespace MidaVex.Core.Unity.InterfaceBroker
{
    internal interface IBroker
    {
        TubeResult SynchronousRequest(TubeRequest request);
        void AsynchronousRequest(TubeRequest request, Action<TubeResult> callback);
        void OnResponse(string response);
        void RegisterNotiHandler(string uri, Action<TubeResult> callback);
        void UnregisterNotiHandler(string uri);
        void OnNotification(TubeResult result);
    }
}
