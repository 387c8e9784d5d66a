/*
 * Wraps the game API calls for the user's own profile, the talk profile, and paged friend lists
 * filtered as invitable or registered. Each method sends one request through the Obnenix request
 * helper. Its response handler copies the server's fields into the keys the model classes read.
 * Every handler follows the same pattern. It builds the model only on success. It turns any
 * exception during parsing into a ClientException result carrying the exception message. It calls
 * the callback once per response, with a null model when nothing was built. RequestMe also stores
 * the built profile in the profile class's static field.
 */
namespace Midavex.Impl.Obnenix
{
    using System;
    using System.Collections.Generic;
    using Midavex.Impl.Message;

    public class NZMidaVexAPI
    {
        public static void RequestMe(Action<NZResult, NZObnenixUserProfile> callback)
        {
            NZObnenixRequest.Request(NZObnenixHost.GameKAPI + "v1/user/me", new Dictionary<string, object>(), (NZResult result, Dictionary<string, object> content) => {

                NZObnenixUserProfile userProfile = null;

                try
                {
                    if(result.isSuccess)
                    {
                        // The casts expect properties to be a nested dictionary and msg_blocked to
                        // be a string. A missing key or a different type throws, and the catch
                        // below handles it.
                        var properties = (Dictionary<string, object>)content["properties"];
                        // isAllowedMessage is the inverse of msg_blocked, so "true" gives false.
                        // isAppRegistered is set to true for every profile built here.
                        var item = new Dictionary<string, object>()
                        {
                            { "nickname", properties["nickname"] },
                            { "thumbnailImageUrl", properties["thumbnail_image"] },
                            { "profileImageUrl", properties["profile_image"] },
                            { "isAppRegistered", true },
                            { "isAllowedMessage", !Convert.ToBoolean((string)properties["msg_blocked"]) },
                            { "remainingInvitationCount", content["remaining_invite_count"] },
                            { "remainingGroupMessageCount", content["remaining_group_msg_count"] }
                        };
                        // The static field keeps the last profile that parsed successfully. A
                        // failed call leaves any earlier cached profile in place.
                        NZObnenixUserProfile._userProfile = new NZObnenixUserProfile(item);
                        userProfile = NZObnenixUserProfile._userProfile;
                    }
                }
                catch(Exception e)
                {
                    // The result object is changed in place, so the callback sees ClientException
                    // and the exception text instead of the server's outcome. The profile stays
                    // null.
                    result.code = NZResult.NZResultCode.ClientException;
                    result.description = e.Message;
                }

                callback(result, userProfile);
            });
        }

        public static void RequestTalkProfile(Action<NZResult, NZObnenixTalkProfile> callback)
        {
            NZObnenixRequest.Request(NZObnenixHost.GameKAPI + "v1/api/talk/profile", new Dictionary<string, object>(), (NZResult result, Dictionary<string, object> content) => {

                NZObnenixTalkProfile userProfile = null;

                try
                {
                    if(result.isSuccess)
                    {
                        // The server's countryISO value is stored under the key "contryISO"
                        // exactly as written here, so readers must use that key.
                        var properties = new Dictionary<string, object>()
                        {
                            { "nickname", content["nickname"] },
                            { "profileImageUrl", content["profileImageUrl"] },
                            { "thumbnailUrl", content["thumbnailUrl"] },
                            { "contryISO", content["countryISO"] }
                        };
                        userProfile = new NZObnenixTalkProfile(properties);
                    }
                }
                catch(Exception e)
                {
                    result.code = NZResult.NZResultCode.ClientException;
                    result.description = e.Message;
                }

                callback(result, userProfile);
            });
        }

        /// <summary>
        /// 초대 가능 친구 목록
        /// </summary>
        /// <param name="offset">데이터의 시작 지점</param>
        /// <param name="limit">가져오고자 하는 최대 데이터 수</param>
        /// <param name="callback">요청 후 응답 받은 리스트가 바로 들어옵니다. 실패할 경우 null이 들어옵니다.</param>
        public static void RequestInvitableFriends(int offset, int limit, Action<NZResult, NZObnenixFriendsResponse> callback)
        {
            // Offset and limit are sent as request parameters beside friend_type and
            // friend_filter. For example, offset 0 with limit 20 asks for up to 20 entries
            // starting at the first.
            NZObnenixRequest.Request(NZObnenixHost.GameKAPI + "v1/friends", new Dictionary<string, object>() {
                { "friend_type", "talk" },
                { "friend_filter", "invitable" },
                { "offset", offset},
                { "limit", limit }
            }, (NZResult result, Dictionary<string, object> content) => {

                NZObnenixFriendsResponse response = null;

                try
                {
                    if (result.isSuccess)
                    {
                        // total_count from the response goes into the totalCount key through the
                        // indexer. friendInfos receives only the entries in this response's
                        // elements.
                        response = new NZObnenixFriendsResponse();
                        var dicArray = (object[])content["elements"];
                        response["totalCount"] = Convert.ToInt32(content["total_count"]);

                        // The foreach casts each element to a dictionary. If an element or
                        // CreateFromRawData throws midway, the partly filled response is still
                        // passed to the callback, together with a ClientException result.
                        foreach (Dictionary<string, object> dic in dicArray)
                        {
                            response.friendInfos.Add(NZObnenixFriendInfo.CreateFromRawData(dic));
                        }
                    }
                }
                catch (Exception e)
                {
                    result.code = NZResult.NZResultCode.ClientException;
                    result.description = e.Message;
                }

                callback(result, response);
            });
        }
        /// <summary>
        /// 게임에 가입한 친구 목록
        /// </summary>
        /// <param name="offset">데이터의 시작 지점</param>
        /// <param name="limit">가져오고자 하는 최대 데이터 수</param>
        /// <param name="callback">요청 후 응답 받은 리스트가 바로 들어옵니다. 실패할 경우 null이 들어옵니다.</param>
        public static void RequestRegisteredFriends(int offset, int limit, Action<NZResult, NZObnenixFriendsResponse> callback)
        {
            // Identical to the invitable request except that friend_filter is "registered". The
            // response is parsed the same way.
            NZObnenixRequest.Request(NZObnenixHost.GameKAPI + "v1/friends", new Dictionary<string, object>() {
                { "friend_type", "talk" },
                { "friend_filter", "registered" },
                { "offset", offset},
                { "limit", limit }
            }, (NZResult result, Dictionary<string, object> content) => {

                NZObnenixFriendsResponse response = null;

                try
                {
                    if (result.isSuccess)
                    {
                        response = new NZObnenixFriendsResponse();
                        var dicArray = (object[])content["elements"];
                        response["totalCount"] = Convert.ToInt32(content["total_count"]);

                        foreach (Dictionary<string, object> dic in dicArray)
                        {
                            response.friendInfos.Add(NZObnenixFriendInfo.CreateFromRawData(dic));
                        }
                    }
                }
                catch (Exception e)
                {
                    result.code = NZResult.NZResultCode.ClientException;
                    result.description = e.Message;
                }

                callback(result, response);
            });
        }
    }
}
