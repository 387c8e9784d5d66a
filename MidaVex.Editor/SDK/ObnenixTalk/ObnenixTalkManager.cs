/*
 * Offers Obnenix talk features for a logged-in player: the setting view, the talk profile, friends
 * mapped to platform players, and game messages. Every method first checks platform login and that
 * the current IdP account is Obnenix. It then rebuilds token info from the account dictionary and
 * calls ObnenixService or the in-house gateway. Service failures are passed on through
 * ConvertType, and any exception is logged and returned as ClientException. Two paths write back
 * into the IdP account and save it: fresh user-me info after the setting view, and a new token
 * after a scope re-login.
 */
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;

using MidaVex.Editor.SDK.API;
using MidaVex.Editor.SDK.Authentication;
using MidaVex.Editor.SDK.IDP;
using MidaVex.Editor.SDK.IDP.Obnenix;
using MidaVex.Editor.SDK.Service;

using MidaVex.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MidaVex.Editor.SDK.ObnenixTalk
{
    internal class ObnenixTalkManager : LazySingleton<ObnenixTalkManager>
    {
        private static readonly string TAG = typeof(ObnenixTalkManager).Name;

        /// <summary>
        /// Shows the feedblock view, then fetches user-me info and reports whether messages are
        /// allowed. The result is true when MsgBlocked is missing or empty, and false only when it
        /// equals "true" ignoring case. For example, "TRUE" gives false and "false" gives true.
        /// </summary>
        public async Task<SdkResult<bool>> ShowSettingAsync()
        {
            try
            {
                // A player who is not logged in gets NotAuthorized, and a non-Obnenix account gets
                // NotSupported, both before any service call.
                if (!AuthManager.Instance.IsPlatformLoggedIn)
                    return new SdkResult<bool>(ResultCode.NotAuthorized, "", false);

                var idpAccount = SdkManager.Instance.Player.IdpAccount;
                if (idpAccount.IdpCodeEnum != TALVORIXIdpCode.Obnenix)
                    return new SdkResult<bool>(ResultCode.NotSupported, "", false);

                // If the stored token info is not a Dictionary<string, object>, the cast throws
                // and the catch block returns ClientException.
                var tokenInfo = ObnenixTokenInfo.Create((Dictionary<string, object>)idpAccount[IdpAccount.keyObnenixTokenInfo]);
                var feedblockResult = await ObnenixService.ShowFeedblockView(tokenInfo);
                if (!feedblockResult.IsSuccess)
                    return feedblockResult.ConvertType<bool>();

                var userMeApiResult = await ObnenixService.RequestUserMe(tokenInfo);
                if (!userMeApiResult.IsSuccess)
                    return userMeApiResult.ConvertType<bool>();

                var userMeInfo = userMeApiResult.Content;
                // The refreshed user-me info is saved to the account before the blocked flag is
                // read, so it is stored even when the result is false.
                idpAccount[IdpAccount.keyObnenixUserMeInfo] = ObnenixUserMeInfo.ToDictionary(userMeInfo);
                IdpAuthManager.Instance.SaveIdpAccount(idpAccount);
                if (string.IsNullOrEmpty(userMeInfo.Properties?.MsgBlocked))
                    return SdkResult<bool>.MakeSuccessResult(true);

                bool isAllowed = !string.Equals(userMeInfo.Properties?.MsgBlocked, "true", StringComparison.OrdinalIgnoreCase);
                return SdkResult<bool>.MakeSuccessResult(isAllowed);
            }
            catch (System.Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult<bool>(ResultCode.ClientException, e.ToString(), false);
            }
        }

        public async Task<SdkResult<TALVORIXObnenixTalkProfile>> LoadTalkProfileAsync()
        {
            try
            {
                if (!AuthManager.Instance.IsPlatformLoggedIn)
                    return new SdkResult<TALVORIXObnenixTalkProfile>(ResultCode.NotAuthorized, "", null);

                var idpAccount = SdkManager.Instance.Player.IdpAccount;
                if (idpAccount.IdpCodeEnum != TALVORIXIdpCode.Obnenix)
                    return new SdkResult<TALVORIXObnenixTalkProfile>(ResultCode.NotSupported, "", null);

                var tokenInfo = ObnenixTokenInfo.Create((Dictionary<string, object>)idpAccount[IdpAccount.keyObnenixTokenInfo]);
                var talkProfileResult = await ObnenixService.RequestTalkProfile(tokenInfo);
                if (talkProfileResult.IsSuccess)
                {
                    var talkProfile = talkProfileResult.Content;
                    return SdkResult<TALVORIXObnenixTalkProfile>.MakeSuccessResult(new TALVORIXObnenixTalkProfile(talkProfile));
                }
                return talkProfileResult.ConvertType<TALVORIXObnenixTalkProfile>();
            }
            catch (System.Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult<TALVORIXObnenixTalkProfile>(ResultCode.ClientException, e.ToString(), null);
            }
        }

        /// <summary>
        /// Maps Obnenix talk friends to platform players. Friend ids are turned into strings and
        /// sent to the player lookup, then each returned entry is joined back to its friend by id
        /// to build a player marked as a friend.
        /// </summary>
        public async Task<SdkResult<List<TALVORIXPlayer>>> LoadFriendsAsync()
        {
            try
            {
                if (!AuthManager.Instance.IsPlatformLoggedIn)
                    return new SdkResult<List<TALVORIXPlayer>>(ResultCode.NotAuthorized, "", null);

                var idpAccount = SdkManager.Instance.Player.IdpAccount;
                if (idpAccount.IdpCodeEnum != TALVORIXIdpCode.Obnenix)
                    return new SdkResult<List<TALVORIXPlayer>>(ResultCode.NotSupported, "", null);

                var tokenInfo = ObnenixTokenInfo.Create((Dictionary<string, object>)idpAccount[IdpAccount.keyObnenixTokenInfo]);
                var talkFriendsResult = await ObnenixService.RequestTalkFriends(tokenInfo);
                if (!talkFriendsResult.IsSuccess)
                    return talkFriendsResult.ConvertType<List<TALVORIXPlayer>>();

                var friendList = talkFriendsResult.Content;
                // ToDictionary throws on duplicate friend ids, which ends as ClientException; this
                // dictionary is the lookup that joins server players back to friend details.
                var friendDictionary = friendList.ToDictionary(friend => Convert.ToString(friend.Id), friend => friend);
                var idpIds = friendList.ConvertAll(friend => Convert.ToString(friend.Id));
                var playeListResult = await AuthService.GetPlayerListAsync(idpAccount.IdpCodeServerName, idpIds);
                if (!playeListResult.IsSuccess)
                    return playeListResult.ConvertType<List<TALVORIXPlayer>>();

                var players = playeListResult.Content.ResponseContent;
                var playerObjList = players.GetValueOrDefault(ServerConstants.keyPlayers, new List<object>());
                var friendPlayers = new List<TALVORIXPlayer>();
                // Each entry is read as a one-key dictionary whose key is the idp user id and
                // whose value holds playerId; for example, {"123": {"playerId": "p1"}} pairs
                // friend 123 with player p1. An id not among the friends throws, and friends with
                // no returned entry are left out.
                foreach (Dictionary<string, object> player in playerObjList)
                {
                    var idpId = player.First().Key;
                    var playerId = Convert.ToString((player.First().Value as Dictionary<string, object>)["playerId"]);
                    var friendInfo = friendDictionary[idpId];
                    var idpProfileDic = new Dictionary<string, object>
                    {
                        ["idpCode"] = TALVORIXIdpCode.Obnenix.ToLowerString(),
                        ["idpUserId"] = Convert.ToString(friendInfo.Id),
                        ["uuid"] = friendInfo.Uuid,
                        ["nickname"] = friendInfo.Nickname,
                        ["thumbnailImageUrl"] = friendInfo.Thumnail
                    };
                    var playerDic = new Dictionary<string, object>
                    {
                        ["playerId"] = playerId,
                        ["idpProfile"] = idpProfileDic
                    };
                    friendPlayers.Add(new TALVORIXPlayer(playerDic, isFriend: true));
                }
                return SdkResult<List<TALVORIXPlayer>>.MakeSuccessResult(friendPlayers);
            }
            catch (System.Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult<List<TALVORIXPlayer>>(ResultCode.ClientException, e.ToString(), null);
            }
        }

        /// <summary>
        /// Sends a templated talk message to the profile's uuid through the in-house gateway; a
        /// null profile or an empty template id gives InvalidParameter.
        /// </summary>
        public async Task<SdkResult<Nothing>> SendGameMessageAsync(TALVORIXObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic)
        {
            try
            {
                if (!AuthManager.Instance.IsPlatformLoggedIn)
                    return new SdkResult<Nothing>(ResultCode.NotAuthorized, "", null);

                var idpAccount = SdkManager.Instance.Player.IdpAccount;
                if (idpAccount.IdpCodeEnum != TALVORIXIdpCode.Obnenix)
                    return new SdkResult<Nothing>(ResultCode.NotSupported, "", null);

                if (obnenixProfile == null)
                    return new SdkResult<Nothing>(ResultCode.InvalidParameter, "", null);

                if (string.IsNullOrEmpty(templateId))
                    return new SdkResult<Nothing>(ResultCode.InvalidParameter, "", null);

                var sendResult = await InhouseGWService.SendTalkMessageAsync(ServerConstants.keyUuid, obnenixProfile.Uuid, templateId, argumentDic);
                // A failure listing no required scopes is returned as is. Otherwise the scopes are
                // joined with commas, so scopes a and b become "a,b", and passed to a web login.
                if (!sendResult.IsSuccess)
                {
                    var scopeList = sendResult.Content.ResponseContent.GetValueOrDefault(ServerConstants.keyRequiredScopes, new List<object>());
                    if (scopeList.Count == 0)
                        return sendResult.ConvertType<Nothing>();
                    string scopes = string.Join(",", scopeList);
                    var loginResult = await ObnenixService.RequestWebLogin(scopes);
                    if (loginResult.IsSuccess)
                    {
                        var obnenixTokenInfo = loginResult.Content;
                        // The new token is stored both as token info and as the account's access
                        // token, and saved before the retry, so later calls use it too.
                        idpAccount[IdpAccount.keyObnenixTokenInfo] = ObnenixTokenInfo.ToDictionary(obnenixTokenInfo);
                        idpAccount[ServerConstants.keyAccessToken] = obnenixTokenInfo.AccessToken;
                        IdpAuthManager.Instance.SaveIdpAccount(idpAccount);
                        // The message is retried once, and its result is returned without a second
                        // scope check.
                        var retryResult = await InhouseGWService.SendTalkMessageAsync(ServerConstants.keyUuid, obnenixProfile.Uuid, templateId, argumentDic);
                        return retryResult.ConvertType<Nothing>();
                    }

                    // Any failed web login is reported as UserCanceled, whatever the login's own
                    // failure code was.
                    return new SdkResult<Nothing>(ResultCode.UserCanceled, "The user canceled to get required scopes.", null);
                }

                return sendResult.ConvertType<Nothing>();
            }
            catch (System.Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult<Nothing>(ResultCode.ClientException, e.ToString(), null);
            }
        }
    }
}
