// Stand-in for UnityEngine.PlayerPrefs: string values kept per project in Library/PlayerPrefs.json under
// StandInHost.ProjectFolder, written at every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object sync = new object();
        static string loadedFrom;
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(StandInHost.ProjectFolder, "Library", "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(loadedFrom)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue)
        {
            lock (sync) return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>A null value is stored as "", as Unity does.</summary>
        public static void SetString(string key, string value)
        {
            lock (sync)
            {
                Values[key] = value ?? "";
                // Every set writes the file at once, whereas Unity keeps changes in memory until
                // Save is called or the application quits.
                Save();
            }
        }

        public static bool HasKey(string key)
        {
            lock (sync) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                if (Values.Remove(key)) Save();
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }
    }
}
