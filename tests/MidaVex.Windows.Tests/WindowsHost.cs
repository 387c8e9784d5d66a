using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MidaVex.API;
using MidaVex.Security.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidaVex.Windows.Tests
{
    // Runs the example's Windows game project (editor.useWindowsSdk) with the MidaVex.Windows stand-in loaded. This is set
    // before the first SDK call, because BrokerManager keeps the broker it picks first. Acts on screens as the player does.
    internal static class WindowsHost
    {
        // Not a field of this class: a log line from another thread must not wait for this class's initialization.
        static class Inbox { public static readonly List<string> Lines = new List<string>(); }
        static List<string> log => Inbox.Lines;

        static WindowsHost()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "MidaVex.sln"))) root = Path.GetDirectoryName(root);
            StandInHost.ProjectFolder = Path.Combine(root, "example", "WindowsGameProject");
            Assembly.Load("MidaVex.Windows");
            Application.logMessageReceived += (message, stackTrace, type) => { lock (Inbox.Lines) Inbox.Lines.Add(message); };
            MILATRAApplication.InitSDK();
        }

        public static void Start() { }

        public static void Frames(int count = 3)
        {
            for (var i = 0; i < count; i++) StandInHost.Step();
        }

        // The active screens, oldest first (a stacked popup comes after the screen it covers).
        public static List<MonoBehaviour> Screens() =>
            SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>())
                .Where(b => b is BaseUI || b is Payment.UI.ProcessingPopupUI).ToList();

        public static string ScreenNames() => string.Join("+", Screens().Select(s => s.GetType().Name));

        public static string Text(string path) => Find(path).GetComponents<TMP_Text>().First().text;

        public static void Press(string path)
        {
            Find(path).GetComponents<Button>().First().onClick.Invoke();
            Frames();
        }

        public static void Type(string path, string text)
        {
            var field = Find(path).GetComponents<TMP_InputField>().First();
            foreach (var c in text) field.Type(c);
        }

        // Taps the keys that show these digits on the newest keypad screen (key[i] is on panel i, key[9] on panel 10).
        public static void Keys(string digits)
        {
            foreach (var digit in digits)
            {
                var screen = Screens().Last(s => s is InputPasswordUI || s is SetPasswordUI);
                var keypads = (IList)Field(Field(screen, "uiData"), "keypad");
                var shown = keypads.Count > 1 && ((string)Field(screen, "password")).Length >= 6 ? 1 : 0;
                var index = ((string)Field(keypads[shown], "key")).IndexOf(digit);
                Panel(screen, index < 9 ? index : 10).onClick.Invoke();
            }
        }

        public static Button Panel(MonoBehaviour screen, int panel) =>
            screen.transform.Find("Canvas/MainLayout/ContentLayout_EN/Keypad/GridLayout").GetChild(panel).GetComponents<Button>().First();

        public static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

        public static string[] LogFrom(int start)
        {
            lock (log) return log.Skip(start).ToArray();
        }

        public static int LogCount { get { lock (log) return log.Count; } }

        public static string VerificationCode()
        {
            lock (log)
                return log.Select(m => Regex.Match(m, @"verification code is (\d+)")).Last(m => m.Success).Groups[1].Value;
        }

        // An active object whose path from its root ends with the given path; the newest one if several do.
        internal static GameObject Find(string path)
        {
            var found = SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => Paths(g.transform, g.name)).LastOrDefault(p => ("/" + p.path).EndsWith("/" + path)).t;
            return found?.gameObject ?? throw new ArgumentException($"nothing at {path}; screens: {ScreenNames()}");
        }

        static IEnumerable<(Transform t, string path)> Paths(Transform t, string path) =>
            new[] { (t, path) }.Concat(t.Cast<Transform>().Where(c => c.gameObject.activeInHierarchy).SelectMany(c => Paths(c, path + "/" + c.name)));
    }
}
