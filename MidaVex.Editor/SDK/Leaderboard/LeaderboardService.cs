/*
 * Builds leaderboard requests and sends them through the shared server manager, one async method
 * per operation. Each method fills a body dictionary with the configured app id, the current
 * player's id and its own parameters. Where the method takes a subkey, the subkey is added only
 * when it is not null. The body is then paired with one of the static API descriptors and the
 * request is awaited. No response parsing happens here: callers get the server response inside an
 * SdkResult.
 */
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace MidaVex.Editor.SDK.Leaderboard
{
    internal static class LeaderboardService
    {
        #region variables

        private static readonly ServerApiInfo reportScoreUris = new ServerApiInfo("leaderboard://v4/reportScore", "v5/leaderboard/score/report", HttpMethod.Post);
        private static readonly ServerApiInfo accumulateScoreUris = new ServerApiInfo("leaderboard://v4/accumulateScore", "v5/leaderboard/score/accumulate", HttpMethod.Post);
        private static readonly ServerApiInfo putPropertyUris = new ServerApiInfo("leaderboard://v4/putProperty", "v5/leaderboard/putProperty", HttpMethod.Post);
        private static readonly ServerApiInfo getRankUris = new ServerApiInfo("leaderboard://v4/getRank", "v5/leaderboard/rank/get", HttpMethod.Post);
        private static readonly ServerApiInfo getScoresUris = new ServerApiInfo("leaderboard://v4/getScores", "v5/leaderboard/score/getList", HttpMethod.Post);
        private static readonly ServerApiInfo getRankedScoresUris = new ServerApiInfo("leaderboard://v4/getRankedScores", "v5/leaderboard/rank/getList", HttpMethod.Post);

        #endregion

        #region public methods

        /// <summary>
        /// Sends a score for the current player under the score key, unlike AccumulateScoreAsync,
        /// which sends the same argument under the delta key.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> ReportScoreAsync(string leaderboardId, string subkey, long score)
        {
            // The app id and player id are read from the SDK state at call time, so the body
            // reflects whatever login data is current when the method runs.
            var body = new Dictionary<string, object>
            {
                [ServerConstants.keyKgAppId] = SdkManager.Instance.Configuration.AppId,
                [ServerConstants.keyPlayerId] = SdkManager.Instance.Player.LoginData.PlayerId,
                [ServerConstants.keyLeaderboardId] = leaderboardId,
                [ServerConstants.keyScore] = score
            };

            // A null subkey leaves the key out of the body entirely rather than sending a null
            // value; an empty string is still sent.
            if (subkey != null)
                body[ServerConstants.keySubkey] = subkey;

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(reportScoreUris)
                .AddBody(body)
                .Build();

            // No exception is caught here, so a failure thrown while building or sending
            // propagates to the caller.
            return await ServerManager.Instance.SendRequestAsync(serverRequest);
        }

        /// <summary>
        /// Same body as ReportScoreAsync except the value goes under the delta key; a negative
        /// argument is passed through unchanged.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> AccumulateScoreAsync(string leaderboardId, string subkey, long score)
        {
            var body = new Dictionary<string, object>
            {
                [ServerConstants.keyKgAppId] = SdkManager.Instance.Configuration.AppId,
                [ServerConstants.keyPlayerId] = SdkManager.Instance.Player.LoginData.PlayerId,
                [ServerConstants.keyLeaderboardId] = leaderboardId,
                [ServerConstants.keyDelta] = score
            };

            if (subkey != null)
                body[ServerConstants.keySubkey] = subkey;

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(accumulateScoreUris)
                .AddBody(body)
                .Build();

            return await ServerManager.Instance.SendRequestAsync(serverRequest);
        }

        /// <summary>
        /// Sends a property map for the player with no leaderboard id in the body; the caller's
        /// dictionary object itself is placed in the body, not a copy.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> PutPropertyAsync(string subkey, Dictionary<string, object> properties)
        {
            var body = new Dictionary<string, object>
            {
                [ServerConstants.keyKgAppId] = SdkManager.Instance.Configuration.AppId,
                [ServerConstants.keyPlayerId] = SdkManager.Instance.Player.LoginData.PlayerId,
                [ServerConstants.keyProperty] = properties
            };

            if (subkey != null)
                body[ServerConstants.keySubkey] = subkey;

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(putPropertyUris)
                .AddBody(body)
                .Build();

            return await ServerManager.Instance.SendRequestAsync(serverRequest);
        }

        /// <summary>
        /// Requests the current player's rank for one leaderboard and season sequence; seasonSeq is
        /// sent as given, with no range check.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> GetRankAsync(string leaderboardId, string subkey, int seasonSeq)
        {
            var body = new Dictionary<string, object>
            {
                [ServerConstants.keyKgAppId] = SdkManager.Instance.Configuration.AppId,
                [ServerConstants.keyPlayerId] = SdkManager.Instance.Player.LoginData.PlayerId,
                [ServerConstants.keyLeaderboardId] = leaderboardId,
                [ServerConstants.keySeasonSeq] = seasonSeq
            };

            if (subkey != null)
                body[ServerConstants.keySubkey] = subkey;

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(getRankUris)
                .AddBody(body)
                .Build();

            return await ServerManager.Instance.SendRequestAsync(serverRequest);
        }

        /// <summary>
        /// Unlike the other methods there is no subkey parameter. The requested player ids are sent
        /// alongside the caller's own player id, and a null or empty list is forwarded unchanged.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> GetScoresAsync(string leaderboardId, int seasonSeq, List<string> playerIds)
        {
            var body = new Dictionary<string, object>
            {
                [ServerConstants.keyKgAppId] = SdkManager.Instance.Configuration.AppId,
                [ServerConstants.keyPlayerId] = SdkManager.Instance.Player.LoginData.PlayerId,
                [ServerConstants.keyLeaderboardId] = leaderboardId,
                [ServerConstants.keySeasonSeq] = seasonSeq,
                [ServerConstants.keyPlayerIds] = playerIds
            };

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(getScoresUris)
                .AddBody(body)
                .Build();

            return await ServerManager.Instance.SendRequestAsync(serverRequest);
        }

        /// <summary>
        /// Neither rank bound is validated or ordered here, so a fromRank greater than toRank
        /// reaches the server as is.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> GetRankedScoresAsync(string leaderboardId, string subkey, int seasonSeq, int fromRank, int toRank)
        {
            var body = new Dictionary<string, object>
            {
                [ServerConstants.keyKgAppId] = SdkManager.Instance.Configuration.AppId,
                [ServerConstants.keyPlayerId] = SdkManager.Instance.Player.LoginData.PlayerId,
                [ServerConstants.keyLeaderboardId] = leaderboardId,
                [ServerConstants.keySeasonSeq] = seasonSeq,
                [ServerConstants.keyFromRank] = fromRank,
                [ServerConstants.keyToRank] = toRank
            };

            if (subkey != null)
                body[ServerConstants.keySubkey] = subkey;

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(getRankedScoresUris)
                .AddBody(body)
                .Build();

            return await ServerManager.Instance.SendRequestAsync(serverRequest);
        }

        #endregion
    }
}
