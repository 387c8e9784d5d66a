using System;
using System.IO;
using MidaVex.API;
using MidaVex.Core;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK;
using PlatformServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidaVex.Editor.Tests
{
    // The example's game project in the Unity stand-in, with the editor SDK pointed at a stand-in platform server
    // started here on a free port, and fresh editor preferences for each test.
    internal sealed class EditorHost : IDisposable
    {
        /// <summary>
        /// Matches the "900001" key in the app data, so the data of the first app is the one this
        /// app reads.
        /// </summary>
        public const string AppId = "900001";

        // App data of the stand-in: two apps in one group; {0} is the service status of the first.
        const string DataTemplate = @"{{
  ""geoCountry"": ""kr"",
  ""sdk"": {{ ""sessionTimeout"": 5, ""heartbeatInterval"": 60000 }},
  ""apps"": {{
    ""900001"": {{
      ""svcStatus"": ""{0}"",
      ""appVerStatus"": {{ ""1.0.0"": ""updateRecommended"" }},
      ""evaluationVersions"": [ ""1.0.0"" ],
      ""marketUrl"": ""https://market.example/900001"",
      ""supportedFeatures"": [ ""urgentNotice"", ""notice"" ],
      ""appOption"": {{ ""gameServerAddr"": ""game.example:7001"", ""cdnAddr"": ""https://cdn.example"", ""maxPartySize"": ""4"" }},
      ""customOption"": {{ ""welcome"": {{ ""en"": ""Welcome!"", ""ko"": ""환영"" }} }},
      ""notices"": [ {{ ""noticeId"": ""n1"", ""msg"": ""Hello"", ""displayRule"": ""daily"", ""actionOnClose"": ""none"", ""noticeType"": ""notice"" }} ],
      ""dataMap"": {{ ""displayName"": ""Game One"" }}
    }},
    ""900002"": {{ ""dataMap"": {{ ""displayName"": ""Game Two"" }} }}
  }},
  ""appGroups"": {{ ""group-1"": [ ""900001"", ""900002"" ] }}
}}";

        static readonly string Root = FindRoot();
        /// <summary>
        /// A new GUID per host keeps each test's preferences and data file apart from every other
        /// test.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "midavex-editor-tests", Guid.NewGuid().ToString("N"));

        public StandInServer Server { get; }

        public EditorHost(string serviceStatus = "open", bool serverRunning = true, string data = null)
        {
            StandInHost.ProjectFolder = Path.Combine(Root, "example", "GameProject");
            Directory.CreateDirectory(folder);
            PreferenceUtil.Root = Path.Combine(folder, "prefs");
            var dataFile = Path.Combine(folder, "data.json");
            // Caller data replaces the template entirely. Otherwise serviceStatus fills {0}, and
            // the doubled braces come out as single JSON braces.
            File.WriteAllText(dataFile, data ?? string.Format(DataTemplate, serviceStatus));
            // Port 0 lets the server take a free port, and Server.Url then carries that port into
            // the configuration below.
            Server = StandInServer.Start(0, dataFile);
            SdkGameObject.Config.core.serverType = MidaVex.Core.Unity.Configuration.ServerType.Local;
            SdkGameObject.Config.core.localServerUrl = Server.Url;
            SdkGameObject.Config.core.appId = AppId;
            SdkGameObject.Config.core.appVersion = "1.0.0";
            // The server is started and then stopped, so the configured URL points at a port where
            // nothing answers.
            if (!serverRunning)
                Server.Dispose();
            // A new Editor session: the editor SDK has not been initialized.
            typeof(SdkManager).GetProperty("Configuration").SetValue(LazySingleton<SdkManager>.Instance, null);
        }

        /// <summary>
        /// The callback only stores the answer, and the wait loop steps the host until it arrives.
        /// A null answer counts as none, so it fails with "no answer" after the timeout, as does no
        /// answer at all.
        /// </summary>
        public static T Await<T>(Action<Action<T>> call, double seconds = 10) where T : class
        {
            T result = null;
            call(r => result = r);
            Assert.True(Until(() => result != null, seconds), "no answer");
            return result;
        }

        public static bool Until(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end)
            {
                StandInHost.Step();
                System.Threading.Thread.Sleep(5);
            }
            return condition();
        }

        /// <summary>
        /// InitSDK has to come first; Start without it answers NotInitialized, as the tests show.
        /// </summary>
        public MILATRAResult InitAndStart()
        {
            MILATRAApplication.InitSDK();
            return Await<MILATRAResult>(cb => MILATRAApplication.Start(r => cb(r)));
        }

        public void Dispose()
        {
            Server.Dispose();
            // An IOException while deleting is ignored, so leftover files do not fail a test that
            // already passed.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MidaVex.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
