using System;

namespace MidaVex.Editor.Core.Util
{
    internal static class TimeUtil
    {
        /// <summary>Milliseconds since the Unix epoch (UTC).</summary>
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
