/*
 * Runs work off the main thread and hands work back to it. RunAsync starts a new thread for each
 * action and, on Android, attaches it to the JNI around the action and logs any exception. The
 * MonoBehaviour overload does the same, except on platforms other than Android, iPhone player and
 * macOS editor, where it runs the action inline. QueueOnMainThread stores actions in a
 * synchronized queue that FlushQueuedActions drains only on the thread whose id equals
 * mainThreadId, for example once per frame through MainThreadActionCoroutine. Once disabled, new
 * submissions are dropped, and OnDisable blocks until the working-thread counter reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

#pragma warning disable 0162
namespace Midavex.Base.Unity
{
    public sealed class KGAsyncManager
    {
        private bool _disabled = false;
        private long _maxThreadCount = 4;
        /// <summary>
        /// Changed only through Interlocked, and polled by WaitForAllWorkingThreads.
        /// </summary>
        private long _workingThreadCount = 0;
        /// <summary>
        /// Queue.Synchronized locks each call separately; a Count check followed by a Dequeue is
        /// two separate locked calls.
        /// </summary>
        Queue _asyncActions = Queue.Synchronized(new Queue());
        Queue _mainThreadactions = Queue.Synchronized(new Queue());

        #region singleton
        /// <summary>
        /// Assigned by the constructor, so the most recently constructed manager is the one used.
        /// </summary>
        public static KGAsyncManager instance { get; set; }

        /// <summary>
        /// Must be set from the main thread before FlushQueuedActions will run anything, because it
        /// compares the current thread against this value.
        /// </summary>
        public static int mainThreadId
        {
            get;
            internal set;
        }

        public static bool isMainThread
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId == mainThreadId;
            }
        }
        #endregion

        public long workingThreadCount
        {
            get
            {
                return _workingThreadCount;
            }
        }
        public KGAsyncManager()
        {
            instance = this;
        }

        private void IncreaseWorkingThreadCount()
        {
            Interlocked.Increment(ref _workingThreadCount);
        }

        private void DecreaseWorkingThreadCount()
        {
            Interlocked.Decrement(ref _workingThreadCount);
        }

        public void QueueOnMainThread(Action action)
        {
            KGDebug.Verbose("KGAsyncManager::QueueOnMainThread");
            // While disabled, the action is discarded, not kept for later.
            if (_disabled) { return; }
            _mainThreadactions.Enqueue(action);
        }

        public void RunAsync(Action a)
        {
            KGDebug.Verbose("KGAsyncManager::RunAsync(" + workingThreadCount + ")");
            if (_disabled) { return; }

            // Each call gets its own dedicated thread; there is no pooling and no limit on count.
            Thread thread = new Thread(() =>
            {
                // On Android the thread is attached to the JVM before the action can make Java
                // calls; AttachThread also sets the thread-static flag.
                if (Application.platform == RuntimePlatform.Android)
                {
                    int threadId = Thread.CurrentThread.ManagedThreadId;
                    int result = Midavex.Base.Unity.Android.DynamicAndroidJavaClass.AttachThread();
                    KGDebug.Verbose("AttachJNIThread[" + threadId + "] : " + result);
                }

                KGDebug.Enter("KGAsyncManager::StartWorkItem");
                // Exceptions are logged and swallowed so the detach step below still runs.
                try
                {
                    a.Invoke();
                }
                catch (System.Exception e)
                {
                    KGDebug.Exception(e);
                }
                KGDebug.Leave("KGAsyncManager::StartWorkItem");

                if (Application.platform == RuntimePlatform.Android)
                {
                    KGDebug.Verbose("DetachJNIThread");
                    Midavex.Base.Unity.Android.DynamicAndroidJavaClass.DetachThread();
                }
            });

            thread.Start();
        }

        public void RunAsync(MonoBehaviour mb, Action a)
        {
            KGDebug.Verbose("KGAsyncManager::RunAsync(" + workingThreadCount + ")");
            if (_disabled) { return; }

            KGDebug.Verbose("Application.platform: " + Application.platform);
            // Outside these three platforms the action runs synchronously on the caller's thread.
            if (Application.platform != RuntimePlatform.Android &&
                Application.platform != RuntimePlatform.IPhonePlayer &&
                Application.platform != RuntimePlatform.OSXEditor)
            {
                a.Invoke();
            }
            else
            {
                Thread thread = new Thread(() =>
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        int threadId = Thread.CurrentThread.ManagedThreadId;
                        int result = Midavex.Base.Unity.Android.DynamicAndroidJavaClass.AttachThread();
                        KGDebug.Verbose("AttachJNIThread[" + threadId + "] : " + result);
                    }

                    KGDebug.Enter("KGAsyncManager::StartWorkItem");
                    try
                    {
                        a.Invoke();
                    }
                    catch (System.Exception e)
                    {
                        KGDebug.Exception(e);
                    }
                    KGDebug.Leave("KGAsyncManager::StartWorkItem");

                    if (Application.platform == RuntimePlatform.Android)
                    {
                        KGDebug.Verbose("DetachJNIThread");
                        Midavex.Base.Unity.Android.DynamicAndroidJavaClass.DetachThread();
                    }
                });

                thread.Start();
            }
        }

        /// <summary>
        /// Acts only on the same platforms where RunAsync runs actions inline, and stops the
        /// coroutine by its string name "RunAction".
        /// </summary>
        public void stopCoroutine(MonoBehaviour mb)
        {
            if (Application.platform != RuntimePlatform.Android &&
                Application.platform != RuntimePlatform.IPhonePlayer &&
                Application.platform != RuntimePlatform.OSXEditor)
            {
                mb.StopCoroutine("RunAction");
            }
        }

        /// <summary>
        /// Drains _asyncActions on the current thread until the queue is empty or the manager is
        /// disabled, then decrements the working count.
        /// </summary>
        private void ThreadProc(object obj)
        {
            KGDebug.Enter("KGAsyncManager::ThreadProc(" + workingThreadCount + ")");

            if (Application.platform == RuntimePlatform.Android)
            {
                int threadId = Thread.CurrentThread.ManagedThreadId;
                int result = Midavex.Base.Unity.Android.DynamicAndroidJavaClass.AttachThread();
                KGDebug.Verbose("AttachJNIThread[" + threadId + "] : " + result);
            }

            while (true)
            {
                if (_disabled) { break; }
                Action action = null;
                if (_asyncActions.Count > 0)
                {
                    // Items that are not Action become null through the cast and are skipped.
                    action = _asyncActions.Dequeue() as Action;
                }
                else
                {
                    break;
                }

                if (action != null)
                {
                    try
                    {
                        action.Invoke();
                    }
                    catch (System.Exception e)
                    {
                        KGDebug.Exception(e);
                    }

                }
            }
            // The decrement comes after the loop so that WaitForAllWorkingThreads sees the thread
            // as done only once it has stopped taking actions.
            DecreaseWorkingThreadCount();

            if (Application.platform == RuntimePlatform.Android)
            {
                KGDebug.Verbose("DetachJNIThread");
                Midavex.Base.Unity.Android.DynamicAndroidJavaClass.DetachThread();
            }

            KGDebug.Leave("KGAsyncManager::ThreadProc(" + workingThreadCount + ")");
        }

        internal void OnEnable()
        {
            KGDebug.Debug("KGAsyncManager::OnEnable");
            _disabled = false;
        }

        internal void OnDisable()
        {
            KGDebug.Debug("KGAsyncManager::OnDisable");
            _disabled = true;

            // Blocks the calling thread, polling every 10 ms, until the counter drops to zero.
            WaitForAllWorkingThreads();
        }

        private void WaitForAllWorkingThreads()
        {
            while (workingThreadCount != 0)
            {
                Thread.Sleep(10);
            }
        }

        public void FlushQueuedActions()
        {
            // KGFuture.Acquire calls this from whichever thread is waiting, so a call from another
            // thread simply returns.
            if (Thread.CurrentThread.ManagedThreadId != mainThreadId)
            {
                KGDebug.Warning("KGAsyncManager::FlushQueuedActions - cannot be called in sub-thread. (This message is harmless)");
                return;
            }

            // Count is rechecked on each pass, so actions that are queued by earlier actions
            // during the flush also run in the same call.
            while (_mainThreadactions.Count > 0)
            {
                Action action = _mainThreadactions.Dequeue() as Action;
                if (action != null)
                {
                    KGDebug.Verbose("KGAsyncManager::BeginJobDispatchOnMainThread");
                    try
                    {
                        KGDebug.Verbose("Before dispatch queued action()");
                        action.Invoke();
                        KGDebug.Verbose("After dispatch queued action()");
                    }
                    catch (System.Exception cause)
                    {
                        // Each action's exception is caught so that the remaining queued actions
                        // still run.
                        KGDebug.Error("Unhandled Exception");
                        UnityEngine.Debug.LogException(cause);
                    }
                    KGDebug.Verbose("KGAsyncManager::EndJobDispatchOnMainThread");
                }
            }
        }

        /// <summary>
        /// Meant to be started as a coroutine. Yielding null waits one frame, so the queue is
        /// flushed once per frame indefinitely.
        /// </summary>
        public IEnumerator MainThreadActionCoroutine()
        {
            while (true)
            {
                FlushQueuedActions();
                yield return null;
            }
        }
    }
}
#pragma warning restore 0162
