using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace ExampleHost
{
    // The user's browser for the older generation's sign-in: the page the SDK last opened
    // (Application.OpenURL, e.g. the Obnenix login page or the Facebook token page) gets the user's id and password, and
    // its answer is what the user copies (and pastes with UiType).
    public partial class Globals
    {
        static readonly HttpClient browser = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>Signs in on the page the SDK last opened in the browser and returns what the page shows.</summary>
        public string BrowserSignIn(string id, string password)
        {
            string url;
            lock (log)
                url = log.Select(m => m.StartsWith("[Application.OpenURL] ") ? m.Substring(22) : null).LastOrDefault(m => m != null)
                    ?? throw new InvalidOperationException("no page was opened");
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", id }, { "password", password } });
            using (var response = browser.PostAsync(url, form).GetAwaiter().GetResult())
            {
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Console.WriteLine($"[browser] {url} -> {(int)response.StatusCode}");
                return text;
            }
        }
    }
}
