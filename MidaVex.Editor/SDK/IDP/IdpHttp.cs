using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Server.Http;
using MidaVex.Editor.Core.Unity;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.SDK.IDP
{
    /// <summary>The IdPs' REST calls and sign-in web view, for the IdP handlers.</summary>
    internal static class IdpHttp
    {
        private static readonly string TAG = typeof(IdpHttp).Name;

        /// <summary>The IdP's address: its setting when given, else the service's own.</summary>
        public static string BaseUrl(string setting, string serviceUrl) =>
            string.IsNullOrEmpty(setting) ? serviceUrl : setting.TrimEnd('/');

        /// <summary>The IdP's setting of the configuration (idpSettings), or "".</summary>
        public static string Setting(TALVORIXIdpCode idpCode, string key) =>
            LazySingleton<SdkManager>.Instance.Configuration?.IdpSettings != null
            && LazySingleton<SdkManager>.Instance.Configuration.IdpSettings.TryGetValue(idpCode, out var settings)
            && settings.TryGetValue(key, out var value) ? value ?? string.Empty : string.Empty;

        /// <summary>
        /// Signs in through the web view; the answer is the code the IdP sent to the redirect address. UserCanceled when the
        /// user closed the web view, IdpAuthFailure when the IdP sent an error.
        /// </summary>
        public static async Task<SdkResult<string>> SignInAsync(string url, string redirectUri)
        {
            var answer = await LazySingleton<NativePluginManager>.Instance.OpenWebViewAsync(url, redirectUri);
            if (!answer.StartsWith(redirectUri, StringComparison.Ordinal))
                return new SdkResult<string>(ResultCode.UserCanceled, "The user closed the sign-in.");
            return NativePluginManager.Query(answer).TryGetValue("code", out var code)
                ? SdkResult<string>.MakeSuccessResult(Uri.UnescapeDataString(code))
                : new SdkResult<string>(ResultCode.IdpAuthFailure, answer);
        }

        /// <summary>An IdP call: a form body when given; a JSON answer read as T. IdpAuthFailure when the IdP refuses.</summary>
        public static async Task<SdkResult<T>> SendAsync<T>(HttpMethod method, string url, string bearer = null, Dictionary<string, object> form = null)
        {
            var header = new Dictionary<string, object>();
            if (bearer != null)
                header["Authorization"] = "Bearer " + bearer;
            if (form != null)
                header["Content-Type"] = ServerConstants.valueApplicationUrlEncoded;
            var result = await HttpManager.RequestOnHttpAsync(new HttpRequest(url, method, header, form));
            GameLog.Verbose(TAG, $"SendAsync - {method} {url} {result.Content}");
            if (result.Content == null)
                return new SdkResult<T>(result.Code, result.Message);
            if (!result.IsSuccess)
                return new SdkResult<T>(ResultCode.IdpAuthFailure, result.Content.Content);
            return SdkResult<T>.MakeSuccessResult(typeof(T) == typeof(Nothing) ? default : JsonUtil.JsonToObject<T>(result.Content.Content));
        }
    }
}
