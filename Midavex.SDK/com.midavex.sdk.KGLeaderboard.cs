using System;
using System.Collections.Generic;

namespace Midavex.SDK
{
  public class KGLeaderboard {

    /// <summary>
    /// Sends one score for a leaderboard and reports back only a KGResult; the callback may be
    /// null, in which case the outcome is dropped on either route.
    /// </summary>
    private static void _ReportScore(string leaderboardId, long score, Action<KGResult> callback)
    {
        // Any platform that is neither Android nor IPhonePlayer (the editor, desktop and so on)
        // takes the Midavex.Impl branch; only those two mobile platforms go through the broker.
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            // The Impl layer returns its own NZResult, so it is wrapped in a new KGResult before
            // reaching the caller, giving both branches the same callback type.
            Midavex.Impl.KGLeaderboard.ReportScore(leaderboardId, score, (Midavex.Impl.NZResult result) => {if (callback != null) callback(new KGResult(result));});
        }
        else
        {
            // The broker receives a delegate that builds the argument dictionary rather than a
            // ready dictionary; leaderboardId and score are captured by the lambda, so the values
            // present at this call are the ones sent.
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.reportScore", () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                // These dictionary keys are the names the endpoint reads, so renaming the C#
                // parameters is harmless but changing the key strings alters the request.
                args.Add("leaderboardId", leaderboardId);
                args.Add("score", score);
                return args;
            }, (KGResult result) => {
                if (callback != null) callback(result);
            });
        }
    }

        /// <summary>
        /// Adapts the public KGResultCallback delegate to the Action the private method expects,
        /// checking for null again so a null callback never throws.
        /// </summary>
        public static void ReportScore(string leaderboardId, long score, KGResultCallback callback)
        {
            _ReportScore(leaderboardId, score, (KGResult x) => {if (callback != null) callback(x);});
        }

    /// <summary>
    /// Same two-route shape as _ReportScore, differing only in the Impl method and the endpoint
    /// name "Leaderboard.accumulateScore"; the arguments sent are identical.
    /// </summary>
    private static void _AccumulateScore(string leaderboardId, long score, Action<KGResult> callback)
    {
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            Midavex.Impl.KGLeaderboard.AccumulateScore(leaderboardId, score, (Midavex.Impl.NZResult result) => {if (callback != null) callback(new KGResult(result));});
        }
        else
        {
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.accumulateScore", () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("leaderboardId", leaderboardId);
                args.Add("score", score);
                return args;
            }, (KGResult result) => {
                if (callback != null) callback(result);
            });
        }
    }

        public static void AccumulateScore(string leaderboardId, long score, KGResultCallback callback)
        {
            _AccumulateScore(leaderboardId, score, (KGResult x) => {if (callback != null) callback(x);});
        }

    /// <summary>
    /// Takes no leaderboardId; the property is identified by key alone, and value is passed as a
    /// plain object, so whatever type the caller boxes reaches the Impl call or the broker
    /// arguments unchanged.
    /// </summary>
    private static void _SaveRankingProperty(string key, System.Object value, Action<KGResult> callback)
    {
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            Midavex.Impl.KGLeaderboard.SaveRankingProperty(key, value, (Midavex.Impl.NZResult result) => {if (callback != null) callback(new KGResult(result));});
        }
        else
        {
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.saveRankingProperty", () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("key", key);
                args.Add("value", value);
                return args;
            }, (KGResult result) => {
                if (callback != null) callback(result);
            });
        }
    }

        public static void SaveRankingProperty(string key, System.Object value, KGResultCallback callback)
        {
            _SaveRankingProperty(key, value, (KGResult x) => {if (callback != null) callback(x);});
        }

    /// <summary>
    /// The whole properties dictionary becomes a single "properties" entry in the broker arguments,
    /// the same dictionary object the caller passed in.
    /// </summary>
    private static void _SaveRankingProperties(Dictionary<string, System.Object> properties, Action<KGResult> callback)
    {
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            Midavex.Impl.KGLeaderboard.SaveRankingProperties(properties, (Midavex.Impl.NZResult result) => {if (callback != null) callback(new KGResult(result));});
        }
        else
        {
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.saveRankingProperties", () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("properties", properties);
                return args;
            }, (KGResult result) => {
                if (callback != null) callback(result);
            });
        }
    }

        public static void SaveRankingProperties(Dictionary<string, System.Object> properties, KGResultCallback callback)
        {
            _SaveRankingProperties(properties, (KGResult x) => {if (callback != null) callback(x);});
        }

    /// <summary>
    /// Returns the caller's own ranking plus the total player count; rankingInfo and
    /// totalPlayerCount are captured locals that the broker handlers share, starting as null and 0.
    /// </summary>
    private static void _LoadMyRanking(string leaderboardId, Action<KGResult, KGRankingInfo, int> callback)
    {
        KGRankingInfo rankingInfo = null;
        int totalPlayerCount = 0;
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            Midavex.Impl.KGLeaderboard.LoadMyRanking(leaderboardId, (Midavex.Impl.NZResult result, Midavex.Impl.KGRankingInfo ranking, int count) => {
                // Copies the Impl ranking into the SDK type through its dictionary form; a null
                // ranking from Impl stays null rather than producing an empty KGRankingInfo.
                rankingInfo = ranking != null ? new KGRankingInfo(ranking.AsDictionary()) : null;
                // On this branch the count comes straight from the Impl callback; the
                // totalPlayerCount local is not involved.
                if (callback != null) callback(new KGResult(result), rankingInfo, count);
            });
        }
        else
        {
            // The broker route takes a second handler that reads the response content before the
            // result handler runs the caller's callback with the captured values.
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.loadMyRanking", () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("leaderboardId", leaderboardId);
                return args;
            }, content => {
                // The content value must be exactly Dictionary<string, object>; any other runtime
                // type makes this cast throw InvalidCastException.
                rankingInfo = new KGRankingInfo((Dictionary<string, object>)content["rankingInfo"]);
                // Convert.ToInt32 accepts whichever numeric type the content holds, for example a
                // boxed long 1500 becomes 1500, but a value outside int range throws
                // OverflowException.
                totalPlayerCount = Convert.ToInt32(content["totalPlayerCount"]);
            }, (KGResult result) => {
                // Reads the captured locals, so if the content handler has not assigned them the
                // callback receives null and 0 next to the result.
                if (callback != null) callback(result, rankingInfo, totalPlayerCount);
            });
        }
    }

        /// <summary>
        /// Public entry for the current season; the wrapper passes result, ranking and count
        /// through in the same order.
        /// </summary>
        public static void LoadMyRanking(string leaderboardId, KGResultWithMyRankingDataCallback callback)
        {
            _LoadMyRanking(leaderboardId, (KGResult a, KGRankingInfo b, int c) => {if (callback != null) callback(a, b, c);});
        }

    /// <summary>
    /// Mirrors _LoadMyRanking field for field, differing only in the Impl method called and the
    /// "loadLastSeasonMyRanking" endpoint.
    /// </summary>
    private static void _LoadLastSeasonMyRanking(string leaderboardId, Action<KGResult, KGRankingInfo, int> callback)
    {
        KGRankingInfo rankingInfo = null;
        int totalPlayerCount = 0;
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            Midavex.Impl.KGLeaderboard.LoadLastSeasonMyRanking(leaderboardId, (Midavex.Impl.NZResult result, Midavex.Impl.KGRankingInfo ranking, int count) => {
                rankingInfo = ranking != null ? new KGRankingInfo(ranking.AsDictionary()) : null;
                if (callback != null) callback(new KGResult(result), rankingInfo, count);
            });
        }
        else
        {
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.loadLastSeasonMyRanking", () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("leaderboardId", leaderboardId);
                return args;
            }, content => {
                rankingInfo = new KGRankingInfo((Dictionary<string, object>)content["rankingInfo"]);
                totalPlayerCount = Convert.ToInt32(content["totalPlayerCount"]);
            }, (KGResult result) => {
                if (callback != null) callback(result, rankingInfo, totalPlayerCount);
            });
        }
    }

        public static void LoadLastSeasonMyRanking(string leaderboardId, KGResultWithMyRankingDataCallback callback)
        {
            _LoadLastSeasonMyRanking(leaderboardId, (KGResult a, KGRankingInfo b, int c) => {if (callback != null) callback(a, b, c);});
        }

    /// <summary>
    /// Loads the rankings between beginRanking and endRanking together with the total player count;
    /// on the Impl branch the list handed to the callback is never null, on the broker branch it
    /// stays null unless the content handler ran.
    /// </summary>
    private static void _LoadRankings(string leaderboardId, int beginRanking, int endRanking, Action<KGResult, List<KGRankingInfo>, int> callback)
    {
        List<KGRankingInfo> rankingInfos = null;
        int totalPlayerCount = 0;
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            Midavex.Impl.KGLeaderboard.LoadRankings(leaderboardId, beginRanking, endRanking, (Midavex.Impl.NZResult result, List<Midavex.Impl.KGRankingInfo> list, int count) => {
                // A new list is built for each response, so an Impl list that is null or empty
                // yields an empty list rather than null.
                rankingInfos = new List<KGRankingInfo>();
                if (list != null && list.Count > 0)
                {
                    foreach (Midavex.Impl.KGRankingInfo ranking in list)
                    {
                        // Each Impl entry is copied into the SDK type through AsDictionary,
                        // keeping the Impl order.
                        rankingInfos.Add(new KGRankingInfo(ranking.AsDictionary()));
                    }
                }
                // The count reported is the Impl total, independent of how many entries were
                // copied.
                if (callback != null) callback(new KGResult(result), rankingInfos, count);
            });
        }
        else
        {
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.loadRankings", () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("leaderboardId", leaderboardId);
                // The C# parameters are beginRanking and endRanking but the endpoint keys are
                // "beginRank" and "endRank"; LoadRankings("lb", 1, 10, cb) sends leaderboardId
                // "lb", beginRank 1 and endRank 10.
                args.Add("beginRank", beginRanking);
                args.Add("endRank", endRanking);
                return args;
            }, content => {
                rankingInfos = new List<KGRankingInfo>();
                // The content value must be a .NET Array for this cast; a zero-length array skips
                // the loop and leaves the list empty.
                if (((Array)content["rankingInfos"]).Length > 0)
                {
                    foreach (object element in ((Array)content["rankingInfos"]))
                    {
                        // Every element must be a Dictionary<string, object>; one element of
                        // another type throws InvalidCastException and stops the list part-way.
                        rankingInfos.Add(new KGRankingInfo((Dictionary<string, object>)element));
                    }
                }
                totalPlayerCount = Convert.ToInt32(content["totalPlayerCount"]);
            }, (KGResult result) => {
                // The list and count handed over are the ones the content handler stored in the
                // captured locals.
                if (callback != null) callback(result, rankingInfos, totalPlayerCount);
            });
        }
    }

        /// <summary>
        /// Passes the range bounds through untouched; no ordering or range check happens in this
        /// class.
        /// </summary>
        public static void LoadRankings(string leaderboardId, int beginRanking, int endRanking, KGResultWithRankingDataCallback callback)
        {
            _LoadRankings(leaderboardId, beginRanking, endRanking, (KGResult a, List<KGRankingInfo> b, int c) => {if (callback != null) callback(a, b, c);});
        }

    /// <summary>
    /// Same structure as _LoadRankings, pointed at the Impl LoadLastSeasonRankings method and the
    /// "loadLastSeasonRankings" endpoint.
    /// </summary>
    private static void _LoadLastSeasonRankings(string leaderboardId, int beginRanking, int endRanking, Action<KGResult, List<KGRankingInfo>, int> callback)
    {
        List<KGRankingInfo> rankingInfos = null;
        int totalPlayerCount = 0;
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            Midavex.Impl.KGLeaderboard.LoadLastSeasonRankings(leaderboardId, beginRanking, endRanking, (Midavex.Impl.NZResult result, List<Midavex.Impl.KGRankingInfo> list, int count) => {
                rankingInfos = new List<KGRankingInfo>();
                if (list != null && list.Count > 0)
                {
                    foreach (Midavex.Impl.KGRankingInfo ranking in list)
                    {
                        rankingInfos.Add(new KGRankingInfo(ranking.AsDictionary()));
                    }
                }
                if (callback != null) callback(new KGResult(result), rankingInfos, count);
            });
        }
        else
        {
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.loadLastSeasonRankings", () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("leaderboardId", leaderboardId);
                args.Add("beginRank", beginRanking);
                args.Add("endRank", endRanking);
                return args;
            }, content => {
                rankingInfos = new List<KGRankingInfo>();
                if (((Array)content["rankingInfos"]).Length > 0)
                {
                    foreach (object element in ((Array)content["rankingInfos"]))
                    {
                        rankingInfos.Add(new KGRankingInfo((Dictionary<string, object>)element));
                    }
                }
                totalPlayerCount = Convert.ToInt32(content["totalPlayerCount"]);
            }, (KGResult result) => {
                if (callback != null) callback(result, rankingInfos, totalPlayerCount);
            });
        }
    }

        /// <summary>
        /// Public entry for last season ranges, taking the same range and callback types as
        /// LoadRankings.
        /// </summary>
        public static void LoadLastSeasonRankings(string leaderboardId, int beginRanking, int endRanking, KGResultWithRankingDataCallback callback)
        {
            _LoadLastSeasonRankings(leaderboardId, beginRanking, endRanking, (KGResult a, List<KGRankingInfo> b, int c) => {if (callback != null) callback(a, b, c);});
        }

    /// <summary>
    /// Subkey overloads have no platform branch: they call the broker on every platform, including
    /// the ones where the overloads without a subkey use Midavex.Impl.
    /// </summary>
    private static void _ReportScore(string leaderboardId, string subkey, long score, Action<KGResult> callback)
    {
        // Same endpoint as the overload without a subkey; the only difference on the wire is the
        // added "subkey" entry.
        Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.reportScore", () => {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("leaderboardId", leaderboardId);
            args.Add("subkey", subkey);
            args.Add("score", score);
            return args;
        }, (KGResult result) => {
            if (callback != null) callback(result);
        });
    }

        /// <summary>
        /// Overload resolution picks this one whenever a string subkey sits between leaderboardId
        /// and score.
        /// </summary>
        public static void ReportScore(string leaderboardId, string subkey, long score, KGResultCallback callback)
        {
            _ReportScore(leaderboardId, subkey, score, (KGResult x) => {if (callback != null) callback(x);});
        }

    /// <summary>
    /// Accumulating counterpart of the subkey _ReportScore, sending leaderboardId, subkey and score
    /// to "Leaderboard.accumulateScore".
    /// </summary>
    private static void _AccumulateScore(string leaderboardId, string subkey, long score, Action<KGResult> callback)
    {
        Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.accumulateScore", () => {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("leaderboardId", leaderboardId);
            args.Add("subkey", subkey);
            args.Add("score", score);
            return args;
        }, (KGResult result) => {
            if (callback != null) callback(result);
        });
    }

        public static void AccumulateScore(string leaderboardId, string subkey, long score, KGResultCallback callback)
        {
            _AccumulateScore(leaderboardId, subkey, score, (KGResult x) => {if (callback != null) callback(x);});
        }

    /// <summary>
    /// Parameter order here is subkey, key, value, so two strings come first; swapping subkey and
    /// key compiles without error but sends them under each other's names.
    /// </summary>
    private static void _SaveRankingProperty(string subkey, string key, System.Object value, Action<KGResult> callback)
    {
        Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.saveRankingProperty", () => {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("subkey", subkey);
            args.Add("key", key);
            args.Add("value", value);
            return args;
        }, (KGResult result) => {
            if (callback != null) callback(result);
        });
    }

        public static void SaveRankingProperty(string subkey, string key, System.Object value, KGResultCallback callback)
        {
            _SaveRankingProperty(subkey, key, value, (KGResult x) => {if (callback != null) callback(x);});
        }

    /// <summary>
    /// Sends the subkey alongside the caller's properties dictionary, which again travels as one
    /// "properties" entry.
    /// </summary>
    private static void _SaveRankingProperties(string subkey, Dictionary<string, System.Object> properties, Action<KGResult> callback)
    {
        Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.saveRankingProperties", () => {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("subkey", subkey);
            args.Add("properties", properties);
            return args;
        }, (KGResult result) => {
            if (callback != null) callback(result);
        });
    }

        public static void SaveRankingProperties(string subkey, Dictionary<string, System.Object> properties, KGResultCallback callback)
        {
            _SaveRankingProperties(subkey, properties, (KGResult x) => {if (callback != null) callback(x);});
        }

    /// <summary>
    /// Uses the same captured-local pattern as the broker branch of _LoadMyRanking, with subkey
    /// added to the request.
    /// </summary>
    private static void _LoadMyRanking(string leaderboardId, string subkey, Action<KGResult, KGRankingInfo, int> callback)
    {
        KGRankingInfo rankingInfo = null;
        int totalPlayerCount = 0;
        Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.loadMyRanking", () => {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("leaderboardId", leaderboardId);
            args.Add("subkey", subkey);
            return args;
        }, content => {
            // Requires a Dictionary<string, object> under "rankingInfo", as on the mobile route of
            // the overload without a subkey.
            rankingInfo = new KGRankingInfo((Dictionary<string, object>)content["rankingInfo"]);
            totalPlayerCount = Convert.ToInt32(content["totalPlayerCount"]);
        }, (KGResult result) => {
            // Null and 0 reach the callback if the content handler never assigned the locals.
            if (callback != null) callback(result, rankingInfo, totalPlayerCount);
        });
    }

        public static void LoadMyRanking(string leaderboardId, string subkey, KGResultWithMyRankingDataCallback callback)
        {
            _LoadMyRanking(leaderboardId, subkey, (KGResult a, KGRankingInfo b, int c) => {if (callback != null) callback(a, b, c);});
        }

    /// <summary>
    /// Last season version of the subkey _LoadMyRanking, differing only in the endpoint.
    /// </summary>
    private static void _LoadLastSeasonMyRanking(string leaderboardId, string subkey, Action<KGResult, KGRankingInfo, int> callback)
    {
        KGRankingInfo rankingInfo = null;
        int totalPlayerCount = 0;
        Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.loadLastSeasonMyRanking", () => {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("leaderboardId", leaderboardId);
            args.Add("subkey", subkey);
            return args;
        }, content => {
            rankingInfo = new KGRankingInfo((Dictionary<string, object>)content["rankingInfo"]);
            totalPlayerCount = Convert.ToInt32(content["totalPlayerCount"]);
        }, (KGResult result) => {
            if (callback != null) callback(result, rankingInfo, totalPlayerCount);
        });
    }

        public static void LoadLastSeasonMyRanking(string leaderboardId, string subkey, KGResultWithMyRankingDataCallback callback)
        {
            _LoadLastSeasonMyRanking(leaderboardId, subkey, (KGResult a, KGRankingInfo b, int c) => {if (callback != null) callback(a, b, c);});
        }

    /// <summary>
    /// Builds the range request with both subkey and the "beginRank"/"endRank" keys, then converts
    /// the returned array element by element.
    /// </summary>
    private static void _LoadRankings(string leaderboardId, string subkey, int beginRanking, int endRanking, Action<KGResult, List<KGRankingInfo>, int> callback)
    {
        List<KGRankingInfo> rankingInfos = null;
        int totalPlayerCount = 0;
        Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.loadRankings", () => {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("leaderboardId", leaderboardId);
            args.Add("subkey", subkey);
            args.Add("beginRank", beginRanking);
            args.Add("endRank", endRanking);
            return args;
        }, content => {
            rankingInfos = new List<KGRankingInfo>();
            // An empty array still produces an empty, non-null list here.
            if (((Array)content["rankingInfos"]).Length > 0)
            {
                foreach (object element in ((Array)content["rankingInfos"]))
                {
                    rankingInfos.Add(new KGRankingInfo((Dictionary<string, object>)element));
                }
            }
            totalPlayerCount = Convert.ToInt32(content["totalPlayerCount"]);
        }, (KGResult result) => {
            // The callback gets the list built from the content and the converted total player
            // count.
            if (callback != null) callback(result, rankingInfos, totalPlayerCount);
        });
    }

        public static void LoadRankings(string leaderboardId, string subkey, int beginRanking, int endRanking, KGResultWithRankingDataCallback callback)
        {
            _LoadRankings(leaderboardId, subkey, beginRanking, endRanking, (KGResult a, List<KGRankingInfo> b, int c) => {if (callback != null) callback(a, b, c);});
        }

    /// <summary>
    /// Last season counterpart of the subkey _LoadRankings, using the "loadLastSeasonRankings"
    /// endpoint.
    /// </summary>
    private static void _LoadLastSeasonRankings(string leaderboardId, string subkey, int beginRanking, int endRanking, Action<KGResult, List<KGRankingInfo>, int> callback)
    {
        List<KGRankingInfo> rankingInfos = null;
        int totalPlayerCount = 0;
        Midavex.SDK.Internal.InterfaceBroker.RequestAsync("Zinny://Leaderboard.loadLastSeasonRankings", () => {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("leaderboardId", leaderboardId);
            args.Add("subkey", subkey);
            args.Add("beginRank", beginRanking);
            args.Add("endRank", endRanking);
            return args;
        }, content => {
            rankingInfos = new List<KGRankingInfo>();
            if (((Array)content["rankingInfos"]).Length > 0)
            {
                foreach (object element in ((Array)content["rankingInfos"]))
                {
                    rankingInfos.Add(new KGRankingInfo((Dictionary<string, object>)element));
                }
            }
            totalPlayerCount = Convert.ToInt32(content["totalPlayerCount"]);
        }, (KGResult result) => {
            if (callback != null) callback(result, rankingInfos, totalPlayerCount);
        });
    }

        /// <summary>
        /// Public subkey entry for last season ranges; like the other subkey overloads it always
        /// goes through the broker.
        /// </summary>
        public static void LoadLastSeasonRankings(string leaderboardId, string subkey, int beginRanking, int endRanking, KGResultWithRankingDataCallback callback)
        {
            _LoadLastSeasonRankings(leaderboardId, subkey, beginRanking, endRanking, (KGResult a, List<KGRankingInfo> b, int c) => {if (callback != null) callback(a, b, c);});
        }
  }
}
