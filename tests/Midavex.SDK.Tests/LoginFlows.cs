using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using PlatformServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>
    /// The user's side of the older generation's login: the sign-in services' users, the screens pressed as a user does,
    /// and the browser that signs in on the pages the SDK opens. Tests using it log out at the end (Dispose), since the
    /// SDK's login lives on between tests.
    /// </summary>
    public abstract class LoginFlows : IDisposable
    {
        static readonly HttpClient browser = new HttpClient();

        protected LoginFlows()
        {
            SdkTestHost.Init();
            var root = SdkTestHost.Server.Data.Root;
            Merge(root, "obnenixUsers", @"{
                ""alice"": { ""id"": 1001, ""password"": ""alice-pw"", ""nickname"": ""Alice"", ""friends"": [ ""bob"", ""erin"", ""fay"" ] },
                ""bob"": { ""id"": 1002, ""password"": ""bob-pw"", ""nickname"": ""Bob"", ""friends"": [ ""alice"" ] },
                ""dana"": { ""id"": 1004, ""password"": ""dana-pw"", ""nickname"": ""Dana"", ""friends"": [] },
                ""erin"": { ""id"": 1005, ""password"": ""erin-pw"", ""nickname"": ""Erin"", ""friends"": [ ""alice"" ] },
                ""fay"": { ""id"": 1006, ""password"": ""fay-pw"", ""nickname"": ""Fay"", ""friends"": [ ""alice"" ] } }");
            Merge(root, "facebookUsers", @"{ ""carol"": { ""id"": ""2001"", ""password"": ""carol-pw"", ""name"": ""Carol"" } }");
            foreach (var (list, id) in new[] { ("obnenixClientIds", "test-js-key"), ("facebookClientIds", "test-fb-app") })
            {
                if (!(root[list] is JsonArray ids)) root[list] = ids = new JsonArray();
                if (!ids.Any(i => (string)i == id)) ids.Add(id);
            }
            if (Impl.Internal.NZCore.instance.infodesk == null)
                SdkTestHost.Start(out _);                                 // a login needs the started SDK (infodesk, notice screen)
        }

        // The test users of the sign-in stand-ins, added to the data's users (other tests add theirs).
        static void Merge(JsonObject root, string key, string users)
        {
            if (!(root[key] is JsonObject all)) root[key] = all = new JsonObject();
            foreach (var user in JsonNode.Parse(users).AsObject().ToList())
                if (all[user.Key] == null) all[user.Key] = user.Value.DeepClone();
        }

        /// <summary>Runs frames until the condition holds, closing the notices a login shows on the way.</summary>
        protected static bool Frames(Func<bool> until) => SdkTestHost.Frames(() =>
        {
            var notices = StandInGUI.Controls.FirstOrDefault(c => c.owner is Impl.Unity.KGApplication.StartUI && c.text == "OK");
            if (notices != null && notices.owner != closed)
            {
                closed = notices.owner;
                StandInGUI.Press("OK");
            }
            return until();
        });

        static object closed;

        public virtual void Dispose()
        {
            if (!KGSession.isLoggedIn) return;
            Impl.NZResult done = null;
            Impl.KGSession.Logout(r => done = r);
            SdkTestHost.Frames(() => done != null);
        }

        protected static KGPlayers Store => KGPlayers.Of(SdkTestHost.Server.Data);

        protected static T Wait<T>(Func<T> answer) where T : class
        {
            Assert.True(Frames(() => answer() != null), "no answer");
            return answer();
        }

        /// <summary>Presses the button under the Layer of the screen (a prefab clone) once it is shown.</summary>
        protected static void Press(string screen, string button)
        {
            Assert.True(Frames(() => GameObject.Find(screen + "(Clone)") != null), "no " + screen);
            GameObject.Find(screen + "(Clone)").transform.Find("Layer").Find(button).GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>Signs the user in on the page the SDK opened (the last Application.OpenURL) and returns what it shows.</summary>
        protected static string SignIn(string url, string id, string password)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", id }, { "password", password } });
            using (var response = browser.PostAsync(url, form).GetAwaiter().GetResult())
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        /// <summary>The access-token screen of the Obnenix login: signs in on the login page and pastes its auth info.</summary>
        protected static void PasteObnenixAuthInfo(string user) =>
            PasteAuthInfo(SignIn(SdkTestHost.Server.Url + "/kg-obnenix/login?appKey=test-js-key", user, user + "-pw"));

        /// <summary>Pastes the text into the access-token screen once it is shown and confirms.</summary>
        protected static void PasteAuthInfo(string authInfo)
        {
            Assert.True(Frames(() => GameObject.Find("KGIdpAccessTokenInputUI(Clone)") != null), "no access-token screen");
            var layer = GameObject.Find("KGIdpAccessTokenInputUI(Clone)").transform.Find("Layer");
            layer.Find("AccessTokenInputField").GetComponent<InputField>().text = authInfo;
            layer.Find("ConfirmButton").GetComponent<Button>().onClick.Invoke();
        }

        protected static KGResult GuestLogin()
        {
            KGResult result = null;
            KGSession.Login(r => result = r);
            Press("KGLoginUI", "GuestButton");
            return Wait(() => result);
        }

        protected static KGResult ObnenixLogin(string user)
        {
            KGResult result = null;
            KGSessionForCustomUI.Login(KGIdpCode.Obnenix, r => result = r);
            PasteObnenixAuthInfo(user);
            return Wait(() => result);
        }

        /// <summary>The game's next start: the session closed (as when the game quit), then KGSession.Start.</summary>
        protected static KGResult Restart(out bool authorized)
        {
            KGSession.Pause(_ => { });
            SdkTestHost.Frames(() => false, 100);
            KGResult result = null;
            bool isAuthorized = false;
            KGSession.Start((r, a) => { result = r; isAuthorized = a; });
            Wait(() => result);
            authorized = isAuthorized;
            return result;
        }

        protected static void Logout()
        {
            KGResult result = null;
            KGSession.Logout(r => result = r);
            Press("KGLogoutUI", "LogoutButton");
            Assert.Equal(200, Wait(() => result).code);
        }

        /// <summary>The player of the Obnenix user (who logs in once for it), left logged out.</summary>
        protected static string PlayerOf(string user)
        {
            Assert.Equal(200, ObnenixLogin(user).code);
            var playerId = KGLocalPlayer.currentPlayer.playerId;
            Logout();
            return playerId;
        }
    }
}
