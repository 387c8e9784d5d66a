/*
 * Runs actions later, either by queueing them for OnUpdate to execute or by starting them
 * asynchronously. QueueOnMainThread and OnUpdate share one static synchronized queue, so every
 * instance feeds and drains the same queue, while the disabled flag belongs to each instance.
 * RunAsync starts a coroutine on the KGInternalMono instance outside the Unity editor and uses a
 * thread-pool thread inside it. OnDisable makes QueueOnMainThread and both RunAsync overloads
 * return without acting and empties the queue; OnEnable lifts the flag again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Midavex.Impl.Internal;
using UnityEngine;

using Debug = Midavex.Base.KGDebug;

namespace Midavex.Impl.Common
{
    public sealed class NZAsyncManager
    {
        private bool _disabled = false;
        /// <summary>
        /// Synchronized so background threads can enqueue while OnUpdate dequeues on another
        /// thread.
        /// </summary>
        private static Queue _mainThreadactions = Queue.Synchronized(new System.Collections.Queue());

        public void QueueOnMainThread(Action action)
        {
            Debug.Enter("NZAsyncManager::QueueOnMainThread");
            if (_disabled)
            {
                return;
            }
            _mainThreadactions.Enqueue(action);
            Debug.Leave("NZAsyncManager::QueueOnMainThread");
        }

        public void RunAsync(Action action)
        {
            Debug.Enter("NZAsyncManager::RunAsync");
            if (_disabled)
            {
                return;
            }

            if (action == null)
            {
                return;
            }

            if (!NZSystemInternal.IsUnityEditor())
            {
                KGInternalMono mono = KGInternalMono.getInstance();
                if (mono == null)
                {
                    Debug.Enter("MonoBehaviour is null!!");
                    return;
                }
                mono.StartCoroutine(mono.RunAction(action));

                Debug.Leave("NZAsyncManager::RunAsync");
            }
            else
            {

                ThreadPool.QueueUserWorkItem(delegate (System.Object state)
                {
                    // The flag is read again when the pool thread runs, so an OnDisable between
                    // queueing and running suppresses the action.
                    if (_disabled == false)
                    {
                        action();
                    }
                });

                Debug.Leave("NZAsyncManager::RunAsync");
            }
        }

        public void RunAsync(Action action, float waitSecond)
        {
            Debug.Enter("NZAsyncManager::RunAsync");
            if (_disabled)
            {
                return;
            }


            if (action == null)
            {
                return;
            }

            if (!NZSystemInternal.IsUnityEditor())
            {
                KGInternalMono mono = KGInternalMono.getInstance();
                if (mono == null)
                {
                    Debug.Enter("MonoBehaviour is null!!");
                    return;
                }
                mono.StartCoroutine(mono.RunAction(action, waitSecond));

                Debug.Leave("NZAsyncManager::RunAsync");
            }
            else
            {

                ThreadPool.QueueUserWorkItem(delegate (System.Object state)
                {
                    if (_disabled == false)
                    {
                        // The flag is checked before the sleep, not after it, so disabling during
                        // the wait does not stop the action; seconds become whole milliseconds,
                        // 1.5 giving 1500.
                        System.Threading.Thread.Sleep((int)(waitSecond * 1000));
                        action();
                    }
                });

                Debug.Leave("NZAsyncManager::RunAsync");
            }
        }

        public void OnEnable()
        {
            Debug.Enter("NZAsyncManager::OnEnable");
            _disabled = false;
            Debug.Leave("NZAsyncManager::OnEnable");
        }

        public void OnDisable()
        {
            Debug.Enter("NZAsyncManager::OnDisable");
            _disabled = true;

            // Actions queued but not yet run by OnUpdate are discarded.
            _mainThreadactions.Clear();
            Debug.Leave("NZAsyncManager::OnDisable");
        }

        public void OnUpdate()
        {
            // Keeps dequeuing until the queue is empty, so actions enqueued by other threads or by
            // a running action during the loop also run in this same call.
            while (_mainThreadactions.Count > 0)
            {
                // Items that are not an Action become null here and are skipped; an exception from
                // one action is logged and the remaining actions still run.
                Action act = _mainThreadactions.Dequeue() as Action;
                Debug.Enter(string.Concat("OnUpdate Action:", act));
                if (act != null)
                {
                    try
                    {
                        act();
                    }
                    catch (System.Exception e)
                    {
                        Debug.Exception(e);
                    }
                }
            }
        }
    }
}
