/*
 * Declares a static Login entry point taking a flag-and-two-strings callback.
 */
using System;

namespace Midavex.Impl
{
    public sealed class NZObnenixAuth
    {
        public static void Login(Action<bool, string, string> callback)
        {
        }
    }
}
