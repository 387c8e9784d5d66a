/*
 * Exposes a key-value response dictionary, held by the SdkObject base, through typed accessors.
 * Each property looks up its key with GetValueOrDefault and passes a typed default. None of the
 * properties stores a result, so the lists and the feature set are rebuilt on every access.
 * Entries under notices and onlineNotifications are wrapped in Notice and InfodeskAlarm objects.
 * Many settings come from the nested appOption dictionary or the nested sdk dictionary rather than
 * the top level. Server strings become enums either through an enum default passed to
 * GetValueOrDefault or, for features, through case-insensitive name parsing.
 */
using MidaVex.Core;
using MidaVex.Editor.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MidaVex.Editor.SDK.Infodesk
{
    /// <summary>
    /// The constructor hands the whole dictionary to SdkObject, and every accessor below reads from
    /// it when called, so a value seen once can differ on a later read only if the underlying
    /// dictionary changes.
    /// </summary>
    internal class InfodeskData : SdkObject
    {
        /// <summary>
        /// Keys looked up in the response dictionary (or in appOption, publisher and sdk for some
        /// of them); renaming a string changes which entry a property reads, not the property
        /// itself.
        /// </summary>
        private static readonly string keySupportedFeatures = "supportedFeatures";
        private static readonly string keyMarketUrl = "marketUrl";
        private static readonly string keyPublicKeyMap = "publicKeyMap";
        private static readonly string keySecondaryPwOption = "secondaryPwOption";
        private static readonly string keyCapriAppOption = "capriAppOption";
        private static readonly string keyIsTubeApp = "isTubeApp";
        private static readonly string keyVerRecent = "verRecent";
        private static readonly string keyAppOption = "appOption";
        private static readonly string keyTubeAppInfo = "tubeAppInfo";
        private static readonly string keyNotices = "notices";
        private static readonly string keyIsWhitelist = "isWhitelist";
        private static readonly string keySvcStatus = "svcStatus";
        private static readonly string keySupportedIdpCodes = "supportedIdpCodes";
        private static readonly string keyServerConnectionType = "serverConnectionType";
        private static readonly string keyAppVerStatus = "appVerStatus";
        private static readonly string keyAppVerSvcStatus = "appVerSvcStatus";
        private static readonly string keyPublisher = "publisher";
        private static readonly string keySdk = "sdk";
        private static readonly string keyTrtError = "trtError";
        private static readonly string keyDeviceSecurityOption = "deviceSecurityOption";
        private static readonly string keyOnlineNotifications = "onlineNotifications";
        private static readonly string keyTimestamp = "timestamp";
        private static readonly string keyAgreementUrl = "agreementUrl";
        private static readonly string keyMessageCountCacheSec = "messageCountCacheSec";
        private static readonly string keyStopAutoRefreshInfodesk = "stopAutoRefreshInfodesk";
        private static readonly string keyRefreshInfodeskIntervalMin = "refreshInfodeskIntervalMin";
        private static readonly string keyTatRefreshIntervalMin = "tatRefreshIntervalMin";
        private static readonly string keyCsEmail = "csEmail";
        private static readonly string keyGameServerAddr = "gameServerAddr";
        private static readonly string keyCdnAddr = "cdnAddr";

        /// <summary>
        /// One element of the onlineNotifications list, built by InfodeskAlarms; the start, end and
        /// period values are returned as raw longs in whatever unit the server sends, with 0 passed
        /// as the default.
        /// </summary>
        public class InfodeskAlarm : SdkObject
        {
            private static readonly string keyNotificationId = "notificationId";
            private static readonly string keyExposeStartTime = "exposeStartTime";
            private static readonly string keyExposeEndTime = "exposeEndTime";
            private static readonly string keyExposePeriod = "exposePeriod";
            private static readonly string keyExposeState = "exposeState";
            private static readonly string keyType = "type";
            private static readonly string keyMessage = "message";
            private static readonly string keyMessageMap = "messageMap";


            public string NotificationId
            {
                get
                {
                    return GetValueOrDefault(keyNotificationId, string.Empty);
                }
            }

            public long ExposeStartTime
            {
                get
                {
                    return GetValueOrDefault(keyExposeStartTime, 0L);
                }
            }

            public long ExposeEndTime
            {
                get
                {
                    return GetValueOrDefault(keyExposeEndTime, 0L);
                }
            }

            public long ExposePeriod
            {
                get 
                {
                    return GetValueOrDefault(keyExposePeriod, 0L);
                }
            }

            public string ExposeState
            {
                get 
                {
                    return GetValueOrDefault(keyExposeState, string.Empty);
                }
            }

            public string Type
            {
                get
                {
                    return GetValueOrDefault(keyType, string.Empty);
                }
            }

            public string Message
            {
                get
                {
                    // The localized map takes priority: for example, with messageMap {"ko": "A",
                    // "en": "B"} and language code "en", the result is "B"; with an empty or
                    // absent map, the plain message value is used instead.
                    Dictionary<string, System.Object> messageOrgDict = GetValueOrDefault<Dictionary<string, System.Object>>(keyMessageMap, new Dictionary<string, System.Object>());
                    if (!messageOrgDict.Any())
                    {
                        return GetValueOrDefault(keyMessage, string.Empty);
                    }

                    // The current language code is read on every access, so the same alarm can
                    // return a different text after the locale changes.
                    string langCode = Core.Util.LazySingleton<LocaleManager>.Instance.LanguageCode;
                    // The as-cast yields null for a non-string value, so a number or nested object
                    // stored under the language code also falls back to the plain message, as does
                    // a missing language entry.
                    string msg = messageOrgDict.TryGetValue(langCode, out System.Object msgValue) ? msgValue as string : null;
                    if(string.IsNullOrEmpty(msg))
                    {
                        return GetValueOrDefault(keyMessage, string.Empty);
                    }

                    return msg;
                }
            }

            public InfodeskAlarm(Dictionary<string, System.Object> dictionary) : base(dictionary)
            {
            }
        }

        /// <summary>
        /// One element of the notices list, built by the Notices property; every accessor reads its
        /// own key, with an empty string, 0 or an enum member passed as the default.
        /// </summary>
        public class Notice : SdkObject
        {
            private static readonly string keyAppId = "appId";
            private static readonly string keyNoticeId = "noticeId";
            private static readonly string keyMarkets = "markets";

            private static readonly string keyPeriodBeginTime = "periodBeginTime";
            private static readonly string keyPeriodEndTime = "periodEndTime";
            private static readonly string keyMsg = "msg";
            private static readonly string keyLink = "link";
            private static readonly string keyActionOnClose = "actionOnClose";
            private static readonly string keyDisplayRule = "displayRule";
            private static readonly string keyNoticeType = "noticeType";

            public string AppId
            {
                get
                {
                    return GetValueOrDefault(keyAppId, string.Empty);
                }
            }

            public string NoticeId
            {
                get
                {
                    return GetValueOrDefault(keyNoticeId, string.Empty);
                }
            }

            public List<string> Markets
            {
                get
                {
                    // The markets entry is read as a list of objects and converted with
                    // ToStringList; an absent entry gives an empty list.
                    return GetValueOrDefault<List<System.Object>>(keyMarkets, new List<System.Object>()).ToStringList();
                }
            }

            public long PeriodBeginTime
            {
                get
                {
                    return GetValueOrDefault(keyPeriodBeginTime, 0L);
                }
            }

            public long PeriodEndTime
            {
                get
                {
                    return GetValueOrDefault(keyPeriodEndTime, 0L);
                }
            }

            public string Msg
            {
                get
                {
                    return GetValueOrDefault(keyMsg, string.Empty);
                }
            }

            public string Link
            {
                get
                {
                    return GetValueOrDefault(keyLink, string.Empty);
                }
            }

            /// <summary>
            /// None is passed as the default, so a notice without actionOnClose asks for no action
            /// when closed.
            /// </summary>
            public NoticeActionOnClose ActionOnClose
            {
                get
                {
                    return GetValueOrDefault(keyActionOnClose, NoticeActionOnClose.None);
                }
            }

            /// <summary>
            /// Always is passed as the default when displayRule is absent.
            /// </summary>
            public NoticeDisplayRule DisplayRule
            {
                get
                {
                    return GetValueOrDefault(keyDisplayRule, NoticeDisplayRule.Always);
                }
            }

            /// <summary>
            /// Inside Notice the name Type refers to the nested enum below, not System.Type, so
            /// NoticeType returns a Notice.Type value with Type.Notice passed as the default.
            /// </summary>
            public Type NoticeType
            {
                get
                {
                    return GetValueOrDefault(keyNoticeType, Type.Notice);
                }
            }


            public Notice(Dictionary<string, System.Object> dictionary) : base(dictionary)
            {
            }

            public enum NoticeActionOnClose
            {
                None,       // 액션이 필요 없음.
                Terminate,  // 블록할 때 클라이언트가 종료 해야 한다.
            }

            public enum NoticeDisplayRule
            {
                Once,   // 한 번만 보여주면 된다.
                Daily,  // 24시간 간격으로 보여줘야 한다.
                Always, // session 시작시 한 번만 보여준다.
            }

            public enum Type
            {
                Notice,       //  앱 실행 시 보여 줘야 하는 공지
                Maintenance,   // 게임이 실행 되면 무조건 클라이언트를 종료 해야 한다.
            }
        }

        /// <summary>
        /// Member names are matched case-insensitively against the supportedFeatures strings in
        /// SupportedFeautres, so renaming or removing a member changes which server strings are
        /// recognized.
        /// </summary>
        public enum Feature
        {
            UrgentNotice,
            Maintenance,
            Push,
            Delivery,
            Promotion,
            Coupon,
            Leaderboard,
            Notice,
            Community,
            Guildchat,
            SnsShare
        }

        public enum InfodeskAppUpdateStatus
        {
            NoNeedToUpdate, // 업데이트가 필요 없음.
            UpdateRecommended,  // 업데이트를 권장함.
            UpdateRequired, // 강제 업데이트 됨.
        }

        public enum InfodeskAppServiceStatus
        {
            Ready,  // 서비스 전
            Open,   // 서비스 중
            Close,  // 운영이 종료됨.
        }

        public string MarketUrl
        {
            get
            {
                return GetValueOrDefault(keyMarketUrl, string.Empty);
            }
        }

        /// <summary>
        /// Reads the appVerStatus key, not a key named after the property.
        /// </summary>
        public InfodeskAppUpdateStatus AppUpdateStatus
        {
            get
            {
                // 기본 값은 UPDATE_NOT_REQUIRED
                return GetValueOrDefault<InfodeskAppUpdateStatus>(keyAppVerStatus, InfodeskAppUpdateStatus.NoNeedToUpdate);
            }
        }

        /// <summary>
        /// Reads svcStatus; compare AppServiceSvcStatus, which returns appVerSvcStatus as a raw
        /// string with no enum conversion.
        /// </summary>
        public InfodeskAppServiceStatus AppServiceStatus
        {
            get
            {
                // 기본 값은 READY = 서비스 전
                return GetValueOrDefault<InfodeskAppServiceStatus>(keySvcStatus, InfodeskAppServiceStatus.Ready);
            }
        }

        public string AppServiceSvcStatus
        {
            get
            {
                return GetValueOrDefault(keyAppVerSvcStatus, string.Empty);
            }
        }

        // 그냥 원본 JsonList를 뱉으면 실제 사용처(핸드젤 구독 여부 판단)에서 너무 복잡해서...
        // 그냥 Feature에 대한 set으로 가공해서 제공한다.
        public HashSet<Feature> SupportedFeautres
        {
            get
            {
                try
                {
                    // Each call builds a new set from the supportedFeatures list; an absent key
                    // gives an empty list and therefore an empty set.
                    List<string> strList = GetValueOrDefault<List<System.Object>>(keySupportedFeatures, new List<System.Object>()).ToStringList();
                    HashSet<Feature> supportedFeatures = new HashSet<Feature>();
                    foreach (string feature in strList)
                    {
                        // Parsing ignores case and skips unknown names, so ["push", "PUSH",
                        // "chat"] gives {Push}: the duplicate collapses and "chat" matches no
                        // member. Enum.TryParse also accepts numeric strings, so "3" parses to
                        // Delivery.
                        if (Enum.TryParse(feature, true, out Feature parsedFeature))
                        {
                            supportedFeatures.Add(parsedFeature);
                        }
                    }

                    return supportedFeatures;
                }
                catch (Exception)
                {
                    // Any exception during conversion or parsing yields an empty set, so callers
                    // see every feature as unsupported rather than an error.
                    return new HashSet<Feature>();
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole set through SupportedFeautres on each call; a caller checking several
        /// features can read the property once and query the set it returns.
        /// </summary>
        public bool IsSupportedFeature(Feature feature)
        {
            return SupportedFeautres.Contains(feature);
        }

        // 현재 서버의 연결 상태
        public string ServerConnectionType
        {
            get
            {
                // "wss" is passed as the default when serverConnectionType is absent.
                return GetValueOrDefault(keyServerConnectionType, "wss");
            }
        }

        public Dictionary<string, System.Object> Sdk
        {
            get
            {
                return GetValueOrDefault(keySdk, new Dictionary<string, System.Object>());
            }
        }

        public Dictionary<string, System.Object> TrtError
        {
            get
            {
                // trtError is looked up inside the nested sdk dictionary, not at the top level; a
                // missing sdk entry gives an empty dictionary through Sdk, and then an empty
                // dictionary here.
                return Sdk.GetValueOrDefault(keyTrtError, new Dictionary<string, Object>());
            }
        }

        // 앱 옵션
        public Dictionary<string, System.Object> AppOption
        {
            get
            {
                return GetValueOrDefault(keyAppOption, new Dictionary<string, System.Object>());
            }
        }

        // publisher 정보
        public Dictionary<string, System.Object> Publisher
        {
            get
            {
                return GetValueOrDefault(keyPublisher, new Dictionary<string, System.Object>());
            }
        }

        public List<Notice> Notices
        {
            get
            {
                // A new list is built on every access, so adding or removing items in the returned
                // list does not change the response data.
                List<Notice> copiedNoticesOriginal = new List<Notice>();

                List<System.Object> noticesOriginal = GetValueOrDefault(keyNotices, new List<System.Object>());
                if (noticesOriginal != null)
                {
                    // The foreach casts each element to Dictionary<string, object>, so every
                    // element of notices must be a JSON object; any other element type makes the
                    // cast throw.
                    foreach (Dictionary<string, System.Object> notice in noticesOriginal)
                    {
                        copiedNoticesOriginal.Add(new Notice(notice));
                    }
                }

                return copiedNoticesOriginal;
            }
        }

        public bool IsWhitelist
        {
            get
            {
                return GetValueOrDefault(keyIsWhitelist, false);
            }
        }

        // 라이브 방송 알림
        public List<InfodeskAlarm> InfodeskAlarms
        {
            get
            {
                // Built the same way as Notices: a fresh list each time, with one InfodeskAlarm
                // per element of onlineNotifications.
                List<InfodeskAlarm> onlineNotificationsCopy = new List<InfodeskAlarm>();

                List<System.Object> onlineNotificationsOriginal = GetValueOrDefault(keyOnlineNotifications, new List<System.Object>());
                if (onlineNotificationsOriginal != null)
                {
                    // As with notices, each element must be a Dictionary<string, object> or the
                    // foreach cast throws.
                    foreach (Dictionary<string, System.Object> onlineNotification in onlineNotificationsOriginal)
                    {
                        onlineNotificationsCopy.Add(new InfodeskAlarm(onlineNotification));
                    }
                }
                return onlineNotificationsCopy;
            }
        }

        public InfodeskData(IDictionary<string, System.Object> dictionary) : base(dictionary)
        {

        }

        /// <summary>
        /// Lists every key=value pair of the wrapped dictionary; nested dictionaries and lists
        /// print through their own ToString, so their contents may not appear.
        /// </summary>
        public override string ToString() => "InfodeskData(" + string.Join(", ", InternalDictionary.Select((x) => (x.Key + "=" + x.Value)).ToArray()) + ")";

        // 다른 useCase 들이 Infodesk의 AppOption 필드에 직접 접근하는 부분이 너무 많아서 역참조를 피하고자 통합함.
        public string AgreementUrl
        {
            get
            {
                // The appOption value is used first; only a missing or empty value there falls
                // through to the same key in the publisher dictionary, and if both are empty the
                // result is an empty string.
                string agreementUrl = AppOption.GetValueOrDefault(keyAgreementUrl, string.Empty);
                if(string.IsNullOrEmpty(agreementUrl))
                {
                    agreementUrl = Publisher.GetValueOrDefault(keyAgreementUrl, string.Empty);
                }

                return agreementUrl;
            }
        }

        public int MessageCountCacheSec
        {
            get
            {
                // Returns the appOption value with 0 passed as the default.
                return AppOption.GetValueOrDefault(keyMessageCountCacheSec, 0);
            }
        }

        public bool StopAutoRefreshInfodesk
        {
            get
            {
                // Only the presence of the key counts: a stopAutoRefreshInfodesk entry holding
                // "false" or any other value still gives true.
                return AppOption.ContainsKey(keyStopAutoRefreshInfodesk);
            }
        }


        public long RefreshInfodeskIntervalMin
        {
            get
            {
                // "refreshInfodeskIntervalMin": "5" 인데 왜 숫자 처리 하냐고 묻지 말자 !!
                return (long)Convert.ToDouble(AppOption.GetValueOrDefault(keyRefreshInfodeskIntervalMin, "5"));
            }
        }

        /// <summary>
        /// Same conversion as RefreshInfodeskIntervalMin, but with "360" passed as the default, so
        /// an absent key gives 360.
        /// </summary>
        public long TatRefreshIntervalMin
        {
            get
            {
                // "tatRefreshIntervalMin": "5" 인데 왜 숫자 처리 하냐고 묻지 말자 !!
                return (long)Convert.ToDouble(AppOption.GetValueOrDefault(keyTatRefreshIntervalMin, "360"));
            }
        }

        /// <summary>
        /// Like the address properties below, this reads a string from appOption with an empty
        /// string as the default.
        /// </summary>
        public string CsEmail
        {
            get
            {
                return AppOption.GetValueOrDefault(keyCsEmail, string.Empty);
            }
        }

        public string GameServerAddr
        {
            get
            {
                return AppOption.GetValueOrDefault(keyGameServerAddr, string.Empty);
            }
        }

        public string CdnAddr
        {
            get
            {
                return AppOption.GetValueOrDefault(keyCdnAddr, string.Empty);
            }
        }

        // AppOption에서 항목을 꺼낸다.
        public string OptionValue(string key)
        {
            // Generic lookup into appOption for any key, returning an empty string when the key is
            // missing; the typed properties above cover the keys with non-string or non-empty
            // defaults.
            return AppOption.GetValueOrDefault(key, string.Empty);
        }

    }
}
