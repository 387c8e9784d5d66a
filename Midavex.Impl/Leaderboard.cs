/*
 * Wraps leaderboard server calls in static methods. Each one checks authorization and arguments,
 * builds a request through NZSessionRequest, sends it with NZCore.instance.SendRequest and answers
 * through the caller's callback. Score reports and ranking-property saves only log the result.
 * Ranking loads also copy the response's playerId, rank, score and optional property fields into
 * KGRankingInfo dictionaries and read an optional cardinality as the total player count.
 * Current-season and last-season loaders share private helpers and differ only in the season
 * number they pass. An exception in a response handler is logged and turned into a ClientException
 * result, and the callback is still invoked.
 */
using Midavex.Base;
using Midavex.Impl.Internal;
using System;
using System.Collections.Generic;

namespace Midavex.Impl
{
    public sealed class KGLeaderboard
    {
        /// <summary>
        /// Keys written into each KGRankingInfo dictionary; KGRankingInfo keeps its own copy for
        /// reading, so the two sets must stay spelled alike.
        /// </summary>
        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyRank = "rank";
        private static readonly string keyScore = "score";
        private static readonly string keyRankingProperties = "rankingProperties";

        /// <summary>
        /// 로그인 상황과 무관하게 리더보드에 점수를 등록합니다.
        /// </summary>
        public static void ReportScore(string leaderboardId, long score, Action<NZResult> callback)
        {
            // When AssertCallback returns true the method stops before any request is built;
            // authorization is checked before the leaderboard id.
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), callback)) return;

            var request = NZSessionRequest.ReportScoreRequest(leaderboardId, score);
            // The try/catch means a failure while handling the response still reaches callback,
            // with the result replaced by a ClientException carrying the exception text.
            NZCore.instance.SendRequest(request, (NZResult result, Dictionary<string, object> content) =>
            {
                try
                {
                    if(result.isSuccess)
                        KGDebug.Debug("KGLeaderboard::ReportScore result : " + result);
                    else
                        KGDebug.Error("KGLeaderboard::ReportScore result : " + result);
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }

                callback(result);
            });
        }

        //--------------------------------------------------------------------------------------//
        
        /// <summary>
        /// 로그인 상황과 무관하게 리더보드에 점수를 누적합니다.
        /// </summary>
        public static void AccumulateScore(string leaderboardId, long score, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), callback)) return;

            // Same flow as ReportScore; only the request builder differs.
            var request = NZSessionRequest.AccumulateScoreRequest(leaderboardId, score);
            NZCore.instance.SendRequest(request, (NZResult result, Dictionary<string, object> content) =>
            {
                try
                {
                    if (result.isSuccess)
                        KGDebug.Debug("KGLeaderboard::AccumulateScore result : " + result);
                    else
                        KGDebug.Error("KGLeaderboard::AccumulateScore result : " + result);
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }

                callback(result);
            });
        }
        
        /// <summary>
        /// 유저의 랭킹에 들어갈 게임 정보를 저장합니다.
        /// </summary>
        public static void SaveRankingProperty(string key, object value, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;

            // A null key makes the collection initializer throw ArgumentNullException straight to
            // the caller, before any callback. Authorization is checked again inside
            // SaveRankingProperties.
            var properties = new Dictionary<string, object>()
            {
                { key, value },
            };

            SaveRankingProperties(properties, callback);
        }

        /// <summary>
        /// 유저의 랭킹에 들어갈 게임 정보들을 저장합니다.
        /// </summary>
        public static void SaveRankingProperties(Dictionary<string, object> properties, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;

            // properties is passed to the request builder without any check of its own.
            var request = NZSessionRequest.SavePropertiesRequest(properties);
            NZCore.instance.SendRequest(request, (NZResult result, Dictionary<string, object> content) =>
            {
                try
                {
                    if (result.isSuccess)
                        KGDebug.Debug("KGLeaderboard::SaveRankingProperties result : " + result);
                    else
                        KGDebug.Error("KGLeaderboard::SaveRankingProperties result : " + result);
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }

                callback(result);
            });
        }

        /// <summary>
        /// Does no authorization or id check itself, so the public wrappers run those first. It
        /// reads NZCore.instance.localPlayer.playerId at call time to name the player whose rank is
        /// requested.
        /// </summary>
        private static void LoadMyRankingInfo(string leaderboardId, int seasonNo, Action<NZResult, KGRankingInfo,int> callback)
        {
            var request = NZSessionRequest.GetRankRequest(NZCore.instance.localPlayer.playerId, leaderboardId, seasonNo);
            NZCore.instance.SendRequest(request, (NZResult result, Dictionary<string, object> content) =>
            {
                // Values handed to the callback when the call fails: null info and a count of 0.
                KGRankingInfo rankingInfo = null;
                int totalPlayerCount = 0;
                try
                {
                    if (result.isSuccess)
                    {
                        KGDebug.Debug("KGLeaderboard::LoadMyRanking result : " + result);

                        var response = new Dictionary<string, object>();
                        // Server field names map onto KGRankingInfo keys, and property becomes
                        // rankingProperties. A missing playerId, rank or score throws inside the
                        // try and ends as ClientException.
                        response[keyPlayerId] = Convert.ToString(content["playerId"]);
                        response[keyRank] = Convert.ToInt32(content["rank"]);
                        response[keyScore] = Convert.ToInt64(content["score"]);
                        if(content.ContainsKey("property"))
                            response[keyRankingProperties] = (Dictionary<string, object>)content["property"];

                        rankingInfo = new KGRankingInfo(response);

                        // cardinality is optional, and without it the count stays 0. If its
                        // conversion throws, rankingInfo is already built, so the callback can get
                        // a ClientException together with a non-null info.
                        if (content.ContainsKey("cardinality"))
                            totalPlayerCount = Convert.ToInt32(content["cardinality"]);
                    }
                    else
                        KGDebug.Error("KGLeaderboard::LoadMyRanking result : " + result);
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }

                callback(result, rankingInfo, totalPlayerCount);
            });
        }

        /// <summary>
        /// 현재 로그인되어 있는 계정의 랭킹 정보를 가져옵니다.
        /// </summary>
        /// <param name="leaderboardId"></param>
        /// <param name="callback"></param>
        [ResponseId("rankingInfo", "totalPlayerCount")]
        public static void LoadMyRanking(string leaderboardId, Action<NZResult, KGRankingInfo,int> callback)
        {
            // The extra null and 0 arguments line up with the callback's info and count
            // parameters.
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, 0, callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, 0, callback)) return;

            // Season number 0 here; LoadLastSeasonMyRanking passes -1 to the same helper.
            LoadMyRankingInfo(leaderboardId, 0, (NZResult result, KGRankingInfo rankingInfo, int totalPlayerCount )=>
            {
                callback(result, rankingInfo, totalPlayerCount);
            });
        }

        /// <summary>
        /// 지난 시즌 게임에 참여한 경우, 지난 시즌 결과에서 현재 로그인되어 있는 계정의 랭킹 정보를 가져옵니다.
        /// </summary>
        /// <param name="leaderboardId"></param>
        /// <param name="callback"></param>
        [ResponseId("rankingInfo", "totalPlayerCount")]
        public static void LoadLastSeasonMyRanking(string leaderboardId, Action<NZResult, KGRankingInfo, int> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, 0, callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, 0, callback)) return;

            // The only difference from LoadMyRanking is season number -1 instead of 0.
            LoadMyRankingInfo(leaderboardId, -1, (NZResult result, KGRankingInfo rankingInfo, int totalPlayerCount) =>
            {
                callback(result, rankingInfo, totalPlayerCount);
            });
        }

        /// <summary>
        /// Like LoadMyRankingInfo, it leaves the checks to its callers. beginRank and endRank go
        /// into the request without any range check.
        /// </summary>
        private static void LoadRankingInfos(string leaderboardId, int seasonNo, int beginRank, int endRank, Action<NZResult, List<KGRankingInfo>, int> callback)
        {
            var request = NZSessionRequest.GetRankedScoresRequest(leaderboardId, seasonNo, beginRank, endRank);
            NZCore.instance.SendRequest(request, (NZResult result, Dictionary<string, object> content) =>
            {
                // The list handed to the callback is never null. It stays empty on failure and can
                // be partly filled if an exception stops the loop.
                var rankingInfos = new List<KGRankingInfo>();
                int totalPlayerCount = 0;
                try
                {
                    if (result.isSuccess)
                    {
                        KGDebug.Debug("KGLeaderboard::LoadRankings result : " + result);

                        // scores must be an object array whose elements are dictionaries; any
                        // other shape throws InvalidCastException, which the catch below handles.
                        var scores = (object[])content["scores"];
                        // Each entry is copied with the same key mapping as LoadMyRankingInfo, in
                        // the order the server sent them.
                        foreach (Dictionary<string, object> score in scores)
                        {
                            var response = new Dictionary<string, object>();
                            response[keyPlayerId] = Convert.ToString(score["playerId"]);
                            response[keyRank] = Convert.ToInt32(score["rank"]);
                            response[keyScore] = Convert.ToInt64(score["score"]);
                            if (score.ContainsKey("property"))
                                response[keyRankingProperties] = (Dictionary<string, object>)score["property"];

                            rankingInfos.Add(new KGRankingInfo(response));
                        }

                        if (content.ContainsKey("cardinality"))
                            totalPlayerCount = Convert.ToInt32(content["cardinality"]);
                    }
                    else
                        KGDebug.Debug("KGLeaderboard::LoadRankings result : " + result);
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }

                callback(result, rankingInfos, totalPlayerCount);
            });
        }

        /// <summary>
        /// 랭킹 정보를 가져옵니다.
        /// </summary>
        /// <param name="leaderboardId"></param>
        /// <param name="beginRank"></param>
        /// <param name="endRank"></param>
        /// <param name="callback"></param>
        [ResponseId("rankingInfos", "totalPlayerCount")]
        public static void LoadRankings(string leaderboardId, int beginRank, int endRank, Action<NZResult, List<KGRankingInfo>, int> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, 0, callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, 0, callback)) return;

            // Current season, 0; LoadLastSeasonRankings differs only by passing -1.
            LoadRankingInfos(leaderboardId, 0, beginRank, endRank, (NZResult result, List<KGRankingInfo> rankingInfos, int totalPlayerCount ) =>
            {
                callback(result, rankingInfos, totalPlayerCount);
            });
        }

        /// <summary>
        /// 지난 시즌 게임에 참여한 경우, 지난 시즌 결과에서 랭킹 정보를 가져옵니다.
        /// </summary>
        /// <param name="leaderboardId"></param>
        /// <param name="beginRank"></param>
        /// <param name="endRank"></param>
        /// <param name="callback"></param>
        [ResponseId("rankingInfos", "totalPlayerCount")]
        public static void LoadLastSeasonRankings(string leaderboardId, int beginRank, int endRank, Action<NZResult, List<KGRankingInfo>,int> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null,0, callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, 0, callback)) return;

            LoadRankingInfos(leaderboardId, -1, beginRank, endRank, (NZResult result, List<KGRankingInfo> rankingInfos, int totalPlayerCount) =>
            {
                callback(result, rankingInfos, totalPlayerCount);
            });
        }
    }

    /// <summary>
    /// Read-only view over one leaderboard entry built by KGLeaderboard's loaders; each getter
    /// supplies a fallback value when its key is absent.
    /// </summary>
    public class KGRankingInfo : NZObject<string, object>
    {
        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyRank = "rank";
        private static readonly string keyScore = "score";
        private static readonly string keyRankingProperties = "rankingProperties";

        /// <summary>
        /// False when no player is current; otherwise a plain string comparison of this entry's
        /// playerId with the current player's.
        /// </summary>
        public bool isLocalPlayer {
            get { 
                return KGLocalPlayer.currentPlayer == null ? false : this.playerId == KGLocalPlayer.currentPlayer.playerId;
            }
        }

        /// <summary>
        /// 랭킹 정보에 들어가는 유저의 playerId
        /// </summary>
        public string playerId
        {
            get { return this.GetValueOrDefault(keyPlayerId, default(string)); }
        }

        /// <summary>
        /// 유저가 저장한 랭킹 보여지는 속성 값들
        /// </summary>
        public Dictionary<string, object> rankingProperties { 
            // The fallback dictionary is created on every read, so an entry without properties
            // returns a new empty dictionary each time.
            get { return this.GetValueOrDefault(keyRankingProperties , new Dictionary<string, object>()); }
        }

        public int rank {
            // -1 means no rank was stored; the setter lets a caller overwrite the rank the server
            // sent.
            get { return this.GetValueOrDefault(keyRank,-1); }
            set { this[keyRank] = value; }
        }

        public long score {
            // -1 means no score was stored; the loaders store the value as Int64 through
            // Convert.ToInt64.
            get { return this.GetValueOrDefault(keyScore, -1L); }
        }

        /// <summary>
        /// Internal, so entries are created by KGLeaderboard's loaders, which fill playerId, rank,
        /// score and, when present, rankingProperties.
        /// </summary>
        internal KGRankingInfo(Dictionary<string, object> dic) : base(dic)
        {

        }

        public override string ToString()
        {
            // rankingProperties is serialized with KGJson, so an entry without properties shows
            // its empty fallback dictionary.
            return string.Format("<KGRankingInfo(isLocalPlayer:{0}, playerId:{1}, rank:{2}, score:{3}, rankingProperties:{4})>", isLocalPlayer.ToString(), playerId, rank, score, KGJson.ObjectToJson(rankingProperties));
        }
    }
}
