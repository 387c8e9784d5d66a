/*
 * Wraps the Obnenix OAuth and REST calls. RequestWebLogin runs the code flow in the editor web
 * view and trades the code for a token, and the other calls take that token info, sending the
 * access token as a bearer header, the refresh token in a form, or the access token in the feed
 * block page's address. The auth and API addresses and the jsKey are read from configuration on
 * every access, so a changed setting applies to the next call. Nothing here stores tokens; callers
 * keep whatever a login or refresh returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.Core.Unity;

namespace MidaVex.Editor.SDK.IDP.Obnenix
{
    /// <summary>
    /// The Obnenix sign-in (OAuth in the web view, with the app's jsKey of idpSettings) and API calls. The service's
    /// address is the setting obnenix.signInUrl (its own addresses when empty).
    /// </summary>
    internal static class ObnenixService
    {
        private static string AuthUrl => IdpHttp.BaseUrl(SdkGameObject.Config.obnenix.signInUrl, "https://kauth.obnenix.example");
        private static string ApiUrl => IdpHttp.BaseUrl(SdkGameObject.Config.obnenix.signInUrl, "https://kapi.obnenix.example");
        private static string JsKey => IdpHttp.Setting(TALVORIXIdpCode.Obnenix, "jsKey");
        private static string RedirectUri => $"obnenix{JsKey}://oauth";

        /// <summary>Signs in (asking for the scopes, comma-separated, when given) and gets the token.</summary>
        public static async Task<SdkResult<ObnenixTokenInfo>> RequestWebLogin(string scopes)
        {
            // Without a jsKey no web view opens and NotInitialized is returned.
            if (string.IsNullOrEmpty(JsKey))
                return new SdkResult<ObnenixTokenInfo>(ResultCode.NotInitialized, "obnenix jsKey is not set in idpSettings");

            var parameters = new Dictionary<string, object> { { "client_id", JsKey }, { "redirect_uri", RedirectUri }, { "response_type", "code" } };
            // Scopes are sent as given, so the caller supplies the comma-separated list.
            if (!string.IsNullOrEmpty(scopes))
                parameters["scope"] = scopes;
            var signIn = await IdpHttp.SignInAsync(StringUtil.AddParametersToUrl(AuthUrl + "/oauth/authorize", parameters), RedirectUri);
            if (!signIn.IsSuccess)
                return signIn.ConvertType<ObnenixTokenInfo>();

            // The token request is a form POST with the authorization_code grant and the same
            // redirect address as the authorize step.
            return await IdpHttp.SendAsync<ObnenixTokenInfo>(HttpMethod.Post, AuthUrl + "/oauth/token", form: new Dictionary<string, object>
            {
                { "grant_type", "authorization_code" }, { "client_id", JsKey }, { "redirect_uri", RedirectUri }, { "code", signIn.Content }
            });
        }

        public static Task<SdkResult<ObnenixUserMeInfo>> RequestUserMe(ObnenixTokenInfo tokenInfo, bool isLogin = false) =>
            IdpHttp.SendAsync<ObnenixUserMeInfo>(HttpMethod.Get, ApiUrl + "/v2/user/me", tokenInfo.AccessToken);

        public static Task<SdkResult<Nothing>> RequestLogout(ObnenixTokenInfo tokenInfo) =>
            IdpHttp.SendAsync<Nothing>(HttpMethod.Post, ApiUrl + "/v1/user/logout", tokenInfo.AccessToken);

        /// <summary>A new access token; the answer has a refresh token only when the old one is replaced.</summary>
        public static Task<SdkResult<ObnenixTokenInfo>> RequestRefreshToken(ObnenixTokenInfo tokenInfo) =>
            IdpHttp.SendAsync<ObnenixTokenInfo>(HttpMethod.Post, AuthUrl + "/oauth/token", form: new Dictionary<string, object>
            {
                { "grant_type", "refresh_token" }, { "client_id", JsKey }, { "refresh_token", tokenInfo.RefreshToken }
            });

        public static Task<SdkResult<Nothing>> RequestUnlink(ObnenixTokenInfo tokenInfo) =>
            IdpHttp.SendAsync<Nothing>(HttpMethod.Post, ApiUrl + "/v1/user/unlink", tokenInfo.AccessToken);

        /// <summary>The user's game-message block setting page; done when the user leaves it.</summary>
        public static async Task<SdkResult<Nothing>> ShowFeedblockView(ObnenixTokenInfo tokenInfo)
        {
            // Here the access token travels in the query string, not in a header.
            var url = StringUtil.AddParametersToUrl(AuthUrl + "/feedblock",
                new Dictionary<string, object> { { "access_token", tokenInfo.AccessToken }, { "redirect_uri", RedirectUri } });
            // The web view's answer is ignored, so closing the page and reaching the redirect
            // address both give success.
            await LazySingleton<NativePluginManager>.Instance.OpenWebViewAsync(url, RedirectUri);
            return SdkResult<Nothing>.MakeSuccessResult();
        }

        public static Task<SdkResult<ObnenixTalkProfile>> RequestTalkProfile(ObnenixTokenInfo tokenInfo) =>
            IdpHttp.SendAsync<ObnenixTalkProfile>(HttpMethod.Get, ApiUrl + "/v1/api/talk/profile", tokenInfo.AccessToken);

        public static async Task<SdkResult<List<ObnenixFriend>>> RequestTalkFriends(ObnenixTokenInfo tokenInfo)
        {
            var result = await IdpHttp.SendAsync<Dictionary<string, object>>(HttpMethod.Get, ApiUrl + "/v1/api/talk/friends", tokenInfo.AccessToken);
            if (!result.IsSuccess)
                return result.ConvertType<List<ObnenixFriend>>();
            // Each entry of elements must be a JSON object, or Cast throws; each one is passed to
            // ObnenixFriend.Create.
            var elements = result.Content.GetValueOrDefault("elements", new List<object>());
            return SdkResult<List<ObnenixFriend>>.MakeSuccessResult(elements.Cast<Dictionary<string, object>>().Select(ObnenixFriend.Create).ToList());
        }
    }
}
