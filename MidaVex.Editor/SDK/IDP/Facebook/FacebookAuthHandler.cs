/*
 * Signs a user in to Facebook by running the OAuth code flow in the editor web view, trading the
 * code for an access token at the Graph API and then reading the user's id, name and
 * token_for_business to build the account. Automatic sign-in repeats only that last step with the
 * saved token, so it fails when Graph rejects the token. Logout clears the web view's cookies and
 * unregister revokes the app's permissions. FacebookUserInfo is the Graph user read from the /me
 * answer.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Unity;
using MidaVex.Editor.Core.Util;
using Newtonsoft.Json;
using SdkResult = MidaVex.Editor.Core.SdkResult<MidaVex.Editor.Core.Nothing>;

namespace MidaVex.Editor.SDK.IDP.Facebook
{
    /// <summary>
    /// Facebook sign-in (OAuth in the web view with the app's clientId and clientScope of idpSettings) and the Graph API's
    /// user. The service's address is the setting facebook.signInUrl (its own addresses when empty).
    /// </summary>
    internal class FacebookAuthHandler : IIdpAuthHandler
    {
        /// <summary>
        /// Both addresses come from the same signInUrl setting, so when it is set the dialog and
        /// Graph calls go to one host, with any trailing slash removed.
        /// </summary>
        private static string WebUrl => IdpHttp.BaseUrl(SdkGameObject.Config.facebook.signInUrl, "https://www.facebook.example");
        private static string GraphUrl => IdpHttp.BaseUrl(SdkGameObject.Config.facebook.signInUrl, "https://graph.facebook.example");
        private static string ClientId => IdpHttp.Setting(TALVORIXIdpCode.Facebook, "clientId");
        /// <summary>
        /// The same redirect address is sent in the dialog and in the token exchange, and the web
        /// view answers once it reaches it.
        /// </summary>
        private static string RedirectUri => WebUrl + "/connect/login_success.html";

        public SdkResult Initialize()
        {
            return string.IsNullOrEmpty(ClientId)
                ? new SdkResult(ResultCode.NotInitialized, "facebook clientId is not set in idpSettings")
                : SdkResult.MakeSuccessResult();
        }

        public async Task<SdkResult<IdpAccount>> ManualLoginAsync()
        {
            var parameters = new Dictionary<string, object> { { "client_id", ClientId }, { "redirect_uri", RedirectUri }, { "response_type", "code" } };
            // Spaces are stripped, so a scope of "email, public_profile" is sent as
            // "email,public_profile"; an empty scope is left out.
            var scope = IdpHttp.Setting(TALVORIXIdpCode.Facebook, "clientScope").Replace(" ", string.Empty);
            if (!string.IsNullOrEmpty(scope))
                parameters["scope"] = scope;
            var signIn = await IdpHttp.SignInAsync(StringUtil.AddParametersToUrl(WebUrl + "/dialog/oauth", parameters), RedirectUri);
            if (!signIn.IsSuccess)
                return signIn.ConvertType<IdpAccount>();

            // The code is traded for a token by a GET with client_id, redirect_uri and code; an
            // error from Graph comes back as IdpAuthFailure through IdpHttp.
            var token = await IdpHttp.SendAsync<Dictionary<string, object>>(HttpMethod.Get, StringUtil.AddParametersToUrl(GraphUrl + "/oauth/access_token",
                new Dictionary<string, object> { { "client_id", ClientId }, { "redirect_uri", RedirectUri }, { "code", signIn.Content } }));
            if (!token.IsSuccess)
                return token.ConvertType<IdpAccount>();
            // A missing access_token becomes an empty string, which is still sent to /me.
            return await LoadAccountAsync(token.Content.GetValueOrDefault("access_token", string.Empty));
        }

        /// <summary>The saved token while Facebook still accepts it.</summary>
        public Task<SdkResult<IdpAccount>> AutoLoginAsync(IdpAccount account) => LoadAccountAsync(account.AccessToken);

        /// <summary>Facebook keeps no sign-in on its side for the app; the web view forgets the site's sign-in.</summary>
        public async Task<SdkResult> LogoutAsync(IdpAccount account)
        {
            // Only the cookies of WebUrl are deleted; nothing is sent to Facebook.
            await LazySingleton<NativePluginManager>.Instance.DeleteCookieAsync(WebUrl);
            return SdkResult.MakeSuccessResult();
        }

        /// <summary>Removes the app's permissions of the user.</summary>
        public Task<SdkResult> UnregisterAsync(IdpAccount account) =>
            IdpHttp.SendAsync<Nothing>(HttpMethod.Delete, GraphUrl + "/me/permissions?access_token=" + System.Uri.EscapeDataString(account.AccessToken));

        private static async Task<SdkResult<IdpAccount>> LoadAccountAsync(string accessToken)
        {
            var me = await IdpHttp.SendAsync<FacebookUserInfo>(HttpMethod.Get, GraphUrl + "/me?fields=id,name,token_for_business&access_token="
                + System.Uri.EscapeDataString(accessToken));
            if (!me.IsSuccess)
                return me.ConvertType<IdpAccount>();
            return SdkResult<IdpAccount>.MakeSuccessResult(IdpAccount.CreateFacebookAccount(me.Content.Id, accessToken, me.Content));
        }
    }

    /// <summary>The Facebook user.</summary>
    internal class FacebookUserInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("token_for_business")]
        public string TokenForBusiness { get; set; }

        /// <summary>
        /// Create and ToDictionary go through JSON and back, so dictionary keys follow the
        /// JsonProperty names such as token_for_business.
        /// </summary>
        public static FacebookUserInfo Create(Dictionary<string, object> dictionary) =>
            JsonUtil.JsonToObject<FacebookUserInfo>(JsonUtil.ObjectToJson(dictionary));

        public static Dictionary<string, object> ToDictionary(FacebookUserInfo info) =>
            JsonUtil.JsonToObject<Dictionary<string, object>>(JsonUtil.ObjectToJson(info));
    }
}
