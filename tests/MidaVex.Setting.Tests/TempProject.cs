/*
 * Builds a throwaway Unity project for one test. It copies the example game project's Assets and
 * MidaVexWin folders under a random temp folder, deletes any listed files, clears the setting
 * tools' static caches by reflection, and opens the copy in EditorStandIn. Tests then read and
 * edit its configuration through Config and trigger target switches; disposing the project deletes
 * the folder. The assembly attribute turns off xUnit's parallel runs, because every instance
 * shares those statics and the editor state.
 */
using System;
using System.IO;
using System.Reflection;
using MidaVex.Core.Unity;
using MidaVex.Setting;
using MidaVex.Setting.Android;
using UnityEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidaVex.Setting.Tests
{
    // A copy of the example's game project in a temporary folder, opened in the Editor stand-in as after a domain reload.
    internal sealed class TempProject : IDisposable
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// Eight hex characters of a new Guid keep each test's folder apart from leftovers of
        /// earlier runs.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "midavex-setting-" + Guid.NewGuid().ToString("N").Substring(0, 8));

        public TempProject(params string[] leaveOut)
        {
            var example = Path.Combine(Root, "example", "GameProject");
            Copy(Path.Combine(example, "Assets"), Path.Combine(Dir, "Assets"));
            Copy(Path.Combine(example, "MidaVexWin"), Path.Combine(Dir, "MidaVexWin"));
            foreach (var path in leaveOut) File.Delete(Path.Combine(Dir, path));
            // A domain reload clears the tools' static caches.
            foreach (var (type, field) in new[] { (typeof(SettingManager), "configuration"), (typeof(DependenciesMod), "document"), (typeof(MainAndroidManifestMod), "document") })
                type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            EditorStandIn.Open(Dir);
        }

        public Configuration Config => SettingManager.GetConfiguration();
        public string Read(string path) => File.ReadAllText(Path.Combine(Dir, path));
        public bool Exists(string path) => File.Exists(Path.Combine(Dir, path)) || Directory.Exists(Path.Combine(Dir, path));

        public void Target(BuildTarget target) =>
            EditorUserBuildSettings.SwitchActiveBuildTarget(BuildPipeline.GetBuildTargetGroup(target), target);

        // Switches away and back, so the build-target-change hook applies the configuration for the target.
        public void SwitchTo(BuildTarget target)
        {
            Target(BuildTarget.StandaloneLinux64);
            Target(target);
        }

        public void Dispose()
        {
            // The process moves out of the project folder first, so the folder is not the working
            // directory while Directory.Delete removes it recursively.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Dir, true);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            // Files are copied first, then each subfolder into a same-named target; File.Copy
            // throws if a target file already exists, so the destination must be fresh.
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        static string FindRoot()
        {
            // Walks up from the test binaries until a folder holds MidaVex.sln; the example and
            // stubs folders are found from there.
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MidaVex.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
