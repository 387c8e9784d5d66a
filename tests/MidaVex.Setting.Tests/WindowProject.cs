using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MidaVex.Setting.UI;
using PlatformServer;
using UnityEditor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using Xunit;

namespace MidaVex.Setting.Tests
{
    // A temporary project in edit mode with no window open, its downloads and infodesk on the stand-in platform server
    // (the shipped data file, with its download folder), and the Editor's log kept.
    internal sealed class WindowProject : IDisposable
    {
        static readonly Lazy<StandInServer> server = new Lazy<StandInServer>(() =>
            StandInServer.Start(0, Path.Combine(TempProject.Root, "stubs", "PlatformServer", "data.json")));

        public readonly TempProject Project = new TempProject();
        public readonly List<string> Log = new List<string>();

        public WindowProject()
        {
            EditorApplication.isPlaying = false;
            foreach (var window in EditorStandIn.OpenWindows.ToList()) window.Close();
            var downloads = server.Value.Url + "/downloads/";
            EditorPrefs.SetString("MidaVex_DownloadBaseUrl", downloads);
            StandInNetwork.Redirect("https://dl.google.com/firebase/sdk/unity/dotnet4/", downloads);
            Project.Config.core.localServerUrl = server.Value.Url;
            Application.logMessageReceived += Keep;
        }

        void Keep(string message, string stackTrace, LogType type) { lock (Log) Log.Add(message); }

        public bool Logged(string text) { lock (Log) return Log.Any(l => l.Contains(text)); }

        /// <summary>The welcome screen opened from the menu, once its panels are built, showing the guide in <paramref name="language"/>.</summary>
        public VisualElement Welcome(string language = "en")
        {
            EditorApplication.ExecuteMenuItem("MidaVex/Welcome Screen");
            var root = EditorStandIn.OpenWindows.OfType<MidaVexWelcomeScreen>().Single().rootVisualElement;
            Assert.True(Until(() => Shows(root, "Button [Close]")), EditorPanels.Describe(root));
            EditorPanels.Set(root, "Language", language);
            Assert.True(Until(() => Shows(root, language == "en" ? "- Getting Started" : "- 시작하기")), EditorPanels.Describe(root));
            return root;
        }

        /// <summary>The Inspector of the configuration, selected from the menu.</summary>
        public VisualElement Inspector()
        {
            EditorApplication.ExecuteMenuItem("MidaVex/Configure SDK");
            return EditorPanels.Inspector;
        }

        public static bool Shows(VisualElement root, string line) =>
            EditorPanels.Describe(root).Split('\n').Any(l => l.Trim() == line);

        public static bool Until(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                StandInHost.Step();
                Thread.Sleep(2);
            }
            return true;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Keep;
            foreach (var window in EditorStandIn.OpenWindows.ToList()) window.Close();
            Selection.activeObject = null;
            AssetDatabase.SaveAssets(); // edits left unsaved would be written after the folder is gone
            Project.Dispose();
        }
    }
}
