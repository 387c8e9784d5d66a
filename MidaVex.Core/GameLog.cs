/*
 * Formats and filters log lines and hands them to a pluggable sink. Initialize must run first,
 * because it sets the minimum level, the sink and the six format strings. Until then the level is
 * None, so every logging call returns early and the still-null formats and sink are never touched.
 * Each level method compares the current level with its own, prefixes the tag, fills in the time
 * and thread id, and can append an indented JSON dump. LogMessage then adds a short caller trace
 * and calls the sink under the shared lock.
 */
using System;
using System.Threading.Tasks;

namespace MidaVex.Core
{
    internal static class GameLog
    {
        /// <summary>
        /// Guards the level value and the sink calls, so lines from different threads are delivered
        /// one at a time. Monitor locks are reentrant, so a sink that logs again on the same thread
        /// does not deadlock.
        /// </summary>
        static object _lock = new object();
        private static LogLevel loggingLevel = LogLevel.None;

        public static Action<LogLevel, string, string> LogFunc { get; private set; }
        public static bool IsEditor { get; private set; }

        public static void Initialize(bool isEditor, LogLevel logLevel, Action<LogLevel, string, string> logFunc)
        {
            IsEditor = isEditor;
            LoggingLevel = logLevel;

            if (logFunc != null)
                LogFunc = logFunc;
            else
                LogFunc = (level, msg, metadata) => 
                {
                    if (metadata == null)
                        System.Console.WriteLine(msg);
                    else
                        System.Console.WriteLine(msg + "\n" + metadata);
                };

            // string format
            if (isEditor)
            {
                // Placeholders are {0} for the current time, {1} for the managed thread id and {2}
                // for the tagged message. In the editor, each level's line is wrapped in its own
                // rich-text color tag.
                __fmtVerbose = "<color=#808080>[{0}][VERBOSE][{1}] {2}</color>";
                __fmtDebug = "<color=#000080>[{0}][DEBUG][{1}] {2}</color>";
                __fmtInformation = "<color=#008000>[{0}][INFORMATION][{1}] {2}</color>";
                __fmtWarning = "<color=#ffa500>[{0}][WARNING][{1}] {2}</color>";
                __fmtError = "<color=#ff0000>[{0}][ERROR][{1}] {2}</color>";
                __fmtException = "<color=#8b0000>[{0}][EXCEPTION][{1}] {2}</color>";
            }
            else
            {
                __fmtVerbose = "[PLUGIN][{0}][VERBOSE][{1}] {2}";
                __fmtDebug = "[PLUGIN][{0}][DEBUG][{1}] {2}";
                __fmtInformation = "[PLUGIN][{0}][INFORMATION][{1}] {2}";
                __fmtWarning = "[PLUGIN][{0}][WARNING][{1}] {2}";
                __fmtError = "[PLUGIN][{0}][ERROR][{1}] {2}";
                __fmtException = "[PLUGIN][{0}][EXCEPTION][{1}] {2}";
            }
        }

        /*****************************************************************************
         * @enum LogLevel
         * @brief 로그 레벨을 정의
         *****************************************************************************/
        public enum LogLevel
        {
            /// <summary>
            /// Declaration order is the severity order used by the &lt;= checks. For example, level
            /// Warning passes Warning, Error and Exception, and drops Verbose, Debug and
            /// Information. None sits above Exception, so selecting it makes every check fail.
            /// </summary>
            Verbose,
            Debug,
            Information,
            Warning,
            Error,
            Exception,

            None,
        }

        public static LogLevel LoggingLevel
        {
            get
            {
                lock (_lock)
                {
                    return loggingLevel;
                }
            }
            private set
            {
                lock (_lock)
                {
                    loggingLevel = value;
                }
            }
        }

        public static void StopLogging()
        {
            // Returns at once, and the level drops to None about one second later on a thread-pool
            // task. Lines logged during that second still go out. The task is discarded, so
            // callers cannot wait for it.
            _ = Task.Run(async () => {
                await Task.Delay(1000);
                LoggingLevel = LogLevel.None;
            });
        }

        // Logging
        public static void Verbose(string tag, string log, object jsonObj = null)
        {
            // 로깅 레벨 체크
            if (LoggingLevel <= LogLevel.Verbose)
            {
                // With tag "TubeRequest" and log "x", the message becomes "TubeRequest::x". An
                // empty or null tag leaves the message unchanged.
                if (!string.IsNullOrEmpty(tag))
                    log = tag + "::" + log;
                var outputLog = string.Format(__fmtVerbose, DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, log);
                if (jsonObj != null)
                    outputLog += "\n" + JsonUtil.ObjectToJson(jsonObj, true);
                LogMessage(LogLevel.Verbose, outputLog);
            }
        }

        public static void Debug(string tag, string log, object jsonObj = null)
        {
            // 로깅 레벨 체크
            if (LoggingLevel <= LogLevel.Debug)
            {
                if (!string.IsNullOrEmpty(tag))
                    log = tag + "::" + log;
                var outputLog = string.Format(__fmtDebug, DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, log);
                if (jsonObj != null)
                    outputLog += "\n" + JsonUtil.ObjectToJson(jsonObj, true);
                LogMessage(LogLevel.Debug, outputLog);
            }
        }

        public static void Information(string tag, string log, object jsonObj = null)
        {
            // 로깅 레벨 체크
            if (LoggingLevel <= LogLevel.Information)
            {
                if (!string.IsNullOrEmpty(tag))
                    log = tag + "::" + log;
                var outputLog = string.Format(__fmtInformation, DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, log);
                if (jsonObj != null)
                    outputLog += "\n" + JsonUtil.ObjectToJson(jsonObj, true);
                LogMessage(LogLevel.Information, outputLog);
            }
        }

        public static void Warning(string tag, string log, object jsonObj = null)
        {
            // 로깅 레벨 체크
            if (LoggingLevel <= LogLevel.Warning)
            {
                if (!string.IsNullOrEmpty(tag))
                    log = tag + "::" + log;
                var outputLog = string.Format(__fmtWarning, DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, log);
                if (jsonObj != null)
                    outputLog += "\n" + JsonUtil.ObjectToJson(jsonObj, true);
                LogMessage(LogLevel.Warning, outputLog);
            }
        }

        public static void Error(string tag, string log, object jsonObj = null)
        {
            // 로깅 레벨 체크
            if (LoggingLevel <= LogLevel.Error)
            {
                if (!string.IsNullOrEmpty(tag))
                    log = tag + "::" + log;
                var outputLog = string.Format(__fmtError, DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, log);
                if (jsonObj != null)
                    outputLog += "\n" + JsonUtil.ObjectToJson(jsonObj, true);
                LogMessage(LogLevel.Error, outputLog);
            }
        }

        /// <summary>
        /// Takes no tag. The message is the exception's ToString, which includes its type, message
        /// and stack trace.
        /// </summary>
        public static void Exception(Exception exception)
        {
            // 로깅 레벨 체크
            if (LoggingLevel <= LogLevel.Exception)
            {
                var outputLog = string.Format(__fmtException, DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, exception.ToString());
                LogMessage(LogLevel.Exception, outputLog);
            }
        }

        private static void LogMessage(LogLevel logLevel, string msg)
        {
            lock (_lock)
            {
                // Skipping two frames drops LogMessage and the public level method, so the trace
                // starts at the code that called GameLog.
                var stackTrace = new System.Diagnostics.StackTrace(2, true);
                var stackTraceString = string.Empty;
                // At most ten frames are listed, one line each with namespace, class and method
                // name. The null-conditional reads leave blanks when a frame has no method
                // information.
                for (var i = 0; i < Math.Min(10, stackTrace.FrameCount); i++)
                {
                    var frame = stackTrace.GetFrame(i);
                    var method = frame.GetMethod();
                    var str = "Namespace:" + method?.DeclaringType?.Namespace + ", Class Name:" + method?.DeclaringType?.Name + ", Method Name:" + method?.Name;
                    stackTraceString += str + "\n";
                }
                LogFunc(logLevel, msg, stackTraceString);
            }
        }

        #region string format
        private static string __fmtVerbose;
        private static string __fmtDebug;
        private static string __fmtInformation;
        private static string __fmtWarning;
        private static string __fmtError;
        private static string __fmtException;

        #endregion
    }
}
