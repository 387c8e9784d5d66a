using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.SDK.Obnenix;
using KGUnity = Midavex.Base.Unity;

namespace Midavex.SDK
{
    using NZResult = Midavex.Impl.NZResult;

    /// <summary>
    /// All data lives in the base dictionary. The constructor is internal, so instances come from
    /// the loaders in this class or from other code in the same assembly.
    /// </summary>
    public sealed class KGObnenixProfile : KGIdpProfile
    {
        /// <summary>
        /// Dictionary keys read by the properties below. Some differ from the property names:
        /// keyIsMessageAllowed is "isAllowedMessage" and keyObnenixTalkOS is "obnenixTalkOS".
        /// </summary>
        private static readonly string keyNickname = "nickname";
        private static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";
        private static readonly string keyProfileImageUrl = "profileImageUrl";
        private static readonly string keyCountryISO = "countryISO";
        private static readonly string keyObnenixTalkOS = "obnenixTalkOS";
        private static readonly string keyRemainingInviteCount = "remainingInviteCount";
        private static readonly string keyRemainingGroupMessageCount = "remainingGroupMessageCount";
        private static readonly string keyIsMessageAllowed = "isAllowedMessage";
        private static readonly string keyIsAppRegistered = "isAppRegistered";
        private static readonly string keyServiceUserId = "serviceUserId";
        private static readonly string keyUuid = "uuid";
        private static readonly string keyCi = "ci";
        private static readonly string keyIsRecommended = "isRecommended";
        private static readonly string keyIsUnregistered = "isUnregistered";
        private static readonly string keyRecommendRank = "recommendRank";
        private static readonly string keyMemberKey = "memberKey";
        private static readonly string keyImpressionId = "impressionId";

        /// <summary>
        /// 닉네임
        /// </summary>
        public string nickname
        {
            get
            {
                return this.GetValueOrDefault(keyNickname, (string)null);
            }
        }

        /// <summary>
        /// 썸네일 이미지 URL
        /// </summary>
        public string thumbnailImageUrl
        {
            get
            {
                return this.GetValueOrDefault(keyThumbnailImageUrl, (string)null);
            }
        }

        /// <summary>
        /// 프로필 이미지 URL
        /// </summary>
        public string profileImageUrl
        {
            get
            {
                return this.GetValueOrDefault(keyProfileImageUrl, (string)null);
            }
        }

        /// <summary>
        /// This property is private, so callers cannot read it, and ToString leaves it out.
        /// </summary>
        private string countryISO
        {
            get
            {
                return this.GetValueOrDefault(keyCountryISO, (string)null);
            }
        }

        /// <summary>
        /// 친구가 사용 중인 카카오톡의 OS 종류
        /// </summary>
        public KGOSType obnenixTalkOS
        {
            get
            {
                // Returns KGOSType.Unknown when the key is absent.
                return this.GetValueOrDefault(keyObnenixTalkOS, KGOSType.Unknown);
            }
        }

        /// <summary>
        /// 1회 조회 시 제공되는 친구 초대 카운트 잔여량
        /// </summary>
        public int remainingInviteCount
        {
            get
            {
                // Returns 0 when absent, so a missing count and an exhausted one look the same.
                return this.GetValueOrDefault(keyRemainingInviteCount, 0);
            }
        }

        /// <summary>
        /// 1회 조회 시 제공되는 메시지 카운트 잔여량
        /// </summary>
        public int remainingGroupMessageCount
        {
            get
            {
                return this.GetValueOrDefault(keyRemainingGroupMessageCount, 0);
            }
        }

        /// <summary>
        /// 친구의 메시지 수신 허용 여부
        /// </summary>
        public bool isAllowedMessage
        {
            get
            {
                return this.GetValueOrDefault(keyIsMessageAllowed, false);
            }
        }

        /// <summary>
        /// 게임 또는 앱 등록(connect)을 완료한 로그인 사용자 여부
        /// </summary>
        public bool isAppRegistered
        {
            get
            {
                return this.GetValueOrDefault(keyIsAppRegistered, false);
            }
        }

        /// <summary>
        /// 게임 또는 앱의 서비스별 사용자 정보
        /// </summary>
        public long serviceUserId
        {
            get
            {
                // Returns 0 when absent.
                return this.GetValueOrDefault(keyServiceUserId, 0L);
            }
        }

        /// <summary>
        /// 카카오톡 UUID
        /// </summary>
        public string uuid
        {
            get
            {
                return this.GetValueOrDefault(keyUuid, (string)null);
            }
        }

        /// <summary>
        /// 본인인증 정보
        /// </summary>
        public string ci
        {
            get
            {
                return this.GetValueOrDefault(keyCi, (string)null);
            }
        }

        /// <summary>
        /// 추천 여부
        /// </summary>
        public bool isRecommended
        {
            get
            {
                return this.GetValueOrDefault(keyIsRecommended, false);
            }
        }

        /// <summary>
        /// 등록 여부
        /// </summary>
        public bool isUnregistered
        {
            get
            {
                return this.GetValueOrDefault(keyIsUnregistered, false);
            }
            // Like the setters of recommendRank, memberKey and impressionId, this writes into the
            // dictionary that the getter reads, so later reads see the new value.
            set
            {
                this[keyIsUnregistered] = value;
            }
        }

        /// <summary>
        /// 추천 순위
        /// </summary>
        public int recommendRank
        {
            get
            {
                return this.GetValueOrDefault(keyRecommendRank, 0);
            }
            set
            {
                this[keyRecommendRank] = value;
            }
        }

        /// <summary>
        /// 추천 멤버 키
        /// </summary>
        public string memberKey
        {
            get
            {
                return this.GetValueOrDefault(keyMemberKey, (string)null);
            }
            set
            {
                this[keyMemberKey] = value;
            }
        }

        /// <summary>
        /// 풀 처리별 고유 식별값
        /// </summary>
        public string impressionId
        {
            get
            {
                return this.GetValueOrDefault(keyImpressionId, (string)null);
            }
            set
            {
                this[keyImpressionId] = value;
            }
        }

        internal KGObnenixProfile(Dictionary<string, object> dic) : base(dic) { }


        /// <summary>
        /// Prints the access token and CI as a fixed "****" instead of their values. countryISO,
        /// isUnregistered, recommendRank, memberKey and impressionId are not included.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
            "<KGObnenixProfile(idpCode:{0}, idpUserId:{1}, idpAccessToken:{2}, nickname:{3}, serviceUserId:{4}, uuid:{5}, thumbnailImageUrl:{6}, profileImageUrl:{7}, isAppRegistered:{8}, isAllowedMessage:{9}, obnenixTalkOS:{10}, remainingInviteCount:{11}, remainingGroupMessageCount:{12}, CI:{13}, isRecommended:{14})",
            this.idpCode,
            this.idpUserId,
            "****",
            this.nickname,
            this.serviceUserId.ToString(),
            this.uuid,
            this.thumbnailImageUrl,
            this.profileImageUrl,
            this.isAppRegistered.ToString(),
            this.isAllowedMessage.ToString(),
            this.obnenixTalkOS.ToString(),
            this.remainingInviteCount,
            this.remainingGroupMessageCount,
            "****",
            this.isRecommended);
        }

        /// <summary>
        /// Two-argument variant behind the obsolete LoadInvitableFriendProfiles. callback receives
        /// the result, the total count and the profiles.
        /// </summary>
        private static void _LoadInvitableFriendProfiles(int offset, int limit, System.Action<KGResult, int, List<KGObnenixProfile>> callback)
        {
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                // On this route each Impl profile is rebuilt through AsDictionary. callback always
                // gets a non-null list and is called without a null check.
                Midavex.Impl.KGObnenixProfile.LoadInvitableFriendProfiles(
                    offset, 
                    limit,
                    (Midavex.Impl.NZResult result, int count, List<Midavex.Impl.KGObnenixProfile> profiles) => {
                        var newProfiles = new List<KGObnenixProfile>();
                        if (profiles != null && profiles.Count > 0)
                        {
                            foreach(var profile in profiles){
                                newProfiles.Add(new KGObnenixProfile(profile.AsDictionary()));
                            }
                        }

                        callback(new KGResult(result), count, newProfiles);
                    }
                );
            }
            else
            {
                // The parser hands totalCount and the profile list to resolver, and callback is
                // given to Request as the final receiver.
                Midavex.SDK.Internal.InterfaceBroker.Request(
                    "Zinny://ObnenixProfile.loadInvitableFriendProfiles",
                    () => new Dictionary<string, object> {
                                { "offset", offset },
                                { "limit", limit },
                            },
                    (Dictionary<string, object> contents, Action<int, List<KGObnenixProfile>> resolver) => {
                        var profiles = new List<KGObnenixProfile>();
                        // A null obnenixProfiles entry casts to a null array and gives an empty
                        // list, but a missing key throws from the indexer. Each element must be a
                        // string-to-object dictionary.
                        object[] temp = (object[])contents["obnenixProfiles"];
                        if (temp != null && temp.Length > 0)
                        {
                            foreach(var x in temp){
                                var profile = new KGObnenixProfile((Dictionary<string, object>)x);
                                profiles.Add(profile);
                            }
                        }

                        // Convert.ToInt32 accepts any boxed numeric type; for example, a long 120
                        // becomes 120.
                        resolver(Convert.ToInt32(contents["totalCount"]), profiles);
                    },
                    callback
                );
            }
        }

        /// <summary>
        /// offset does not support anymore. use LoadInvitableFriendProfiles(recommendLimit, ...) instead.
        /// </summary>
        /// <param name="offset">deprecated. does not support anymore.</param>
        /// <param name="limit"></param>
        /// <param name="callback"></param>
        [Obsolete("LoadInvitableFriendProfiles(offset, ...) is deprecated, please use LoadInvitableFriendProfiles(recommendLimit, ...) instead.")]
        public static void LoadInvitableFriendProfiles(
            int offset,
            int limit,
            KGResultCallbackWithObnenixProfiles callback
        )
        {
            // This lambda calls callback without a null check, so a null callback throws once the
            // result arrives. offset is still forwarded unchanged.
            _LoadInvitableFriendProfiles(
                offset,
                limit,
                (KGResult x, int y, List<KGObnenixProfile> z) => {
                    callback(x,y,z);
                }
            );
        }


        /// <summary>
        /// Same shape as the two-argument _LoadInvitableFriendProfiles, but it targets the
        /// recommended list. The payload holds only offset and limit.
        /// </summary>
        private static void _LoadRecommendedInvitableFriendProfiles(int offset, int limit, System.Action<KGResult, int, List<KGObnenixProfile>> callback)
        {
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.KGObnenixProfile.LoadRecommendedInvitableFriendProfiles(
                    offset, 
                    limit,
                    (Midavex.Impl.NZResult result, int count, List<Midavex.Impl.KGObnenixProfile> profiles) => {
                        var newProfiles = new List<KGObnenixProfile>();
                        if (profiles != null && profiles.Count > 0)
                        {
                            foreach(var profile in profiles){
                                newProfiles.Add(new KGObnenixProfile(profile.AsDictionary()));
                            }
                        }

                        callback(new KGResult(result), count, newProfiles);
                    }
                );
            }
            else
            {
                // Uses the same broker name as the three-argument recommended overload; this
                // payload lacks recommendLimit.
                Midavex.SDK.Internal.InterfaceBroker.Request(
                    "Zinny://ObnenixProfile.loadRecommendedInvitableFriendProfiles",
                    () => new Dictionary<string, object> {
                                { "offset", offset },
                                { "limit", limit },
                            },
                    (Dictionary<string, object> contents, Action<int, List<KGObnenixProfile>> resolver) => {
                        var profiles = new List<KGObnenixProfile>();
                        object[] temp = (object[])contents["obnenixProfiles"];
                        if (temp != null && temp.Length > 0)
                        {
                            foreach(var x in temp){
                                var profile = new KGObnenixProfile((Dictionary<string, object>)x);
                                profiles.Add(profile);
                            }
                        }

                        resolver(Convert.ToInt32(contents["totalCount"]), profiles);
                    },
                    callback
                );
            }
        }

        /// <summary>
        /// offset does not support anymore. use LoadInvitableFriendProfiles(recommendLimit, ...) instead.
        /// </summary>
        /// <param name="offset">deprecated. does not support anymore.</param>
        /// <param name="limit"></param>
        /// <param name="callback"></param>
        [Obsolete("LoadRecommendedInvitableFriendProfiles(offset, ...) is deprecated, please use LoadInvitableFriendProfiles(recommendLimit, ...) instead.")]
        public static void LoadRecommendedInvitableFriendProfiles(
            int offset,
            int limit,
            KGResultCallbackWithObnenixProfiles callback
        )
        {
            // offset is forwarded unchanged, and a null callback throws when the result arrives.
            _LoadRecommendedInvitableFriendProfiles(
                offset,
                limit,
                (KGResult x, int y, List<KGObnenixProfile> z) => {
                    callback(x,y,z);
                }
            );
        }

        /// <summary>
        /// 추천 친구의 복사본을 포함해서 얻을 수 있습니다.
        /// 해당 복사본(isRecommended = true)은 한 사람당 하나만 포함됩니다.
        /// </summary>
        /// <param name="recommendLimit">초대 가능한 친구 목록에 포함되는 추천 친구 최대 수</param>
        /// <param name="offset">초대 가능한 친구 조회 offset</param>
        /// <param name="limit">초대 가능한 친구 조회 갯수 (최대 limit + recommendLimit 만큼의 결과를 반환합니다.)</param>
        /// <param name="callback"></param>
        private static void _LoadRecommendedInvitableFriendProfiles(
            int recommendLimit,
            int offset,
            int limit,
            System.Action<KGResult, int, List<KGObnenixProfile>> callback
        )
        {
            // Passes recommendLimit, offset and limit to the Impl method in that order. The
            // rebuilt list is never null.
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.KGObnenixProfile.LoadRecommendedInvitableFriendProfiles(
                    recommendLimit,
                    offset, 
                    limit,
                    (Midavex.Impl.NZResult result, int count, List<Midavex.Impl.KGObnenixProfile> profiles) => {
                        var newProfiles = new List<KGObnenixProfile>();
                        if (profiles != null && profiles.Count > 0)
                        {
                            foreach(var profile in profiles){
                                newProfiles.Add(new KGObnenixProfile(profile.AsDictionary()));
                            }
                        }

                        callback(new KGResult(result), count, newProfiles);
                    }
                );
            }
            else
            {
                // The payload adds recommendLimit. Per the inline note, the reply can hold up to
                // limit + recommendLimit profiles; for example, limit 20 with recommendLimit 3
                // allows 23.
                Midavex.SDK.Internal.InterfaceBroker.Request(
                    "Zinny://ObnenixProfile.loadRecommendedInvitableFriendProfiles",
                    () => new Dictionary<string, object> {
                                { "recommendLimit", recommendLimit },
                                { "offset", offset },
                                { "limit", limit }, //zinny 에서는 limit(추천 여부와 별개) + recommendLimit 만큼 결과를 가져옴
                            },
                    (Dictionary<string, object> contents, Action<int, List<KGObnenixProfile>> resolver) => {
                        // Parsing matches the other loaders. A null array gives an empty list, and
                        // the count comes from totalCount in the reply, not from the list length.
                        var profiles = new List<KGObnenixProfile>();
                        object[] temp = (object[])contents["obnenixProfiles"];
                        if (temp != null && temp.Length > 0)
                        {
                            foreach(var x in temp){
                                var profile = new KGObnenixProfile((Dictionary<string, object>)x);
                                profiles.Add(profile);
                            }
                        }

                        resolver(Convert.ToInt32(contents["totalCount"]), profiles);
                    },
                    callback
                );
            }
        }

        /// <summary>
        /// 추천 친구의 복사본을 포함해서 얻을 수 있습니다.
        /// 해당 복사본(isRecommended = true)은 한 사람당 하나만 포함됩니다.
        /// </summary>
        /// <param name="recommendLimit">초대 가능한 친구 목록에 포함되는 추천 친구 최대 수</param>
        /// <param name="offset">초대 가능한 친구 조회 offset</param>
        /// <param name="limit">초대 가능한 친구 조회 갯수 (최대 limit + recommendLimit 만큼의 결과를 반환합니다.)</param>
        /// <param name="callback"></param>
        public static void LoadRecommendedInvitableFriendProfiles(
            int recommendLimit,
            int offset,
            int limit,
            KGResultCallbackWithObnenixProfiles callback
        )
        {
            // As in the other profile loaders, a null callback throws when the result arrives.
            _LoadRecommendedInvitableFriendProfiles(
                recommendLimit,
                offset,
                limit,
                (KGResult x, int y, List<KGObnenixProfile> z) => {
                    callback(x,y,z);
                }
            );
        }

        /// <summary>
        /// 추천 친구의 복사본을 포함해서 얻을 수 있습니다.
        /// 해당 복사본(isRecommended = true)은 한 사람당 하나만 포함됩니다.
        /// </summary>
        /// <param name="recommendLimit">초대 가능한 친구 목록에 포함되는 추천 친구 최대 수</param>
        /// <param name="offset">초대 가능한 친구 조회 offset</param>
        /// <param name="limit">초대 가능한 친구 조회 갯수 (최대 limit + recommendLimit 만큼의 결과를 반환합니다.)</param>
        /// <param name="callback"></param>
        private static void _LoadInvitableFriendProfiles(
            int recommendLimit,
            int offset,
            int limit,
            System.Action<KGResult, int, List<KGObnenixProfile>> callback
        )
        {
            // The mobile route fills these in the content handler and reads them in the result
            // handler. callback gets null and 0 if the content handler never runs.
            List<KGObnenixProfile> profileList = null;
            int totalCount = 0;
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                // This route also assigns profileList, but the callback is fed directly from this
                // lambda and is not null-checked.
                Midavex.Impl.KGObnenixProfile.LoadInvitableFriendProfiles(
                    recommendLimit, 
                    offset,
                    limit,
                    (Midavex.Impl.NZResult result, int count, List<Midavex.Impl.KGObnenixProfile> profiles) => {
                        profileList = new List<KGObnenixProfile>();
                        if (profiles != null && profiles.Count > 0)
                        {
                            foreach(var profile in profiles){
                                profileList.Add(new KGObnenixProfile(profile.AsDictionary()));
                            }
                        }
                        callback(new KGResult(result), count, profileList);
                    }
                );
            }
            else
            {
                // Unlike the other loaders, this uses RequestAsync with separate content and
                // result handlers instead of Request with a resolver. Here the result handler
                // checks callback for null.
                Midavex.SDK.Internal.InterfaceBroker.RequestAsync(
                    "Zinny://ObnenixProfile.loadInvitableFriendProfiles",
                    () => new Dictionary<string, object> {
                            { "recommendLimit", recommendLimit },
                            { "offset", offset },
                            { "limit", limit }, //zinny 에서는 limit(추천 여부와 별개) + recommendLimit 만큼 결과를 가져옴
                        },
                    (content) => {
                        profileList = new List<KGObnenixProfile>();
                        object[] temp = (object[])content["obnenixProfiles"];
                        if (temp != null && temp.Length > 0)
                        {
                            foreach(var x in temp){
                                var profile = new KGObnenixProfile((Dictionary<string, object>)x);
                                profileList.Add(profile);
                            }
                        }
                        // Taken from the reply rather than from profileList.Count, so it can
                        // describe more profiles than this page holds.
                        totalCount = Convert.ToInt32(content["totalCount"]);
                    },
                    (KGResult result) => {
                        if (callback != null)
                            callback(result, totalCount, profileList);
                    }
                );
            }
        }

        /// <summary>
        /// 친구 프로필을 조회한다.
        /// 추천 친구가 포함될 수 있습니다.
        /// Guest Auth를 제외하고 제한된 인원 외에는 초대할 수 없습니다.
        /// </summary>
        /// <param name="offset">초대 가능한 친구 조회 offset</param>
        /// <param name="limit">초대 가능한 친구 조회 갯수</param>
        /// <param name="callback"></param>
        public static void LoadInvitableFriendProfiles(
            int recommendLimit,
            int offset,
            int limit,
            KGResultCallbackWithObnenixProfiles callback
        )
        {
            // This is the overload the Obsolete messages point to. The lambda calls callback
            // without a null check.
            _LoadInvitableFriendProfiles(
                recommendLimit,
                offset,
                limit,
                (KGResult x, int y, List<KGObnenixProfile> z) => {
                    callback(x,y,z);
                }
            );
        }

        private static KGResult _RequestAgeVerification()
        {
            return Midavex.SDK.Internal.InterfaceBroker.Request(
                "Zinny://ObnenixProfile.requestAgeVerification",
                () => new System.Collections.Generic.Dictionary<string, object> {
                    },
                null
            ).Acquire();
        }

        /// <summary>
        /// Sends an empty payload. There is no platform check, so every platform goes through
        /// InterfaceBroker here. The result handler skips a null callback.
        /// </summary>
        private static void _RequestAgeVerification(System.Action<KGResult> callback)
        {
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync(
                "Zinny://ObnenixProfile.requestAgeVerification",
                () => new System.Collections.Generic.Dictionary<string, object> {
                    },
                (KGResult result) => {
                    if (callback != null)
                        callback(result);
                }
            );
        }

        /// <summary>
        /// 카카오톡 서버를 통하여 생년이 포함된 개인 정보를 가져옵니다.
        /// </summary>
        /// <param name="callback"></param>
        public static void RequestAgeVerification(KGResultCallback callback)
        {
            // Both this lambda and the private method check callback, so a null callback is
            // ignored.
            _RequestAgeVerification(
                (KGResult x) => {
                    if (callback != null) callback(x);
                }
            );
        }
    }
}
