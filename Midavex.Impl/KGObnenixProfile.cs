/*
 * Represents one Obnenix identity-provider user profile as key/value entries in the base
 * KGIdpProfile dictionary, with typed properties that read and write those entries. Profiles come
 * from several dictionary shapes: camelCase keys in the versioned constructor, snake_case keys
 * from REST or JS responses in the static loaders. Each loader maps wire names onto the internal
 * key constants, then wraps the result with the internal dictionary constructor. Registered
 * friends come through a JS bridge outside the Unity editor and a direct HTTP request inside it;
 * the JS reply arrives through a static callback field set beforehand. The invitable-friend
 * loaders require authorization and go through NZCore session requests.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Obnenix;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{

    /// <summary>
    /// Every typed property below stores its value under one of the key constants, so a dictionary
    /// built with those keys and a profile filled through the setters hold the same data.
    /// </summary>
    public class KGObnenixProfile : KGIdpProfile
    {

        /// <summary>
        /// Internal storage keys, not wire names: server fields such as "profile_nickname" are
        /// renamed to these by the factory code. Renaming a constant changes what the getters find
        /// in profiles built elsewhere with the old key.
        /// </summary>
        private static readonly string keyNickname = "nickname";
        private static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";
        private static readonly string keyProfileImageUrl = "profileImageUrl";
        private static readonly string keyObnenixTalkOS = "obnenixTalkOS";
        private static readonly string keyRemainingInviteCount = "remainingInviteCount";
        private static readonly string keyRemainingGroupMessageCount = "remainingGroupMessageCount";
        /// <summary>
        /// The stored key string is "isAllowedMessage", which matches the property name rather than
        /// this field's name.
        /// </summary>
        private static readonly string keyIsMessageAllowed = "isAllowedMessage";
        private static readonly string keyIsAppRegistered = "isAppRegistered";
        private static readonly string keyServiceUserId = "serviceUserId";
        private static readonly string keyUuid = "uuid";
        private static readonly string keyIsRecommended = "isRecommended";
        private static readonly string keyIsUnregistered = "isUnregistered";
        private static readonly string keyRecommendRank = "recommendRank";
        private static readonly string keyMemberKey = "memberKey";

        /// <summary>
        /// Of the code here, only the versioned constructor fills memberKey and impressionId.
        /// </summary>
        private static readonly string keyImpressionId = "impressionId";



        /// <summary>
        /// Each getter returns the stated default (null, 0, false or KGOSType.Unknown) when the
        /// entry is absent. Each setter overwrites the entry in the base dictionary.
        /// </summary>
        public string nickname
        {
            get { return this.GetValueOrDefault<string, string>(keyNickname, null); }
            set { this[keyNickname] = value; }
        }

        public string thumbnailImageUrl
        {
            get { return this.GetValueOrDefault<string, string>(keyThumbnailImageUrl, null); }
            set { this[keyThumbnailImageUrl] = value; }
        }

        public string profileImageUrl
        {
            get { return this.GetValueOrDefault<string, string>(keyProfileImageUrl, null); }
            set { this[keyProfileImageUrl] = value; }
        }

        /// <summary>
        /// Stored as a KGOSType value, which OSTypeFromString produces from the wire strings.
        /// </summary>
        public KGOSType obnenixTalkOS
        {
            get { return this.GetValueOrDefault<string, KGOSType>(keyObnenixTalkOS, KGOSType.Unknown); }
            set { this[keyObnenixTalkOS] = value; }
        }

        public int remainingInviteCount
        {
            get { return this.GetValueOrDefault<string, int>(keyRemainingInviteCount, 0); }
            set { this[keyRemainingInviteCount] = value; }
        }

        public int remainingGroupMessageCount
        {
            get { return this.GetValueOrDefault<string, int>(keyRemainingGroupMessageCount, 0); }
            set { this[keyRemainingGroupMessageCount] = value; }
        }

        public bool isAllowedMessage
        {
            get { return this.GetValueOrDefault<string, bool>(keyIsMessageAllowed, false); }
            set { this[keyIsMessageAllowed] = value; }
        }

        public bool isAppRegistered
        {
            get { return this.GetValueOrDefault<string, bool>(keyIsAppRegistered, false); }
            set { this[keyIsAppRegistered] = value; }
        }

        /// <summary>
        /// Stays 0 for profiles whose source had no service user id, because every factory path
        /// sets it only when that key exists.
        /// </summary>
        public long serviceUserId
        {
            get { return this.GetValueOrDefault<string, long>(keyServiceUserId, 0); }
            set { this[keyServiceUserId] = value; }
        }

        public string uuid
        {
            get { return this.GetValueOrDefault<string, string>(keyUuid, null); }
            set { this[keyUuid] = value; }
        }

        public bool isRecommended
        {
            get { return this.GetValueOrDefault<string, bool>(keyIsRecommended, false); }
            set { this[keyIsRecommended] = value; }
        }

        public bool isUnregistered
        {
            get { return this.GetValueOrDefault<string, bool>(keyIsUnregistered, false); }
            set { this[keyIsUnregistered] = value; }
        }

        public int recommendRank
        {
            get { return this.GetValueOrDefault<string, int>(keyRecommendRank, 0); }
            set { this[keyRecommendRank] = value; }
        }

        public string memberKey
        {
            get { return this.GetValueOrDefault<string, string>(keyMemberKey, null); }
            set { this[keyMemberKey] = value; }
        }

        public string impressionId
        {
            get { return this.GetValueOrDefault<string, string>(keyImpressionId, null); }
            set { this[keyImpressionId] = value; }
        }


        internal KGObnenixProfile() : base()
        {
        }

        /// <summary>
        /// Wraps an already-mapped dictionary; all static factory paths in this class end here.
        /// </summary>
        internal KGObnenixProfile(Dictionary<string, object> dic) : base(dic)
        {
        }


        /// <summary>
        /// Builds a profile from camelCase keys by running the property setters on an empty base.
        /// Every key read here except serviceUserId must be present, or the indexer throws
        /// KeyNotFoundException. The version argument is not read.
        /// </summary>
        public KGObnenixProfile(int version, Dictionary<string, object> dic)
        {
            KGDebug.Debug("Make New KGObnenixProfile1");
            idpCode = KGIdpCode.Obnenix;
            nickname = Convert.ToString(dic["profileNickname"]);
            thumbnailImageUrl = Convert.ToString(dic["profileThumbnailImage"]);
            // Convert.ToString turns a null talkOs into an empty string, which OSTypeFromString
            // maps to Unknown.
            obnenixTalkOS = OSTypeFromString(Convert.ToString(dic["talkOs"]));
            if (dic.ContainsKey("serviceUserId"))
                serviceUserId = Convert.ToInt64(dic["serviceUserId"]);
            uuid = Convert.ToString(dic["uuid"]);
            isAllowedMessage = Convert.ToBoolean(dic["allowedMsg"]);
            isAppRegistered = Convert.ToBoolean(dic["appRegistered"]);
            // "recommended" is compared numerically to 1: a value of 1 or "1" gives true, while 0
            // or 2 gives false. A non-numeric string throws FormatException.
            isRecommended = (Convert.ToInt16(dic["recommended"]) == 1) ? true : false;
            memberKey = Convert.ToString(dic["memberKey"]);
            impressionId = Convert.ToString(dic["impressionId"]);
            KGDebug.Debug("Make New KGObnenixProfile2");
        }

        /// <summary>
        /// Sets only the given fields, so every other property reads as its default. The profile
        /// image goes into thumbnailImageUrl, not profileImageUrl.
        /// </summary>
        public KGObnenixProfile(string userId, string nickname, string profileImage, bool isAppRegistered, bool isUnregistered)
        {
            KGDebug.Debug("KGObnenixProfile: " + nickname + ", profile: " + profileImage + ", isAppRegistered" + isAppRegistered.ToString() + ", isUnregistered: " + isUnregistered.ToString());
            idpCode = KGIdpCode.Obnenix;
            this.userId = userId;
            this.nickname = nickname;
            this.thumbnailImageUrl = profileImage;
            this.isAppRegistered = isAppRegistered;
            this.isUnregistered = isUnregistered;
        }

        /// <summary>
        /// The access token slot prints a fixed "****" instead of the token value. profileImageUrl,
        /// memberKey and the recommendation fields are not included.
        /// </summary>
        public override string ToString()
        {
            return string.Format("<KGObnenixProfile(idpCode:{0}, idpUserId:{1}, idpAccessToken:{2}, nickname:{3}, serviceUserId:{4}, uuid:{5}, thumbnailImageUrl:{6}, isAppRegistered:{7}, isAllowedMessage:{8}, obnenixTalkOS:{9}, remainingInviteCount:{10}, remainingGroupMessageCount:{11})",
                idpCode, userId, "****", nickname, serviceUserId.ToString(), uuid, thumbnailImageUrl, isAppRegistered.ToString(), isAllowedMessage.ToString(), obnenixTalkOS.ToString(), remainingInviteCount, remainingGroupMessageCount);
        }

        /// <summary>
        /// Uses exact, case-sensitive comparison, so "ios" gives iOS but "iOS" or "" gives Unknown.
        /// The argument must not be null, since Equals is called on it.
        /// </summary>
        private static KGOSType OSTypeFromString(string osType)
        {
            if (osType.Equals("ios"))
                return KGOSType.iOS;
            else if (osType.Equals("android"))
                return KGOSType.Android;
            else
                return KGOSType.Unknown;
        }

        /// <summary>
        /// Starts from the idp code and the two tokens, so a null profileDic yields a profile with
        /// only those entries. Otherwise uuid, remaining_invite_count, remaining_group_msg_count
        /// and id must all be present. "properties", if present, must be a Dictionary&lt;string,
        /// object&gt;, or the cast throws.
        /// </summary>
        public static KGObnenixProfile CreateCurrentIdpProfile(string accessToken, string refreshToken, Dictionary<string, object> profileDic)
        {
            KGDebug.Debug("CreateCurrentIdpProfile");
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                { KGIdpProfile.keyIdpCode, KGIdpCode.Obnenix },
                { KGIdpProfile.keyAccessToken, accessToken },
                { KGIdpProfile.keyRefreshToken, refreshToken },
            };

            if (profileDic != null)
            {
                if (profileDic.ContainsKey("properties"))
                {
                    Dictionary<string, object> properties = (Dictionary<string, object>)profileDic["properties"];
                    dic[keyNickname] = Convert.ToString(properties["nickname"]);
                    dic[keyThumbnailImageUrl] = Convert.ToString(properties["thumbnail_image"]);
                    dic[keyProfileImageUrl] = Convert.ToString(properties["profile_image"]);
                }

                // The OS entry is set to Android whatever the profile data contains.
                dic[keyObnenixTalkOS] = OSTypeFromString("android");
                // service_user_id is optional. When it is missing, the entry is left out and
                // serviceUserId reads 0.
                if (profileDic.ContainsKey("service_user_id"))
                    dic[keyServiceUserId] = Convert.ToInt64(profileDic["service_user_id"]);
                dic[keyUuid] = Convert.ToString(profileDic["uuid"]);
                dic[keyRemainingInviteCount] = Convert.ToInt32(profileDic["remaining_invite_count"]);
                dic[keyRemainingGroupMessageCount] = Convert.ToInt32(profileDic["remaining_group_msg_count"]);
                // The numeric id is normalized through Int32 to a decimal string, for example
                // 12345 becomes "12345". An id outside the Int32 range throws OverflowException.
                dic[KGIdpProfile.keyUserId] = Convert.ToInt32(profileDic["id"]).ToString();
            }

            return new KGObnenixProfile(dic);
        }

        /// <summary>
        /// Stores the callback in the shared static field before branching, because the JS path
        /// replies through ObnenixLogin_OnLoadFriendsProfiles, which reads that field. A second
        /// call before the reply replaces the field, so only the latest callback receives it.
        /// </summary>
        internal static void LoadRegisteredFriendProfiles(Action<NZResult, int, List<KGObnenixProfile>> callback)
        {
            KGDebug.Debug("Impl.KGObnenixProfile.LoadRegisteredFriendProfiles()");
            onFriendsCallback = callback;

            // Outside the Unity editor, registers the reply handler and then asks the JS bridge
            // for offset 0 and limit 2000. The method returns at once and the list arrives later.
            if (!NZSystemInternal.IsUnityEditor())
            {
                KGObnenixJS js = NZCore.instance.obnenixJS;
                js.SetOnFriendsProfiles(ObnenixLogin_OnLoadFriendsProfiles);
                js.LoadFriendsProfiles(0, 2000);
                return;
            }

            // In the editor, queries the REST friends endpoint filtered to registered friends,
            // limit 1000. The reply goes to the callback parameter directly, not the static field.
            string url = KGObnenixHost.obnenixAPI + "v1/friends?offset=0&limit=1000&friend_filter=registered&secure_resource=true";
            KGObnenixRequest.Request(url, null, NZWWW.NZHttpMethod.Get, (result, response) =>
            {
                int totalCount = 0;
                List<KGObnenixProfile> friendProfiles = new List<KGObnenixProfile>();

                if (result.isSuccess)
                {
                    // A successful response must contain "elements", or the indexer throws. A null
                    // or empty array yields an empty list.
                    object[] profileDicList = (object[])response["elements"];
                    if (profileDicList != null && profileDicList.Length > 0)
                    {
                        // Each element must be a Dictionary<string, object> with every key read
                        // below except service_user_id.
                        foreach (Dictionary<string, object> profileDic in profileDicList)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>()
                            {
                                { KGIdpProfile.keyIdpCode, KGIdpCode.Obnenix },
                                { keyNickname, Convert.ToString(profileDic["profile_nickname"]) },
                                { keyThumbnailImageUrl, Convert.ToString(profileDic["profile_thumbnail_image"]) },
                                { keyObnenixTalkOS, OSTypeFromString(Convert.ToString(profileDic["talk_os"])) },
                                { keyUuid, Convert.ToString(profileDic["uuid"]) },
                                { keyIsMessageAllowed, Convert.ToBoolean(profileDic["allowed_msg"]) },
                                { keyIsAppRegistered, Convert.ToBoolean(profileDic["app_registered"]) },
                                { KGIdpProfile.keyUserId, Convert.ToInt32(profileDic["id"]).ToString() }
                            };
                            if (profileDic.ContainsKey("service_user_id"))
                                dic[keyServiceUserId] = Convert.ToInt64(profileDic["service_user_id"]);

                            friendProfiles.Add(new KGObnenixProfile(dic));
                        }
                    }
                    // Unboxes total_count directly, so this succeeds only if the parsed value is a
                    // boxed int.
                    totalCount = (int)response["total_count"];
                }

                // On failure the callback gets the original result with totalCount 0 and an empty
                // list, not null.
                callback(result, totalCount, friendProfiles);
            });
        }

        /// <summary>
        /// Shared between LoadRegisteredFriendProfiles, which sets it, and the native-callable
        /// handler below, which invokes it. It must be set before the JS reply arrives.
        /// </summary>
        private static Action<NZResult, int, List<KGObnenixProfile>> onFriendsCallback = null;

        /// <summary>
        /// Native or JS code calls this static method through a function pointer. On AOT platforms,
        /// Unity needs MonoPInvokeCallback with the delegate type for that call to work.
        /// </summary>
        [MonoPInvokeCallback(typeof(Action<IntPtr>))]
        public static void ObnenixLogin_OnLoadFriendsProfiles(IntPtr ptr)
        {
            // The pointer must reference a string holding JSON. The whole payload is parsed into a
            // dictionary before any check.
            string json = Marshal.PtrToStringAuto(ptr);
            KGDebug.Verbose("[ObnenixLogin_OnLoadFriendsProfiles] : " + json);
            var returnValue = KGJson.JsonToObject<Dictionary<string, object>>(json);
            KGDebug.Verbose($"[KGJson.JsonToObject] : {returnValue}");
            var friendProfiles = new List<KGObnenixProfile>();
                
            // Server Error Process
            if (returnValue.ContainsKey("code"))
            {
                // 에러 발생
                var code = (int)returnValue["code"];
                // A top-level "code" key is treated as a server error. The code is unboxed,
                // converted to an SDK error, and reported with a count of 0 and an empty list.
                var result = new NZResult(KGObnenixUtil.ConvertErrorCode(code));
                onFriendsCallback(result, 0, friendProfiles);
                return;
            }

            int totalCount = 0;
            // Without a "code" key, "elements" must be present, or this throws. A null or empty
            // array leaves the list empty.
            object[] profileDicList = (object[])returnValue["elements"];
            KGDebug.Verbose("ProfileDicList count: " + (profileDicList == null?0:profileDicList.Length));
            if (profileDicList != null && profileDicList.Length > 0)
            {
                foreach (Dictionary<string, object> profileDic in profileDicList)
                {
                    Dictionary<string, object> dic = new Dictionary<string, object>()
                        {
                            { KGIdpProfile.keyIdpCode, KGIdpCode.Obnenix}
                        };
                    KGDebug.Verbose("[profile] : " + dic);
                    dic[keyIsAppRegistered] = Convert.ToBoolean(profileDic["app_registered"]);
                    // Friends whose app_registered is false are skipped. The list can therefore be
                    // shorter than total_count: for example, 3 elements with one unregistered give
                    // 2 profiles while total_count stays as the server sent it.
                    if ((bool)dic[keyIsAppRegistered] == false)
                    {
                        continue;
                    }

                    // Unlike the REST path, id is optional here. Without it, userId is not set.
                    if (profileDic.ContainsKey("id"))
                        dic[KGIdpProfile.keyUserId] = Convert.ToInt32(profileDic["id"]).ToString();

                    dic[keyNickname] = Convert.ToString(profileDic["profile_nickname"]);
                    dic[keyThumbnailImageUrl] = Convert.ToString(profileDic["profile_thumbnail_image"]);
                    dic[keyObnenixTalkOS] = OSTypeFromString(Convert.ToString(profileDic["talk_os"]));
                    if (profileDic.ContainsKey("service_user_id"))
                        dic[keyServiceUserId] = Convert.ToInt64(profileDic["service_user_id"]);
                    dic[keyUuid] = Convert.ToString(profileDic["uuid"]);
                    dic[keyIsMessageAllowed] = Convert.ToBoolean(profileDic["allowed_msg"]);
                    
                    friendProfiles.Add(new KGObnenixProfile(dic));
                }
            }

            // Unboxed directly like the editor path, so total_count must be a boxed int.
            totalCount = (int)returnValue["total_count"];
            KGDebug.Verbose($"[Registered Friends] : {totalCount} : {friendProfiles}");
            // Reports success whenever no "code" key was present, even if the list is empty.
            onFriendsCallback(NZResult.Success(), totalCount, friendProfiles);
        }

       
        /// <summary>
        /// If AssertCallback returns true for an unauthorized session, the method stops without
        /// sending a request.
        /// </summary>
        [ResponseId("totalCount", "obnenixProfiles")]
        public static void LoadInvitableFriendProfiles(int offset, int limit, Action<NZResult, int, List<KGObnenixProfile>> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), 0, null, callback))
                return;

            KGDebug.Debug("Impl.KGObnenixProfile.LoadInvitableFriendProfiles(" + offset + ", " + limit + ")");
            // Uses the shared recommended-invitable request with a recommend limit of 0, passing
            // offset and limit through unchanged.
            NZSessionRequest req = NZSessionRequest.RecommendedInvitableFriendsRequest(0, offset, limit);
            NZCore.instance.SendRequest(req, (result, response) =>
            {
                int totalCount = 0;
                List<KGObnenixProfile> friendProfiles = new List<KGObnenixProfile>();
                if (result.isSuccess)
                {
                    // Parses elements the same way as the registered-friend loaders, plus the
                    // recommended flag. talk_os is cast with (string), so a non-string value
                    // throws InvalidCastException.
                    object[] profileDicList = (object[])response["elements"];
                    if (profileDicList != null && profileDicList.Length > 0)
                    {
                        foreach (Dictionary<string, object> profileDic in profileDicList)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>()
                            {
                                { KGIdpProfile.keyIdpCode, KGIdpCode.Obnenix },
                                { keyNickname, Convert.ToString(profileDic["profile_nickname"]) },
                                { keyThumbnailImageUrl, Convert.ToString(profileDic["profile_thumbnail_image"]) },
                                { keyObnenixTalkOS, OSTypeFromString((string)profileDic["talk_os"]) },
                                { keyUuid, Convert.ToString(profileDic["uuid"]) },
                                { keyIsMessageAllowed, Convert.ToBoolean(profileDic["allowed_msg"]) },
                                { keyIsAppRegistered, Convert.ToBoolean(profileDic["app_registered"]) },
                                { keyIsRecommended, Convert.ToBoolean(profileDic["recommended"]) }
                            };
                            if (profileDic.ContainsKey("service_user_id"))
                                dic[keyServiceUserId] = Convert.ToInt64(profileDic["service_user_id"]);

                            friendProfiles.Add(new KGObnenixProfile(dic));
                        }
                    }
                    // Convert.ToInt32 accepts any numeric boxed type here, unlike the direct
                    // unboxing in the registered-friend paths.
                    totalCount = Convert.ToInt32(response["total_count"]);
                }
                else
                {
                    // Server Error Process
                    if (response.ContainsKey("code"))
                    {
                        // 에러 발생
                        var code = (int)response["code"];
                        var message = (string)response["msg"];
                        // A failed response that carries "code" is reported with the converted
                        // error instead of the transport result. A failure without "code" falls
                        // through with the original result, 0 and an empty list.
                        callback(new NZResult(KGObnenixUtil.ConvertErrorCode(code)), 0, friendProfiles);
                        return;
                    }
                }

                callback(result, totalCount, friendProfiles);
            });
        }

        /// <summary>
        /// Same parsing and error handling as LoadInvitableFriendProfiles, with the recommend limit
        /// fixed at -1.
        /// </summary>
        [ResponseId("totalCount", "obnenixProfiles")]
        public static void LoadRecommendedInvitableFriendProfiles(int offset, int limit, Action<NZResult, int, List<KGObnenixProfile>> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), 0, null, callback))
                return;

            KGDebug.Debug("Impl.KGObnenixProfile.LoadRecommendedInvitableFriendProfiles(" + offset + ", " + limit + ")");
            NZSessionRequest req = NZSessionRequest.RecommendedInvitableFriendsRequest(-1, offset, limit);

            NZCore.instance.SendRequest(req, (result, response) =>
            {
                int totalCount = 0;
                List<KGObnenixProfile> friendProfiles = new List<KGObnenixProfile>();
                if (result.isSuccess)
                {
                    object[] profileDicList = (object[])response["elements"];
                    if (profileDicList != null && profileDicList.Length > 0)
                    {
                        foreach (Dictionary<string, object> profileDic in profileDicList)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>()
                            {
                                { KGIdpProfile.keyIdpCode, KGIdpCode.Obnenix },
                                { keyNickname, Convert.ToString(profileDic["profile_nickname"]) },
                                { keyThumbnailImageUrl, Convert.ToString(profileDic["profile_thumbnail_image"]) },
                                { keyObnenixTalkOS, OSTypeFromString((string)profileDic["talk_os"]) },
                                { keyUuid, Convert.ToString(profileDic["uuid"]) },
                                { keyIsMessageAllowed, Convert.ToBoolean(profileDic["allowed_msg"]) },
                                { keyIsAppRegistered, Convert.ToBoolean(profileDic["app_registered"]) },
                                { keyIsRecommended, Convert.ToBoolean(profileDic["recommended"]) }
                            };
                            if (profileDic.ContainsKey("service_user_id"))
                                dic[keyServiceUserId] = Convert.ToInt64(profileDic["service_user_id"]);

                            friendProfiles.Add(new KGObnenixProfile(dic));
                        }
                    }
                    totalCount = Convert.ToInt32(response["total_count"]);
                }
                else
                {
                    // Server Error Process
                    if (response.ContainsKey("code"))
                    {
                        // 에러 발생
                        var code = (int)response["code"];
                        var message = (string)response["msg"];
                        callback(new NZResult(KGObnenixUtil.ConvertErrorCode(code)), 0, friendProfiles);
                        return;
                    }
                }

                callback(result, totalCount, friendProfiles);
            });
        }


        /// <summary>
        /// Lets the caller choose the recommend limit. Parsing and error handling match the
        /// overloads above.
        /// </summary>
        [ResponseId("totalCount", "obnenixProfiles")]
        public static void LoadRecommendedInvitableFriendProfiles(int recommendLimit, int offset, int limit, Action<NZResult, int, List<KGObnenixProfile>> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), 0, null, callback))
                return;

            KGDebug.Debug("Impl.KGObnenixProfile.LoadRecommendedInvitableFriendProfiles(" + recommendLimit + ", " + offset + ", " + limit + ")");
            NZSessionRequest req = NZSessionRequest.RecommendedInvitableFriendsRequest(recommendLimit, offset, limit);

            NZCore.instance.SendRequest(req, (result, response) =>
            {
                int totalCount = 0;
                List<KGObnenixProfile> friendProfiles = new List<KGObnenixProfile>();
                if (result.isSuccess)
                {
                    object[] profileDicList = (object[])response["elements"];
                    if (profileDicList != null && profileDicList.Length > 0)
                    {
                        foreach (Dictionary<string, object> profileDic in profileDicList)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>()
                            {
                                { KGIdpProfile.keyIdpCode, KGIdpCode.Obnenix },
                                { keyNickname, Convert.ToString(profileDic["profile_nickname"]) },
                                { keyThumbnailImageUrl, Convert.ToString(profileDic["profile_thumbnail_image"]) },
                                { keyObnenixTalkOS, OSTypeFromString((string)profileDic["talk_os"]) },
                                { keyUuid, Convert.ToString(profileDic["uuid"]) },
                                { keyIsMessageAllowed, Convert.ToBoolean(profileDic["allowed_msg"]) },
                                { keyIsAppRegistered, Convert.ToBoolean(profileDic["app_registered"]) },
                                { keyIsRecommended, Convert.ToBoolean(profileDic["recommended"]) }
                            };
                            if (profileDic.ContainsKey("service_user_id"))
                                dic[keyServiceUserId] = Convert.ToInt64(profileDic["service_user_id"]);

                            friendProfiles.Add(new KGObnenixProfile(dic));
                        }
                    }
                    totalCount = Convert.ToInt32(response["total_count"]);
                }
                else
                {
                    // Server Error Process
                    if (response.ContainsKey("code"))
                    {
                        // 에러 발생
                        var code = (int)response["code"];
                        var message = (string)response["msg"];
                        callback(new NZResult(KGObnenixUtil.ConvertErrorCode(code)), 0, friendProfiles);
                        return;
                    }
                }

                callback(result, totalCount, friendProfiles);
            });
        }

        /// <summary>
        /// Sends the same request as the recommendLimit overload of
        /// LoadRecommendedInvitableFriendProfiles and handles the reply identically.
        /// </summary>
        [ResponseId("totalCount", "obnenixProfiles")]
        public static void LoadInvitableFriendProfiles(int recommendLimit, int offset, int limit, Action<NZResult, int, List<KGObnenixProfile>> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), 0, null, callback))
                return;

            KGDebug.Debug("Impl.KGObnenixProfile.LoadInvitableFriendProfiles(" + recommendLimit + ", " + offset + ", " + limit + ")");
            NZSessionRequest req = NZSessionRequest.RecommendedInvitableFriendsRequest(recommendLimit, offset, limit);

            NZCore.instance.SendRequest(req, (result, response) =>
            {
                int totalCount = 0;
                List<KGObnenixProfile> friendProfiles = new List<KGObnenixProfile>();
                if (result.isSuccess)
                {
                    object[] profileDicList = (object[])response["elements"];
                    if (profileDicList != null && profileDicList.Length > 0)
                    {
                        foreach (Dictionary<string, object> profileDic in profileDicList)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>()
                            {
                                { KGIdpProfile.keyIdpCode, KGIdpCode.Obnenix },
                                { keyNickname, Convert.ToString(profileDic["profile_nickname"]) },
                                { keyThumbnailImageUrl, Convert.ToString(profileDic["profile_thumbnail_image"]) },
                                { keyObnenixTalkOS, OSTypeFromString((string)profileDic["talk_os"]) },
                                { keyUuid, Convert.ToString(profileDic["uuid"]) },
                                { keyIsMessageAllowed, Convert.ToBoolean(profileDic["allowed_msg"]) },
                                { keyIsAppRegistered, Convert.ToBoolean(profileDic["app_registered"]) },
                                { keyIsRecommended, Convert.ToBoolean(profileDic["recommended"]) }
                            };
                            if (profileDic.ContainsKey("service_user_id"))
                                dic[keyServiceUserId] = Convert.ToInt64(profileDic["service_user_id"]);

                            friendProfiles.Add(new KGObnenixProfile(dic));
                        }
                    }
                    totalCount = Convert.ToInt32(response["total_count"]);
                }
                else
                {
                    // Server Error Process
                    if (response.ContainsKey("code"))
                    {
                        // 에러 발생
                        var code = (int)response["code"];
                        var message = (string)response["msg"];
                        callback(new NZResult(KGObnenixUtil.ConvertErrorCode(code)), 0, friendProfiles);
                        return;
                    }
                }

                callback(result, totalCount, friendProfiles);
            });
        }

        private static void SendMessage(string templateId, Dictionary<string, object> arguments, string imagePath,
            Action<NZResult> callback)
        {
        }

        /// <summary>
        /// Invokes the callback synchronously with success; the callback must not be null.
        /// </summary>
        private static void ShowMessageAllowSettingView(Action<NZResult> callback)
        {
            callback(NZResult.Success());
        }
    }

}
