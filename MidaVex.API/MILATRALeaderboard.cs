using System;
using System.Collections.Generic;
using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity.InterfaceBroker;

#pragma warning disable CS1591

namespace MidaVex.API
{
    public sealed class MILATRALeaderboard
    {
        public sealed class MILATRAMyRankingResponse : MILATRAObject
        {
            private static readonly string keyRankingInfo = "rankingInfo";
            private static readonly string keyTotalPlayerCount = "totalPlayerCount";

            internal MILATRAMyRankingResponse(Dictionary<string, object> dictionary) : base(dictionary)
            {
                
            }

            public MILATRARankingInfo RankingInfo
            {
                get
                {
                    var dict = GetValueOrDefault<Dictionary<string, object>>(keyRankingInfo, new Dictionary<string, object>());
                    if (dict != null)
                    {
                        return new MILATRARankingInfo(dict);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            public int TotalPlayerCount{ get => GetValueOrDefault(keyTotalPlayerCount, 0); }
        }

        public sealed class MILATRARankingsResponse : MILATRAObject
        {
            private static readonly string keyRankingInfos = "rankingInfos";
            private static readonly string keyTotalPlayerCount = "totalPlayerCount";

            internal MILATRARankingsResponse(Dictionary<string, object> dictionary) : base(dictionary)
            {
            }

            public List<MILATRARankingInfo> RankingInfos
            {
                get
                {
                    var rankingInfos = new List<MILATRARankingInfo>();
                    var dicts = GetValueOrDefault< List<object>>(keyRankingInfos, new List<object>());
                    if (dicts != null)
                    {
                        foreach (var dict in dicts)
                        {
                            rankingInfos.Add(new MILATRARankingInfo((Dictionary<string, object>) dict));
                        }
                    }
                    return rankingInfos;
                }
            }
            public int TotalPlayerCount { get => GetValueOrDefault(keyTotalPlayerCount, 0); }
        }

        /**
         * 현재 유저의 점수를 리더보드에 등록합니다.
         * @param leaderboardId 리더보드 ID
         * @param subkey nullable. 서브 랭킹 key
         * @param score 등록할 점수, score가 signed 64 bit integer로 저장됨.
         * @param callback 결과를 전달하는 callback
         */
        public static void SubmitScore(string leaderboardId, string subkey, long score, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Leaderboard.submitScore",
                () =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        {"leaderboardId", leaderboardId}, 
                        {"score", score},
                    };
                    if (subkey != null)
                    {
                        body["subkey"] = subkey;
                    }
                    return body;
                },
                apiResult =>
                {
                    MILATRAResult result = new MILATRAResult(apiResult);
                    callback?.Invoke(result);
                });
        }

        /**
         * 현재 유저의 점수를 리더보드에 누적합니다.
         * @param leaderboardId 리더보드 ID
         * @param subkey nullable. 서브 랭킹 key
         * @param score 누적할 점수, score가 signed 64 bit integer로 저장됨.
         * @param callback 결과를 전달하는 callback
         */
        public static void AccumulateScore(String leaderboardId, String subkey, long score, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Leaderboard.accumulateScore",
                () =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        {"leaderboardId", leaderboardId}, 
                        {"score", score},
                    };
                    if (subkey != null)
                    {
                        body["subkey"] = subkey;
                    }
                    return body;
                },
                apiResult =>
                {
                    MILATRAResult result = new MILATRAResult(apiResult);
                    callback?.Invoke(result);
                });
        }

        /**
         * 현재 유저의 속성을 리더보드에 등록합니다. 최대 10개의 속성값을 부여할 수 있습니다.
		 * @param subkey nullable. 서브 랭킹 key
         * @param properties 속성값. Key, Value 모두 20 byte 이내. 최대 10 개의 항목까지 부여 가능
         * @param callback 결과를 전달하는 callback
        */
        public static void SetProperties(String subkey, Dictionary<string, string> properties, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Leaderboard.setProperties",
                () =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        {"properties", properties}, 
                    };
                    if (subkey != null)
                    {
                        body["subkey"] = subkey;
                    }
                    return body;
                },
                apiResult =>
                {
                    MILATRAResult result = new MILATRAResult(apiResult);
                    callback?.Invoke(result);
                });
        }

        /**
         * 현재 유저의 자신의 리더보드 정보를 조회합니다.
         * @param leaderboardId 리더보드 ID
         * @param subkey nullable. 서브 랭킹 key
         * @param seasonSeq 시즌 K(0 일 경우 최신 시즌)
         * @param callback 결과를 전달하는 callback
         */
        public static void MyRanking(string leaderboardId, string subkey, int seasonSeq, MILATRAResultCallback<MILATRAMyRankingResponse> callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Leaderboard.myRanking",
                () =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        {"leaderboardId", leaderboardId}, 
                        {"seasonSeq", seasonSeq}, 
                    };
                    if (subkey != null)
                    {
                        body["subkey"] = subkey;
                    }
                    return body;
                },
                apiResult =>
                {
                    MILATRAResult<MILATRAMyRankingResponse> result = new MILATRAResult<MILATRAMyRankingResponse>(apiResult);
                    if (result.IsSuccess)
                    {
                        result.Content = new MILATRAMyRankingResponse((Dictionary<string, object>)apiResult.ResultValue);
                    }
                    callback?.Invoke(result);
                });
        }

        /**
         * 현재 친구의 자신의 리더보드 정보을 조회합니다. 친구 중 리더보드에 등록을 하지 않은 경우에는 정보가 없습니다.
         * @param leaderboardId 리더보드 ID
         * @param seasonSeq 시즌 K(0 일 경우 최신 시즌)
         * @param callback 결과를 전달하는 callback
         */
        public static void FriendRankings(string leaderboardId, int seasonSeq, MILATRAResultCallback<List<MILATRAFriendRankingInfo>> callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Leaderboard.friendRankings",
                () =>
                {
                    return new Dictionary<string, object>
                    {
                        {"leaderboardId", leaderboardId}, 
                        {"seasonSeq", seasonSeq}, 
                    };
                },
                apiResult =>
                {
                    MILATRAResult<List<MILATRAFriendRankingInfo>> result = new MILATRAResult<List<MILATRAFriendRankingInfo>>(apiResult);
                    if (result.IsSuccess)
                    {
                        var rankingInfos = new List<MILATRAFriendRankingInfo>();
                        var rawResults = (List<object>)apiResult.ResultValue;
                        if (rawResults != null)
                        {
                            foreach (var rawResult in rawResults)
                            {
                                rankingInfos.Add(new MILATRAFriendRankingInfo((Dictionary<string, object>) rawResult));
                            }
                        }
                        result.Content = rankingInfos;
                    }
                    callback?.Invoke(result);
                });
        }

        /**
        * 특정 유저 또는 유저 리스트의 정보을 조회합니다.
        * @param leaderboardId 리더보드 ID
        * @param seasonSeq 시즌 K(0 일 경우 최신 시즌)
        * @param playerIds 조회 대상 playerIds
        * @param callback 결과를 전달하는 callback
        */
        public static void PlayerRankings(string leaderboardId, int seasonSeq, List<string> playerIds, MILATRAResultCallback<List<MILATRARankingInfo>> callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Leaderboard.playerRankings",
                () =>
                {
                    return new Dictionary<string, object>
                    {
                        {"leaderboardId", leaderboardId}, 
                        {"seasonSeq", seasonSeq}, 
                        {"playerIds", playerIds},
                    };
                },
                apiResult =>
                {
                    MILATRAResult<List<MILATRARankingInfo>> result = new MILATRAResult<List<MILATRARankingInfo>>(apiResult);
                    if (result.IsSuccess)
                    {
                        var rankingInfos = new List<MILATRARankingInfo>();
                        var rawResults = (List<object>)apiResult.ResultValue;
                        if (rawResults != null)
                        {
                            foreach (var rawResult in rawResults)
                            {
                                rankingInfos.Add(new MILATRARankingInfo((Dictionary<string, object>) rawResult));
                            }
                        }
                        result.Content = rankingInfos;
                    }
                    callback?.Invoke(result);
                });
        }
        
        /**
        * 리더보드의 특정 구간의 랭킹을 조회합니다.
        * @param leaderboardId 리더보드 ID
        * @param subkey nullable. 서브 랭킹 key
        * @param seasonSeq 시즌 K(0 일 경우 최신 시즌)
        * @param beginRank 조회 할 랭킹 구간의 시작 번호(1 <= beginRank <= 10000)
        * @param endRank 조회 할 랭킹 구간의 끝 번호(1 <= beginRank <= 10000, beginRank <= endRank)
        * @param callback 결과를 전달하는 callback
        */
        public static void Rankings(string leaderboardId, string subkey, int seasonSeq, int beginRank, int endRank, MILATRAResultCallback<MILATRARankingsResponse> callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Leaderboard.rankings",
                () =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        {"leaderboardId", leaderboardId}, 
                        {"seasonSeq", seasonSeq}, 
                        {"beginRank", beginRank}, 
                        {"endRank", endRank}, 
                    };
                    if (subkey != null)
                    {
                        body["subkey"] = subkey;
                    }
                    return body;
                },
                apiResult =>
                {
                    MILATRAResult<MILATRARankingsResponse> result = new MILATRAResult<MILATRARankingsResponse>(apiResult);
                    if (result.IsSuccess)
                    {
                        result.Content = new MILATRARankingsResponse((Dictionary<string, object>) apiResult.ResultValue);
                    }
                    callback?.Invoke(result);
                });
        }

    }
}
