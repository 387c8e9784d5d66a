using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl;
using Midavex.Internal;
using Midavex.SDK.Internal;
using KGJson = Midavex.Base.KGJson;

namespace Midavex.SDK
{
    public sealed class KGLog
    {
        /// <summary>
        /// Holds no data of its own. Every property read is a synchronous broker request, and every
        /// write is a request with no callback, so any two instances read the same values.
        /// </summary>
        public class KGPlayerGameData
        {
            public int level
            {
                get { return InterfaceBroker.RequestGet<int>("Zinny://PlayerGameData.getLevel"); }
                set
                {
                    // The new value is sent under key "level" with a null callback, so the caller
                    // gets no result for the write.
                    InterfaceBroker.Request("Zinny://PlayerGameData.setLevel",
                        () => new Dictionary<string, object> {{"level", value}}, (Action<KGResult>)null);
                }
            }

            public int grade
            {
                get { return InterfaceBroker.RequestGet<int>("Zinny://PlayerGameData.getGrade"); }
                set
                {
                    InterfaceBroker.Request("Zinny://PlayerGameData.setGrade",
                        () => new Dictionary<string, object> {{"grade", value}}, (Action<KGResult>)null);
                }
            }

            public string cohort1
            {
                get { return InterfaceBroker.RequestGet<string>("Zinny://PlayerGameData.getCohort1"); }
                set
                {
                    // All five cohort setters send the value under the same key "cohort"; only the
                    // endpoint name tells the slots apart.
                    InterfaceBroker.Request("Zinny://PlayerGameData.setCohort1",
                        () => new Dictionary<string, object> {{"cohort", value}}, (Action<KGResult>)null);
                }
            }

            public string cohort2
            {
                get { return InterfaceBroker.RequestGet<string>("Zinny://PlayerGameData.getCohort2"); }
                set
                {
                    InterfaceBroker.Request("Zinny://PlayerGameData.setCohort2",
                        () => new Dictionary<string, object> {{"cohort", value}}, (Action<KGResult>)null);
                }
            }

            public string cohort3
            {
                get { return InterfaceBroker.RequestGet<string>("Zinny://PlayerGameData.getCohort3"); }
                set
                {
                    InterfaceBroker.Request("Zinny://PlayerGameData.setCohort3",
                        () => new Dictionary<string, object> {{"cohort", value}}, (Action<KGResult>)null);
                }
            }

            public string cohort4
            {
                get { return InterfaceBroker.RequestGet<string>("Zinny://PlayerGameData.getCohort4"); }
                set
                {
                    InterfaceBroker.Request("Zinny://PlayerGameData.setCohort4",
                        () => new Dictionary<string, object> {{"cohort", value}}, (Action<KGResult>)null);
                }
            }

            public string cohort5
            {
                get { return InterfaceBroker.RequestGet<string>("Zinny://PlayerGameData.getCohort5"); }
                set
                {
                    InterfaceBroker.Request("Zinny://PlayerGameData.setCohort5",
                        () => new Dictionary<string, object> {{"cohort", value}}, (Action<KGResult>)null);
                }
            }

            /// <summary>
            /// Building the string reads all seven properties, which issues seven separate broker
            /// requests.
            /// </summary>
            public override string ToString()
            {
                return string.Format(
                    "<KGPlayerGameData(level:{0}, grade:{1}, cohort1:{2}, cohort2:{3}, cohort3:{4}, cohort4:{5}, cohort5:{6})>",
                    level, grade, cohort1, cohort2, cohort3, cohort4, cohort5);
            }
        }

        /// <summary>
        /// Returns a new wrapper on each access. Since all values live behind the broker, a kept
        /// instance behaves the same as a new one.
        /// </summary>
        public static KGPlayerGameData playerGameData
        {
            get { return new KGPlayerGameData(); }
        }

        /// <summary>
        /// True only for Android and iOS players; the Editor and every other platform take the
        /// Midavex.Impl path or the no-op latency path.
        /// </summary>
        private static bool IsNativePlatform()
        {
            return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ||
                   UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer;
        }

        /// <summary>
        /// Off native platforms, the raw result from Midavex.Impl.KGLog is wrapped in a KGResult,
        /// passed to the callback first, and then used to complete the returned future. On native
        /// platforms, the body is sent to the broker as the single argument "logBody", and the
        /// broker receives the callback directly. On the non-native path the callback is invoked
        /// without a null check, so it must be non-null there.
        /// </summary>
        private static KGFuture<KGResult> _WriteActionLog(Dictionary<string, object> logBody,
            Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (!IsNativePlatform())
                {
                    var ft = new KGFuture<KGResult>();

                    Midavex.Impl.KGLog.WriteActionLog(logBody, result =>
                    {
                        var kgResult = new KGResult(result);
                        callback(kgResult);
                        ft.Produce(kgResult);
                    });

                    return ft;
                }

                // The argument dictionary is built by this factory when the broker asks for it;
                // logBody is placed in it by reference.
                return InterfaceBroker.RequestAsync("Zinny://Log.writeActionLog", () =>
                {
                    var args = new Dictionary<string, object>();
                    args.Add("logBody", logBody);
                    return args;
                }, callback);
            }
        }

        /// <summary>
        /// Adapts the public KGResultCallback delegate to Action&lt;KGResult&gt;. The future from
        /// the private method is discarded, so results arrive only through the callback.
        /// </summary>
        public static void WriteActionLog(Dictionary<string, object> logBody, KGResultCallback callback)
        {
            _WriteActionLog(logBody, x => { callback(x); });
        }

        /// <summary>
        /// Same flow as _WriteActionLog, routed to the writeNetworkLog endpoint or to
        /// Midavex.Impl.KGLog.WriteNetworkLog.
        /// </summary>
        private static KGFuture<KGResult> _WriteNetworkLog(Dictionary<string, object> logBody,
            Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (!IsNativePlatform())
                {
                    var ft = new KGFuture<KGResult>();

                    Midavex.Impl.KGLog.WriteNetworkLog(logBody, result =>
                    {
                        var kgResult = new KGResult(result);
                        callback(kgResult);
                        ft.Produce(kgResult);
                    });

                    return ft;
                }

                return InterfaceBroker.RequestAsync("Zinny://Log.writeNetworkLog", () =>
                {
                    var args = new Dictionary<string, object>();
                    args.Add("logBody", logBody);
                    return args;
                }, callback);
            }
        }

        public static void WriteNetworkLog(Dictionary<string, object> logBody, KGResultCallback callback)
        {
            _WriteNetworkLog(logBody, x => { callback(x); });
        }

        /// <summary>
        /// Same flow as _WriteActionLog, routed to the writeRoundLog endpoint or to
        /// Midavex.Impl.KGLog.WriteRoundLog.
        /// </summary>
        private static KGFuture<KGResult> _WriteRoundLog(Dictionary<string, object> logBody, Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (!IsNativePlatform())
                {
                    var ft = new KGFuture<KGResult>();

                    Midavex.Impl.KGLog.WriteRoundLog(logBody, result =>
                    {
                        var kgResult = new KGResult(result);
                        callback(kgResult);
                        ft.Produce(kgResult);
                    });

                    return ft;
                }

                return InterfaceBroker.RequestAsync("Zinny://Log.writeRoundLog", () =>
                {
                    var args = new Dictionary<string, object>();
                    args.Add("logBody", logBody);
                    return args;
                }, callback);
            }
        }

        public static void WriteRoundLog(Dictionary<string, object> logBody, KGResultCallback callback)
        {
            _WriteRoundLog(logBody, x => { callback(x); });
        }

        /// <summary>
        /// Same flow as _WriteActionLog, routed to the writeItemLog endpoint or to
        /// Midavex.Impl.KGLog.WriteItemLog.
        /// </summary>
        private static KGFuture<KGResult> _WriteItemLog(Dictionary<string, object> logBody, Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (!IsNativePlatform())
                {
                    var ft = new KGFuture<KGResult>();

                    Midavex.Impl.KGLog.WriteItemLog(logBody, result =>
                    {
                        var kgResult = new KGResult(result);
                        callback(kgResult);
                        ft.Produce(kgResult);
                    });

                    return ft;
                }

                return InterfaceBroker.RequestAsync("Zinny://Log.writeItemLog", () =>
                {
                    var args = new Dictionary<string, object>();
                    args.Add("logBody", logBody);
                    return args;
                }, callback);
            }
        }

        public static void WriteItemLog(Dictionary<string, object> logBody, KGResultCallback callback)
        {
            _WriteItemLog(logBody, x => { callback(x); });
        }

        /// <summary>
        /// Same flow as _WriteActionLog, routed to the writeResourceLog endpoint or to
        /// Midavex.Impl.KGLog.WriteResourceLog.
        /// </summary>
        private static KGFuture<KGResult> _WriteResourceLog(Dictionary<string, object> logBody, Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (!IsNativePlatform())
                {
                    var ft = new KGFuture<KGResult>();

                    Midavex.Impl.KGLog.WriteResourceLog(logBody, result =>
                    {
                        var kgResult = new KGResult(result);
                        callback(kgResult);
                        ft.Produce(kgResult);
                    });

                    return ft;
                }

                return InterfaceBroker.RequestAsync("Zinny://Log.writeResourceLog", () =>
                {
                    var args = new Dictionary<string, object>();
                    args.Add("logBody", logBody);
                    return args;
                }, callback);
            }
        }

        public static void WriteResourceLog(Dictionary<string, object> logBody, KGResultCallback callback)
        {
            _WriteResourceLog(logBody, x => { callback(x); });
        }

        /// <summary>
        /// Percentage of exception reports to send, from 0 to 100. It starts at 100, which lets
        /// through every sample below 100.
        /// </summary>
        private static int ExceptionLogPerc = 100;

        /// <summary>
        /// After start: the share (0 to 100) of exceptions to log, from the app option "exceptionLogPerc" when the
        /// infodesk carries it; otherwise the share stays as it is.
        /// </summary>
        internal static void UpdateExceptionLogPerc()
        {
            int perc;
            // A value that does not parse leaves the share unchanged. Parsed values are clamped,
            // so "150" becomes 100 and "-5" becomes 0.
            if (int.TryParse(KGAppOption.GetValue("exceptionLogPerc"), out perc))
                ExceptionLogPerc = Math.Max(0, Math.Min(100, perc));
        }

        /// <summary>
        /// Sends one exception report to the open API after sampling, unless no URL is configured.
        /// It adds appId, and playerId when a player is logged in, into the caller's body
        /// dictionary, so that dictionary is changed. If the body already holds either key, Add
        /// throws. Exceptions raised in the body are caught and only logged as a warning.
        /// </summary>
        internal static void WriteBasicLogForException(string code, string tag1, string tag2, Dictionary<string, object> body)
        {
            try {
                // UnityEngine.Random.value lies in 0..1, so per lies in 0..100. With
                // ExceptionLogPerc at 25, a draw of 0.1 (per 10) is sent and a draw of 0.6 (per
                // 60) is skipped. At 0, nothing is sent.
                var per = UnityEngine.Random.value * 100f;
                if (per >= ExceptionLogPerc) {
                    return;
                }
                // The URL comes from a new KGConfiguration built only from the shared
                // configuration's serverType.
                var openAPIUrl =
                    new KGConfiguration(new Dictionary<string, object>
                            {{"serverType", Editor.KGSharedData.instance.configuration.serverType}})
                        .openAPIUrl;

                if (string.IsNullOrEmpty(openAPIUrl))
                {
                    KGDebug.Warning("KGLog::WriteBasicLog : openAPIUrl -> null");
                    return;
                }

                var form = new UnityEngine.WWWForm();
                // The headers carry the app id and app credential from the shared configuration.
                var headers = new Dictionary<string, string>
                {
                    {"appId", Editor.KGSharedData.instance.configuration.appId},
                    {"appSecret", Editor.KGSharedData.instance.configuration.appSecret}
                };
                body.Add("appId", Editor.KGSharedData.instance.configuration.appId);
                if (KGSession.isLoggedIn && KGLocalPlayer.currentPlayer != null) {
                    body.Add("playerId", KGLocalPlayer.currentPlayer.playerId);
                }

                // 2,592,000,000 ms is 30 × 24 × 3600 × 1000, which is 30 days.
                const long defaultTTLInMillis = 2592000000; // one month
                var entry = new Dictionary<string, object>
                {
                    {"code", code},
                    {"tag1", tag1},
                    {"tag2", tag2},
                    {"logBody", body},
                    {"ttl", defaultTTLInMillis}
                };
                
                // The entry is serialized to JSON, UTF-8 encoded and posted to openAPIUrl +
                // "/writeBasicLog". Constructing UnityEngine.WWW starts the request, and the
                // response is not awaited or checked here.
                var www = new UnityEngine.WWW(openAPIUrl + "/writeBasicLog", System.Text.Encoding.UTF8.GetBytes(KGJson.ObjectToJson(entry)), headers);
                
                KGDebug.Verbose("KGLog::WriteBasicLog : " + code);
            } catch (Exception e) {
                KGDebug.Warning("WriteBasicLogError -> " + e.Message);
            }
        }

        /// <summary>
        /// Off native platforms, no timer is started and a success result carrying an empty string
        /// is returned. On native platforms, the request is synchronous and its KGResult is
        /// returned unchanged.
        /// </summary>
        private static KGResult _StartLatencyCheck(string category, string action, string label)
        {
            if (!IsNativePlatform())
            {
                return KGResult.Success("");
            }

            return InterfaceBroker.RequestSync("Zinny://Log.startLatencyCheck", () =>
            {
                // The label is left out of the arguments when null or empty, so
                // StartLatencyCheck(c, a) and StartLatencyCheck(c, a, "") send the same request.
                if (string.IsNullOrEmpty(label))
                {
                    return new Dictionary<string, object>
                    {
                        {"category", category},
                        {"action", action}
                    };
                }
                else
                {
                    return new Dictionary<string, object>
                    {
                        {"category", category},
                        {"action", action},
                        {"label", label}
                    };
                }
            });
        }

        public static KGResult StartLatencyCheck(string category, string action, string label)
        {
            return _StartLatencyCheck(category, action, label);
        }

        public static KGResult StartLatencyCheck(string category, string action)
        {
            // Same as passing a null label.
            return _StartLatencyCheck(category, action, null);
        }

        /// <summary>
        /// Mirrors _StartLatencyCheck with the stop endpoint and the same argument rules.
        /// </summary>
        private static KGResult _StopLatencyCheck(string category, string action, string label)
        {
            if (!IsNativePlatform())
            {
                return KGResult.Success("");
            }

            return InterfaceBroker.RequestSync("Zinny://Log.stopLatencyCheck", () =>
            {
                if (string.IsNullOrEmpty(label))
                {
                    return new Dictionary<string, object>
                    {
                        {"category", category},
                        {"action", action}
                    };
                }
                else
                {
                    return new Dictionary<string, object>
                    {
                        {"category", category},
                        {"action", action},
                        {"label", label}
                    };
                }
            });
        }

        public static KGResult StopLatencyCheck(string category, string action, string label)
        {
            return _StopLatencyCheck(category, action, label);
        }

        public static KGResult StopLatencyCheck(string category, string action)
        {
            // Same as passing a null label.
            return _StopLatencyCheck(category, action, null);
        }

        /// <summary>
        /// Unlike the latency calls, this has no platform check, so it always goes through the
        /// broker's synchronous request, in the Editor as well. The value is sent as a long under
        /// "value", and the label is dropped when null or empty.
        /// </summary>
        private static KGResult _AccumulateValue(string category, string action, string label, long value)
        {
            return InterfaceBroker.RequestSync("Zinny://Log.accumulateValue", () =>
            {
                if (string.IsNullOrEmpty(label))
                {
                    return new Dictionary<string, object>
                    {
                        {"category", category},
                        {"action", action},
                        {"value", value}
                    };
                }
                else
                {
                    return new Dictionary<string, object>
                    {
                        {"category", category},
                        {"action", action},
                        {"label", label},
                        {"value", value}
                    };
                }
            });
        }

        public static KGResult AccumulateValue(string category, string action, string label, long val)
        {
            return _AccumulateValue(category, action, label, val);
        }

        public static KGResult AccumulateValue(string category, string action, long val)
        {
            // Same as passing a null label.
            return _AccumulateValue(category, action, null, val);
        }
    }
}
