using System;
using System.IO;
using System.Linq;
using System.Threading;
using Midavex.Base.Unity;
using Midavex.SDK;
using PlatformServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Midavex.SDK.Tests
{
    /// <summary>
    /// One Unity-like host for every test: a game project in a temporary folder whose SDK settings (KGSharedData) point
    /// the older generation at a stand-in platform server started here, and the SDK objects created once.
    /// </summary>
    static class SdkTestHost
    {
        const string Data = @"{
  ""geoCountry"": ""kr"",
  ""sdk"": { ""sessionTimeout"": 5, ""heartbeatInterval"": 60000 },
  ""apps"": { ""900001"": {
    ""appSecret"": ""secret-1"", ""svcStatus"": ""open"", ""appVerStatus"": { ""1.0.0"": ""noNeedToUpdate"" }, ""verRecent"": ""1.0.0"",
    ""marketUrl"": ""https://market.example/900001"", ""serverConnectionType"": ""wss"", ""supportedFeatures"": [ ""urgentNotice"", ""notice"" ],
    ""appOption"": { ""gameServerAddr"": ""game.example:7001"", ""cdnAddr"": ""https://cdn.example"", ""maxPartySize"": ""4"" },
    ""notices"": [ { ""noticeId"": ""n1"", ""msg"": ""Double XP all weekend!"", ""link"": ""https://example.test/n1"", ""displayRule"": ""always"", ""noticeType"": ""notice"" } ]
  } }
}";

        public static readonly StandInServer Server;
        static KGResult startResult;
        static bool startAuthorized;

        static SdkTestHost()
        {
            // Each session request checks websocket-sharp's IsAlive, which blocks a pool thread until the pong is read, and the
            // read needs a pool thread too: with the default pool (one thread a core) the requests of the timer tests stall for seconds.
            ThreadPool.GetMinThreads(out var workers, out var ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), ports);
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "midavex-sdk-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "data.json"), Data);
            Server = StandInServer.Start(0, Path.Combine(folder, "data.json"));
            var resources = Directory.CreateDirectory(Path.Combine(folder, "Assets", "Resources")).FullName;
            File.WriteAllText(Path.Combine(resources, "KGSharedData.json"), @"{
  ""configuration"": { ""appId"": ""900001"", ""appSecret"": ""secret-1"", ""appVersion"": ""1.0.0"", ""market"": ""googlePlay"",
    ""serverType"": ""Real"", ""debugLevel"": ""Error"",
    ""serverInfo"": { ""infodeskUrl"": """ + Server.Url + @"/kg/v2/app"", ""openApiUrl"": """ + Server.Url + @"/kg"",
      ""sessionUrl"": """ + Server.Url.Replace("http://", "ws://") + @"/session"", ""obnenixLoginPageUrl"": """ + Server.Url + @"/kg-obnenix/login"",
      ""obnenixKapiUrl"": """ + Server.Url + @"/kg-obnenix/"", ""obnenixKauthUrl"": """ + Server.Url + @"/kg-obnenix/"",
      ""obnenixGameApiUrl"": """ + Server.Url + @"/kg-obnenix/"", ""obnenixGameKapiUrl"": """ + Server.Url + @"/kg-obnenix/"", ""obnenixUploadUrl"": """ + Server.Url + @"/kg-obnenix"" } },
  ""editorSDKConfiguration"": { ""useObnenixEditorLogin"": false, ""javascriptKey"": ""test-js-key"", ""useCustomDeviceKey"": true, ""deviceKey"": ""test-device"" }
}");
            File.WriteAllText(Path.Combine(resources, "FacebookSettings.asset"), @"{ ""appIds"": [ ""test-fb-app"" ], ""graphUrl"": """ + Server.Url + @"/kg-facebook/"" }");
            StandInHost.ProjectFolder = folder;
            KGApplication.Initialize();
        }

        /// <summary>Makes the calling (test) thread Unity's main thread.</summary>
        public static void Init()
        {
            KGAsyncManager.mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>Runs frames until the condition holds (or 30 s pass, a deadline a loaded machine meets).</summary>
        public static bool Frames(Func<bool> until, int timeoutMs = 30000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!until())
            {
                if (DateTime.UtcNow > deadline) return false;
                StandInHost.Step();
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>Closes the start UI's notices that an earlier test's timer left open, so a Start presses its own.</summary>
        public static void CloseLeftoverNotices()
        {
            foreach (Component stale in UnityEngine.Object.FindObjectsOfType(typeof(Midavex.Impl.Unity.KGApplication.StartUI)))
                UnityEngine.Object.Destroy(stale.gameObject);
            Frames(() => false, 20);
        }

        /// <summary>KGSession.Start: closes the start UI's notices with OK and waits for the answer.</summary>
        public static KGResult Start(out bool authorized)
        {
            startResult = null;
            CloseLeftoverNotices();
            KGSession.Start((result, isAuthorized) => { startResult = result; startAuthorized = isAuthorized; });
            Assert.True(Frames(() => StandInGUI.Controls.Any(c => c.kind == "button" && c.text == "OK")), "no start UI");
            StandInGUI.Press("OK");
            Assert.True(Frames(() => startResult != null), "no answer to Start");
            authorized = startAuthorized;
            return startResult;
        }
    }
}
