/*
 * The implementation's MonoBehaviour (the SDK puts it on the "KGInternalMono" GameObject). It drives
 * NZLifecycleListener: Enable and Disable with the component, Update every frame (which drains NZAsyncManager's
 * main-thread queue and polls the session timers) and Quit. It also runs NZAsyncManager's coroutines on WebGL.
 * Namespace Midavex, so that both Midavex.Impl and Midavex.SDK see it.
 */
using System;
using System.Collections;
using Midavex.Base;
using Midavex.Impl.Internal;
using UnityEngine;

namespace Midavex
{
    public class KGInternalMono : MonoBehaviour
    {
        static KGInternalMono instance;

        public static KGInternalMono getInstance()
        {
            return instance != null ? instance : FindObjectOfType<KGInternalMono>();
        }

        /// <summary>Public because the SDK calls it once more right after AddComponent; only the first call counts.</summary>
        public void Awake()
        {
            if (instance == this) return;
            KGDebug.Verbose("KGInternalMono::Awake");
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnEnable()
        {
            NZLifecycleListener.Notify(NZLifecycleEvent.Enable);
        }

        void OnDisable()
        {
            NZLifecycleListener.Notify(NZLifecycleEvent.Disable);
        }

        void Update()
        {
            NZLifecycleListener.Notify(NZLifecycleEvent.Update);
        }

        void OnApplicationQuit()
        {
            NZLifecycleListener.Notify(NZLifecycleEvent.Quit);
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        public IEnumerator RunAction(Action action)
        {
            yield return null;
            action();
        }

        public IEnumerator RunAction(Action action, float wait)
        {
            yield return new WaitForSeconds(wait);
            action();
        }
    }
}
