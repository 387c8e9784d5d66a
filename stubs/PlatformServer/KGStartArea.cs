// The older generation's (Midavex.Impl) start, under /kg: the country of the caller's address
// (POST /kg/service/v3/util/country/get, appId and appSecret as headers, answered flat: {"country"} with the HTTP status
// as the result code), the infodesk (GET /kg/v2/app, {status, desc, content}), and, on the shared session socket
// (/session, whose frames the older generation shares), infodesk://v2/getAppClient. The infodesk is the app data's:
// the client flattens sdk/publisher/appOption itself; it also needs verRecent, isWhiteList, timestamp, reads an app
// version under evaluation as appVerSvcStatus "review", and the session time-out in ms.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    public static class KGStartArea
    {
        public static void Map(WebApplication app, Api api, PlatformData data)
        {
            app.MapPost("/kg/service/v3/util/country/get", (HttpContext context) =>
            {
                var appId = (string)context.Request.Headers["appId"];
                var known = data.App(appId) != null && (string)data.App(appId)["appSecret"] == (string)context.Request.Headers["appSecret"];
                context.Response.StatusCode = known ? 200 : 401;
                context.Response.ContentType = "application/json";
                var body = known ? new JsonObject { ["country"] = data.GeoCountry.ToUpperInvariant() } : new JsonObject { ["message"] = "unknown app or secret" };
                return context.Response.WriteAsync(body.ToJsonString());
            });
            app.MapGet("/kg/v2/app", (HttpContext context) =>
            {
                var reply = Infodesk(data, context.Request.Query, $"ws://{context.Request.Host}/session");
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json";
                return context.Response.WriteAsync(reply.ToJson().ToJsonString());
            });
            api.Add("infodesk://v2/getAppClient", null, null, call =>
            {
                var query = new QueryCollection(call.Body.ToDictionary(p => p.Key, p => new Microsoft.Extensions.Primitives.StringValues(p.Value?.ToString())));
                return Infodesk(data, query, null);
            });
        }

        /// <summary>The newer infodesk's app information in the older generation's form.</summary>
        public static ApiReply Infodesk(PlatformData data, IQueryCollection query, string sessionUrl)
        {
            var reply = InfodeskArea.AppInfo(data, query, sessionUrl);
            if (reply.Status != 200)
                return reply;
            var app = data.App((string)query["appId"]);
            var content = reply.Content;
            content["verRecent"] = app["verRecent"]?.DeepClone() ?? (string)query["appVer"];
            content["isWhiteList"] = content["isWhitelist"]?.DeepClone();
            content["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if ((string)content["appVerSvcStatus"] == "evaluation")
                content["appVerSvcStatus"] = "review";
            if (content["sdk"] is JsonObject sdk && (long?)sdk["sessionTimeout"] is long seconds)
                sdk["sessionTimeout"] = seconds * 1000;   // the data's seconds (as the newer generation reads them) in ms
            return reply;
        }
    }
}
