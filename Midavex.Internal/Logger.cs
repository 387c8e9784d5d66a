/*
 * Scope marker meant for a using block: the two-argument constructor stores class and method names
 * and calls the enter hook, and Dispose calls the leave hook. Both hooks have empty bodies, so
 * nothing is written.
 */
using System;

namespace Midavex.Internal
{
    internal class Logger : IDisposable
    {
        private string klassName;
        private string methodName;

        /// <summary>
        /// The parameterless form, which the SDK wrappers use, leaves both names empty and skips
        /// the enter hook, but Dispose still calls the leave hook.
        /// </summary>
        public Logger()
        {
            methodName = "";
            klassName = "";
        }

        public Logger(string _klassName, string _methodName)
        {
            SetDebugData(_klassName, _methodName);
            LogEnter();
        }

        public void Dispose()
        {
            LogLeave();
        }

        private void SetDebugData(string _klassName, string _methodName)
        {
            klassName = _klassName;
            methodName = _methodName;
        }

        private void LogEnter()
        {
        }

        private void LogLeave()
        {
        }
    }
}
