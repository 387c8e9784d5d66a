/*
 * Loads leaderboard scores either for the signed-in player's friends or for a given list of
 * players, and turns them into ranked KGFriendRankingInfo lists. Each public method checks
 * authorization and leaderboardId, then passes a season number to one of two private loaders: 0
 * for the current-season calls and -1 for the last-season calls. Both loaders first fetch player
 * objects, then send one GetScores request. They sort the returned scores by the server's
 * sortingType, assign tied ranks in one pass and attach each score's player dictionary. The
 * callback gets a null list when the player load fails, and a list, possibly empty, once the score
 * request has answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Midavex.Base;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    /// <summary>
    /// 친구 리더보드의 등록이나, 조회과 같은 기능을 제공
    ///
    /// 로그인 인증 후 이용 가능
    /// </summary>
    public sealed class KGFriendLeaderboard
    {
        /// <summary>
        /// Keys of the dictionaries handed to KGRankingInfo and KGFriendRankingInfo. The response
        /// is read with its own literal keys (playerId, score, property) and copied under these, so
        /// the server's property becomes rankingProperties.
        /// </summary>
        static readonly string keyPlayerId = "playerId";
        static readonly string keyRank = "rank";
        static readonly string keyScore = "score";
        static readonly string keyRankingProperties = "rankingProperties";
        static readonly string keyPlayer = "player";

        /// <summary>
        /// Friend variant of the loader: the ids sent to the server are each friend from
        /// KGPlayer.LoadFriendPlayers plus the local player, so the local player is ranked
        /// alongside the friends. seasonNo goes unchanged into GetScoresRequest.
        /// </summary>
        static void LoadFriendRankingInfos(string leaderboardId, int seasonNo, Action<NZResult, List<KGFriendRankingInfo>> callback)
        {
            KGPlayer.LoadFriendPlayers((NZResult loadFriendResult, List<KGPlayer> players) =>
            {
                try
                {
                    if (loadFriendResult.isSuccess)
                    {
                        // playerIds is the request payload. playerIdAndPlayerDic maps each id back
                        // to its KGPlayer, so the score entries, which carry only ids, can be
                        // joined to players after sorting.
                        List<string> playerIds = new List<string>();
                        Dictionary<string, object> playerIdAndPlayerDic = new Dictionary<string, object>();
                        // A null friends list counts as no friends; the request then carries only
                        // the local player's id.
                        if(players != null)
                        {
                            foreach (var player in players)
                            {
                                playerIds.Add(player.playerId);
                                playerIdAndPlayerDic[player.playerId] = player;
                            }
                        }
                        // The local player is added after the friends, so if a friend shares its
                        // id the map entry ends up as the local player object.
                        playerIds.Add(KGLocalPlayer.currentPlayer.playerId);
                        playerIdAndPlayerDic[KGLocalPlayer.currentPlayer.playerId] = KGLocalPlayer.currentPlayer;

                        NZSessionRequest request = NZSessionRequest.GetScoresRequest(leaderboardId, seasonNo, playerIds);
                        // The handler reads the scores array and sortingType from content. Any
                        // cast or conversion failure inside it lands in the catch below.
                        NZCore.instance.SendRequest(request, (result, content) =>
                        {
                            // Created before the try so the callback receives a list rather than
                            // null when the request fails or parsing throws.
                            List<KGFriendRankingInfo> infos = new List<KGFriendRankingInfo>();
                            try
                            {
                                if (result.isSuccess)
                                {
                                    KGDebug.Debug("KGFriendLeaderboard::LoadFriendRankings result : " + result);
                                    List<KGRankingInfo> rankingInfos = new List<KGRankingInfo>();
                                    // Each score entry is copied into a fresh dictionary under
                                    // this class's keys, with score converted to long.
                                    foreach(var scoreDic in (object[])content["scores"])
                                    {
                                        Dictionary<string, object> converted = (Dictionary<string, object>) scoreDic;

                                        Dictionary<string, object> rankingInfoDic = new Dictionary<string, object>();
                                        rankingInfoDic[keyPlayerId] = Convert.ToString(converted["playerId"]);
                                        rankingInfoDic[keyScore] = Convert.ToInt64(converted["score"]);
                                        if (converted.ContainsKey("property"))
                                            rankingInfoDic[keyRankingProperties] = (Dictionary<string, object>) converted["property"];
                                        // The rank set here is only a marker: 0 for a zero score,
                                        // 1 otherwise. The ranking loop below overwrites every
                                        // marker of 1 with a real rank and leaves the zeros at 0.
                                        if (Convert.ToInt64(converted["score"]) == 0) {
                                            rankingInfoDic[keyRank] = 0;
                                        }else{
                                            rankingInfoDic[keyRank] = 1;
                                        }

                                        rankingInfos.Add(new KGRankingInfo(rankingInfoDic));
                                    }
                                    // Any sortingType other than exactly "ASC" sorts descending;
                                    // Equals is case-sensitive, so "asc" also sorts descending.
                                    string sortingType = Convert.ToString(content["sortingType"]);
                                    if (rankingInfos.Count > 0)
                                    {
                                        List<KGRankingInfo> sortedRankingInfos = null;
                                        if (sortingType.Equals("ASC"))
                                            sortedRankingInfos = rankingInfos.OrderBy(rankingInfo => rankingInfo.score).ToList();
                                        else
                                            sortedRankingInfos = rankingInfos.OrderByDescending(rankingInfo => rankingInfo.score).ToList();

                                        // index counts scored entries, while serverRank and
                                        // serverScore hold the rank and score of the current tie
                                        // group. Example, descending 500, 500, 300, 0: the ranks
                                        // become 1, 1, 3, and the 0 keeps rank 0. Tied scores
                                        // share the first rank of their group, and the next
                                        // distinct score jumps ahead by the size of the group.
                                        int index = 1;
                                        int serverRank = 0;
                                        long serverScore = 0;
                                        //rank 개선 로직
                                        foreach (var rankingInfo in sortedRankingInfos)
                                        {
                                            // Zero-score entries are skipped without using up an
                                            // index. In ascending order they sort first, yet the
                                            // lowest nonzero score still gets rank 1.
                                            if(rankingInfo.rank != 0) //일단 서버에서 0 을 내려주는 것은 복원되지 않도록 처리 
                                            {
                                                if (index == 1)
                                                {
                                                    // The first scored entry opens the first tie group.
                                                    serverRank = index;
                                                    serverScore = rankingInfo.score;
                                                    rankingInfo.rank = index;
                                                } else {
                                                    // Ties compare exact long scores.
                                                    if (serverScore == rankingInfo.score)
                                                    {
                                                        rankingInfo.rank = serverRank;
                                                    }
                                                    else
                                                    {
                                                        // A different score opens a new group whose rank is
                                                        // the entry's position among the scored entries.
                                                        serverRank = index;
                                                        serverScore = rankingInfo.score;
                                                        rankingInfo.rank = index;
                                                    }
                                                }
                                                index += 1;
                                            }
                                        }

                                        // The output keeps the sorted order, so zero-score entries
                                        // come last when descending and first when ascending.
                                        foreach (var rankingInfo in sortedRankingInfos)
                                        {
                                            var rankingInfoDic = rankingInfo.AsDictionary();
                                            // A server id that is missing from the map throws
                                            // KeyNotFoundException, which the catch turns into a
                                            // ClientException result; entries added before that
                                            // stay in infos.
                                            rankingInfoDic[keyPlayer] = ((KGPlayer)playerIdAndPlayerDic[rankingInfo.playerId]).AsDictionary();
                                            infos.Add(new KGFriendRankingInfo(rankingInfoDic));
                                        }
                                    }
                                }
                                else
                                {
                                    // A failed score request is only logged; its own result is
                                    // passed on with the empty list.
                                    KGDebug.Debug("KGFriendLeaderboard::LoadFriendRankings result : " + result);
                                }

                            }
                            catch (System.Exception e)
                            {
                                KGDebug.Exception(e);
                                // The original result is replaced, so the caller sees
                                // ClientException carrying the exception text.
                                result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                            }
                            callback(result, infos);
                        });
                    }
                    else
                    {
                        // When the friend load fails, its result is passed through and the list is
                        // null.
                        callback(loadFriendResult, null);
                    }
                }
                catch (System.Exception e)
                {
                    // Catches exceptions thrown while building or sending the request; the
                    // callback then gets ClientException and a null list.
                    KGDebug.Exception(e);
                    loadFriendResult = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                    callback(loadFriendResult, null);
                }
            });
        }

        /// <summary>
        /// 친구 리더보드 순위표를 조회 
        /// 현재 시즌과 친구들의 순위를 조회
        /// 시즌을 지원하지 않는 경우 전체 순위를 조회
        /// requires::KGLocalPlayer.Authenticate
        /// </summary>
        /// <param name="leaderboardId">리더보드 아이디</param>
        /// <param name="callback">콜백으로 조회결과 NZResult result, List<KGFriendRankingInfo> 를 받음 </param>
        [ResponseId("friendRankingInfos")]
        public static void LoadFriendRankings(string leaderboardId, Action<NZResult, List<KGFriendRankingInfo>> callback)
        {
            // Each guard returns early when AssertCallback reports its condition false, passing it
            // the failure result and a null list for the callback. Authorization is checked before
            // leaderboardId.
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, callback)) return;

            // Season 0 is the value this class sends for the current-season query; the lambda
            // forwards the result unchanged.
            LoadFriendRankingInfos(leaderboardId, 0, (NZResult result, List<KGFriendRankingInfo> friendRankingInfos) =>
            {
                callback(result, friendRankingInfos);
            });
        }

        /// <summary>
        /// 친구 리더보드 순위표 전 시즌 정보를 조회 
        /// requires::KGLocalPlayer.Authenticate
        /// </summary>
        /// <param name="leaderboardId">리더보드 아이디</param>
        /// <param name="callback">콜백으로 조회결과 NZResult result, List<KGFriendRankingInfo> 를 받음 </param>
        [ResponseId("friendRankingInfos")]
        public static void LoadLastSeasonFriendRankings(string leaderboardId, Action<NZResult, List<KGFriendRankingInfo>> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, callback)) return;

            // Same flow as LoadFriendRankings, except that seasonNo is -1, the value this class
            // sends for the previous-season query.
            LoadFriendRankingInfos(leaderboardId, -1, (NZResult result, List<KGFriendRankingInfo> friendRankingInfos) =>
            {
                callback(result, friendRankingInfos);
            });
        }

        /// <summary>
        /// Player-list variant of the loader: it ranks the ids the caller passes, without adding
        /// the local player. It joins scores to players through the dictionary KGPlayer.LoadPlayers
        /// returns. Parsing, sorting and rank assignment match LoadFriendRankingInfos step for
        /// step.
        /// </summary>
        static void LoadPlayersRankingInfos(List<string> playerIds, string leaderboardId, int seasonNo, Action<NZResult, List<KGFriendRankingInfo>> callback)
        {
            KGPlayer.LoadPlayers(playerIds, (NZResult loadPlayersResult, Dictionary<string, KGPlayer> players) =>
            {
                try
                {
                    if (loadPlayersResult.isSuccess)
                    {
                        // The caller's id list is sent as is. The result holds one entry per
                        // element of the server's scores array, not per requested id.
                        NZSessionRequest request = NZSessionRequest.GetScoresRequest(leaderboardId, seasonNo, playerIds);
                        NZCore.instance.SendRequest(request, (result, content) =>
                        {
                            List<KGFriendRankingInfo> infos = new List<KGFriendRankingInfo>();
                            try
                            {
                                if (result.isSuccess)
                                {
                                    KGDebug.Debug("KGFriendLeaderboard::LoadPlayersRankingInfos result : " + result);
                                    List<KGRankingInfo> rankingInfos = new List<KGRankingInfo>();
                                    foreach (var scoreDic in (object[])content["scores"])
                                    {
                                        Dictionary<string, object> converted = (Dictionary<string, object>) scoreDic;

                                        Dictionary<string, object> rankingInfoDic = new Dictionary<string, object>();
                                        rankingInfoDic[keyPlayerId] = Convert.ToString(converted["playerId"]);
                                        rankingInfoDic[keyScore] = Convert.ToInt64(converted["score"]);
                                        if (converted.ContainsKey("property"))
                                            rankingInfoDic[keyRankingProperties] = (Dictionary<string, object>) converted["property"];
                                        if (Convert.ToInt64(converted["score"]) == 0) {
                                            rankingInfoDic[keyRank] = 0;
                                        }else{
                                            rankingInfoDic[keyRank] = 1;
                                        }

                                        rankingInfos.Add(new KGRankingInfo(rankingInfoDic));
                                    }
                                    string sortingType = Convert.ToString(content["sortingType"]);
                                    if (rankingInfos.Count > 0)
                                    {
                                        List<KGRankingInfo> sortedRankingInfos = null;
                                        if (sortingType.Equals("ASC"))
                                            sortedRankingInfos = rankingInfos.OrderBy(rankingInfo => rankingInfo.score).ToList();
                                        else
                                            sortedRankingInfos = rankingInfos.OrderByDescending(rankingInfo => rankingInfo.score).ToList();

                                        int index = 1;
                                        int serverRank = 0;
                                        long serverScore = 0;
                                        //rank 개선 로직
                                        foreach (var rankingInfo in sortedRankingInfos)
                                        {
                                            if(rankingInfo.rank != 0) //일단 서버에서 0 을 내려주는 것은 복원되지 않도록 처리 
                                            {
                                                if (index == 1)
                                                {
                                                    serverRank = index;
                                                    serverScore = rankingInfo.score;
                                                    rankingInfo.rank = index;
                                                } else {
                                                    if (serverScore == rankingInfo.score)
                                                    {
                                                        rankingInfo.rank = serverRank;
                                                    }
                                                    else
                                                    {
                                                        serverRank = index;
                                                        serverScore = rankingInfo.score;
                                                        rankingInfo.rank = index;
                                                    }
                                                }
                                                index += 1;
                                            }
                                        }

                                        foreach (var rankingInfo in sortedRankingInfos)
                                        {
                                            var rankingInfoDic = rankingInfo.AsDictionary();
                                            // A returned id that is absent from the players
                                            // dictionary throws, and the catch reports it as
                                            // ClientException.
                                            rankingInfoDic[keyPlayer] = players[rankingInfo.playerId].AsDictionary();
                                            infos.Add(new KGFriendRankingInfo(rankingInfoDic));
                                        }
                                    }
                                }
                                else
                                {
                                    KGDebug.Debug("KGFriendLeaderboard::LoadFriendRankings result : " + result);
                                }
                            }
                            catch (System.Exception e)
                            {
                                KGDebug.Exception(e);
                                result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                            }
                            callback(result, infos);
                        });
                    }
                    else
                    {
                        // A failed player load is passed through with a null list.
                        callback(loadPlayersResult, null);
                    }
                }
                catch (System.Exception e)
                {
                    KGDebug.Exception(e);
                    loadPlayersResult = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                    callback(loadPlayersResult, null);
                }
            });
        }

        /// <summary>
        /// 특정 유저들의 리더보드 순위표를 조회
        /// </summary>
        /// <param name="playerIds">순위를 조회할 플레이어 아이디</param>
        /// <param name="leaderboardId">리더보드 아이디</param>
        /// <param name="callback">콜백으로 조회결과 NZResult result, List<KGFriendRankingInfo> 를 받음 </param>
        [ResponseId("friendRankingInfos")]
        public static void LoadPlayersRankings(List<string> playerIds, string leaderboardId, Action<NZResult, List<KGFriendRankingInfo>> callback)
        {
            // Only authorization and leaderboardId are validated here; playerIds goes straight to
            // KGPlayer.LoadPlayers.
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, callback)) return;

            LoadPlayersRankingInfos(playerIds, leaderboardId, 0, (NZResult result, List<KGFriendRankingInfo> friendRankingInfos) =>
            {
                callback(result, friendRankingInfos);
            });
        }

        /// <summary>
        /// 특정 유저들의 리더보드 전 시즌 순위표를 조회
        /// </summary>
        /// <param name="playerIds">순위를 조회할 플레이어 아이디</param>
        /// <param name="leaderboardId">리더보드 아이디</param>
        /// <param name="callback">콜백으로 조회결과 NZResult result, List<KGFriendRankingInfo> 를 받음 </param>
        [ResponseId("friendRankingInfos")]
        public static void LoadLastSeasonPlayersRankings(List<string> playerIds, string leaderboardId, Action<NZResult, List<KGFriendRankingInfo>> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback)) return;
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(leaderboardId), new NZResult(NZResult.NZResultCode.InvalidParameter, "leaderboardId is invalid"), null, callback)) return;

            // Same as LoadPlayersRankings, but with seasonNo -1.
            LoadPlayersRankingInfos(playerIds, leaderboardId, -1, (NZResult result, List<KGFriendRankingInfo> friendRankingInfos) =>
            {
                callback(result, friendRankingInfos);
            });
        }
    }
}
