/*
 * Sends five kinds of log records (action, network, round, resource and item) through NZCore, and
 * each takes the same path. It checks authorization and a non-null body with AssertCallback,
 * builds a session request from the body, sends it, logs the outcome with KGDebug and hands the
 * result to the caller's callback. The last three methods send nothing and report a fixed result
 * straight to their callback. Every method is static, and the only state they touch is
 * NZCore.instance and one static dictionary.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Internal;

namespace Midavex.Impl {
	public sealed class KGLog {
		public static void WriteActionLog (Dictionary<string, object> logBody, Action<NZResult> callback)
		{
			// Authorization is checked before the body, so an unauthorized call with a null body
			// gets 3002 rather than 4000. Whenever AssertCallback returns true, the method returns
			// without building or sending a request.
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(logBody != null, new NZResult (4000, "body is invalid"), callback))
				return;

			// The body dictionary is passed as given, and its keys and values are not checked
			// here.
			NZSessionRequest req = NZSessionRequest.WriteActionLogRequest (logBody);
			// This lambda runs when the request completes, with the request's result; the content
			// argument is never read.
			NZCore.instance.SendRequest (req, (result, content) => {
				try {
					if (result.isSuccess)
						KGDebug.Debug ("KGLog::WriteActionLog result : " + result);
					else
						KGDebug.Error ("KGLog::WriteActionLog result : " + result);
				} catch (Exception e) {
					// If logging throws, the result is replaced with code 4001 carrying the
					// exception text, so the caller gets a result instead of the exception.
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				// A null callback is allowed, and the outcome is still logged above.
				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Follows the same steps and codes as WriteActionLog; only the request built and the log
		/// text differ.
		/// </summary>
		public static void WriteNetworkLog (Dictionary<string, object> logBody, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(logBody != null, new NZResult (4000, "body is invalid"), callback))
				return;

			NZSessionRequest req = NZSessionRequest.WriteNetworkLogRequest (logBody);
			NZCore.instance.SendRequest (req, (result, content) => {
				try {
					if (result.isSuccess)
						KGDebug.Debug ("KGLog::WriteNetworkLog result : " + result);
					else
						KGDebug.Error ("KGLog::WriteNetworkLog result : " + result);
				} catch (Exception e) {
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Follows the same steps and codes as WriteActionLog, with a round log request.
		/// </summary>
		public static void WriteRoundLog (Dictionary<string, object> logBody, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(logBody != null, new NZResult (4000, "body is invalid"), callback))
				return;

			NZSessionRequest req = NZSessionRequest.WriteRoundLogRequest (logBody);
			NZCore.instance.SendRequest (req, (result, content) => {
				try {
					if (result.isSuccess)
						KGDebug.Debug ("KGLog::WriteRoundLog result : " + result);
					else
						KGDebug.Error ("KGLog::WriteRoundLog result : " + result);
				} catch (Exception e) {
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Follows the same steps and codes as WriteActionLog, with a resource log request.
		/// </summary>
		public static void WriteResourceLog (Dictionary<string, object> logBody, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(logBody != null, new NZResult (4000, "body is invalid"), callback))
				return;

			NZSessionRequest req = NZSessionRequest.WriteResourceLogRequest (logBody);
			NZCore.instance.SendRequest (req, (result, content) => {
				try {
					if (result.isSuccess)
						KGDebug.Debug ("KGLog::WriteResourceLog result : " + result);
					else
						KGDebug.Error ("KGLog::WriteResourceLog result : " + result);
				} catch (Exception e) {
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Follows the same steps and codes as WriteActionLog, with an item log request.
		/// </summary>
		public static void WriteItemLog (Dictionary<string, object> logBody, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(logBody != null, new NZResult (4000, "body is invalid"), callback))
				return;

			NZSessionRequest req = NZSessionRequest.WriteItemLogRequest (logBody);
			NZCore.instance.SendRequest (req, (result, content) => {
				try {
					if (result.isSuccess)
						KGDebug.Debug ("KGLog::WriteItemLog result : " + result);
					else
						KGDebug.Error ("KGLog::WriteItemLog result : " + result);
				} catch (Exception e) {
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}

		/// <summary>
		/// Static, so one instance is shared by every caller for the life of the process.
		/// </summary>
		private static Dictionary<string, long> latencyDic = new Dictionary<string, long>();

		public static void StartLatencyCheck (string category, string action, string label, Action<NZResult> callback)
		{
			// Reports code 200 with an empty message synchronously, before returning. No request
			// is sent, and category, action and label are not read.
			callback (new NZResult (200, ""));
		}

		public static void StopLatencyCheck (string category, string action, string label, Action<NZResult> callback)
		{
			callback (new NZResult (200, ""));
		}

		/// <summary>
		/// Like the latency methods, this returns code 200 at once and does not read value or the
		/// other strings.
		/// </summary>
		public static void AccumulateValue (string category, string action, string label, long value, Action<NZResult> callback)
		{
			callback (new NZResult (200, ""));
		}
	}
}
