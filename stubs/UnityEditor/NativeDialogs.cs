// Stand-in for the Editor's native dialog plugin that the editor SDK's NativePluginManager opens: a list to pick one item
// from (the IdP list) and a web view (agreement and sign-in pages). Nothing is drawn. The web view is a small browser:
// it loads the page over HTTP with its own cookies and follows redirects; when it is sent to the address its caller
// watches, it answers with that address. The host acts as the user: it sees what is open (Current), picks an item,
// submits the page's form with what the user types (a POST of the fields to the page), or closes the dialog (answer
// "close"). Answers reach the caller on a worker thread, as a native plugin's callback would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEditor
{
    public static class EditorNativeDialogs
    {
        public sealed class Dialog
        {
            public string Kind { get; internal set; }          // "list" or "webview"
            public string Title { get; internal set; }
            public IReadOnlyList<string> Items { get; internal set; } = new string[0];
            public string Url { get; internal set; }
            internal string Watched;
            internal Action<string> Answer;
            internal bool Answered;

            public override string ToString() => Kind == "list"
                ? $"list '{Title}': {string.Join(" | ", Items)}"
                : $"web view '{Title}' {Url}";
        }

        static readonly object gate = new object();
        static readonly CookieContainer cookies = new CookieContainer();
        static readonly HttpClient browser = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(20) };
        static Dialog current;

        /// <summary>The open dialog, or null.</summary>
        public static Dialog Current
        {
            get { lock (gate) return current; }
        }

        public static void ShowList(string title, IList<string> items, Action<string> onAnswer)
        {
            Open(new Dialog { Kind = "list", Title = title, Items = items.ToList(), Answer = onAnswer });
        }

        /// <summary>Opens the page; it answers when it is sent to an address starting with <paramref name="watchedUrl"/>.</summary>
        public static void OpenWebView(string url, string watchedUrl, Action<string> onAnswer)
        {
            var dialog = new Dialog { Kind = "webview", Url = url, Watched = watchedUrl, Answer = onAnswer };
            Navigate(dialog, url, null);
            if (!dialog.Answered)
                Open(dialog);
        }

        /// <summary>The user picks an item of the open list.</summary>
        public static void Pick(string item)
        {
            var dialog = Current;
            if (dialog?.Kind != "list" || !dialog.Items.Contains(item))
                throw new InvalidOperationException($"no list with '{item}' is open");
            Finish(dialog, item);
        }

        /// <summary>The user fills in the page's form with the fields and sends it.</summary>
        public static void Submit(IDictionary<string, string> fields)
        {
            var dialog = Current;
            if (dialog?.Kind != "webview")
                throw new InvalidOperationException("no web view is open");
            Navigate(dialog, dialog.Url, fields);
        }

        /// <summary>The user closes the open dialog.</summary>
        public static void Close()
        {
            var dialog = Current;
            if (dialog == null)
                throw new InvalidOperationException("no dialog is open");
            Finish(dialog, "close");
        }

        public static void DeleteCookies(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                foreach (Cookie cookie in cookies.GetCookies(uri))
                    cookie.Expired = true;
        }

        public static void DeleteAllCookies()
        {
            foreach (Cookie cookie in cookies.GetAllCookies())
                cookie.Expired = true;
        }

        static void Open(Dialog dialog)
        {
            lock (gate)
                current = dialog;
            UnityEngine.Debug.Log($"[Dialog] opened {dialog}");
        }

        static void Finish(Dialog dialog, string answer)
        {
            lock (gate)
            {
                if (dialog.Answered)
                    return;
                dialog.Answered = true;
                if (current == dialog)
                    current = null;
            }
            UnityEngine.Debug.Log($"[Dialog] {dialog.Kind} answered: {answer}");
            Task.Run(() => dialog.Answer?.Invoke(answer));
        }

        // Loads the address (a POST of the fields when given), following redirects, until a page is shown or the
        // watched address is reached.
        static void Navigate(Dialog dialog, string url, IDictionary<string, string> fields)
        {
            for (var hops = 0; hops < 10; hops++)
            {
                if (dialog.Watched != null && url.StartsWith(dialog.Watched, StringComparison.Ordinal))
                {
                    Finish(dialog, url);
                    return;
                }
                HttpResponseMessage response;
                try
                {
                    var request = new HttpRequestMessage(fields == null ? HttpMethod.Get : HttpMethod.Post, url);
                    if (fields != null)
                        request.Content = new FormUrlEncodedContent(fields);
                    response = browser.SendAsync(request).GetAwaiter().GetResult();
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
                {
                    dialog.Url = url;
                    dialog.Title = "cannot load: " + e.Message;
                    return;
                }
                fields = null;
                var location = response.Headers.Location;
                if ((int)response.StatusCode / 100 == 3 && location != null)
                {
                    url = location.IsAbsoluteUri ? location.OriginalString : new Uri(new Uri(url), location).ToString();
                    continue;
                }
                var html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                dialog.Url = url;
                dialog.Title = WebUtility.HtmlDecode(Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline).Groups[1].Value);
                if (dialog == Current)
                    UnityEngine.Debug.Log($"[Dialog] {(int)response.StatusCode} {dialog}");
                return;
            }
        }
    }
}
