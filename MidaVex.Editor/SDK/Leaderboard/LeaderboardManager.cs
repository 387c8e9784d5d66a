/*
 * Exposes the SDK's leaderboard operations through one lazily created instance: submitting and
 * accumulating scores, setting properties, and loading the caller's rank, friends' ranks, chosen
 * players' ranks and a range of ranks. Each public method runs the same guard chain before any
 * network call: feature support, then platform login, then the leaderboard id. A failed guard
 * returns a NotSupported, NotAuthorized or InvalidParameter result at once. Requests go through
 * the static LeaderboardService. A failed server result is re-typed with ConvertType, while a
 * successful one is parsed from its ResponseContent dictionary into TALVORIX result objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.API;
using static MidaVex.Editor.SDK.API.TALVORIXLeaderboard;
using MidaVex.Editor.SDK.Authentication;
using MidaVex.Editor.SDK.Infodesk;
using MidaVex.Editor.SDK.ObnenixTalk;
using MidaVex.Core;

namespace MidaVex.Editor.SDK.Leaderboard
{
    class LeaderboardManager : LazySingleton<LeaderboardManager>
    {
        private static readonly string TAG = typeof(LeaderboardManager).Name;

        /// <summary>
        /// Sends one score for the leaderboard and subkey. The reply carries no payload here, so
        /// only success or failure is passed on, as an SdkResult of Nothing.
        /// </summary>
        public async Task<SdkResult<Nothing>> SubmitScoreAsync(string leaderboardId, string subkey, long score)
        {
            // Guard order decides the code returned. A call with an empty leaderboardId while
            // logged out yields NotAuthorized, not InvalidParameter, and neither later check runs
            // when the Leaderboard feature is off.
            if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Leaderboard)) return new SdkResult<Nothing>(ResultCode.NotSupported, "");
            if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn) return new SdkResult<Nothing>(ResultCode.NotAuthorized, "");
            // Only the leaderboard id is checked; subkey goes to the service as given.
            if (string.IsNullOrEmpty(leaderboardId)) return new SdkResult<Nothing>(ResultCode.InvalidParameter, "");

            SdkResult<ServerResponse> serverResult = await LeaderboardService.ReportScoreAsync(leaderboardId, subkey, score);
            return serverResult.ConvertType<Nothing>();
        }

        /// <summary>
        /// Has the same guards and result shape as SubmitScoreAsync, but calls the service's
        /// AccumulateScoreAsync instead of ReportScoreAsync.
        /// </summary>
        public async Task<SdkResult<Nothing>> AccumulateScoreAsync(string leaderboardId, string subkey, long score)
        {
            if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Leaderboard)) return new SdkResult<Nothing>(ResultCode.NotSupported, "");
            if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn) return new SdkResult<Nothing>(ResultCode.NotAuthorized, "");
            if (string.IsNullOrEmpty(leaderboardId)) return new SdkResult<Nothing>(ResultCode.InvalidParameter, "");

            SdkResult<ServerResponse> serverResult = await LeaderboardService.AccumulateScoreAsync(leaderboardId, subkey, score);
            return serverResult.ConvertType<Nothing>();
        }

        /// <summary>
        /// Stores properties under subkey. There is no leaderboard id here, so the third guard
        /// instead requires properties to hold at least one entry. An empty dictionary returns
        /// InvalidParameter without sending a request.
        /// </summary>
        public async Task<SdkResult<Nothing>> SetPropertiesAsync(string subkey, Dictionary<string, object> properties)
        {
            if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Leaderboard)) return new SdkResult<Nothing>(ResultCode.NotSupported, "");
            if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn) return new SdkResult<Nothing>(ResultCode.NotAuthorized, "");
            if (!properties.Any()) return new SdkResult<Nothing>(ResultCode.InvalidParameter, "");

            SdkResult<ServerResponse> serverResult = await LeaderboardService.PutPropertyAsync(subkey, properties);
            return serverResult.ConvertType<Nothing>();
        }

        /// <summary>
        /// Loads the caller's own entry for one season of a leaderboard.
        /// </summary>
        public async Task<SdkResult<TALVORIXMyRankingResponse>> LoadMyRanking(string leaderboardId, string subkey, int seasonSeq)
        {
            if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Leaderboard)) return new SdkResult<TALVORIXMyRankingResponse>(ResultCode.NotSupported, "");
            if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn) return new SdkResult<TALVORIXMyRankingResponse>(ResultCode.NotAuthorized, "");
            if (string.IsNullOrEmpty(leaderboardId)) return new SdkResult<TALVORIXMyRankingResponse>(ResultCode.InvalidParameter, "");

            SdkResult<ServerResponse> serverResult = await LeaderboardService.GetRankAsync(leaderboardId, subkey, seasonSeq);
            if (serverResult.IsSuccess)
            {
                // On success the whole response dictionary feeds TALVORIXRankingInfo, and the same
                // dictionary also supplies the total player count.
                var content = serverResult.Content.ResponseContent;
                var rankingInfo = new TALVORIXRankingInfo(content);
                // A reply without cardinality gives a total of 0 rather than a failure.
                var totalPlayerCount = content.GetValueOrDefault<int>("cardinality", 0);
                var myRankingResponse = new TALVORIXMyRankingResponse(rankingInfo, totalPlayerCount);
                return SdkResult<TALVORIXMyRankingResponse>.MakeSuccessResult(myRankingResponse);
            }
            else
            {
                return serverResult.ConvertType<TALVORIXMyRankingResponse>();
            }
        }

        // friend only
        public async Task<SdkResult<List<TALVORIXFriendRankingInfo>>> LoadFriendRankings(string leaderboardId, int seasonSeq)
        {
            // Beyond the usual guards, friend rankings work only when the player's IdP account is
            // Obnenix. Any other IdP returns NotSupported before friends are loaded.
            if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Leaderboard)) return new SdkResult<List<TALVORIXFriendRankingInfo>>(ResultCode.NotSupported, "");
            if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn) return new SdkResult<List<TALVORIXFriendRankingInfo>>(ResultCode.NotAuthorized, "");
            if (string.IsNullOrEmpty(leaderboardId)) return new SdkResult<List<TALVORIXFriendRankingInfo>>(ResultCode.InvalidParameter, "");

            if (LazySingleton<SdkManager>.Instance.Player.IdpAccount.IdpCodeEnum != TALVORIXIdpCode.Obnenix)
            {
                return new SdkResult<List<TALVORIXFriendRankingInfo>>(ResultCode.NotSupported, "");
            }
            else
            {
                // Friends are loaded first, and a failure there is returned re-typed. On success
                // their player ids become the id list for the score request.
                var friendPlayersResult = await LazySingleton<ObnenixTalkManager>.Instance.LoadFriendsAsync();
                if (!friendPlayersResult.IsSuccess) return friendPlayersResult.ConvertType<List<TALVORIXFriendRankingInfo>>();
                var frinedPlayers = friendPlayersResult.Content;
                var playerIds = frinedPlayers.ConvertAll(friend => friend.PlayerId);
                // This lookup by player id lets each returned score be joined back to its friend
                // record.
                var matchDictionary = frinedPlayers.ToDictionary(player => player.PlayerId, player => player);

                SdkResult<ServerResponse> serverResult = await LeaderboardService.GetScoresAsync(leaderboardId, seasonSeq, playerIds);
                if (serverResult.IsSuccess)
                {
                    var friendRankingInfos = new List<TALVORIXFriendRankingInfo>();
                    // A reply without a scores key becomes an empty list, so the call succeeds
                    // with no entries.
                    var scores = serverResult.Content.ResponseContent.GetValueOrDefault<List<object>>("scores", new List<object>());
                    for (int i = 0; i < scores.Count; i++)
                    {
                        var rankingInfo = scores[i] as Dictionary<string, object>;
                        // Rank comes from position in the server's list, not from a score value.
                        // With three entries returned, they get ranks 1, 2 and 3 in that order.
                        // The value is written into the response's own dictionary.
                        rankingInfo["rank"] = i + 1;

                        // The score's playerId selects the friend record, whose InternalDictionary
                        // is added under player before the dictionary is wrapped as a
                        // TALVORIXFriendRankingInfo.
                        var playerId = rankingInfo.GetValueOrDefault<string>("playerId", string.Empty);
                        var player = matchDictionary[playerId];
                        rankingInfo.Add("player", player.InternalDictionary);

                        var friendRankingInfo = new TALVORIXFriendRankingInfo(rankingInfo);
                        friendRankingInfos.Add(friendRankingInfo);
                    }
                    return SdkResult<List<TALVORIXFriendRankingInfo>>.MakeSuccessResult(friendRankingInfos);
                }
                else
                {
                    return serverResult.ConvertType<List<TALVORIXFriendRankingInfo>>();
                }
            }
        }


        /// <summary>
        /// Loads scores in one season for an explicit list of player ids, with no IdP restriction.
        /// </summary>
        public async Task<SdkResult<List<TALVORIXRankingInfo>>> LoadPlayerRankings(string leaderboardId, int seasonSeq, List<string> playerIds)
        {
            if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Leaderboard)) return new SdkResult<List<TALVORIXRankingInfo>>(ResultCode.NotSupported, "");
            if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn) return new SdkResult<List<TALVORIXRankingInfo>>(ResultCode.NotAuthorized, "");
            if (string.IsNullOrEmpty(leaderboardId)) return new SdkResult<List<TALVORIXRankingInfo>>(ResultCode.InvalidParameter, "");
            // An empty id list succeeds at once with an empty list and sends no request.
            if (playerIds.Count == 0) return SdkResult<List<TALVORIXRankingInfo>>.MakeSuccessResult(new List<TALVORIXRankingInfo>());

            SdkResult<ServerResponse> serverResult = await LeaderboardService.GetScoresAsync(leaderboardId, seasonSeq, playerIds);
            if (serverResult.IsSuccess)
            {
                var rankingInfos = new List<TALVORIXRankingInfo>();
                var scores = serverResult.Content.ResponseContent.GetValueOrDefault<List<object>>("scores", new List<object>());
                for (var i = 0; i < scores.Count; i++)
                {
                    var rankingInfoDic = scores[i] as Dictionary<string, object>;
                    // As with friends, rank is the entry's position plus one in the returned
                    // order.
                    rankingInfoDic["rank"] = i + 1;

                    var rankingInfo = new TALVORIXRankingInfo(rankingInfoDic);
                    rankingInfos.Add(rankingInfo);
                }
                return SdkResult<List<TALVORIXRankingInfo>>.MakeSuccessResult(rankingInfos);

            }
            else
            {
                return serverResult.ConvertType<List<TALVORIXRankingInfo>>();
            }
        }

        /// <summary>
        /// Loads the ranked entries from beginRank to endRank for one season, together with the
        /// board's total player count.
        /// </summary>
        public async Task<SdkResult<TALVORIXRankingsResponse>> LoadRankings(string leaderboardId, string subkey, int seasonSeq, int beginRank, int endRank)
        {
            if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Leaderboard)) return new SdkResult<TALVORIXRankingsResponse>(ResultCode.NotSupported, "");
            if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn) return new SdkResult<TALVORIXRankingsResponse>(ResultCode.NotAuthorized, "");
            if (string.IsNullOrEmpty(leaderboardId)) return new SdkResult<TALVORIXRankingsResponse>(ResultCode.InvalidParameter, "");

            SdkResult<ServerResponse> serverResult = await LeaderboardService.GetRankedScoresAsync(leaderboardId, subkey, seasonSeq, beginRank, endRank);
            if (serverResult.IsSuccess)
            {
                var content = serverResult.Content.ResponseContent;

                var rankingInfos = new List<TALVORIXRankingInfo>();
                var scores = content.GetValueOrDefault<List<object>>("scores", new List<object>());
                // Unlike the other loaders, this one assigns no rank: each score dictionary is
                // wrapped exactly as received.
                foreach (Dictionary<string, object> score in scores)
                {
                    var rankingInfo = new TALVORIXRankingInfo(score);
                    rankingInfos.Add(rankingInfo);
                }
                // A missing cardinality gives a total of 0.
                var totalPlayerCount = content.GetValueOrDefault<int>("cardinality", 0);
                var myRankingResponse = new TALVORIXRankingsResponse(rankingInfos, totalPlayerCount);
                return SdkResult<TALVORIXRankingsResponse>.MakeSuccessResult(myRankingResponse);
            }
            else
            {
                return serverResult.ConvertType<TALVORIXRankingsResponse>();
            }
        }
    }
}
