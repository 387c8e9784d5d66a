/*
 * Stores string and dictionary preferences as one JSON object per group file, reading the file
 * again on every call and rewriting it on every change. All access goes through one lock, so reads
 * and read-modify-write updates from different threads of this process don't interleave. Changing
 * Root sends later reads and writes to the new folder without moving existing files.
 */
using System.Collections.Generic;
using System.IO;
using MidaVex.Core;

namespace MidaVex.Editor.Core.Util
{
    /// <summary>
    /// The editor SDK's preferences: one JSON file per group under the project's Library folder. Safe from worker
    /// and timer threads (EditorPrefs and PlayerPrefs are main-thread only).
    /// </summary>
    internal static class PreferenceUtil
    {
        private static readonly object _lock = new object();
        private static string root;

        /// <summary>The folder of the preference files; the project's Library/MidaVexEditorPreferences unless set.</summary>
        public static string Root
        {
            get
            {
                lock (_lock)
                {
                    // Setting Root to null makes the next read fall back to this default. Load and
                    // Save read Root while the same lock is held, which works because a C# lock
                    // can be re-entered by the thread holding it.
                    return root ??= Path.Combine(UnityEngine.Application.dataPath, "..", "Library", "MidaVexEditorPreferences");
                }
            }
            set
            {
                lock (_lock)
                {
                    root = value;
                }
            }
        }

        public static string GetString(string group, string key, string defaultValue)
        {
            lock (_lock)
            {
                // A stored value of another type, such as a number, gives the default just as a
                // missing key does.
                return Load(group).TryGetValue(key, out var value) && value is string s ? s : defaultValue;
            }
        }

        public static void SetString(string group, string key, string value)
        {
            Set(group, key, value);
        }

        public static Dictionary<string, object> GetDictionary(string group, string key, Dictionary<string, object> defaultValue)
        {
            lock (_lock)
            {
                return Load(group).TryGetValue(key, out var value) && value is Dictionary<string, object> d ? d : defaultValue;
            }
        }

        public static void SetDictionary(string group, string key, Dictionary<string, object> value)
        {
            Set(group, key, value);
        }

        public static void DeleteKey(string group, string key)
        {
            lock (_lock)
            {
                var values = Load(group);
                // The file is rewritten only when the key was there.
                if (values.Remove(key))
                    Save(group, values);
            }
        }

        private static void Set(string group, string key, object value)
        {
            lock (_lock)
            {
                var values = Load(group);
                // Loading and writing stay under one lock, so two threads setting different keys
                // of one group both keep their key.
                values[key] = value;
                Save(group, values);
            }
        }

        private static string FileOf(string group) => Path.Combine(Root, group + ".json");

        private static Dictionary<string, object> Load(string group)
        {
            var file = FileOf(group);
            if (!File.Exists(file))
                return new Dictionary<string, object>();
            // A missing file and JSON that reads as null both count as an empty group.
            return JsonUtil.JsonToObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? new Dictionary<string, object>();
        }

        private static void Save(string group, Dictionary<string, object> values)
        {
            Directory.CreateDirectory(Root);
            File.WriteAllText(FileOf(group), JsonUtil.ObjectToJson(values));
        }
    }
}
