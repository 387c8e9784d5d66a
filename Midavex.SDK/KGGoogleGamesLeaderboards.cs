/*
 * Forwards Google Games leaderboard calls to the broker on a background task. Each public method
 * queues its private partner through Async.RunAsync with an empty completion handler, so callers
 * get no result back. Each private partner builds a request address plus a parameter dictionary
 * and returns what Acquire() yields, inside a Logger scope.
 */
using System.Collections.Generic;

using Midavex.Internal;

namespace Midavex.SDK
{
	/// Google Games Leaderboards API를 제공합니다.

	public sealed class KGGoogleGamesLeaderboards
	{
		static private KGResult
		_SubmitScore(string id, long score, string tag)
		{
			using (new Logger())
			{
				return Internal.InterfaceBroker.Request("Zinny://GoogleGamesLeaderboards.submitScore", () => new Dictionary<string, object>
				{
					{"id", id},
					{"score", score},
					{"tag", tag}
				}, null).Acquire();
			}
		}

		public static void
		SubmitScore(string id, long score, string tag)
		{
			// The KGResult from _SubmitScore is discarded by the empty completion lambda.
			Internal.Async.RunAsync(() => _SubmitScore(id, score, tag), (_) => { });
		}

		static private KGResult
		_ShowLeaderboardView(string id, int timeSpan)
		{
			using (new Logger())
			{
				return Internal.InterfaceBroker.Request("Zinny://GoogleGamesLeaderboards.showLeaderboardView", () => new Dictionary<string, object>
				{
					{"id", id},
					{"timeSpan", timeSpan}
				}, null).Acquire();
			}
		}

		public static void
		ShowLeaderboardView(string id, int timeSpan)
		{
			Internal.Async.RunAsync(() => _ShowLeaderboardView(id, timeSpan), (_) => { });
		}
	} // KGGoogleGamesLeaderboards
} // Midavex.SDK
