using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>
    /// The game data of the leaderboard, mailbox, coupon and promotion tests (added to the test server's app), new guest
    /// players logged in through Midavex.Impl, and the user's hands on the legacy uGUI screens.
    /// </summary>
    static class KGGameWorld
    {
        public const string AppId = "900001";
        static readonly HttpClient http = new HttpClient();

        static KGGameWorld()
        {
            // Midavex.Impl sends each session request from a thread-pool work item: a pool that is still growing would
            // hold a send back for a second or more
            System.Threading.ThreadPool.GetMinThreads(out var workers, out var ports);
            System.Threading.ThreadPool.SetMinThreads(Math.Max(workers, 16), ports);
            var app = SdkTestHost.Server.Data.App(AppId);
            app["leaderboards"] = JsonNode.Parse(@"{ ""kg-job"": {}, ""kg-friends"": {}, ""kg-http"": {}, ""kg-desc"": { ""sortingType"": ""DESC"" }, ""kg-asc"": { ""sortingType"": ""ASC"" } }");
            app["mailbox"] = JsonNode.Parse(@"[ { ""title"": ""Welcome"", ""body"": ""A starter pack"", ""items"": [ { ""itemId"": ""w1"", ""itemCode"": ""gem"", ""quantity"": 100 } ] } ]");
            app["coupons"] = JsonNode.Parse(@"{
  ""KG-JOB"": { ""title"": ""Coupon gift"", ""items"": [ { ""itemId"": ""c1"", ""itemCode"": ""gold"", ""quantity"": 500 } ] },
  ""KG-USED"": { ""items"": [] }, ""KG-LATE"": { ""endTime"": 1000 }, ""KG-EARLY"": { ""beginTime"": 99999999999999 },
  ""KG-SHORT"": { ""title"": ""Gone soon"", ""validDays"": -1 }, ""KG-JOB-PAGE"": { ""title"": ""Page gift"" } }");
            app["promotions"] = JsonNode.Parse(@"[
  { ""seq"": 101, ""name"": ""Festival"", ""popup"": ""starting"", ""applyType"": ""show"", ""linkUrl"": ""midavexlink://event/101"",
    ""horizontalImageUrl"": ""/downloads/none.png"", ""title"": ""Festival gift"", ""items"": [ { ""itemId"": ""p1"", ""itemCode"": ""gem"", ""quantity"": 20 } ] },
  { ""seq"": 102, ""name"": ""New hero"", ""popup"": ""starting"", ""applyType"": ""click"", ""linkUrl"": ""midavexlink://hero/102"" },
  { ""seq"": 103, ""name"": ""News"", ""popup"": ""starting"", ""applyType"": ""none"" },
  { ""seq"": 104, ""name"": ""Later"", ""popup"": ""starting"", ""applyType"": ""show"", ""beginTime"": 99999999999999 },
  { ""seq"": 105, ""name"": ""Over"", ""popup"": ""starting"", ""applyType"": ""show"", ""endTime"": 1000 },
  { ""seq"": 106, ""name"": ""Other store"", ""popup"": ""starting"", ""applyType"": ""show"", ""markets"": [ ""appStore"" ] },
  { ""seq"": 107, ""name"": ""Goodbye"", ""popup"": ""ending"", ""applyType"": ""none"" } ]");
        }

        /// <summary>Starts the SDK and logs in a new guest (a device of its own): a player with nothing yet.</summary>
        public static string NewPlayer()
        {
            SdkTestHost.Start(out _);
            var device = "kg-game-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var request = new HttpRequestMessage(HttpMethod.Post, SdkTestHost.Server.Url + "/kg/service/v3/device/accessToken/create")
            {
                Content = new StringContent(new JsonObject { ["deviceId"] = device }.ToJsonString(), Encoding.UTF8, "application/json"),
            };
            request.Headers.Add("appId", AppId);
            request.Headers.Add("appSecret", "secret-1");
            var token = (string)JsonNode.Parse(http.SendAsync(request).Result.Content.ReadAsStringAsync().Result)["accessToken"];
            Impl.NZResult result = null;
            Impl.KGSession.Login(Impl.KGIdpProfile.CreateDeviceAccount(device, token), r => result = r);
            Assert.True(SdkTestHost.Frames(() => CloseNotices() && result != null));   // the login shows the app's notices again
            Assert.Equal(200, result.code);
            return KGLocalPlayer.currentPlayer.playerId;
        }

        static bool CloseNotices()
        {
            if (StandInGUI.Controls.Any(c => c.kind == "button" && c.text == "OK"))
                StandInGUI.Press("OK");
            return true;
        }

        /// <summary>Logs the player out, so that the next test starts without one.</summary>
        public static void LogOut()
        {
            if (!Impl.KGSession.isLoggedIn)
                return;
            Impl.NZResult result = null;
            Impl.KGSession.Logout(r => result = r);
            SdkTestHost.Frames(() => result != null);
        }

        /// <summary>Runs the call and frames until its callback gave a value.</summary>
        public static T Answer<T>(Action<Action<T>> call) where T : class
        {
            T answer = null;
            call(a => answer = a);
            Assert.True(SdkTestHost.Frames(() => answer != null), "no answer");
            return answer;
        }

        /// <summary>The newest screen of that prefab on the scene, or null.</summary>
        public static GameObject Screen(string prefab) =>
            SceneManager.GetActiveScene().GetRootGameObjects().LastOrDefault(g => g.activeInHierarchy && g.name == prefab + "(Clone)");

        public static GameObject WaitForScreen(string prefab)
        {
            Assert.True(SdkTestHost.Frames(() => Screen(prefab) != null), "no " + prefab);
            return Screen(prefab);
        }

        public static void Press(GameObject screen, string path) => screen.transform.Find(path).GetComponent<Button>().onClick.Invoke();

        /// <summary>The coupon screen: types the code and confirms; answers the result, or the error the message box shows.</summary>
        public static (KGResult result, string error) UseCoupon(string code)
        {
            KGResult result = null;
            KGCoupon.ShowCouponPopup(r => result = r);
            var screen = WaitForScreen("KGCouponUI");
            screen.transform.Find("Layer/InputField").GetComponent<InputField>().text = code;
            Press(screen, "Layer/ConfirmButton");
            Assert.True(SdkTestHost.Frames(() => result != null || Screen("KGMessageBoxWithOneButtonUI") != null));
            if (result != null)
                return (result, null);
            var box = Screen("KGMessageBoxWithOneButtonUI");
            var error = box.transform.Find("Layer/Contents").GetComponent<Text>().text;
            Press(box, "Layer/CloseButton");
            Press(screen, "Layer/CancelButton");
            Assert.True(SdkTestHost.Frames(() => result != null));
            return (result, error);
        }
    }
}
