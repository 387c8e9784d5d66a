/*
 * Builds a fresh SDK session for each test. It resets the SDK's singletons, starts an EditorHost
 * serving the JSON seed data (optionally edited first), points both sign-in URLs at that server,
 * and initializes and starts the SDK. Static helpers turn the SDK's callback calls into blocking
 * calls through EditorHost.Await and EditorHost.Until. WithDialogsOf interleaves scripted user
 * actions with the dialogs a call opens. A test that simulates a restart must call
 * NewEditorSession before Start, and Dispose runs it again so the next test begins from a cleared
 * SDK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using MidaVex.API;
using MidaVex.Core;
using MidaVex.Editor.Core.Server.WebSocket;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK;
using MidaVex.Editor.SDK.Authentication;
using MidaVex.Editor.SDK.Service;
using PlatformServer;
using UnityEditor;
using Xunit;

namespace MidaVex.Editor.Tests
{
    // An Editor session for the player jobs: the stand-in server with players' data (IdP users, mailbox gifts), the
    // sign-in stand-ins' addresses set, the SDK initialized with Obnenix and Facebook set up and started. The user's
    // part in the native dialogs is played by the test (Pick, Submit, Close).
    internal sealed class PlayerHost : IDisposable
    {
        /// <summary>
        /// The app secret and the client ids here must equal the values Start passes, or login
        /// fails; the wrong-secret test edits this side to get a 401. Alice and bob are each
        /// other's friends, and the app has one mailbox gift in inbox.
        /// </summary>
        const string Data = @"{
  ""geoCountry"": ""kr"",
  ""sdk"": { ""sessionTimeout"": 5, ""heartbeatInterval"": 60000 },
  ""publisher"": { ""terms"": [], ""uselessTerms"": [] },
  ""obnenixClientIds"": [ ""js-key"" ],
  ""obnenixUsers"": {
    ""alice"": { ""id"": 1001, ""password"": ""a-pw"", ""nickname"": ""Alice"", ""friends"": [ ""bob"" ] },
    ""bob"": { ""id"": 1002, ""password"": ""b-pw"", ""nickname"": ""Bob"", ""friends"": [ ""alice"" ] }
  },
  ""facebookClientIds"": [ ""fb-app"" ],
  ""facebookUsers"": { ""carol"": { ""id"": ""2001"", ""password"": ""c-pw"", ""name"": ""Carol"" } },
  ""apps"": {
    ""900001"": {
      ""appSecret"": ""secret-1"",
      ""supportedFeatures"": [ ""leaderboard"", ""delivery"" ],
      ""appOption"": { ""tatRefreshIntervalMin"": ""5"" },
      ""mailbox"": [ { ""messageBoxId"": ""inbox"", ""title"": ""Welcome"", ""body"": ""gift"", ""items"": [ { ""itemId"": ""i1"", ""itemCode"": ""gem"", ""quantity"": 100 } ] } ]
    }
  }
}";

        /// <summary>
        /// Owns the server; Server and State read through it, so they are usable only after the
        /// constructor has set it.
        /// </summary>
        readonly EditorHost host;

        public StandInServer Server => host.Server;
        /// <summary>
        /// The server's record of players, tokens, logs and talk messages that tests inspect; tests
        /// lock State.Lock around reads while the SDK may be changing it.
        /// </summary>
        public PlayerState State => host.Server.Players;

        /// <summary>Starts the session; change edits the server's data first; facebook: whether Facebook is set up.</summary>
        public PlayerHost(Action<JsonObject> change = null, bool facebook = true)
        {
            // Clears what an earlier test left in the SDK's singletons before this server starts.
            NewEditorSession();
            var data = JsonNode.Parse(Data).AsObject();
            // The edit runs on the parsed copy before it is serialized, so it reaches the server
            // at start-up; later edits must go through Server.Data, as the terms test does.
            change?.Invoke(data);
            host = new EditorHost(data: data.ToJsonString());
            // Set after the host exists because they need Server.Url; Obnenix and Facebook
            // sign-ins go to these paths on the test server.
            SdkGameObject.Config.obnenix.signInUrl = Server.Url + "/obnenix";
            SdkGameObject.Config.facebook.signInUrl = Server.Url + "/facebook";
            Start(facebook);
        }

        public void Start(bool facebook = true)
        {
            // Obnenix is always configured; Facebook is added only on request, which lets a test
            // see Login(Facebook) answer NotInitialized.
            var idps = new Dictionary<MILATRAIdpCode, Dictionary<string, string>>
            {
                [MILATRAIdpCode.Obnenix] = new Dictionary<string, string> { ["jsKey"] = "js-key" },
            };
            if (facebook)
                idps[MILATRAIdpCode.Facebook] = new Dictionary<string, string> { ["clientId"] = "fb-app" };
            var config = new MILATRAConfig();
            config.SetAppInfo(EditorHost.AppId, "secret-1", "1.0.0", "googlePlay", MILATRAServerType.Local, MILATRALogLevel.Debug, MILATRATheme.Light, idps);
            MILATRAApplication.InitSDK(config);
            // Start is awaited and must succeed; when an account was saved it also logs back in,
            // which the restart tests rely on.
            Assert.Equal(MILATRAResultCode.Success, EditorHost.Await<MILATRAResult>(cb => MILATRAApplication.Start(r => cb(r))).Code);
        }

        /// <summary>Leaves the SDK as a new Editor session finds it: no player, no session, no event handlers.</summary>
        public static void NewEditorSession()
        {
            // Background work is stopped first so no heartbeat or socket message reaches the SDK
            // while its state is cleared.
            HeartbeatService.StopHeartbeat();
            WebSocketManager.Instance.Close();
            LazySingleton<SdkManager>.Instance.UnregisterAllCoreEventHandler();
            // These properties and the deviceId field below are reached by name through
            // reflection, so renaming them breaks the tests at run time, not at compile time.
            typeof(SdkManager).GetProperty("Player").SetValue(LazySingleton<SdkManager>.Instance, null);
            typeof(AuthManager).GetProperty("IsPlatformLoggedIn").SetValue(LazySingleton<AuthManager>.Instance, false);
            typeof(AuthManager).GetProperty("IsLoginProcess").SetValue(LazySingleton<AuthManager>.Instance, false);
            typeof(LocaleManager).GetField("deviceId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(LazySingleton<LocaleManager>.Instance, null);
            // Closes a dialog a failed test left open, then deletes cookies so a sign-in page
            // carries nothing from the previous user.
            if (EditorNativeDialogs.Current != null)
                EditorNativeDialogs.Close();
            EditorNativeDialogs.DeleteAllCookies();
        }

        /// <summary>
        /// Blocks until the SDK's callback fires and returns its result; the lambda adapts the
        /// SDK's callback delegate to the Action that Await expects.
        /// </summary>
        public static MILATRAResult Call(Action<MILATRAResultCallback> call) => EditorHost.Await<MILATRAResult>(cb => call(r => cb(r)));

        public static MILATRAResult<T> Call<T>(Action<MILATRAResultCallback<T>> call) => EditorHost.Await<MILATRAResult<T>>(cb => call(r => cb(r)));

        /// <summary>Starts the call, plays the user's part in the dialogs it opens, and waits for its result.</summary>
        public static MILATRAResult WithDialogs(Action<MILATRAResultCallback> call, params Action[] user) =>
            WithDialogsOf<MILATRAResult>(cb => call(r => cb(r)), user);

        /// <summary>
        /// Form for calls whose callback is not MILATRAResultCallback; R is a reference type so
        /// that null can mean no answer yet.
        /// </summary>
        public static R WithDialogsOf<R>(Action<Action<R>> call, params Action[] user) where R : class
        {
            R result = null;
            // The call only starts the work; its callback sets result later, while the loop below
            // plays the user.
            call(r => result = r);
            foreach (var act in user)
            {
                // Each action waits until a dialog is open or the call has already answered; if
                // neither happens within Until's wait, the assert fails with "no dialog".
                Assert.True(EditorHost.Until(() => EditorNativeDialogs.Current != null || result != null), "no dialog");
                act();
            }
            Assert.True(EditorHost.Until(() => result != null), "no answer");
            return result;
        }

        public static Action Pick(string item) => () => EditorNativeDialogs.Pick(item);

        /// <summary>
        /// Each field is split at '=': "agree=y" gives agree→y. A field without '=' throws, and a
        /// repeated name throws from ToDictionary.
        /// </summary>
        public static Action Submit(params string[] fields) =>
            () => EditorNativeDialogs.Submit(fields.Select(f => f.Split('=')).ToDictionary(f => f[0], f => f[1]));

        public static Action SignIn(string id, string password) => Submit("id=" + id, "password=" + password);

        /// <summary>
        /// Guest login opens no dialog, so plain Call suffices.
        /// </summary>
        public static MILATRAResult LoginGuest() => Call(cb => MILATRAPlayer.Login(MILATRAIdpCode.Guest, cb));

        public static MILATRAResult LoginObnenix(string id, string password) =>
            WithDialogs(cb => MILATRAPlayer.Login(MILATRAIdpCode.Obnenix, cb), SignIn(id, password));

        public static MILATRAResult Logout() => Call(cb => MILATRAPlayer.Logout(false, cb));

        /// <summary>
        /// The SDK is reset before the host is disposed, so nothing in the SDK still uses a server
        /// that is shutting down.
        /// </summary>
        public void Dispose()
        {
            NewEditorSession();
            host.Dispose();
        }
    }
}
