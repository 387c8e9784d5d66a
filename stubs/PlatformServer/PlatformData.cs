// The stand-in platform's app data, read once at start from the editable JSON data file (see data.json).
using System.IO;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public sealed class PlatformData
    {
        /// <summary>The whole data file.</summary>
        public JsonObject Root { get; }

        private PlatformData(JsonObject root)
        {
            Root = root;
        }

        public static PlatformData Load(string file)
        {
            var options = new System.Text.Json.JsonDocumentOptions { CommentHandling = System.Text.Json.JsonCommentHandling.Skip, AllowTrailingCommas = true };
            return new PlatformData(JsonNode.Parse(File.ReadAllText(file), null, options).AsObject());
        }

        /// <summary>The app of that id, or null.</summary>
        public JsonObject App(string appId) =>
            appId != null && Root["apps"] is JsonObject apps && apps[appId] is JsonObject app ? app : null;

        /// <summary>The app ids of that app group, or null.</summary>
        public JsonArray AppGroup(string appGroupId) =>
            appGroupId != null && Root["appGroups"] is JsonObject groups && groups[appGroupId] is JsonArray ids ? ids : null;

        /// <summary>The country this machine's address is placed in (the geo-IP answer).</summary>
        public string GeoCountry => (string)Root["geoCountry"] ?? "zz";
    }
}
