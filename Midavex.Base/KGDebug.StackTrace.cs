/*
 * The other half of the partial KGDebug: PrintStackTrace, which Error and Exception call after the message. It passes the
 * current call stack, without the given number of innermost frames, to the sink when the level is Verbose.
 */
using System.Diagnostics;

namespace Midavex.Base
{
	public partial class KGDebug
	{
		public static void PrintStackTrace(int skipFrames)
		{
			if (logLevel >= LogLevel.Verbose)
				logFunc_(LogLevel.Verbose, new StackTrace(skipFrames, true).ToString());
		}
	}
}
