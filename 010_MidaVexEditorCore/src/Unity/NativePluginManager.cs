using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.Core.Unity
{
    /// <summary>
    /// The Editor's dialogs for the SDK: the IdP list and the web view (agreement, sign-in). Each answers through Callback:
    /// an IdP code, the web view's answer, or "close" when the user closed it.
    /// The dialogs themselves come with the login part (issue C); until then nothing is shown and they answer "close".
    /// </summary>
    internal class NativePluginManager : LazySingleton<NativePluginManager>
    {
        private static readonly string TAG = typeof(NativePluginManager).Name;

        public static Action<string> Callback { get; set; }

        public void Initialize()
        {
            Callback = null;
        }

        public void OpenIdpListDialog()
        {
            GameLog.Information(TAG, "OpenIdpListDialog - no dialog in this Editor; closed");
            Callback?.Invoke("close");
        }

        public void OpenWebView(string url, Dictionary<string, object> options)
        {
            GameLog.Information(TAG, $"OpenWebView - no web view in this Editor; closed: {url}");
            Callback?.Invoke("close");
        }

        /// <summary>The Editor keeps no web view cookies, so there is nothing to delete.</summary>
        public Task DeleteCookieAsync(string url) => Task.CompletedTask;

        public Task DeleteAllCookiesAsync() => Task.CompletedTask;
    }
}
