// The older generation's logs: log://v3/app/write{Action,Network,Round,Item,Resource}Log | /kg/service/v3/log/write*Log
// (the game's logs, kept with their type and the player), and POST /kg/writeBasicLog {code, tag1, tag2, logBody, ttl} with
// the app's credentials as headers (the client's own diagnostics), kept as type "basic".
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    public static class KGLogArea
    {
        public static void Register(KGServiceRoutes.Routes routes, WebApplication app)
        {
            var state = routes.State;
            foreach (var type in new[] { "Action", "Network", "Round", "Item", "Resource" })
            {
                routes.Add($"log://v3/app/write{type}Log", $"v3/log/write{type}Log", (call, appData, playerId) =>
                {
                    var log = call.Body.DeepClone().AsObject();
                    log["logType"] = type.ToLowerInvariant();
                    log["time"] = PlayerState.Now;
                    state.Logs.Add(log);
                    return ApiReply.Ok(new JsonObject());
                });
            }
            app.MapPost("/kg/writeBasicLog", async context =>
            {
                var appData = routes.Data.App(context.Request.Headers["appId"]);
                if (appData == null || (string)appData["appSecret"] != context.Request.Headers["appSecret"])
                {
                    await Reply(context, 401, new JsonObject { ["message"] = "unknown app or secret" });
                    return;
                }
                var log = JsonNode.Parse(await new System.IO.StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject;
                if (log == null || string.IsNullOrEmpty((string)log["code"]))
                {
                    await Reply(context, 400, new JsonObject { ["message"] = "code is missing" });
                    return;
                }
                log["logType"] = "basic";
                log["appId"] = (string)context.Request.Headers["appId"];
                log["time"] = PlayerState.Now;
                lock (state.Lock)
                    state.Logs.Add(log);
                await Reply(context, 200, new JsonObject());
            });
        }

        private static System.Threading.Tasks.Task Reply(HttpContext context, int status, JsonObject content)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(content.ToJsonString());
        }
    }
}
