/*
 * Converts between DateTime values and whole milliseconds counted from the Unix epoch, ignoring
 * DateTime.Kind; one second past the epoch gives 1000, and fractions of a millisecond are
 * truncated.
 */
using System;

using Debug = Midavex.Base.KGDebug;

namespace Midavex.Impl.Common
{
    class NZDateTime
    {
        public static long GetMilliSeconds(DateTime dateTime)
        {
            return (long)(dateTime - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        public static DateTime FromMilliSeconds(long milliSeconds)
        {
            return new DateTime(1970, 1, 1).AddMilliseconds(milliSeconds);
        }
    }
}
