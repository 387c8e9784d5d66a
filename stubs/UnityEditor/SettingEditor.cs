// Stand-in for the Unity Editor members the setting tools (MidaVex.Setting) call: editor callbacks and paths, menu items, prefs,
// session state, dialogs, selection, build targets and player settings, and the build callback interfaces.
// Prefs are kept in <project>/Library/EditorPrefs.json; dialogs print and take their answer from EditorStandIn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        public MenuItem(string itemName) { menuItem = itemName; }
    }

    public static partial class EditorApplication
    {
        public delegate void CallbackFunction();

        public static CallbackFunction delayCall;
        public static CallbackFunction update;

        public static double timeSinceStartup => Time.realtimeSinceStartup;

        // The stand-in's install folder (EditorData next to this assembly) holds the few engine files the tools copy.
        public static string applicationContentsPath => Path.Combine(AppContext.BaseDirectory, "EditorData");
        public static string applicationPath => Path.Combine(applicationContentsPath, "Unity.exe");

        /// <summary>Runs the static method marked [MenuItem(menuItemPath)]; false when no such menu item exists.</summary>
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            // Only static [MenuItem] methods in the editor assemblies are found, so built-in
            // Editor menu paths return false here, unlike Unity, which also runs its own menus.
            var method = EditorStandIn.Types()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttributes<MenuItem>().Any(a => a.menuItem == menuItemPath));
            if (method == null) return false;
            Debug.Log($"[Editor] menu {menuItemPath}");
            EditorStandIn.Invoke(method, null, null);
            return true;
        }
    }

    public static class EditorPrefs
    {
        static string File_ => Path.Combine(StandInHost.ProjectFolder, "Library", "EditorPrefs.json");

        static Dictionary<string, JsonElement> Load() =>
            File.Exists(File_) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(File_)) : new Dictionary<string, JsonElement>();

        static void Save(string key, object value)
        {
            var prefs = Load();
            prefs[key] = JsonSerializer.SerializeToElement(value);
            Directory.CreateDirectory(Path.GetDirectoryName(File_));
            File.WriteAllText(File_, JsonSerializer.Serialize(prefs, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static bool GetBool(string key, bool defaultValue = false) => Load().TryGetValue(key, out var v) ? v.GetBoolean() : defaultValue;
        public static void SetBool(string key, bool value) => Save(key, value);
        public static string GetString(string key, string defaultValue = "") => Load().TryGetValue(key, out var v) ? v.GetString() : defaultValue;
        public static void SetString(string key, string value) => Save(key, value);
    }

    /// <summary>Values kept for this Editor session only (one host run).</summary>
    public static class SessionState
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static bool GetBool(string key, bool defaultValue) => values.TryGetValue(key, out var v) ? (bool)v : defaultValue;
        public static void SetBool(string key, bool value) => values[key] = value;
    }

    public static partial class EditorUtility
    {
        public static bool DisplayDialog(string title, string message, string ok) => DisplayDialog(title, message, ok, "");

        public static bool DisplayDialog(string title, string message, string ok, string cancel)
        {
            var answer = EditorStandIn.DialogAnswers.Count > 0 ? EditorStandIn.DialogAnswers.Dequeue() : true;
            Debug.Log($"[Dialog] {title}: {message.Replace("\r\n", " ").Replace("\n", " ")} [{ok}{(string.IsNullOrEmpty(cancel) ? "" : "/" + cancel)}] -> {(answer ? ok : cancel)}");
            return answer;
        }

        public static void SetDirty(UnityEngine.Object target) => AssetDatabase.dirty.Add(target);
        public static bool IsDirty(UnityEngine.Object target) => AssetDatabase.dirty.Contains(target);
    }

    public static class Selection
    {
        static UnityEngine.Object active;
        public static UnityEngine.Object activeObject
        {
            get => active;
            set
            {
                active = value;
                Debug.Log($"[Editor] selected {(value == null ? "nothing" : AssetDatabase.GetAssetPath(value) is string p && p != "" ? p : value.name)}");
            }
        }
    }

    public static class SettingsService
    {
        public static EditorWindow OpenProjectSettings(string settingsPath = null)
        {
            // This only logs and returns null, unlike Unity, which opens the Project Settings
            // window at the given page and returns that window.
            Debug.Log($"[Editor] project settings {settingsPath}");
            return null;
        }
    }

    public enum BuildTarget
    {
        StandaloneOSX = 2, StandaloneWindows = 5, iOS = 9, Android = 13, StandaloneWindows64 = 19, WebGL = 20,
        StandaloneLinux64 = 24, NoTarget = -2
    }

    public enum BuildTargetGroup { Unknown = 0, Standalone = 1, iOS = 4, Android = 7, WebGL = 13 }

    public static class EditorUserBuildSettings
    {
        // A new project on the Linux Editor builds for the Linux player until the target is switched.
        public static BuildTarget activeBuildTarget { get; private set; } = BuildTarget.StandaloneLinux64;
        public static bool development { get; set; }

        /// <summary>Switches the target and runs every IActiveBuildTargetChanged callback, as the Editor does.</summary>
        public static bool SwitchActiveBuildTarget(BuildTargetGroup targetGroup, BuildTarget target)
        {
            var previous = activeBuildTarget;
            // The targetGroup argument is ignored, and the method always returns true, unlike
            // Unity, which returns false when the switch fails, for example when the platform
            // module is not installed.
            if (previous == target) return true;
            activeBuildTarget = target;
            Debug.Log($"[Editor] build target {previous} -> {target}");
            foreach (var callback in EditorStandIn.Callbacks<Build.IActiveBuildTargetChanged>())
                EditorStandIn.Invoke(() => callback.OnActiveBuildTargetChanged(previous, target));
            return true;
        }
    }

    public static partial class BuildPipeline
    {
        public static BuildTargetGroup GetBuildTargetGroup(BuildTarget platform) =>
            platform == BuildTarget.Android ? BuildTargetGroup.Android
            : platform == BuildTarget.iOS ? BuildTargetGroup.iOS
            : platform == BuildTarget.WebGL ? BuildTargetGroup.WebGL
            : BuildTargetGroup.Standalone;
    }

    public static class PlayerSettings
    {
        public static string bundleVersion { get; set; } = Application.version;
        public static string applicationIdentifier { get; set; } = Application.identifier;
        public static string productName { get; set; } = Application.productName;
    }
}

namespace UnityEditor.Callbacks
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PostProcessBuildAttribute : Attribute
    {
        public int callbackOrder { get; }
        public PostProcessBuildAttribute(int callbackOrder) { this.callbackOrder = callbackOrder; }
    }
}

namespace UnityEditor.Build
{
    public interface IOrderedCallback
    {
        int callbackOrder { get; }
    }

    public interface IActiveBuildTargetChanged : IOrderedCallback
    {
        void OnActiveBuildTargetChanged(BuildTarget previousTarget, BuildTarget newTarget);
    }
}

namespace UnityEditor.Android
{
    public interface IPostGenerateGradleAndroidProject : Build.IOrderedCallback
    {
        void OnPostGenerateGradleAndroidProject(string path);
    }
}

namespace UnityEditor.PackageManager
{
    /// <summary>Adds a package to Packages/manifest.json (the registry itself is not reached).</summary>
    public static class Client
    {
        public static Requests.AddRequest Add(string identifier)
        {
            var manifest = Path.Combine(StandInHost.ProjectFolder, "Packages", "manifest.json");
            var root = File.Exists(manifest)
                ? System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(manifest))
                : new System.Text.Json.Nodes.JsonObject { ["dependencies"] = new System.Text.Json.Nodes.JsonObject() };
            var parts = identifier.Split('@');
            root["dependencies"][parts[0]] = parts.Length > 1 ? parts[1] : "latest";
            Directory.CreateDirectory(Path.GetDirectoryName(manifest));
            File.WriteAllText(manifest, root.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            Debug.Log($"[PackageManager] added {identifier}");
            // The request comes back already completed, and the manifest has already been written.
            // In Unity, Add returns a pending request that completes in a later editor update
            // after the package is resolved.
            return new Requests.AddRequest { IsCompleted = true };
        }
    }
}

namespace UnityEditor.PackageManager.Requests
{
    public class Request
    {
        public bool IsCompleted { get; internal set; }
    }

    public sealed class AddRequest : Request { }
}
