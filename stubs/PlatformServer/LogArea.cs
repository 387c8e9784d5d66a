// The game's logs (log/write{Action,Network,Round,Item,Resource}Log): each written log is kept with its type.
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class LogArea
    {
        public static void Register(Api api, PlayerState state)
        {
            foreach (var type in new[] { "Action", "Network", "Round", "Item", "Resource" })
            {
                api.Add($"log://v3/app/write{type}Log", "POST", $"v3/log/write{type}Log", call => AuthArea.Locked(state, () =>
                {
                    if (state.PlayerOfCall(call) == null)
                        return new ApiReply(401, "unknown player");
                    var log = call.Body.DeepClone().AsObject();
                    log["logType"] = type.ToLowerInvariant();
                    state.Logs.Add(log);
                    return ApiReply.Ok(new JsonObject());
                }));
            }
        }
    }
}
