// Members and presence: deleting the player (member/player DELETE), the players of IdP users (member/player-list), and
// the presence heartbeat (session frame, or v3/player/heartbeat over HTTP), counted per player.
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class PlayerArea
    {
        public static void Register(Api api, PlayerState state)
        {
            api.Add("tube-member://v1/player", "DELETE", "v5/member/player", call => AuthArea.Locked(state, () =>
            {
                var token = state.ByAccessToken(AuthArea.Header(call, "accessToken"));
                if (token == null || !state.Players.TryGetValue(token.PlayerId, out var player))
                    return new ApiReply(401, "invalid access token");
                state.DeletePlayer(player);
                return ApiReply.Ok(new JsonObject());
            }));

            // players: [{ "<idpId>": { "playerId": ... } }] for the IdP users that play the app
            api.Add("tube-member://v1/player-list", "GET", "v5/member/player-list", call => AuthArea.Locked(state, () =>
            {
                var players = new JsonArray();
                foreach (var idpId in PlayerState.List(call, "idpIds"))
                {
                    var player = state.PlayerOf(call.AppId, call["idpCode"], idpId);
                    if (player != null)
                        players.Add(new JsonObject { [idpId] = new JsonObject { ["playerId"] = player.PlayerId } });
                }
                return ApiReply.Ok(new JsonObject { ["players"] = players });
            }));

            System.Func<ApiCall, ApiReply> heartbeat = call => AuthArea.Locked(state, () =>
            {
                var player = state.PlayerOfCall(call);
                if (player == null)
                    return new ApiReply(401, "unknown player");
                player.Heartbeats++;
                player.LastHeartbeat = PlayerState.Now;
                return ApiReply.Ok(new JsonObject());
            });
            api.Add("presence://v2/player/heartbeat", "POST", "v3/player/heartbeat", heartbeat);
        }
    }
}
