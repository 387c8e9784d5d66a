/*
 * Handles login against the Obnenix provider through ObnenixService and turns its token and
 * profile data into an IdpAccount. Manual login runs the web login, fetches the user profile and
 * then checks agreements, logging out of the provider if a later step fails. Auto-login refreshes
 * the token stored inside a saved account and fetches the profile again to build a new account.
 * The static CheckedAgreement flag is shared by all instances, and manual login, logout and
 * unregister each reset it to false.
 */
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Agreement;
using MidaVex.Editor.SDK.Authentication;
using WebSocketSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SdkResult = MidaVex.Editor.Core.SdkResult<MidaVex.Editor.Core.Nothing>;

namespace MidaVex.Editor.SDK.IDP.Obnenix
{
    internal class ObnenixAuthHandler : IIdpAuthHandler
    {
        private static readonly string TAG = typeof(ObnenixAuthHandler).Name;

        /// <summary>
        /// Set once the agreement check in ManualLoginAsync passes; being static, one value is seen
        /// by every handler instance and by outside code.
        /// </summary>
        public static bool CheckedAgreement { get; set; }
        public static bool IsCacheMode { get; set; }

        /// <summary>
        /// Needs no setup and always succeeds, so IdpAuthManager always registers this handler.
        /// </summary>
        public SdkResult Initialize()
        {
            return SdkResult.MakeSuccessResult(null);
        }

        public async Task<SdkResult<IdpAccount>> ManualLoginAsync()
        {
            try
            {
                // Reset before any await, so this login runs the agreement check even if an
                // earlier login had already passed it.
                CheckedAgreement = false;

                var webLoginResult = await ObnenixService.RequestWebLogin(null);
                if (!webLoginResult.IsSuccess)
                {
                    return webLoginResult.ConvertType<IdpAccount>();
                }
                var tokenInfo = webLoginResult.Content;
                var userMeApiResult = await ObnenixService.RequestUserMe(tokenInfo, true);
                if (!userMeApiResult.IsSuccess)
                {
                    // The web login has already opened a session, so it is logged out before the
                    // profile failure is returned.
                    await ObnenixService.RequestLogout(tokenInfo);
                    return userMeApiResult.ConvertType<IdpAccount>();
                }
                var userMeInfo = userMeApiResult.Content;
                // The profile id becomes the account's user id as a string; for example, a numeric
                // id 12345 becomes "12345".
                var account = IdpAccount.CreateObnenixAccount(Convert.ToString(userMeInfo.Id), tokenInfo.AccessToken, tokenInfo, userMeInfo);
                if (!CheckedAgreement)
                {
                    // The Login check type is used while AuthManager reports a login process;
                    // otherwise Info is used.
                    var checkType = AgreementManager.AgreementCheckType.Login;
                    if (!LazySingleton<AuthManager>.Instance.IsLoginProcess)
                        checkType = AgreementManager.AgreementCheckType.Info;
                    var checkAgreementResult = await LazySingleton<AgreementManager>.Instance.CheckAgreementForIdpLoginAsync(account, checkType);
                    if (!checkAgreementResult.IsSuccess)
                    {
                        // A failed agreement check also ends the provider session before the
                        // failure is returned, and CheckedAgreement stays false.
                        await ObnenixService.RequestLogout(tokenInfo);
                        return checkAgreementResult.ConvertType<IdpAccount>();
                    }
                    else
                        CheckedAgreement = true;
                }
                return SdkResult<IdpAccount>.MakeSuccessResult(account);
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                // Exceptions come back as ClientException with an empty message; the details go
                // only to the log.
                return new SdkResult<IdpAccount>(ResultCode.ClientException, "", null);
            }
        }

        //-------------------------------------------------------------
        // 저장된 로그인 정보로 자동 로그인
        //-------------------------------------------------------------
        public async Task<SdkResult<IdpAccount>> AutoLoginAsync(IdpAccount account)
        {
            try
            {
                // The stored token entry must be a Dictionary<string, object>, as written by
                // CreateObnenixAccount; any other stored type makes the cast throw, which returns
                // ClientException.
                var tokenInfo = ObnenixTokenInfo.Create((Dictionary<string, object>)account[IdpAccount.keyObnenixTokenInfo]);
                var refreshTokenResult = await ObnenixService.RequestRefreshToken(tokenInfo);
                if(refreshTokenResult.IsSuccess)
                {
                    ObnenixTokenInfo newTokenInfo = refreshTokenResult.Content;
                    // A refresh response may omit the refresh token, so the old one and its expiry
                    // are carried over and the new account can still refresh later. For example,
                    // stored refresh token R plus a response with access token A2 and no refresh
                    // token gives token info holding A2 and R.
                    if (newTokenInfo.RefreshToken.IsNullOrEmpty())
                    {
                        newTokenInfo.RefreshToken = tokenInfo.RefreshToken;
                        newTokenInfo.RefreshTokenExpiresIn = tokenInfo.RefreshTokenExpiresIn;
                    }
                    // The profile is fetched again with the new token; a failure here is reported
                    // as IdpAuthFailure rather than as the service's own result.
                    var userMeApiResult = await ObnenixService.RequestUserMe(newTokenInfo, false);
                    if (!userMeApiResult.IsSuccess)
                    {
                        return new SdkResult<IdpAccount>(ResultCode.IdpAuthFailure, "", null);
                    }
                    var userMeInfo = userMeApiResult.Content;
                    var newAccount = IdpAccount.CreateObnenixAccount(Convert.ToString(userMeInfo.Id), newTokenInfo.AccessToken, newTokenInfo, userMeInfo);
                    return SdkResult<IdpAccount>.MakeSuccessResult(newAccount);
                }
                else
                {
                    // A failed refresh is passed on with its original code, so IdpAuthManager does
                    // not replace the stored account.
                    return refreshTokenResult.ConvertType<IdpAccount>();
                }
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult<IdpAccount>(ResultCode.ClientException, "", null);
            }
        }

        /// <summary>
        /// The service's logout result is not inspected, so success is returned whenever no
        /// exception occurs; the finally block clears CheckedAgreement on every path.
        /// </summary>
        public async Task<SdkResult> LogoutAsync(IdpAccount account)
        {
            try
            {
                var tokenInfo = ObnenixTokenInfo.Create((Dictionary<string, object>)account[IdpAccount.keyObnenixTokenInfo]);
                var signoutResult = await ObnenixService.RequestLogout(tokenInfo);        //서버 로그아웃 처리
                return SdkResult.MakeSuccessResult(null);
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult(ResultCode.ClientException, "", null);
            }
            finally
            {
                CheckedAgreement = false;
            }
        }

        /// <summary>
        /// Unlike LogoutAsync, this returns the unlink result as it is; CheckedAgreement is still
        /// cleared on every path.
        /// </summary>
        public async Task<SdkResult> UnregisterAsync(IdpAccount account)
        {
            try
            {
                var tokenInfo = ObnenixTokenInfo.Create((Dictionary<string, object>)account[IdpAccount.keyObnenixTokenInfo]);
                var signoutResult = await ObnenixService.RequestUnlink(tokenInfo);
                return signoutResult;
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult(ResultCode.ClientException, "", null);
            }
            finally
            {
                CheckedAgreement = false;
            }
        }
    }
}
