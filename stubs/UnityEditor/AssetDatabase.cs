// Stand-in for UnityEditor.AssetDatabase, AssetImporter and PluginImporter over the project folder
// (UnityEngine.StandInHost.ProjectFolder). Asset paths are relative to it ("Assets/..."). ScriptableObject assets are
// stored as JSON of their fields (as the Resources stand-in reads them). An imported or created asset gets a .meta file
// next to it ("guid: <32 hex>", plus the plugin settings for plugins); an asset without one has a GUID made from its path.
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace UnityEditor
{
    public static partial class AssetDatabase
    {
        static readonly Dictionary<string, UnityEngine.Object> loaded = new Dictionary<string, UnityEngine.Object>();
        internal static readonly HashSet<UnityEngine.Object> dirty = new HashSet<UnityEngine.Object>();

        static string Root => StandInHost.ProjectFolder;
        internal static string Full(string path) => Path.Combine(Root, path.Replace('\\', '/'));
        static string Key(string path) => path.Replace('\\', '/').TrimEnd('/');
        // Loaded assets are kept per project folder and asset path.
        static string LoadedKey(string path) => Path.GetFullPath(Full(path));

        internal static string Relative(string full) =>
            Path.GetRelativePath(Root, full).Replace('\\', '/');

        public static void CreateAsset(UnityEngine.Object asset, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            Write(asset, path);
            loaded[LoadedKey(path)] = asset;
            asset.name = Path.GetFileNameWithoutExtension(path);
            ImportAsset(path);
        }

        static void Write(UnityEngine.Object asset, string path)
        {
            if (asset is TextAsset text) File.WriteAllText(Full(path), text.text);
            else File.WriteAllText(Full(path), JsonUtility.ToJson(asset, true));
            dirty.Remove(asset);
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object => LoadAssetAtPath(assetPath, typeof(T)) as T;

        public static UnityEngine.Object LoadAssetAtPath(string assetPath, Type type)
        {
            var key = LoadedKey(assetPath);
            if (loaded.TryGetValue(key, out var cached) && cached != null && type.IsInstanceOfType(cached)) return cached;
            var file = Full(assetPath);
            if (!File.Exists(file)) return null;
            UnityEngine.Object asset;
            // Only ScriptableObject subclasses, Texture2D, TextAsset and Object are loaded here.
            // An abstract type or ScriptableObject itself gives null, and so does any other type,
            // such as GameObject. Unity instead returns the stored asset whenever it is an
            // instance of the requested type.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(ScriptableObject))
            {
                asset = ScriptableObject.CreateInstance(type);
                // UI Toolkit assets such as StyleSheet come back as empty instances, and their
                // file is never read, whereas Unity gives the imported content.
                if (type.Namespace != "UnityEngine.UIElements") JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            }
            else if (type == typeof(Texture2D))
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                asset = texture;
            }
            else if (type == typeof(TextAsset) || type == typeof(UnityEngine.Object))
                asset = new TextAsset(File.ReadAllText(file));
            else return null;
            asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[key] = asset;
            return asset;
        }

        /// <summary>
        /// Only assets created or loaded through this class are found, while Unity gives the path
        /// of any object stored as an asset.
        /// </summary>
        public static string GetAssetPath(UnityEngine.Object asset) =>
            loaded.Where(p => ReferenceEquals(p.Value, asset)).Select(p => Relative(p.Key)).FirstOrDefault() ?? "";

        public static void SaveAssets()
        {
            foreach (var pair in loaded.ToList())
                if (dirty.Contains(pair.Value)) Write(pair.Value, pair.Key);
        }

        public static void SaveAssetIfDirty(UnityEngine.Object asset)
        {
            var path = GetAssetPath(asset);
            if (path != "" && dirty.Contains(asset)) Write(asset, path);
        }

        /// <summary>Forgets loaded assets whose files are gone (the stand-in imports on demand, so there is nothing else to scan).</summary>
        public static void Refresh()
        {
            foreach (var key in loaded.Keys.ToList())
                if (!File.Exists(key)) loaded.Remove(key);
        }

        public static void ImportAsset(string path)
        {
            var full = Full(path);
            if (!File.Exists(full) && !Directory.Exists(full)) return;
            // Only a missing .meta file is written and the asset is not reimported, whereas Unity
            // imports the asset's content here.
            if (!File.Exists(full + ".meta")) Meta.Write(path, new Meta { guid = PathGuid(path), folder = Directory.Exists(full) });
        }

        public static bool DeleteAsset(string path)
        {
            var full = Full(path);
            if (Directory.Exists(full)) Directory.Delete(full, true);
            else if (File.Exists(full)) File.Delete(full);
            else return false;
            if (File.Exists(full + ".meta")) File.Delete(full + ".meta");
            loaded.Remove(LoadedKey(path));
            return true;
        }

        static IEnumerable<string> AllAssets()
        {
            var assets = Full("Assets");
            if (!Directory.Exists(assets)) return Enumerable.Empty<string>();
            return Directory.EnumerateFileSystemEntries(assets, "*", SearchOption.AllDirectories)
                .Where(p => !p.EndsWith(".meta")).Select(Relative);
        }

        /// <summary>
        /// The t: filter matches only these type names and judges them by file extension, unlike
        /// Unity, which matches by imported type. A type absent from this table matches nothing,
        /// and "t:ScriptableObject" finds only .asset files.
        /// </summary>
        static readonly Dictionary<string, string[]> typeExtensions = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["TextAsset"] = new[] { ".txt", ".xml", ".json", ".bytes", ".md", ".csv", ".html", ".htm", ".yaml", ".fnt" },
            ["Texture2D"] = new[] { ".png", ".jpg", ".jpeg" },
            ["StyleSheet"] = new[] { ".uss" },
            ["ScriptableObject"] = new[] { ".asset" },
        };

        /// <summary>GUIDs of the assets under Assets/ matching "t:Type" and name words of the filter.</summary>
        public static string[] FindAssets(string filter) => FindAssets(filter, null);

        public static string[] FindAssets(string filter, string[] searchInFolders)
        {
            var words = (filter ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var types = words.Where(w => w.StartsWith("t:")).Select(w => w.Substring(2)).ToList();
            // Other words with a colon, such as l: labels, are dropped here, while Unity filters
            // by them.
            var names = words.Where(w => !w.StartsWith("t:") && !w.Contains(':')).ToList();
            return AllAssets()
                .Where(p => searchInFolders == null || searchInFolders.Any(f => p.StartsWith(Key(f) + "/")))
                .Where(p => types.All(t => t.Equals("Folder", StringComparison.OrdinalIgnoreCase)
                    ? Directory.Exists(Full(p))
                    : typeExtensions.TryGetValue(t, out var exts) && exts.Contains(Path.GetExtension(p).ToLowerInvariant())))
                .Where(p => names.All(n => Path.GetFileNameWithoutExtension(p).IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(AssetPathToGUID).ToArray();
        }

        public static string AssetPathToGUID(string path) => Meta.Read(path)?.guid ?? (File.Exists(Full(path)) || Directory.Exists(Full(path)) ? PathGuid(path) : "");

        public static string GUIDToAssetPath(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return "";
            return AllAssets().FirstOrDefault(p => AssetPathToGUID(p) == guid) ?? "";
        }

        static string PathGuid(string path)
        {
            using var md5 = MD5.Create();
            return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(Key(path)))).ToLowerInvariant();
        }

        public static bool OpenAsset(UnityEngine.Object target)
        {
            // This only logs the request, whereas Unity opens the asset in its associated editor.
            Debug.Log($"[Editor] open {GetAssetPath(target)}");
            return target != null;
        }

        /// <summary>Unpacks a .unitypackage (gzip tar of GUID folders holding pathname, asset and asset.meta) into the project.</summary>
        public static void ImportPackage(string packagePath, bool interactive)
        {
            // The interactive argument is ignored, so the package is unpacked without the import
            // window Unity shows when it is true.
            var entries = new Dictionary<string, Dictionary<string, byte[]>>();
            using (var gzip = new GZipStream(File.OpenRead(packagePath), CompressionMode.Decompress))
            using (var tar = new TarReader(gzip))
            {
                TarEntry entry;
                while ((entry = tar.GetNextEntry()) != null)
                {
                    if (entry.DataStream == null) continue;
                    var parts = entry.Name.TrimStart('.', '/').Split('/');
                    if (parts.Length != 2) continue;
                    using var data = new MemoryStream();
                    entry.DataStream.CopyTo(data);
                    if (!entries.TryGetValue(parts[0], out var files)) entries[parts[0]] = files = new Dictionary<string, byte[]>();
                    files[parts[1]] = data.ToArray();
                }
            }
            foreach (var files in entries.Values.Where(f => f.ContainsKey("pathname")))
            {
                var path = Encoding.UTF8.GetString(files["pathname"]).Split('\n')[0].Trim();
                var full = Full(path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                if (files.TryGetValue("asset", out var bytes)) File.WriteAllBytes(full, bytes);
                else Directory.CreateDirectory(full);
                if (files.TryGetValue("asset.meta", out var meta)) File.WriteAllBytes(full + ".meta", meta);
                Debug.Log($"[AssetDatabase] imported {path}");
            }
        }
    }

    /// <summary>The .meta file of an asset: its GUID and, for plugins, the platforms it is built for.</summary>
    internal sealed class Meta
    {
        public string guid;
        public bool folder;
        public bool plugin, anyPlatform = true, editor = true;
        public List<string> platforms = new List<string>();

        public static Meta Read(string path)
        {
            var file = AssetDatabase.Full(path) + ".meta";
            if (!File.Exists(file)) return null;
            var meta = new Meta();
            foreach (var line in File.ReadAllLines(file))
            {
                var kv = line.Split(':', 2);
                if (kv.Length < 2) continue;
                var value = kv[1].Trim();
                switch (kv[0].Trim())
                {
                    case "guid": meta.guid = value; break;
                    case "folderAsset": meta.folder = value == "yes"; break;
                    case "PluginImporter": meta.plugin = true; break;
                    case "anyPlatform": meta.anyPlatform = value == "1"; break;
                    case "editor": meta.editor = value == "1"; break;
                    case "platforms": meta.platforms = value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList(); break;
                }
            }
            return meta;
        }

        public static void Write(string path, Meta meta)
        {
            var text = new StringBuilder($"fileFormatVersion: 2\nguid: {meta.guid}\n");
            if (meta.folder) text.Append("folderAsset: yes\n");
            if (meta.plugin)
                text.Append($"PluginImporter:\n  anyPlatform: {(meta.anyPlatform ? 1 : 0)}\n  editor: {(meta.editor ? 1 : 0)}\n  platforms: {string.Join(",", meta.platforms)}\n");
            File.WriteAllText(AssetDatabase.Full(path) + ".meta", text.ToString());
        }
    }

    public class AssetImporter : UnityEngine.Object
    {
        public string assetPath { get; internal set; }

        static readonly string[] pluginExtensions = { ".dll", ".so", ".a", ".aar", ".jar", ".androidlib", ".bundle", ".framework", ".plugin" };

        public static AssetImporter GetAtPath(string path)
        {
            var full = AssetDatabase.Full(path);
            if (!File.Exists(full) && !Directory.Exists(full)) return null;
            AssetDatabase.ImportAsset(path);
            var importer = pluginExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()) ? new PluginImporter() : new AssetImporter();
            importer.assetPath = path;
            importer.name = Path.GetFileName(path);
            return importer;
        }

        /// <summary>
        /// The body is empty here, whereas Unity writes the importer settings and reimports the
        /// asset.
        /// </summary>
        public virtual void SaveAndReimport() { }
    }

    public class PluginImporter : AssetImporter
    {
        Meta meta;
        Meta Settings => meta ??= Meta.Read(assetPath);

        public bool GetCompatibleWithAnyPlatform() => Settings.anyPlatform;
        public void SetCompatibleWithAnyPlatform(bool enable) => Settings.anyPlatform = enable;
        public bool GetCompatibleWithEditor() => Settings.editor;
        public void SetCompatibleWithEditor(bool enable) => Settings.editor = enable;
        public bool GetCompatibleWithPlatform(BuildTarget platform) => Settings.anyPlatform || Settings.platforms.Contains(platform.ToString());

        public void SetCompatibleWithPlatform(BuildTarget platform, bool enable)
        {
            Settings.platforms.Remove(platform.ToString());
            if (enable) Settings.platforms.Add(platform.ToString());
        }

        public override void SaveAndReimport()
        {
            Settings.plugin = true;
            Meta.Write(assetPath, Settings);
        }
    }
}
