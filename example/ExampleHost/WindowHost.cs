using System;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;

namespace ExampleHost
{
    /// <summary>
    /// The user in front of the Editor's windows (setting tools, MidaVex.Setting): prints a window or the Inspector as its element
    /// tree shows it, clicks buttons, changes fields and chooses guide pages by the label shown, then lets the Editor
    /// run until the window settles (downloads arrive, windows open and close).
    /// A window is named by its class or title ("MidaVexWelcomeScreen", "Inspector"); without a name, the window last
    /// shown or acted on (or opened by the last action), else the last opened window, else the Inspector.
    /// </summary>
    public partial class Globals
    {
        /// <summary>Where the editor tools download their files: the stand-in platform server's download folder, e.g.
        /// "http://127.0.0.1:5080/downloads" (EditorPrefs MidaVex_DownloadBaseUrl; the public Unity package host is sent there too).</summary>
        public void Downloads(string url)
        {
            EditorPrefs.SetString("MidaVex_DownloadBaseUrl", url);
            StandInNetwork.Redirect("https://dl.google.com/firebase/sdk/unity/dotnet4/", url.TrimEnd('/') + "/");
        }

        /// <summary>The open editor windows.</summary>
        public string[] Windows() => EditorStandIn.OpenWindows.Select(w => w.GetType().Name).ToArray();

        /// <summary>Prints the window (see the class note for the name), or only its foldout or field <paramref name="group"/>.</summary>
        public void Show(string window = null, string group = null)
        {
            Settle();
            var (name, root) = Panel(window);
            current = name;
            if (group != null) root = EditorPanels.Group(root, group);
            Console.WriteLine($"[window {name}{(group == null ? "" : ": " + group)}]{Environment.NewLine}{EditorPanels.Describe(root)}");
        }

        /// <summary>Shows the Inspector for the selected object (e.g. after Menu("MidaVex/Configure SDK")) and prints it.</summary>
        public void Inspector()
        {
            Panel("Inspector");
            Show("Inspector");
        }

        /// <summary>Clicks the button with this text ("Group/Text" for one inside a foldout or field).</summary>
        public void Click(string text, string window = null) => Act(window, root => EditorPanels.Click(root, text));

        /// <summary>Changes the field with this label: text, number, enum name, true/false, or a dropdown choice.</summary>
        public void Set(string label, object value, string window = null) =>
            Act(window, root => EditorPanels.Set(root, label, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));

        /// <summary>Chooses the page with this title in the window's guide tree.</summary>
        public void Guide(string title, string window = null) => Act(window, root => EditorPanels.Choose(root, title));

        // The window last shown or acted on; a window that an action opens becomes the current one.
        static string current;

        void Act(string window, Action<VisualElement> action)
        {
            Settle();
            var (name, root) = Panel(window);
            current = name;
            var before = EditorStandIn.OpenWindows.ToList();
            action(root);
            if (EditorStandIn.OpenWindows.FirstOrDefault(w => !before.Contains(w)) is EditorWindow opened) current = opened.GetType().Name;
            Settle();
        }

        (string name, VisualElement root) Panel(string window)
        {
            window ??= current == "Inspector" || EditorStandIn.OpenWindows.Any(w => w.GetType().Name == current) ? current
                : EditorStandIn.OpenWindows.Count > 0 ? EditorStandIn.OpenWindows.Last().GetType().Name : "Inspector";
            if (window == "Inspector")
                return ("Inspector", EditorPanels.Inspector ?? throw new InvalidOperationException("nothing selected"));
            var found = EditorStandIn.OpenWindows.LastOrDefault(w => w.GetType().Name == window || w.titleContent?.text == window)
                ?? throw new ArgumentException($"no window '{window}' open ({string.Join(", ", Windows())})");
            return (found.GetType().Name, found.rootVisualElement);
        }

        // Runs frames until the windows stop changing: downloads answered, windows opened or closed (at most 10 s).
        static void Settle()
        {
            string Snapshot() => string.Join("|", EditorPanels.Panels.Select(EditorPanels.Describe)) + EditorStandIn.OpenWindows.Count;
            var previous = Snapshot();
            var quiet = 0;
            for (var i = 0; i < 100 && quiet < 3; i++)
            {
                Program.RunFrames(0.1f);
                var now = Snapshot();
                quiet = now == previous ? quiet + 1 : 0;
                previous = now;
            }
        }
    }
}
