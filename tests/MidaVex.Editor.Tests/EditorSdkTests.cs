using System;
using System.Collections.Generic;
using System.Linq;
using MidaVex.API;
using MidaVex.Editor.Core.Util;
using UnityEditor;
using Xunit;

namespace MidaVex.Editor.Tests
{
    // The runtime's MILATRA* calls served by the editor SDK against the stand-in platform server.
    public class EditorSdkTests
    {
        /// <summary>
        /// The preference keys join the app id and an item: "900001_n1" for notice n1, and
        /// "900001_UpdateRecommend" for the update. The update is recommended because appVerStatus
        /// marks 1.0.0, the configured appVersion. Each value is the day of the last display as
        /// yyyyMMdd.
        /// </summary>
        [Fact]
        public void Start_LoadsInfodesk_SetsCountry_ShowsNotices()
        {
            using var host = new EditorHost();
            var result = host.InitAndStart();

            Assert.Equal(MILATRAResultCode.Success, result.Code);
            Assert.Equal("kr", MILATRASystem.CountryCode);
            // the daily notice was shown today, and so was the recommended update
            var today = DateTime.Today.ToString("yyyyMMdd");
            Assert.Equal(today, PreferenceUtil.GetString("Infodesk", "900001_n1", ""));
            Assert.Equal(today, PreferenceUtil.GetString("Infodesk", "900001_UpdateRecommend", ""));
        }

        /// <summary>
        /// With svcStatus "close", Start answers 9900 and play mode is left. The finally block sets
        /// isPlaying back to true, since EditorApplication is static and later tests share it.
        /// </summary>
        [Fact]
        public void Start_WithServiceClosed_FailsWithAppTerminate_AndLeavesPlayMode()
        {
            using var host = new EditorHost(serviceStatus: "close");
            try
            {
                var result = host.InitAndStart();

                Assert.Equal(9900, result.Code);
                Assert.True(EditorHost.Until(() => !EditorApplication.isPlaying));
            }
            finally
            {
                EditorApplication.isPlaying = true;
            }
        }

        /// <summary>
        /// Three hosts are used in turn. The first calls Start without InitSDK after the
        /// constructor cleared the configuration, giving NotInitialized. The second has a stopped
        /// server, giving ServerException. The third overrides the app id after the constructor set
        /// it, with "123" absent from the apps map, giving 404.
        /// </summary>
        [Fact]
        public void Start_Fails_BeforeInitSdk_ServerUnreachable_UnknownApp()
        {
            using (new EditorHost())
                Assert.Equal(MILATRAResultCode.NotInitialized,
                    EditorHost.Await<MILATRAResult>(cb => MILATRAApplication.Start(r => cb(r))).Code);

            using (var unreachable = new EditorHost(serverRunning: false))
                Assert.Equal(MILATRAResultCode.ServerException, unreachable.InitAndStart().Code);

            using var unknownApp = new EditorHost();
            MidaVex.Core.SdkGameObject.Config.core.appId = "123";
            Assert.Equal(404, unknownApp.InitAndStart().Code);
        }

        /// <summary>
        /// The device id must parse as a GUID and equal the value kept under Locale/deviceId. Both
        /// country codes come from geoCountry "kr".
        /// </summary>
        [Fact]
        public void SystemGetters_AnswerFromTheEditor()
        {
            using var host = new EditorHost();
            host.InitAndStart();

            Assert.True(Guid.TryParse(MILATRASystem.DeviceId, out _));
            Assert.Equal(MILATRASystem.DeviceId, PreferenceUtil.GetString("Locale", "deviceId", ""));
            Assert.Contains(MILATRASystem.NetworkType, new[] { "ethernet", "wifi", "unknown" });
            Assert.Equal(System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(), MILATRASystem.IsNetworkConnected);
            Assert.Equal("kr", MILATRASystem.CountryCode);
            Assert.Equal("kr", MILATRASystem.GeoCountryCode);
            Assert.Equal("en", MILATRASystem.LanguageCode);
            Assert.Equal(UnityEngine.SystemInfo.deviceModel, MILATRASystem.DeviceModel);
            Assert.False(string.IsNullOrEmpty(MILATRASystem.OsName));
        }

        /// <summary>
        /// The evaluation state holds because "1.0.0" is listed in evaluationVersions. The
        /// addresses and maxPartySize come from appOption, and an option that is absent answers an
        /// empty string, not null.
        /// </summary>
        [Fact]
        public void ApplicationGetters_AnswerFromTheInfodesk()
        {
            using var host = new EditorHost();
            host.InitAndStart();

            Assert.True(MILATRAApplication.IsEvaluationState);
            Assert.Equal("game.example:7001", MILATRAApplication.GameServerAddress);
            Assert.Equal("https://cdn.example", MILATRAApplication.CdnAddress);
            Assert.Equal(MILATRAAppUpdateStatus.UpdateRecommended, MILATRAApplication.AppUpdateStatus);
            Assert.Equal("https://market.example/900001", MILATRAApplication.MarketUrl);
            Assert.Equal("4", MILATRAApplication.OptionValue("maxPartySize"));
            Assert.Equal("", MILATRAApplication.OptionValue("missing"));
        }

        /// <summary>
        /// The "welcome" option holds an en and a ko text. "Welcome!" is the en entry, matching the
        /// language code "en" that the system getters report.
        /// </summary>
        [Fact]
        public void CustomOptionValue_ComesInTheSystemLanguage()
        {
            using var host = new EditorHost();
            host.InitAndStart();

            var result = EditorHost.Await<MILATRAResult<string>>(cb => MILATRAApplication.CustomOptionValue("welcome", r => cb(r)));

            Assert.Equal(MILATRAResultCode.Success, result.Code);
            Assert.Equal("Welcome!", result.Content);
        }

        /// <summary>
        /// Without a group in the configuration, the call fails with ClientException. After InitSDK
        /// with group-1 and its two apps, each entry's display name and option values come from
        /// that app's dataMap.
        /// </summary>
        [Fact]
        public void AppGroupInfos_ListsTheGroupsApps_AndFailsWithoutAGroup()
        {
            using var host = new EditorHost();
            MILATRAApplication.InitSDK();
            var single = EditorHost.Await<MILATRAResult<List<MILATRAAppInfo>>>(cb => MILATRAApplication.AppGroupInfos(r => cb(r)));
            Assert.Equal(MILATRAResultCode.ClientException, single.Code); // the handler's exception is answered at once

            var config = new MILATRAConfig();
            config.SetAppGroupInfos("group-1", new Dictionary<string, string> { { "900001", "s1" }, { "900002", "s2" } },
                "1.0.0", "googlePlay", MILATRAServerType.Local, MILATRALogLevel.Debug, MILATRATheme.Light);
            MILATRAApplication.InitSDK(config);
            var group = EditorHost.Await<MILATRAResult<List<MILATRAAppInfo>>>(cb => MILATRAApplication.AppGroupInfos(r => cb(r)));

            Assert.Equal(MILATRAResultCode.Success, group.Code);
            Assert.Equal(new[] { "900001", "900002" }, group.Content.Select(a => a.AppId));
            Assert.Equal(new[] { "Game One", "Game Two" }, group.Content.Select(a => a.DisplayName));
            Assert.Equal("Game Two", group.Content[1].OptionValue("displayName"));   // each app's data map
        }

        /// <summary>
        /// Start alone logs no player in, so there is no token and the expiry reads 0.
        /// </summary>
        [Fact]
        public void AccessTokenExpiryTime_IsZeroWithoutAPlayer()
        {
            using var host = new EditorHost();
            host.InitAndStart();

            Assert.Equal(0L, MidaVex.Internal.MILATRAInternal.AccessTokenExpiryTime);
        }

        /// <summary>
        /// A single Step is enough, because an unserved call is answered at once with NotSupported.
        /// The store country code is empty as well.
        /// </summary>
        [Fact]
        public void UnservedUri_AnswersNotSupportedAtOnce()
        {
            using var host = new EditorHost();
            MILATRAApplication.InitSDK();
            MILATRAResult result = null;
            MILATRAApplication.Pause(r => result = r);
            UnityEngine.StandInHost.Step();

            Assert.Equal(MILATRAResultCode.NotSupported, result.Code);
            Assert.Equal("", MILATRASystem.StoreCountryCode);
        }
    }
}
