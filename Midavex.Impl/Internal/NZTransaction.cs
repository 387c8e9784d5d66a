/*
 * Pairs a session request with its reply callback under a random transaction number, and writes
 * that number into the request. It can also arm a one-shot System.Timers.Timer. If
 * StopTimeoutTimer is not called first, the timer passes this transaction to a timeout handler.
 * Elapsed is raised on a thread-pool thread, so the handler runs apart from the thread that
 * started the timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Midavex.Base;

namespace Midavex.Impl.Internal
{
    /// <summary>
    /// Transaction for async message with a session
    /// </summary>
    public sealed class NZTransaction
    {
        private int _transactionNo;
        private NZSessionRequest _request;
        private Action<NZResult, Dictionary<string, object>> _callback;
        private Timer _timer;
        private Action<NZTransaction> _timeoutHandler;
        /// <summary>
        /// One generator is shared by all transactions. Access is locked because Random is not safe
        /// for concurrent use.
        /// </summary>
        private static readonly Random random = new Random();

        public int transactionNo
        {
            get { return _transactionNo; }
        }

        public NZSessionRequest request
        {
            get { return _request; }
        }

        public Action<NZResult, Dictionary<string, object>> callback
        {
            get { return _callback; }
        }

        public override string ToString()
        {
            return "{" + String.Format("\"transactionNo\":\"{0}\",\"request\":{1}",
                    transactionNo,
                    request
                ) + "}";
        }

        internal NZTransaction(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
        {
            lock (random) _transactionNo = random.Next();
            // random.Next() returns 0 to Int32.MaxValue−1, so after the increment the number is 1
            // to Int32.MaxValue. It is never zero and cannot overflow; for example, 0 becomes 1.
            _transactionNo++; // To distinguish from server notification
            request.transactionNo = _transactionNo;

            _request = request;
            _callback = callback;
        }

        public void StartTimeoutTimer(Action<NZTransaction> timeoutHandler)
        {
            try
            {
                // Without a callback there is nothing to report a timeout to, so no timer is made.
                // A second call while a timer exists keeps the first handler.
                if (_callback == null) return;

                if (_timer == null)
                {
                    _timeoutHandler = timeoutHandler;
                    // The session timeout is in seconds, so 30 becomes 30000 ms. Because AutoReset
                    // is false, the timer fires at most once.
                    _timer = new Timer(NZCore.instance.sessionTimeoutFromInfodesk * 1000);
                    _timer.Elapsed += OnTimeoutTimer;
                    _timer.AutoReset = false;
                    _timer.Enabled = true;
                }
            }
            catch (System.Exception e)
            {
                KGDebug.Exception(e);
            }
        }

        internal void StopTimeoutTimer()
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Enabled = false;
                    _timer.Stop();
                    _timer.Dispose();
                    // Clearing the field lets a later StartTimeoutTimer arm a fresh timer.
                    _timer = null;
                }
            }
            catch (System.Exception e)
            {
                KGDebug.Exception(e);
            }
        }

        private void OnTimeoutTimer(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                if (_timeoutHandler != null) _timeoutHandler(this);
            }
            catch (System.Exception e)
            {
                KGDebug.Exception(e);
            }
        }
    }
}
