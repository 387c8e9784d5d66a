// Infodesk: the app's start-up information (GET /v2/app), its app group (GET /v2/appGroup) and its custom options
// (GET /v2/app/customOption), answered from the app data for the app, version, market, device and language asked.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    public static class InfodeskArea
    {
        public static void Map(WebApplication app, PlatformData data)
        {
            app.MapGet("/v2/app", (HttpContext context) => Reply(context, AppInfo(data, context.Request.Query, SessionUrl(context))));
            app.MapGet("/v2/appGroup", (HttpContext context) => Reply(context, AppGroup(data, context.Request.Query)));
            app.MapGet("/v2/app/customOption", (HttpContext context) => Reply(context, CustomOption(data, context.Request.Query)));
        }

        private static System.Threading.Tasks.Task Reply(HttpContext context, ApiReply reply)
        {
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(reply.ToJson().ToJsonString());
        }

        private static string SessionUrl(HttpContext context) => $"ws://{context.Request.Host}/session";

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static ApiReply AppInfo(PlatformData data, IQueryCollection query, string sessionUrl)
        {
            var appId = (string)query["appId"];
            var app = data.App(appId);
            if (app == null)
                return new ApiReply(404, $"unknown app: {appId}");

            var appVer = (string)query["appVer"];
            var versions = app["appVerStatus"] as JsonObject ?? new JsonObject();
            var sdk = (data.Root["sdk"] as JsonObject)?.DeepClone().AsObject() ?? new JsonObject();
            sdk["session"] = sessionUrl;
            var evaluation = (app["evaluationVersions"] as JsonArray)?.Any(v => (string)v == appVer) == true;
            var whitelist = (app["whitelist"] as JsonArray)?.Any(v => (string)v == (string)query["deviceId"]) == true;

            return ApiReply.Ok(new JsonObject
            {
                ["appId"] = appId,
                ["supportedFeatures"] = app["supportedFeatures"]?.DeepClone() ?? new JsonArray(),
                ["marketUrl"] = app["marketUrl"]?.DeepClone(),
                ["appVerStatus"] = (versions[appVer ?? string.Empty] ?? versions["*"])?.DeepClone() ?? "noNeedToUpdate",
                ["svcStatus"] = app["svcStatus"]?.DeepClone() ?? "open",
                ["appVerSvcStatus"] = evaluation ? "evaluation" : "normal",
                ["serverConnectionType"] = app["serverConnectionType"]?.DeepClone() ?? "wss",
                ["sdk"] = sdk,
                ["appOption"] = app["appOption"]?.DeepClone() ?? new JsonObject(),
                ["publisher"] = data.Root["publisher"]?.DeepClone() ?? new JsonObject(),
                ["notices"] = Notices(app, appId, (string)query["market"]),
                ["isWhitelist"] = whitelist,
                ["onlineNotifications"] = app["onlineNotifications"]?.DeepClone() ?? new JsonArray(),
            });
        }

        /// <summary>The app's notices for the market, in their period (a time of 0 leaves that end open).</summary>
        private static JsonArray Notices(JsonObject app, string appId, string market)
        {
            var now = Now;
            var notices = new JsonArray();
            foreach (var notice in (app["notices"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var markets = notice["markets"] as JsonArray;
                if (markets != null && markets.Count > 0 && !markets.Any(m => (string)m == market))
                    continue;
                var begin = (long?)notice["periodBeginTime"] ?? 0;
                var end = (long?)notice["periodEndTime"] ?? 0;
                if ((begin != 0 && now < begin) || (end != 0 && now > end))
                    continue;
                var copy = notice.DeepClone().AsObject();
                copy["appId"] = appId;
                notices.Add(copy);
            }
            return notices;
        }

        public static ApiReply AppGroup(PlatformData data, IQueryCollection query)
        {
            var appGroupId = (string)query["appGroupId"];
            var appIds = data.AppGroup(appGroupId);
            if (appIds == null)
                return new ApiReply(404, $"unknown app group: {appGroupId}");

            var apps = new JsonArray();
            foreach (var appId in appIds.Select(id => (string)id))
            {
                var app = data.App(appId);
                if (app == null)
                    continue;
                apps.Add(new JsonObject
                {
                    ["appId"] = appId,
                    ["notices"] = Notices(app, appId, (string)query["market"]),
                    ["dataMap"] = app["dataMap"]?.DeepClone() ?? new JsonObject(),
                });
            }
            return ApiReply.Ok(new JsonObject { ["timestamp"] = Now, ["apps"] = apps });
        }

        /// <summary>The app's custom options; a value given per language answers in the language asked (else "en").</summary>
        public static ApiReply CustomOption(PlatformData data, IQueryCollection query)
        {
            var appId = (string)query["appId"];
            var app = data.App(appId);
            if (app == null)
                return new ApiReply(404, $"unknown app: {appId}");

            var language = (string)query["language"] ?? "en";
            var options = new JsonObject();
            foreach (var pair in app["customOption"] as JsonObject ?? new JsonObject())
            {
                options[pair.Key] = pair.Value is JsonObject perLanguage
                    ? (perLanguage[language] ?? perLanguage["en"])?.DeepClone()
                    : pair.Value?.DeepClone();
            }
            return ApiReply.Ok(new JsonObject { ["customOption"] = options });
        }
    }
}
