/*
 * Keeps two scheme-to-handler tables, one for requests answered by return value and one for
 * requests answered through a callback, which the API classes' Initialize methods fill through the
 * Register methods. Each entry point parses the request, looks up its table and answers with a
 * JSON frame. An unknown scheme gets NotSupported, and a handler exception gets ClientException.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MidaVex.Core;

namespace MidaVex.Editor.Core.Unity.InterfaceBroker
{
    /// <summary>
    /// Serves the runtime's Tube:// requests in the Editor. The runtime's EditorBroker finds this class by name and calls
    /// RequestSync / RequestAsync with the request as JSON. On first use every MidaVex.Editor.SDK.API.TALVORIX* class's
    /// private static Initialize() runs once and registers its handlers by scheme.
    /// </summary>
    internal sealed class InterfaceBrokerManager
    {
        private static readonly string TAG = typeof(InterfaceBrokerManager).Name;
        private static readonly string ApiNamespace = "MidaVex.Editor.SDK.API";
        private static readonly string ApiClassPrefix = "TALVORIX";

        public static readonly string KeyResult = "result";
        public static InterfaceBrokerManager Instance { get; } = new InterfaceBrokerManager();

        private readonly object _lock = new object();
        private bool initialized;
        private readonly ConcurrentDictionary<string, Func<InterfaceRequest, string>> syncDelegates =
            new ConcurrentDictionary<string, Func<InterfaceRequest, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, Func<InterfaceRequest, Action<string>, Task>> asyncDelegates =
            new ConcurrentDictionary<string, Func<InterfaceRequest, Action<string>, Task>>(StringComparer.OrdinalIgnoreCase);

        public void RegisterSyncDelegate(string scheme, Func<InterfaceRequest, string> handler)
        {
            syncDelegates[scheme] = handler;
        }

        public void RegisterAsyncDelegate(string scheme, Func<InterfaceRequest, Action<string>, Task> handler)
        {
            asyncDelegates[scheme] = handler;
        }

        public void EnsureInitialized()
        {
            lock (_lock)
            {
                if (initialized)
                    return;
                // The flag is set before the Initialize methods run. If one of them calls
                // EnsureInitialized on the same thread, the re-entrant lock lets it in and it
                // returns at once instead of scanning again.
                initialized = true;
                var apiClasses = GetType().Assembly.GetTypes()
                    .Where(t => !t.IsNested && t.Namespace == ApiNamespace && t.Name.StartsWith(ApiClassPrefix));
                foreach (var type in apiClasses)
                {
                    // Only a parameterless, non-public, static Initialize is called; a class
                    // without one is skipped by the null-conditional.
                    type.GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null)
                        ?.Invoke(null, null);
                }
                GameLog.Debug(TAG, $"EnsureInitialized - {syncDelegates.Count} sync, {asyncDelegates.Count} async schemes");
            }
        }

        public string RequestSync(string json)
        {
            EnsureInitialized();
            var request = InterfaceRequest.Parse(json);
            GameLog.Verbose(TAG, $"RequestSync - {request}");
            if (!syncDelegates.TryGetValue(request.Scheme, out var handler))
                return NotSupported(request);
            try
            {
                // A handler that returns null still produces a frame, with ClientException.
                return handler(request) ?? Failure(request, ResultCode.ClientException, "no answer");
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return Failure(request, ResultCode.ClientException, e.Message);
            }
        }

        public void RequestAsync(string json, Action<string> onResponse)
        {
            EnsureInitialized();
            var request = InterfaceRequest.Parse(json);
            GameLog.Verbose(TAG, $"RequestAsync - {request}");
            if (!asyncDelegates.TryGetValue(request.Scheme, out var handler))
            {
                onResponse(NotSupported(request));
                return;
            }
            // The handler runs on the thread pool and answers through onResponse itself. The
            // continuation runs only on a fault and sends one failure frame whether the handler
            // threw or its returned task failed.
            Task.Run(() => handler(request, onResponse)).ContinueWith(task =>
            {
                var e = task.Exception.GetBaseException();
                GameLog.Exception(e);
                onResponse(Failure(request, ResultCode.ClientException, e.Message));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private static string NotSupported(InterfaceRequest request)
        {
            return Failure(request, ResultCode.NotSupported, $"Not supported in the Editor: {request.Scheme}");
        }

        private static string Failure(InterfaceRequest request, int code, string message)
        {
            return InterfaceBrokerExt.BuildResponse(request, code, message, null);
        }
    }
}
