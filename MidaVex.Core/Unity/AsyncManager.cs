/*
 * Keeps a thread-safe queue of actions that SdkGameObject.Update drains on the main thread. It
 * also starts background tasks whose failures are logged rather than lost.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace MidaVex.Core.Unity
{
    // Runs work queued from any thread on the main thread; SdkGameObject pumps it every frame.
    internal sealed class AsyncManager
    {
        private static readonly string TAG = "AsyncManager";
        public static AsyncManager Instance { get; } = new AsyncManager();

        private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();

        public void QueueOnMainThread(Action action)
        {
            if (action != null)
                mainThreadActions.Enqueue(action);
        }

        public void RunAsyncAction(Func<Task> action)
        {
            // This runs on the thread pool, so code after an await does not return to the main
            // thread; work that touches Unity objects has to go through QueueOnMainThread.
            Task.Run(async () =>
            {
                try
                {
                    await action();
                }
                catch (Exception e)
                {
                    GameLog.Exception(e);
                }
            });
        }

        internal void FlushQueuedActions()
        {
            // Drains until the queue is empty, so actions queued during the flush run in the same
            // frame; a failing action is logged and the rest still run.
            while (mainThreadActions.TryDequeue(out var action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    GameLog.Error(TAG, $"FlushQueuedActions - {e}");
                }
            }
        }
    }
}
