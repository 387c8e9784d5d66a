/*
 * Static leveled logger. Setup picks the prefix and format strings (Unity rich-text colour tags
 * when useUnityLog is true, a [PLUGIN] prefix otherwise) and installs a sink that calls
 * Console.WriteLine. Each write method checks the shared level against its own threshold, fills
 * the format with the current time, the managed thread id and the text, then passes the result to
 * logFunc_ with a level. Setup must run first, because the strings and the sink stay null until
 * then.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Midavex.Base{
	/// <summary>
	/// KGDebug class
	/// </summary>
	public partial class KGDebug
	{
		#region Variables
		public static bool useUnityLog = true;
		public static bool useNetworkLog = false;

		const int MAX_LINES = 200;
		public enum LogLevel
		{
			None = 0,
			Error,
			Debug,
			Verbose,
		};
		/// <summary>
		/// Starts at None, so only Exception output gets through until logLevel is raised. Levels
		/// are ordered, so a higher value includes every lower one: Debug lets Error and Debug
		/// through but not Verbose.
		/// </summary>
		static LogLevel _level = LogLevel.None;
		static object _sync = new object();

		/// <summary>
		/// Every write method calls this sink. Setup replaces it, so a sink assigned before Setup
		/// is overwritten.
		/// </summary>
		static Action<LogLevel, string> logFunc_;
		public static Action<LogLevel, string> logFunc
		{
			get{
				return logFunc_;
			}
			set{
				logFunc_ = value;
			}
		}
		static Action<LogLevel, string> customLogFunc_;
		public static Action<LogLevel, string> customLogCallback
		{
			get{
				return customLogFunc_;
			}
			set{
				customLogFunc_ = value;
			}
		}

		static string __prefixEnter;
		static string __prefixLeave;
		static string __prefixCallback;
		static string __fmtVerbose;
		static string __fmtDebug;
		static string __fmtError;
		static string __fmtWarning;
		#endregion


		#region Methods
		/// <summary>
		/// Also resets useNetworkLog to false. Each format takes {0} as the time, {1} as the thread
		/// id and {2} as the message.
		/// </summary>
		static public void Setup(bool useUnityLog) {

			KGDebug.useUnityLog = useUnityLog;
			KGDebug.useNetworkLog = false;

			if(useUnityLog)
			{
				__prefixEnter = "<color=cyan>[ENTER]</color> ";
				__prefixLeave = "<color=cyan>[LEAVE]</color> ";
				__prefixCallback = "<color=cyan>[CALLBACK]</color> ";
				__fmtVerbose = "<color=green>[{0}][VERBOSE][{1}]</color> {2}";
				__fmtDebug = "<color=yellow>[{0}][DEBUG][{1}]</color> {2}";;
				__fmtError = "[{0}][ERROR][{1}] {2}";
				__fmtWarning = "[{0}][WARNING][{1}] {2}";
			}
			else
			{
				__prefixEnter = "[PLUGIN][ENTER] ";
				__prefixLeave = "[PLUGIN][LEAVE] ";
				__prefixCallback = "[PLUGIN][CALLBACK] ";
				__fmtVerbose = "[PLUGIN][{0}][VERBOSE][{1}] {2}";
				__fmtDebug = "[PLUGIN][{0}][DEBUG][{1}] {2}";;
				__fmtError = "[PLUGIN][{0}][ERROR][{1}] {2}";
				__fmtWarning = "[PLUGIN][{0}][WARNING][{1}] {2}";
			}

			logFunc = (level, x) => Console.WriteLine(x);
		}

		/// <summary>
		/// Both reads and writes take _sync, so every thread sees one consistent level.
		/// </summary>
		static private LogLevel level
		{
			get
			{
				lock (_sync)
				{
					return _level;
				}
			}
			set
			{
				lock (_sync)
				{
					_level = value;
				}
			}
		}
		
		void AddBufferedLog(string log)
		{

		}
		#endregion

		#region Public APIs

		/// <summary>
		/// set log level
		/// </summary>
		/// <param name="level">set log level</param>
		public static LogLevel logLevel
		{
			set { level = value;}
			get { return level;}
		}

		/// <summary>
		/// write enter method log
		/// </summary>
		/// <param name="method">write enter method log</param>
		public static void Enter(string method)
		{
			Verbose(__prefixEnter + method);
		}
		public static void Enter(string method, string messages) {
			Enter(method + " - " +  messages);
		}

		/// <summary>
		/// write leave method log
		/// </summary>
		/// <param name="method">write leave method log</param>
		public static void Leave(string method)
		{
			Verbose(__prefixLeave + method);
		}
		public static void Leave(string method, string messages) {
			Leave(method + " - " +  messages);
		}
		/// <summary>
		/// callback method log
		/// </summary>
		public static void Callback(string method){
			Verbose(__prefixCallback + method);
		}
		public static void Callback(string method, string messages) {
			Callback(method + " - " +  messages);
		}

		/// <summary>
		/// write verbose log
		/// </summary>
		/// <param name="log">verbose message</param>
		public static void Verbose(string log) {
			if (logLevel >= LogLevel.Verbose) {
				var message = string.Format(__fmtVerbose, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log);
				logFunc_(LogLevel.Verbose, message);
			}
		}
		
		/// <summary>
		/// write debug log
		/// </summary>
		/// <param name="log">debug message</param>		
		public static void Debug(string log) {
			if (logLevel >= LogLevel.Debug) {				
				var message = string.Format(__fmtDebug, DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId, log);
				logFunc_(LogLevel.Debug, message);
			}
		}
		
		/// <summary>
		/// write error log
		/// </summary>
		/// <param name="log">error message</param>
		public static void Error(string log) {
			// Error passes the message to the sink without the time and thread format, then calls
			// PrintStackTrace(3). If either call throws, the exception text goes to the same sink,
			// followed by PrintStackTrace(0).
			if (logLevel >= LogLevel.Error) {
				try{
					logFunc_(LogLevel.Error, log);
					PrintStackTrace(3);
				}
				catch(Exception e) {
					logFunc_(LogLevel.Error, e.ToString());
					PrintStackTrace(0);
				}
			}
		}

		/// <summary>
		/// Write warning log
		/// </summary>
		/// <param name="log">warning message</param>
		public static void Warning(string log) {
			// Warning uses the Error threshold and reaches the sink tagged LogLevel.Error, so it
			// appears whenever errors do.
			if (logLevel >= LogLevel.Error) {				
				var message = string.Format(__fmtWarning, DateTime.Now, Thread.CurrentThread.ManagedThreadId, log);
				logFunc_(LogLevel.Error, message);
			}
		}

		/// <summary>
		/// Write exception log
		/// </summary>
		/// <param name="e">exception message</param>
		public static void Exception(Exception e) {
			// There is no level check here, so exceptions reach the sink even at LogLevel.None.
			try{
				logFunc_(LogLevel.Error, e.ToString());
				PrintStackTrace(3);
			}
			catch(Exception e2) {
				logFunc_(LogLevel.Error, e2.ToString());
				PrintStackTrace(0);
			}
		}

		public static void SaveBufferedLogs(string filePath)
		{
			// A null or empty path returns at once. Otherwise the method only logs a warning and
			// writes nothing to the file.
			if (string.IsNullOrEmpty(filePath))
				return;
			Warning("log buffereing disabled");
		}
		#endregion
	}

	}
