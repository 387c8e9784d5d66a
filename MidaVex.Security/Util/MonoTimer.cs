/*
 * One-shot timer polled in Update. SetTimer stores a UTC expiry and a callback, and the first
 * frame after expiry stops the timer, then calls back.
 */
namespace MidaVex.Security.Util {
    using System;
    using UnityEngine;
    using static MidaVex.Core.GameLog;

    internal sealed class MonoTimer : MonoBehaviour
    {
        private static readonly string TAG = "MonoTimer";
        public Action Callback { get; private set; }
        public bool IsActive { get; private set; } = false;

        private DateTime expireDate;

        private void Update()
        {
            if (IsActive)
            {
                DateTime toDay = DateTime.UtcNow;
                if ((expireDate - toDay).TotalSeconds < 0)
                {
                    // Stopping before the callback makes it fire once and lets the callback re-arm
                    // the timer with SetTimer.
                    StopTimer();
                    Callback();
                }
            }
        }

        /// <summary>
        /// A new call replaces any pending expiry and callback.
        /// </summary>
        public void SetTimer(int seconds, Action action)
        {
            Verbose(TAG, $"SetTimer({seconds})");
            expireDate = DateTime.UtcNow.AddSeconds(seconds);
            IsActive = true;
            Callback = action;
        }

        public void StopTimer()
        {
            Verbose(TAG, "StopTimer");
            // Only deactivates the timer; Callback is kept.
            IsActive = false;
        }
    }
}
