/*
 * Runs the SDK's public calls on the desktop, where they pass through the Impl layer to the server
 * set up by SdkTestHost. The tests cover the start flow with its notice screen, keeping a single
 * SDK object, and app options and system values read from the infodesk and the desktop. They also
 * cover the internal API helpers, configuration overrides, and pause and resume without a login.
 */
using System.Linq;
using Midavex.Internal;
using UnityEngine;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>The SDK's jobs on the desktop, through Midavex.Impl and the stand-in server.</summary>
    public class JobTests
    {
        public JobTests() { SdkTestHost.Init(); }

        [Fact]
        public void Start_ShowsTheNoticesThroughTheStartUI_AndAnswersNotAuthorizedBeforeLogin()
        {
            KGResult result = null;
            bool isAuthorized = true;
            // Notices left open by an earlier start would already show an OK button and satisfy
            // the wait below, so they are closed before this start.
            SdkTestHost.CloseLeftoverNotices();
            KGSession.Start((r, authorized) => { result = r; isAuthorized = authorized; });
            Assert.True(SdkTestHost.Frames(() => StandInGUI.Controls.Any(c => c.kind == "button" && c.text == "OK")));
            Assert.Contains(StandInGUI.Controls, c => c.kind == "label" && c.text.Contains("Double XP all weekend!"));
            // The checks need Start to have created the MelvaVioDK object with both components and
            // a KGInternalMono object.
            Assert.NotNull(GameObject.Find("MelvaVioDK").GetComponent<KGApplication>());
            Assert.NotNull(GameObject.Find("MelvaVioDK").GetComponent<KGRetain>());
            Assert.NotNull(GameObject.Find("KGInternalMono"));
            Assert.Null(result);                       // the answer waits for the notices to be closed

            StandInGUI.Press("OK");
            Assert.True(SdkTestHost.Frames(() => result != null));
            Assert.Equal(200, result.code);
            // The start succeeded, but with no login the second callback argument reports not
            // authorized.
            Assert.False(isAuthorized);
        }

        [Fact]
        public void Initialize_KeepsOneSdkObject()
        {
            // The second Initialize must reuse the first object, so the scene holds exactly one
            // KGApplication.
            KGApplication.Initialize();
            KGApplication.Initialize();
            Assert.Single(Object.FindObjectsOfType(typeof(KGApplication)));
        }

        [Fact]
        public void AppOption_ReadsTheInfodeskOfTheServer()
        {
            SdkTestHost.Start(out _);
            Assert.False(KGAppOption.isInReview);
            Assert.Equal("game.example:7001", KGAppOption.gameServerAddress);
            Assert.Equal("https://cdn.example", KGAppOption.cdnAddress);
            // GetValue returns the option as a string, "4" here, and null for a key the infodesk
            // lacks.
            Assert.Equal("4", KGAppOption.GetValue("maxPartySize"));
            Assert.Null(KGAppOption.GetValue("noSuchOption"));
        }

        [Fact]
        public void System_GettersAnswerFromTheDesktop()
        {
            SdkTestHost.Start(out _);
            Assert.Equal("test-device", KGSystem.deviceId);
            Assert.Equal("KR", KGSystem.countryCode);
            Assert.Equal(Application.platform.ToString().ToLower(), KGSystem.osName);
            // On the desktop advertisingId is an empty string, not null.
            Assert.Equal("", KGSystem.advertisingId);
        }

        [Fact]
        public void InternalAPI_MembersServedOnTheDesktop()
        {
            PlayerPrefs.SetString("promotionShownHistory", "[1]");
            // DeleteSkipDataInLocalDevice removes the promotionShownHistory PlayerPrefs key set
            // just before.
            KGInternalAPI.DeleteSkipDataInLocalDevice();
            Assert.False(PlayerPrefs.HasKey("promotionShownHistory"));
            Assert.Equal(0L, KGInternalAPI.accessTokenExpiryTime);     // through the bridge: no login yet
            Assert.Equal("", KGInternalAPI.localPushToken);
            Assert.Equal(401, KGInternalAPI.CreateResult(401, "d", "m").code);
            // After a round trip through ObjectToJson and JsonToObject, the number comes back as
            // an int 7, because Assert.Equal with an int would not match a boxed long.
            Assert.Equal(7, KGInternalAPI.JsonToObject<System.Collections.Generic.Dictionary<string, object>>(KGInternalAPI.ObjectToJson(new { a = 7 }))["a"]);
        }

        [Fact]
        public void SetConfiguration_OverridesTheDesktopConfiguration_AndKeepsTheServerInfoAddresses()
        {
            try
            {
                // serverType is given in lower case and still maps to the Sandbox enum value.
                // infodeskUrl keeps pointing at the test server, so the override does not replace
                // that address.
                KGInternalApplication.SetConfiguration(new NZInternalConfiguration { appVersion = "1.0.1", serverType = "sandbox" });
                var configuration = KGApplication.configuration;
                Assert.Equal("1.0.1", configuration.appVersion);
                Assert.Equal(KGConfiguration.KGServerType.Sandbox, configuration.serverType);
                Assert.Equal(SdkTestHost.Server.Url + "/kg/v2/app", configuration["infodeskUrl"]);
            }
            finally
            {
                // Puts back the configuration values the other tests expect, because
                // KGApplication.configuration is shared by all of them.
                KGInternalApplication.SetConfiguration(new NZInternalConfiguration { appVersion = "1.0.0", serverType = "Real" });
            }
        }

        [Fact]
        public void PauseAndResume_AnswerSuccessWithoutALogin()
        {
            KGResult paused = null, resumed = null;
            KGSession.Pause(r => paused = r);
            KGSession.Resume(r => resumed = r);
            // Frames run until both callbacks have come, in whichever order they arrive.
            Assert.True(SdkTestHost.Frames(() => paused != null && resumed != null));
            Assert.Equal(200, paused.code);
            Assert.Equal(200, resumed.code);
        }
    }
}
