using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;
using UnityEditor;

namespace MidaVex.Editor.Core.Unity
{
    /// <summary>
    /// The Editor's native dialogs for the SDK: the IdP list and the web view (agreement, sign-in). Each answers through
    /// the Callback set before it opens: the IdP code picked, the web view's answer, or "close" when the user closed it.
    /// A web view answers when it reaches the "redirectUri" of its options (the answer is that address); without one,
    /// its page answers by going to <see cref="PageAnswerUrl"/>?data=..., and the answer is that data.
    /// </summary>
    internal class NativePluginManager : LazySingleton<NativePluginManager>
    {
        private static readonly string TAG = typeof(NativePluginManager).Name;

        public const string PageAnswerUrl = "midavex://webview/answer";
        public const string KeyRedirectUri = "redirectUri";

        public static Action<string> Callback { get; set; }

        public void Initialize()
        {
            Callback = null;
        }

        /// <summary>Guest and the IdPs set up in the configuration.</summary>
        public void OpenIdpListDialog()
        {
            var callback = Callback;
            var codes = new List<string> { TALVORIXIdpCode.Guest.ToLowerString() };
            var settings = LazySingleton<ServerManager>.Instance.Configuration?.IdpSettings;
            if (settings != null)
                codes.AddRange(settings.Keys.OrderBy(code => code).Select(code => code.ToLowerString()));
            GameLog.Debug(TAG, $"OpenIdpListDialog - {string.Join(", ", codes)}");
            EditorNativeDialogs.ShowList("Login", codes.Distinct().ToList(), answer => callback?.Invoke(answer));
        }

        public void OpenWebView(string url, Dictionary<string, object> options)
        {
            var callback = Callback;
            var redirectUri = options != null && options.TryGetValue(KeyRedirectUri, out var value) ? Convert.ToString(value) : null;
            GameLog.Debug(TAG, $"OpenWebView - {url}");
            EditorNativeDialogs.OpenWebView(url, redirectUri ?? PageAnswerUrl, answer =>
            {
                if (redirectUri == null && answer.StartsWith(PageAnswerUrl, StringComparison.Ordinal))
                    answer = WebUtility.UrlDecode(Query(answer).TryGetValue("data", out var data) ? data : string.Empty);
                callback?.Invoke(answer);
            });
        }

        /// <summary>Opens the web view and waits for its answer: the address it was sent to, or "close".</summary>
        public Task<string> OpenWebViewAsync(string url, string redirectUri)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Callback = response => answer.TrySetResult(response);
            OpenWebView(url, new Dictionary<string, object> { { KeyRedirectUri, redirectUri } });
            return answer.Task;
        }

        /// <summary>The query parameters of an address (not decoded).</summary>
        public static Dictionary<string, string> Query(string url)
        {
            var index = url.IndexOf('?');
            return index < 0 ? new Dictionary<string, string>()
                : url.Substring(index + 1).Split('&').Select(p => p.Split(new[] { '=' }, 2))
                    .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : string.Empty);
        }

        public Task DeleteCookieAsync(string url)
        {
            EditorNativeDialogs.DeleteCookies(url);
            return Task.CompletedTask;
        }

        public Task DeleteAllCookiesAsync()
        {
            EditorNativeDialogs.DeleteAllCookies();
            return Task.CompletedTask;
        }
    }
}
