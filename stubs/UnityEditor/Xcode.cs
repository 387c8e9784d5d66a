// Stand-in for UnityEditor.iOS.Xcode (Unity's Xcode project API): PBXProject reads and writes project.pbxproj
// (the OpenStep property-list text Xcode uses; comments are not kept), PlistDocument reads and writes XML property
// lists (Info.plist, entitlements), ProjectCapabilityManager writes the entitlements file and marks the capability in
// the project. Only the members the setting tools use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace UnityEditor.iOS.Xcode
{
    /// <summary>A dictionary of the OpenStep text that keeps its keys in order.</summary>
    internal sealed class PBXDict
    {
        readonly List<string> keys = new List<string>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public IEnumerable<string> Keys => keys;
        public object this[string key]
        {
            get => values.TryGetValue(key, out var v) ? v : null;
            set { if (!values.ContainsKey(key)) keys.Add(key); values[key] = value; }
        }
        public PBXDict Dict(string key) => this[key] as PBXDict ?? (PBXDict)(this[key] = new PBXDict());
    }

    internal static class OpenStep
    {
        public static object Parse(string text)
        {
            var i = 0;
            return Value(text, ref i);
        }

        static void Skip(string s, ref int i)
        {
            while (i < s.Length)
            {
                if (char.IsWhiteSpace(s[i])) i++;
                else if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '/') { while (i < s.Length && s[i] != '\n') i++; }
                else if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '*') { i = s.IndexOf("*/", i + 2, StringComparison.Ordinal) + 2; }
                else break;
            }
        }

        static void Expect(string s, ref int i, char c)
        {
            Skip(s, ref i);
            if (i >= s.Length || s[i] != c) throw new FormatException($"project.pbxproj: '{c}' expected at {i}");
            i++;
        }

        static object Value(string s, ref int i)
        {
            Skip(s, ref i);
            if (s[i] == '{')
            {
                i++;
                var dict = new PBXDict();
                while (true)
                {
                    Skip(s, ref i);
                    if (s[i] == '}') { i++; return dict; }
                    var key = (string)Value(s, ref i);
                    Expect(s, ref i, '=');
                    dict[key] = Value(s, ref i);
                    Expect(s, ref i, ';');
                }
            }
            if (s[i] == '(')
            {
                i++;
                var list = new List<object>();
                while (true)
                {
                    Skip(s, ref i);
                    if (s[i] == ')') { i++; return list; }
                    list.Add(Value(s, ref i));
                    Skip(s, ref i);
                    if (s[i] == ',') i++;
                }
            }
            if (s[i] == '"')
            {
                var text = new StringBuilder();
                for (i++; s[i] != '"'; i++)
                {
                    if (s[i] != '\\') { text.Append(s[i]); continue; }
                    var c = s[++i];
                    text.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                i++;
                return text.ToString();
            }
            var start = i;
            while (i < s.Length && IsBare(s[i])) i++;
            if (start == i) throw new FormatException($"project.pbxproj: unexpected '{s[i]}' at {i}");
            return s.Substring(start, i - start);
        }

        static bool IsBare(char c) => char.IsLetterOrDigit(c) || "_$/:.-".IndexOf(c) >= 0;

        static string Quote(string s) =>
            s.Length > 0 && s.All(IsBare) ? s
            : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";

        public static string Write(object value) => "// !$*UTF8*$!\n" + Write(value, 0) + "\n";

        static string Write(object value, int depth)
        {
            var pad = new string('\t', depth);
            switch (value)
            {
                case PBXDict dict:
                    return "{\n" + string.Concat(dict.Keys.Select(k => $"{pad}\t{Quote(k)} = {Write(dict[k], depth + 1)};\n")) + pad + "}";
                case List<object> list:
                    return "(\n" + string.Concat(list.Select(v => $"{pad}\t{Write(v, depth + 1)},\n")) + pad + ")";
                default:
                    return Quote((string)value);
            }
        }
    }

    public class PBXProject
    {
        PBXDict root = new PBXDict();
        PBXDict Objects => root.Dict("objects");
        PBXDict Object(string guid) => Objects[guid] as PBXDict;

        public static string GetPBXProjectPath(string buildPath) => Path.Combine(buildPath, "Unity-iPhone.xcodeproj", "project.pbxproj");

        public void ReadFromFile(string path) => ReadFromString(File.ReadAllText(path));
        public void ReadFromString(string src) => root = (PBXDict)OpenStep.Parse(src);
        public void WriteToFile(string path) => File.WriteAllText(path, WriteToString());
        public string WriteToString() => OpenStep.Write(root);

        public string ProjectGuid() => (string)root["rootObject"];
        public string GetUnityMainTargetGuid() => TargetGuidByName("Unity-iPhone");
        public string GetUnityFrameworkTargetGuid() => TargetGuidByName("UnityFramework");

        public string TargetGuidByName(string name) =>
            ((List<object>)Object(ProjectGuid())["targets"]).Cast<string>().FirstOrDefault(g => (string)Object(g)["name"] == name);

        // The build settings of each configuration of a target (or of the project, given its GUID).
        IEnumerable<PBXDict> Settings(string guid)
        {
            var list = Object((string)Object(guid)["buildConfigurationList"]);
            return ((List<object>)list["buildConfigurations"]).Cast<string>().Select(c => Object(c).Dict("buildSettings"));
        }

        /// <summary>Adds the value to the property in every configuration: set when absent, else made a list holding it once.</summary>
        public void AddBuildProperty(string targetGuid, string name, string value)
        {
            foreach (var settings in Settings(targetGuid))
            {
                switch (settings[name])
                {
                    case null: settings[name] = value; break;
                    case string s when s != value: settings[name] = new List<object> { s, value }; break;
                    case List<object> l when !l.Contains(value): l.Add(value); break;
                }
            }
        }

        public void SetBuildProperty(string targetGuid, string name, string value)
        {
            foreach (var settings in Settings(targetGuid)) settings[name] = value;
        }

        public void SetBuildProperty(IEnumerable<string> targetGuids, string name, string value)
        {
            foreach (var guid in targetGuids) SetBuildProperty(guid, name, value);
        }

        public string GetBuildPropertyForAnyConfig(string targetGuid, string name) =>
            Settings(targetGuid).Select(s => s[name]).Where(v => v != null)
                .Select(v => v is List<object> l ? string.Join(" ", l) : (string)v).FirstOrDefault();

        public string GetShellScriptBuildPhaseForTarget(string targetGuid, string name, string shellPath, string shellScript, List<string> inputPaths = null) =>
            ((List<object>)Object(targetGuid)["buildPhases"]).Cast<string>().FirstOrDefault(g =>
                Object(g) is PBXDict p && (string)p["isa"] == "PBXShellScriptBuildPhase" && (string)p["name"] == name &&
                (string)p["shellPath"] == shellPath && (string)p["shellScript"] == shellScript);

        public string AddShellScriptBuildPhase(string targetGuid, string name, string shellPath, string shellScript)
        {
            var guid = Guid.NewGuid().ToString("N").Substring(0, 24).ToUpperInvariant();
            var phase = new PBXDict();
            phase["isa"] = "PBXShellScriptBuildPhase";
            phase["buildActionMask"] = "2147483647";
            phase["files"] = new List<object>();
            phase["inputPaths"] = new List<object>();
            phase["name"] = name;
            phase["outputPaths"] = new List<object>();
            phase["runOnlyForDeploymentPostprocessing"] = "0";
            phase["shellPath"] = shellPath;
            phase["shellScript"] = shellScript;
            Objects[guid] = phase;
            var target = Object(targetGuid);
            if (!(target["buildPhases"] is List<object> phases)) target["buildPhases"] = phases = new List<object>();
            phases.Add(guid);
            return guid;
        }

        internal void EnableCapability(string targetGuid, string capability)
        {
            var attributes = Object(ProjectGuid()).Dict("attributes").Dict("TargetAttributes").Dict(targetGuid).Dict("SystemCapabilities");
            attributes.Dict(capability)["enabled"] = "1";
        }
    }

    public class PlistElement
    {
        public string AsString() => ((PlistElementString)this).value;
        public PlistElementArray AsArray() => (PlistElementArray)this;
        public PlistElementDict AsDict() => (PlistElementDict)this;
        public PlistElement this[string key] { get => AsDict()[key]; set => AsDict()[key] = value; }
    }

    public class PlistElementString : PlistElement { public string value; public PlistElementString(string v) { value = v; } }
    public class PlistElementInteger : PlistElement { public int value; public PlistElementInteger(int v) { value = v; } }
    public class PlistElementBoolean : PlistElement { public bool value; public PlistElementBoolean(bool v) { value = v; } }
    public class PlistElementReal : PlistElement { public float value; public PlistElementReal(float v) { value = v; } }

    // <date> and <data>, kept as written.
    internal sealed class PlistElementRaw : PlistElement { public string tag, text; }

    public class PlistElementArray : PlistElement
    {
        public List<PlistElement> values = new List<PlistElement>();
        public void AddString(string val) => values.Add(new PlistElementString(val));
        public PlistElementDict AddDict() { var d = new PlistElementDict(); values.Add(d); return d; }
    }

    public class PlistElementDict : PlistElement
    {
        readonly SortedDictionary<string, PlistElement> map = new SortedDictionary<string, PlistElement>(StringComparer.Ordinal);
        public IDictionary<string, PlistElement> values => map;
        public new PlistElement this[string key]
        {
            get => map.TryGetValue(key, out var v) ? v : null;
            set => map[key] = value;
        }
        public void SetString(string key, string val) => map[key] = new PlistElementString(val);
        public PlistElementArray CreateArray(string key) { var a = new PlistElementArray(); map[key] = a; return a; }
    }

    public class PlistDocument
    {
        public PlistElementDict root = new PlistElementDict();
        public string version = "1.0";

        public void ReadFromFile(string path) => ReadFromString(File.ReadAllText(path));

        public void ReadFromString(string text)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            var doc = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(text), settings)) doc.Load(reader);
            var plist = doc.DocumentElement;
            version = plist.GetAttribute("version");
            root = (PlistElementDict)Read(plist.ChildNodes.OfType<XmlElement>().First());
        }

        static PlistElement Read(XmlElement e)
        {
            switch (e.Name)
            {
                case "dict":
                    var dict = new PlistElementDict();
                    var items = e.ChildNodes.OfType<XmlElement>().ToList();
                    for (var i = 0; i + 1 < items.Count; i += 2) dict[items[i].InnerText] = Read(items[i + 1]);
                    return dict;
                case "array":
                    var array = new PlistElementArray();
                    array.values.AddRange(e.ChildNodes.OfType<XmlElement>().Select(Read));
                    return array;
                case "string": return new PlistElementString(e.InnerText);
                case "integer": return new PlistElementInteger(int.Parse(e.InnerText, CultureInfo.InvariantCulture));
                case "real": return new PlistElementReal(float.Parse(e.InnerText, CultureInfo.InvariantCulture));
                case "true": return new PlistElementBoolean(true);
                case "false": return new PlistElementBoolean(false);
                // Here a <date> element, like any tag not matched above, becomes a PlistElementRaw
                // that keeps its text as written and is written back unchanged, while Unity's
                // PlistDocument reads a <date> as a PlistElementDate holding a DateTime.
                default: return new PlistElementRaw { tag = e.Name, text = e.InnerText };
            }
        }

        public void WriteToFile(string path) => File.WriteAllText(path, WriteToString());

        public string WriteToString()
        {
            using var stream = new MemoryStream();
            using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, IndentChars = "\t", Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartDocument();
                w.WriteDocType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null);
                w.WriteStartElement("plist");
                w.WriteAttributeString("version", version);
                Write(w, root);
                w.WriteEndElement();
            }
            return Encoding.UTF8.GetString(stream.ToArray()) + "\n";
        }

        static void Write(XmlWriter w, PlistElement element)
        {
            switch (element)
            {
                case PlistElementDict dict:
                    w.WriteStartElement("dict");
                    foreach (var pair in dict.values)
                    {
                        w.WriteElementString("key", pair.Key);
                        Write(w, pair.Value);
                    }
                    w.WriteEndElement();
                    break;
                case PlistElementArray array:
                    w.WriteStartElement("array");
                    foreach (var item in array.values) Write(w, item);
                    w.WriteEndElement();
                    break;
                case PlistElementString s: w.WriteElementString("string", s.value); break;
                case PlistElementInteger n: w.WriteElementString("integer", n.value.ToString(CultureInfo.InvariantCulture)); break;
                case PlistElementReal r: w.WriteElementString("real", r.value.ToString(CultureInfo.InvariantCulture)); break;
                case PlistElementBoolean b: w.WriteStartElement(b.value ? "true" : "false"); w.WriteEndElement(); break;
                case PlistElementRaw raw: w.WriteElementString(raw.tag, raw.text); break;
            }
        }
    }

    /// <summary>Capabilities of one target: entitlements (a property list next to the project) and the project's capability flags.</summary>
    public class ProjectCapabilityManager
    {
        readonly string projectPath, entitlementFilePath, targetGuid;
        readonly PBXProject project = new PBXProject();
        readonly PlistDocument entitlements = new PlistDocument();
        readonly List<string> capabilities = new List<string>();

        string EntitlementsFullPath => Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(projectPath)), entitlementFilePath);

        public ProjectCapabilityManager(string pbxProjectPath, string entitlementFilePath, string targetName = null, string targetGuid = null)
        {
            projectPath = pbxProjectPath;
            this.entitlementFilePath = entitlementFilePath;
            project.ReadFromFile(pbxProjectPath);
            this.targetGuid = targetGuid ?? (targetName != null ? project.TargetGuidByName(targetName) : project.GetUnityMainTargetGuid());
            if (File.Exists(EntitlementsFullPath)) entitlements.ReadFromFile(EntitlementsFullPath);
        }

        public void AddPushNotifications(bool development)
        {
            entitlements.root.SetString("aps-environment", development ? "development" : "production");
            capabilities.Add("com.apple.Push");
        }

        public void AddKeychainSharing(string[] accessGroups)
        {
            var groups = entitlements.root["keychain-access-groups"] as PlistElementArray ?? entitlements.root.CreateArray("keychain-access-groups");
            foreach (var group in accessGroups)
                if (!groups.values.OfType<PlistElementString>().Any(g => g.value == group)) groups.AddString(group);
            capabilities.Add("com.apple.Keychain");
        }

        public void AddSignInWithApple()
        {
            entitlements.root.CreateArray("com.apple.developer.applesignin").AddString("Default");
            capabilities.Add("com.apple.SignInWithApple");
        }

        public void WriteToFile()
        {
            project.SetBuildProperty(targetGuid, "CODE_SIGN_ENTITLEMENTS", entitlementFilePath);
            foreach (var capability in capabilities) project.EnableCapability(targetGuid, capability);
            Directory.CreateDirectory(Path.GetDirectoryName(EntitlementsFullPath));
            entitlements.WriteToFile(EntitlementsFullPath);
            project.WriteToFile(projectPath);
        }
    }
}
