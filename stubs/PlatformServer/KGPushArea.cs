// The older generation's push: push_instance://v2/push/sendByPlayerIds | /kg/service/v3/push/offline/send (the social push
// the client sends to friends) is kept as an offline push for each receiver; no device is reached. Online pushes reach the
// session sockets the players are logged in on, as ["push://v2/online/onMessage", {}, message]; the stand-in sends them
// when asked through POST /kg/push/online {appId, appSecret, playerIds, message} (what a game server would ask the
// platform for), answered {sent: the number of those players online}.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    public static class KGPushArea
    {
        public static void Register(KGServiceRoutes.Routes routes, WebApplication app, Api api)
        {
            var state = routes.State;
            routes.Add("push_instance://v2/push/sendByPlayerIds", "v3/push/offline/send", (call, appData, playerId) =>
            {
                var receivers = KGServiceRoutes.List(call, "playerIds");
                if (receivers.Count == 0)
                    return new ApiReply(400, "playerIds is empty");
                foreach (var receiver in receivers)
                    state.OfflinePushes.Add(new JsonObject
                    {
                        ["appId"] = call.AppId,
                        ["playerId"] = receiver,
                        ["contentTitle"] = call["contentTitle"],
                        ["contentText"] = call["contentText"],
                        ["time"] = PlayerState.Now,
                    });
                return ApiReply.Ok(new JsonObject());
            });
            app.MapPost("/kg/push/online", async context =>
            {
                var body = JsonNode.Parse(await new System.IO.StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
                var appData = routes.Data.App((string)body["appId"]);
                if (appData == null || (string)appData["appSecret"] != (string)body["appSecret"])
                {
                    await Reply(context, 401, new JsonObject { ["message"] = "unknown app or secret" });
                    return;
                }
                var frame = new JsonArray("push://v2/online/onMessage", new JsonObject(), body["message"]?.DeepClone() ?? new JsonObject());
                var playerIds = (body["playerIds"] as JsonArray ?? new JsonArray()).Select(p => p?.ToString()).ToList();
                var players = KGPlayers.Of(routes.Data);
                List<(string PlayerId, string Connection)> online;
                lock (players.Lock)
                    online = players.Connections.Where(c => players.Sessions.TryGetValue(c.Value, out var session) && session.Expiry > PlayerState.Now
                        && session.AppId == (string)body["appId"] && playerIds.Contains(session.PlayerId)).Select(c => (players.Sessions[c.Value].PlayerId, c.Key)).ToList();
                foreach (var (_, connection) in online)
                    if (api.Connections.TryGetValue(connection, out var send))
                        await send(frame.DeepClone().AsArray());
                await Reply(context, 200, new JsonObject { ["sent"] = online.Select(o => o.PlayerId).Distinct().Count() });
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
