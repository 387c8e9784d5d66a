// Stand-in for what Unity's player build leaves in the output folder before the build callbacks run: the Gradle
// project's unityLibrary module (main manifest, the project's .androidlib plugins), the Xcode project (from the
// Trampoline template in EditorData, kept when it is already there, as an append build does) or the Windows player.
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    public static partial class BuildPipeline
    {
        static string PlaybackEngines => Path.Combine(EditorApplication.applicationContentsPath, "PlaybackEngines");

        internal static string WriteGradleProject(string output)
        {
            var unityLibrary = Path.Combine(output, "unityLibrary");
            var main = Path.Combine(unityLibrary, "src", "main");
            Directory.CreateDirectory(main);
            var plugins = Path.Combine(Application.dataPath, "Plugins", "Android");
            var manifest = Path.Combine(plugins, "AndroidManifest.xml");
            File.Copy(File.Exists(manifest) ? manifest : Path.Combine(PlaybackEngines, "androidplayer", "Apk", "UnityManifest.xml"),
                Path.Combine(main, "AndroidManifest.xml"), true);
            if (Directory.Exists(plugins))
                foreach (var lib in Directory.GetDirectories(plugins, "*.androidlib"))
                    Copy(lib, Path.Combine(unityLibrary, Path.GetFileName(lib)));
            return unityLibrary;
        }

        internal static void WriteXcodeProject(string output)
        {
            var trampoline = Path.Combine(PlaybackEngines, "iOSSupport", "Trampoline");
            foreach (var file in Directory.GetFiles(trampoline, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(output, Path.GetRelativePath(trampoline, file));
                if (File.Exists(target)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllText(target, File.ReadAllText(file)
                    .Replace("{bundleId}", PlayerSettings.applicationIdentifier)
                    .Replace("{productName}", PlayerSettings.productName)
                    .Replace("{bundleVersion}", PlayerSettings.bundleVersion));
            }
        }

        internal static void WritePlayer(string exePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(exePath));
            // Only a text file and an empty _Data folder are made here, while Unity's build writes
            // the real player executable and its data.
            File.WriteAllText(exePath, "stand-in player\n");
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(exePath), Path.GetFileNameWithoutExtension(exePath) + "_Data"));
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from).Where(f => !f.EndsWith(".meta")))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (var dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
