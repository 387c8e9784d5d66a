/*
 * Tracks a repeating interval in milliseconds of Environment.TickCount; reading isDone returns
 * true once the interval has passed and restarts the period, and Stop keeps it false until Start
 * is called again.
 */
using System;

namespace Midavex.Impl.Common
{
    class NZTimer
    {
        private int tick { get; set; }
        private int interval { get; set; }
        private bool isPaused { get; set; }

        public bool isDone
        {
            get
            {
                // With interval 1000 and tick 5000, a read at 6200 returns true and sets tick to
                // 6200, so the next true comes at 7200 or later.
                bool done = System.Environment.TickCount - tick >= interval && !isPaused;
                if (done)
                    tick = System.Environment.TickCount;
                return done;
            }
        }

        public NZTimer(int interval)
        {
            this.interval = interval;
            Start();
        }

        public void Start()
        {
            tick = System.Environment.TickCount;
            isPaused = false;
        }

        public void Stop()
        {
            isPaused = true;
        }
    }
}
