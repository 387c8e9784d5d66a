// Stand-in for UnityEngine.Application, Debug, Resources, JsonUtility and small engine types.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish,
        Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public static RuntimePlatform platform => StandInHost.Platform;
        public static bool isEditor => platform == RuntimePlatform.LinuxEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor;
        public static bool isPlaying { get; internal set; } = true; // false while the Editor stand-in is in edit mode
        public static string dataPath => Path.Combine(StandInHost.ProjectFolder, "Assets");
        /// <summary>
        /// Unity puts this under a per-user folder of the operating system; this stub puts it in
        /// the project's Library folder and creates the folder on every read.
        /// </summary>
        public static string persistentDataPath => Folder(Path.Combine(StandInHost.ProjectFolder, "Library", "PersistentData"));
        public static string temporaryCachePath => Folder(Path.Combine(StandInHost.ProjectFolder, "Temp"));
        /// <summary>
        /// This line and the four below return fixed values in this stub. Unity takes them from the
        /// running engine, the project's player settings and the device.
        /// </summary>
        public static string unityVersion => "2022.3.0f1";
        public static string version => "1.0";
        public static string identifier => "com.example.game";
        public static string productName => "Example";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static event Action<string, string, LogType> logMessageReceived;

        /// <summary>
        /// Only logs the address in this stub, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"[Application.OpenURL] {url}");
        /// <summary>
        /// Only logs in this stub, while Unity closes the player and ignores the call in the
        /// Editor.
        /// </summary>
        public static void Quit() => Debug.Log("[Application.Quit]");

        internal static void Log(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            // Listeners get an empty stack trace from this stub, where Unity passes the call
            // stack.
            Application.Log(text, "", type);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; internal set; } = "";
    }

    public static class Resources
    {
        // Assets under any Resources folder of the project. ScriptableObject assets are stored as JSON of their fields;
        // a prefab the project doesn't ship comes back as a blank placeholder GameObject.
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            var file = Find(path);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (file == null) return null;
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = Path.GetFileNameWithoutExtension(file);
                return so;
            }
            if (type == typeof(TextAsset))
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            if (type == typeof(Texture2D))
            {
                if (file == null) return null;
                var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                texture.LoadImage(File.ReadAllBytes(file));
                return texture;
            }
            if (type == typeof(GameObject) || type == typeof(Object))
                return new GameObject(Path.GetFileName(path)) { placeholder = true, asset = true };
            return null;
        }

        static string Find(string path)
        {
            var assets = Path.Combine(StandInHost.ProjectFolder, "Assets");
            if (!Directory.Exists(assets)) return null;
            return Directory.EnumerateDirectories(assets, "Resources", SearchOption.AllDirectories)
                .Select(dir => Path.Combine(dir, path.Replace('/', Path.DirectorySeparatorChar)))
                .SelectMany(p => Directory.Exists(Path.GetDirectoryName(p))
                    ? Directory.EnumerateFiles(Path.GetDirectoryName(p), Path.GetFileName(p) + ".*").Where(f => !f.EndsWith(".meta"))
                    : Enumerable.Empty<string>())
                .FirstOrDefault();
        }
    }

    public static class JsonUtility
    {
        // Unity serializes public fields and [SerializeField] private fields, never properties.
        class FieldResolver : DefaultContractResolver
        {
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
                    .Where(f => !f.IsNotSerialized)
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
    }
}
