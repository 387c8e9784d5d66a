// Stand-in for the Facebook SDK for Unity (Facebook.Unity) as it runs in the Editor: FB.Init, FB.LogInWithReadPermissions
// with its login dialog (an IMGUI screen where the developer pastes a user access token, as the SDK's Editor dialog asks;
// "Find Access Token" opens the Graph stand-in's explorer page, where a user signs in and gets one), FB.LogOut and the
// access token. The dialog asks the Graph API (GET {graphUrl}me?access_token=) whose user the token is. The app id and the
// Graph address come from the game's FacebookSettings asset (Resources/FacebookSettings.asset: appIds, graphUrl).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult { }

    public interface ILoginResult : IResult { }

    public class LoginResult : ILoginResult
    {
        public string Error { get; internal set; }
        public string RawResult { get; internal set; }
        public bool Cancelled { get; internal set; }
        public AccessToken AccessToken { get; internal set; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime lastRefresh)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; set; }
        public string TokenString { get; }
        public string UserId { get; }
    }

    /// <summary>The game's Facebook settings: its app ids and (stand-in) the Graph API's address.</summary>
    public class FacebookSettings : ScriptableObject
    {
        public List<string> appIds = new List<string>();
        public string graphUrl = "https://graph.facebook.com/";
    }

    public sealed class FB
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        public static string AppId { get; private set; }
        internal static string GraphUrl { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            var settings = Resources.Load<FacebookSettings>("FacebookSettings");
            AppId = settings?.appIds.FirstOrDefault();
            GraphUrl = settings?.graphUrl ?? "https://graph.facebook.com/";
            if (!GraphUrl.EndsWith("/")) GraphUrl += "/";
            IsInitialized = !string.IsNullOrEmpty(AppId);
            if (!IsInitialized) Debug.LogError("FB.Init: no Facebook app id in the FacebookSettings asset");
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (!IsInitialized) throw new InvalidOperationException("FB.Init has not been called");
            var dialog = new GameObject("FacebookLoginDialog").AddComponent<FacebookLoginDialog>();
            dialog.permissions = (permissions ?? new string[0]).ToList();
            dialog.callback = callback;
        }

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        /// <summary>The Graph answer for the token's user (HTTP status, body).</summary>
        internal static Task<(int status, string body)> Me(string token) =>
            http.GetAsync(GraphUrl + "me?fields=id,name&access_token=" + Uri.EscapeDataString(token)).ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled) return (1001, "{\"error\":{\"message\":\"Graph API not reachable\"}}");
                using (var response = t.Result) return ((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
            });
    }

    /// <summary>The Editor login dialog: paste a user access token, then log in or cancel.</summary>
    public class FacebookLoginDialog : MonoBehaviour
    {
        internal List<string> permissions;
        internal FacebookDelegate<ILoginResult> callback;
        string token = "";
        Task<(int status, string body)> checking;

        void OnGUI()
        {
            GUILayout.Label("Facebook login (Editor): paste a user access token for app " + FB.AppId);
            if (GUILayout.Button("Find Access Token"))
                Application.OpenURL(FB.GraphUrl + "explorer?app_id=" + FB.AppId);
            token = GUILayout.TextField(token);
            if (checking != null) return;
            if (GUILayout.Button("Log In") && !string.IsNullOrEmpty(token))
                checking = FB.Me(token.Trim());
            else if (GUILayout.Button("Cancel"))
                Finish(new LoginResult { Cancelled = true, RawResult = "{\"cancelled\":true}" });
        }

        void Update()
        {
            if (checking == null || !checking.IsCompleted) return;
            var (status, body) = checking.Result;
            checking = null;
            if (status != 200)
            {
                Finish(new LoginResult { Error = (string)JObject.Parse(body)["error"]?["message"] ?? "login failed (" + status + ")" });
                return;
            }
            var me = JObject.Parse(body);
            AccessToken.CurrentAccessToken = new AccessToken(token.Trim(), (string)me["id"], DateTime.UtcNow.AddHours(12), permissions, DateTime.UtcNow);
            Finish(new LoginResult { RawResult = body, AccessToken = AccessToken.CurrentAccessToken });
        }

        void Finish(LoginResult result)
        {
            Destroy(gameObject);
            callback?.Invoke(result);
        }
    }
}
