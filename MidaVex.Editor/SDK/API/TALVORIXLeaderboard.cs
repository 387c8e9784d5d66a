/*
 * Exposes leaderboard operations two ways: as public async methods, and as broker handlers that
 * receive requests with a parameter dictionary. Each handler reads its parameters with defaults,
 * awaits the matching async method, turns the typed result into a dictionary-shaped SdkResult and
 * passes it to the callback. Each async method runs the matching LeaderboardManager call on the
 * thread pool through Task.Run. The nested response types are views over an SdkObject dictionary:
 * getters rebuild typed wrappers from stored entries, and the constructors store plain
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.Core.Unity.InterfaceBroker;
using MidaVex.Editor.SDK.Leaderboard;

namespace MidaVex.Editor.SDK.API
{
    internal static class TALVORIXLeaderboard
    {
        public static readonly string TAG = typeof(TALVORIXLeaderboard).Name;

        /// <summary>
        /// Registers one async delegate per operation, seven in all. Each key joins
        /// TAG.Substring(8) with the operation name; for the TAG "TALVORIXLeaderboard" the first
        /// eight characters are dropped, leaving "Leaderboard". A handler can be reached only after
        /// its registration here.
        /// </summary>
        private static void Initialize()
        {
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("SubmitScore"), async (interfaceRequest, callback) =>
            {
                // Missing parameters fall back to defaults: an empty leaderboardId, a null subkey
                // and a score of 0, so the request still reaches the manager.
                var parameters = interfaceRequest.Parameters;
                var leaderboardId = parameters.GetValueOrDefault("leaderboardId", string.Empty);
                var subkey = parameters.GetValueOrDefault<string>("subkey", null);
                var score = parameters.GetValueOrDefault("score", 0L);

                var result = await SubmitScoreAsync(leaderboardId, subkey, score);
                // If the result is null, the null-conditional passes null to the callback instead
                // of throwing.
                callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
            });

            // Same parameters and defaults as SubmitScore, but routed to AccumulateScoreAsync.
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("AccumulateScore"), async (interfaceRequest, callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                var leaderboardId = parameters.GetValueOrDefault("leaderboardId", string.Empty);
                var subkey = parameters.GetValueOrDefault<string>("subkey", null);
                var score = parameters.GetValueOrDefault("score", 0L);

                var result = await AccumulateScoreAsync(leaderboardId, subkey, score);
                callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
            });

            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("SetProperties"), async (interfaceRequest, callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                var subkey = parameters.GetValueOrDefault<string>("subkey", null);
                // A missing "properties" entry becomes a new empty dictionary rather than null.
                var properties = parameters.GetValueOrDefault("properties", new Dictionary<string, object>());

                var result = await SetPropertiesAsync(subkey, properties);
                callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
            });
            
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("MyRanking"), async (interfaceRequest, callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                var leaderboardId = parameters.GetValueOrDefault("leaderboardId", string.Empty);
                var subkey = parameters.GetValueOrDefault<string>("subkey", null);
                // A missing seasonSeq becomes 0; what the manager does with season 0 is decided
                // there.
                var seasonSeq = parameters.GetValueOrDefault("seasonSeq", 0);

                var myRankingResult = await MyRankingAsync(leaderboardId, subkey, seasonSeq);
                // On success the response's underlying dictionary is placed under KeyResult so the
                // caller gets plain data. On failure ConvertType re-types the error result to the
                // same dictionary type, so both branches hand the callback one shape.
                if (myRankingResult.IsSuccess)
                {
                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, myRankingResult.Content.InternalDictionary }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                }
                else
                {
                    var errorResult = myRankingResult.ConvertType<Dictionary<string, object>>();
                    callback.Invoke(errorResult?.ToTubeProtocol(interfaceRequest));
                }
            });
            
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("FriendRankings"), async (interfaceRequest, callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                var leaderboardId = parameters.GetValueOrDefault("leaderboardId", string.Empty);
                var seasonSeq = parameters.GetValueOrDefault("seasonSeq", 0);

                var friendRankingsResult = await FriendRankingsAsync(leaderboardId, seasonSeq);
                if (friendRankingsResult.IsSuccess)
                {
                    // Copies the underlying dictionary of each friend entry into a plain list. The
                    // explicit cast throws InvalidCastException if an InternalDictionary is not a
                    // Dictionary<string, object>.
                    var list = new List<Dictionary<string, object>>();
                    foreach (var rankingInfo in friendRankingsResult.Content)
                    {
                        var ranking = (Dictionary<string, object>)rankingInfo.InternalDictionary;
                        list.Add(ranking);
                    }

                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, list }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                }
                else
                {
                    var errorResult = friendRankingsResult.ConvertType<Dictionary<string, object>>();
                    callback.Invoke(errorResult?.ToTubeProtocol(interfaceRequest));
                }
            });
            
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("PlayerRankings"), async (interfaceRequest, callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                var leaderboardId = parameters.GetValueOrDefault("leaderboardId", string.Empty);
                var seasonSeq = parameters.GetValueOrDefault("seasonSeq", 0);
                // Player ids come in as a List<object> and are converted with ToStringList; a
                // missing key yields an empty list.
                var playerIds = parameters.GetValueOrDefault("playerIds", new List<object>()).ToStringList();

                var playerRankingsResult = await PlayerRankingsAsync(leaderboardId, seasonSeq, playerIds);
                if (playerRankingsResult.IsSuccess)
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach (var rankingInfo in playerRankingsResult.Content)
                    {
                        var ranking = (Dictionary<string, object>)rankingInfo.InternalDictionary;
                        list.Add(ranking);
                    }

                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, list }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                }
                else
                {
                    var errorResult = playerRankingsResult.ConvertType<Dictionary<string, object>>();
                    callback.Invoke(errorResult?.ToTubeProtocol(interfaceRequest));
                }
            });
            
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("Rankings"), async (interfaceRequest, callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                var leaderboardId = parameters.GetValueOrDefault("leaderboardId", string.Empty);
                var subkey = parameters.GetValueOrDefault<string>("subkey", null);
                var seasonSeq = parameters.GetValueOrDefault("seasonSeq", 0);
                // Missing rank bounds both default to 0; the range is passed to the manager
                // unchanged.
                var beginRank = parameters.GetValueOrDefault("beginRank", 0);
                var endRank = parameters.GetValueOrDefault("endRank", 0);

                var rankingsResult = await RankingsAsync(leaderboardId, subkey, seasonSeq, beginRank, endRank);
                if (rankingsResult.IsSuccess)
                {
                    // Unlike FriendRankings and PlayerRankings, the whole response dictionary,
                    // with rankingInfos and totalPlayerCount, goes under KeyResult rather than a
                    // list of entries.
                    var content = new Dictionary<string, object>
                    {
                        { InterfaceBrokerManager.KeyResult, rankingsResult.Content.InternalDictionary }
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                }
                else
                {
                    var errorResult = rankingsResult.ConvertType<Dictionary<string, object>>();
                    callback.Invoke(errorResult?.ToTubeProtocol(interfaceRequest));
                }
            });
        }

        /// <summary>
        /// Runs the manager call inside Task.Run so it starts on a thread-pool thread. The outer
        /// await unwraps the inner task and returns the manager's SdkResult unchanged. The other
        /// async methods below follow the same pattern.
        /// </summary>
        public static async Task<SdkResult<Nothing>> SubmitScoreAsync(string leaderboardId, string subkey, long score)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<LeaderboardManager>.Instance.SubmitScoreAsync(leaderboardId, subkey, score);
            });
        }

        public static async Task<SdkResult<Nothing>> AccumulateScoreAsync(string leaderboardId, string subkey, long score)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<LeaderboardManager>.Instance.AccumulateScoreAsync(leaderboardId, subkey, score);
            });
        }

        public static async Task<SdkResult<Nothing>> SetPropertiesAsync(string subkey, Dictionary<string, object> properties)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<LeaderboardManager>.Instance.SetPropertiesAsync(subkey, properties);
            });
        }

        /// <summary>
        /// Returns the typed response; the broker handler above flattens it back to a dictionary.
        /// </summary>
        public static async Task<SdkResult<TALVORIXMyRankingResponse>> MyRankingAsync(string leaderboardId, string subkey, int seasonSeq)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<LeaderboardManager>.Instance.LoadMyRanking(leaderboardId, subkey, seasonSeq);
            });
        }

        public static async Task<SdkResult<List<TALVORIXFriendRankingInfo>>> FriendRankingsAsync(string leaderboardId, int seasonSeq)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<LeaderboardManager>.Instance.LoadFriendRankings(leaderboardId, seasonSeq);
            });
        }

        public static async Task<SdkResult<List<TALVORIXRankingInfo>>> PlayerRankingsAsync(string leaderboardId, int seasonSeq, List<string> playerIds)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<LeaderboardManager>.Instance.LoadPlayerRankings(leaderboardId, seasonSeq, playerIds);
            });
        }

        public static async Task<SdkResult<TALVORIXRankingsResponse>> RankingsAsync(string leaderboardId, string subkey, int seasonSeq, int beginRank, int endRank)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<LeaderboardManager>.Instance.LoadRankings(leaderboardId, subkey, seasonSeq, beginRank, endRank);
            });
        }

        /// <summary>
        /// Holds the caller's own ranking entry plus the total number of players, stored under
        /// "rankingInfo" and "totalPlayerCount".
        /// </summary>
        public sealed class TALVORIXMyRankingResponse : SdkObject
        {
            private static readonly string keyRankingInfo = "rankingInfo";
            private static readonly string keyTotalPlayerCount = "totalPlayerCount";

            public TALVORIXRankingInfo RankingInfo
            {
                get
                {
                    // When the key is missing the default empty dictionary is returned, so the
                    // getter yields a RankingInfo wrapping an empty dictionary. The null branch is
                    // taken only if GetValueOrDefault itself yields null. Each access builds a new
                    // wrapper.
                    var rankingInfo = GetValueOrDefault<Dictionary<string, object>>(keyRankingInfo, new Dictionary<string, object>());
                    return rankingInfo != null ? new TALVORIXRankingInfo(rankingInfo) : null;
                }
                // Stores the wrapped dictionary, not the wrapper; a null value throws
                // NullReferenceException here.
                private set => this[keyRankingInfo] = value.InternalDictionary;
            }

            public int TotalPlayerCount
            {
                // Reads 0 when the key is absent.
                get => GetValueOrDefault(keyTotalPlayerCount, 0);
                private set => this[keyTotalPlayerCount] = value;
            }

            public TALVORIXMyRankingResponse(Dictionary<string, object> dictionary)
                : base(dictionary)
            {
            }

            /// <summary>
            /// Goes through the private setters so values are stored in dictionary form, the same
            /// form the dictionary constructor accepts.
            /// </summary>
            public TALVORIXMyRankingResponse(TALVORIXRankingInfo rankingInfo, int totalPlayerCount)
            {
                RankingInfo = rankingInfo;
                TotalPlayerCount = totalPlayerCount;
            }
        }

        public sealed class TALVORIXRankingsResponse : SdkObject
        {
            private static readonly string keyRankingInfos = "rankingInfos";
            private static readonly string keyTotalPlayerCount = "totalPlayerCount";

            /// <summary>
            /// Each read builds a new list from the stored entries, so changes made to the returned
            /// list are not saved back. A missing key yields an empty list. Each stored element
            /// must be a Dictionary&lt;string, object&gt; or the cast throws.
            /// </summary>
            public List<TALVORIXRankingInfo> RankingInfos
            {
                get
                {
                    var list = new List<TALVORIXRankingInfo>();
                    var rankingInfos = GetValueOrDefault<List<object>>(keyRankingInfos, new List<object>());
                    if (rankingInfos != null)
                    {
                        foreach (var rankingInfo in rankingInfos)
                        {
                            list.Add(new TALVORIXRankingInfo((Dictionary<string, object>)rankingInfo));
                        }
                    }
                    return list;
                }

                // Stores each entry's underlying dictionary so the stored shape matches what the
                // getter casts back. A null list throws when enumerated.
                private set
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach (var rankingInfo in value)
                    {
                        list.Add((Dictionary<string, object>)rankingInfo.InternalDictionary);
                    }
                    this[keyRankingInfos] = list;
                }
            }

            public int TotalPlayerCount
            {
                // Reads 0 when the key is absent.
                get => GetValueOrDefault(keyTotalPlayerCount, 0);
                private set => this[keyTotalPlayerCount] = value;
            }

            public TALVORIXRankingsResponse(Dictionary<string, object> dictionary)
                : base(dictionary)
            {
            }

            /// <summary>
            /// Like the other response type, fills the dictionary only through the private setters.
            /// </summary>
            public TALVORIXRankingsResponse(List<TALVORIXRankingInfo> rankingInfos, int totalPlayerCount)
            {
                RankingInfos = rankingInfos;
                TotalPlayerCount = totalPlayerCount;
            }
        }
    }
}
