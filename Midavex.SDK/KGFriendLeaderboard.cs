using System;
using System.Collections.Generic;
using UnityEngine;
using Midavex.SDK.Internal;
using Midavex.Impl;

namespace Midavex.SDK
{
    /// <summary>
    /// Inside this namespace the bare name KGFriendLeaderboard means this class, so the desktop
    /// branches spell out Midavex.Impl.KGFriendLeaderboard.
    /// </summary>
    public sealed class KGFriendLeaderboard
    {
        static void _LoadFriendRankings(string leaderboardId, Action<KGResult, List<KGFriendRankingInfo>> callback)
        {
            // Captured by both device-path delegates: res fills it and next reads it. On failure
            // res is skipped, so the callback receives null.
            List<KGFriendRankingInfo> rankingInfos = null;

            // Same platform test as InterfaceBroker.Initialize, so the Editor and desktop players
            // take this branch.
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                Midavex.Impl.KGFriendLeaderboard.LoadFriendRankings(leaderboardId, (result, rankingList) => {
                    // The list is created before the check, so a null or empty rankingList still
                    // gives an empty list whatever the result; the Impl result is wrapped in a
                    // KGResult.
                    rankingInfos = new List<KGFriendRankingInfo>();
                    if (rankingList != null && rankingList.Count > 0) {
                        foreach (var player in rankingList)
                        {
                            rankingInfos.Add(new KGFriendRankingInfo(player.AsDictionary()));
                        }
                    }

                    callback?.Invoke(new KGResult(result), rankingInfos);
                });

                // Returning here skips the device path; on this platform InterfaceBroker would
                // answer the Valrinor uri with NotSupported.
                return;
            }

            // The parameter delegate runs inside InterfaceBroker.Send, on the calling thread, just
            // before the request is sent.
            InterfaceBroker.RequestAsync("Valrinor://FriendLeaderboard.loadFriendRankings", delegate
            {
                var request = new Dictionary<string, object>();

                request.Add("leaderboardId", leaderboardId);

                return request;
            }, delegate(Dictionary<string, object> content)
            {
                rankingInfos = new List<KGFriendRankingInfo>();

                // A missing "friendRankingInfos" key throws KeyNotFoundException, and a value that
                // is not an object[] throws InvalidCastException. Because res runs before next
                // inside RequestAsync's try, next and so the callback are then skipped, while the
                // returned future still gets the result.
                if (((object[])content["friendRankingInfos"]).Length > 0)
                {
                    foreach (var dic in ((object[])content["friendRankingInfos"]))
                    {
                        // Each element must be a parsed JSON object; any other element throws
                        // InvalidCastException, with the same effect.
                        rankingInfos.Add(new KGFriendRankingInfo((Dictionary<string, object>) dic));
                    }
                }
            }, delegate(KGResult result)
            {
                // On success this runs after res, so the list is filled; on failure it gets null.
                callback?.Invoke(result, rankingInfos);
            });
        }

        /// <summary>
        /// A null callback still sends the request; only the answer is discarded.
        /// </summary>
        public static void LoadFriendRankings(string leaderboardId, KGResultWithFriendRankingDataCallback callback)
        {
            _LoadFriendRankings(leaderboardId, delegate(KGResult x, List<KGFriendRankingInfo> y)
            {
                if (callback != null) callback(x, y);
            });
        }

        /// <summary>
        /// Same flow as _LoadFriendRankings against the last-season Impl call and uri; the answer
        /// is read from the same "friendRankingInfos" key.
        /// </summary>
        static void _LoadLastSeasonFriendRankings(string leaderboardId, Action<KGResult, List<KGFriendRankingInfo>> callback)
        {
            List<KGFriendRankingInfo> rankingInfos = null;

            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                Midavex.Impl.KGFriendLeaderboard.LoadLastSeasonFriendRankings(leaderboardId, (result, rankingList) => {
                    rankingInfos = new List<KGFriendRankingInfo>();
                    if (rankingList != null && rankingList.Count > 0) {
                        foreach (var player in rankingList)
                        {
                            rankingInfos.Add(new KGFriendRankingInfo(player.AsDictionary()));
                        }
                    }

                    callback?.Invoke(new KGResult(result), rankingInfos);
                });

                return;
            }

            InterfaceBroker.RequestAsync("Valrinor://FriendLeaderboard.loadLastSeasonFriendRankings", delegate
            {
                var request = new Dictionary<string, object>();

                request.Add("leaderboardId", leaderboardId);

                return request;
            }, delegate(Dictionary<string, object> content)
            {
                rankingInfos = new List<KGFriendRankingInfo>();

                // Same failure rule as the current-season parser: a missing key or wrong type
                // throws, and the callback is skipped.
                if (((object[])content["friendRankingInfos"]).Length > 0)
                {
                    foreach (var dic in ((object[])content["friendRankingInfos"]))
                    {
                        rankingInfos.Add(new KGFriendRankingInfo((Dictionary<string, object>) dic));
                    }
                }
            }, delegate(KGResult result)
            {
                callback?.Invoke(result, rankingInfos);
            });
        }

        public static void LoadLastSeasonFriendRankings(string leaderboardId, KGResultWithFriendRankingDataCallback callback)
        {
            _LoadLastSeasonFriendRankings(leaderboardId, delegate(KGResult x, List<KGFriendRankingInfo> y)
            {
                if (callback != null) callback(x, y);
            });
        }

        /// <summary>
        /// Ranks only the given players; playerIds and leaderboardId are passed through unchanged
        /// on both paths.
        /// </summary>
        static void _LoadPlayersRankings(List<string> playerIds, string leaderboardId, Action<KGResult, List<KGFriendRankingInfo>> callback)
        {
            List<KGFriendRankingInfo> rankingInfos = null;

            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                Midavex.Impl.KGFriendLeaderboard.LoadPlayersRankings(playerIds, leaderboardId, (result, rankingList) => {
                    rankingInfos = new List<KGFriendRankingInfo>();
                    if (rankingList != null && rankingList.Count > 0) {
                        foreach (var player in rankingList)
                        {
                            rankingInfos.Add(new KGFriendRankingInfo(player.AsDictionary()));
                        }
                    }

                    callback?.Invoke(new KGResult(result), rankingInfos);
                });

                return;
            }

            InterfaceBroker.RequestAsync("Valrinor://FriendLeaderboard.loadPlayersRankings", delegate
            {
                var request = new Dictionary<string, object>();

                // The list object itself goes into the parameters and is serialized by KGJson when
                // InterfaceBroker builds the request text.
                request.Add("playerIds", playerIds);
                request.Add("leaderboardId", leaderboardId);

                return request;
            }, delegate(Dictionary<string, object> content)
            {
                rankingInfos = new List<KGFriendRankingInfo>();

                if (((object[])content["friendRankingInfos"]).Length > 0)
                {
                    foreach (var dic in ((object[])content["friendRankingInfos"]))
                    {
                        rankingInfos.Add(new KGFriendRankingInfo((Dictionary<string, object>) dic));
                    }
                }
            }, delegate(KGResult result)
            {
                callback?.Invoke(result, rankingInfos);
            });
        }

        /// <summary>
        /// Same wrapper shape as LoadFriendRankings: a null callback drops the answer, but the
        /// request is still made.
        /// </summary>
        public static void LoadPlayersRankings(List<string> playerIds, string leaderboardId, KGResultWithFriendRankingDataCallback callback)
        {
            _LoadPlayersRankings(playerIds,leaderboardId, delegate(KGResult x, List<KGFriendRankingInfo> y)
            {
                if (callback != null) callback(x, y);
            });
        }

        /// <summary>
        /// Last-season form of _LoadPlayersRankings; only the Impl method and the uri differ.
        /// </summary>
        static void _LoadLastSeasonPlayersRankings(List<string> playerIds, string leaderboardId, Action<KGResult, List<KGFriendRankingInfo>> callback)
        {
            List<KGFriendRankingInfo> rankingInfos = null;

            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                Midavex.Impl.KGFriendLeaderboard.LoadLastSeasonPlayersRankings(playerIds, leaderboardId, (result, rankingList) => {
                    rankingInfos = new List<KGFriendRankingInfo>();
                    if (rankingList != null && rankingList.Count > 0) {
                        foreach (var player in rankingList)
                        {
                            rankingInfos.Add(new KGFriendRankingInfo(player.AsDictionary()));
                        }
                    }

                    callback?.Invoke(new KGResult(result), rankingInfos);
                });

                return;
            }

            InterfaceBroker.RequestAsync("Valrinor://FriendLeaderboard.loadLastSeasonPlayersRankings", delegate
            {
                var request = new Dictionary<string, object>();

                request.Add("playerIds", playerIds);
                request.Add("leaderboardId", leaderboardId);

                return request;
            }, delegate(Dictionary<string, object> content)
            {
                rankingInfos = new List<KGFriendRankingInfo>();

                // A missing or non-array "friendRankingInfos" throws here, and the callback is
                // then skipped, as in the other parsers.
                if (((object[])content["friendRankingInfos"]).Length > 0)
                {
                    foreach (var dic in ((object[])content["friendRankingInfos"]))
                    {
                        rankingInfos.Add(new KGFriendRankingInfo((Dictionary<string, object>) dic));
                    }
                }
            }, delegate(KGResult result)
            {
                // Receives null rankingInfos when the request failed, since res did not run.
                callback?.Invoke(result, rankingInfos);
            });
        }

        public static void LoadLastSeasonPlayersRankings(List<string> playerIds, string leaderboardId, KGResultWithFriendRankingDataCallback callback)
        {
            _LoadLastSeasonPlayersRankings(playerIds,leaderboardId, delegate(KGResult x, List<KGFriendRankingInfo> y)
            {
                if (callback != null) callback(x, y);
            });
        }
    }
}
