// The older generation's authentication (session socket URI | HTTP path under /kg/service/):
//   auth://v3/zd3/createToken | v3/device/accessToken/create   app credentials, deviceId: {accessToken} for the device
//   auth://v3/auth/loginZinnyDevice3 | v3/auth/loginDevice     deviceId and its device token (guest, idp code zd3)
//   auth://v3/auth/loginObnenix | v3/auth/loginObnenix         idpId and the Obnenix access token (idp code kakaocapri)
//   auth://v3/auth/loginFacebook | v3/auth/loginFacebook       idpId and the Facebook access token
//   auth://v3/zat/login | v3/zat/login                         playerId and zat: a new zat
//   auth://v3/zat/refreshToken | v3/zat/refresh                playerId and zat: a new zat (the old one ends)
//   auth://v3/zat/logout | v3/zat/logout                       ends the zat
//   auth://v3/connect/obnenix|facebook | v3/account/connectObnenix|Facebook   links the IdP account to the logged-in
//                                                              guest (4090 when it belongs to another player)
//   profile://v2/player/waitForRemove | v3/player/waitForRemove  unregisters the logged-in player (ends its sessions)
//   v3/player/cancelForRemove                                  app credentials and playerId: takes the player back
//   v3/token/capri/refresh                                     refreshToken: new Obnenix tokens through the platform
// A login answers {player {playerId, lang?}, zat, zatExpiryTime (ms)}; the IdP tokens are checked with the sign-in
// stand-ins (KGSigninServices.cs). Failures: 401 wrong app secret, token or zat; 406 an expired zat; 461 the player is
// punished (content: {player, punishment}); 463 the player asked to be removed (content: {player {playerId,
// removeRequestedTime}}).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace PlatformServer
{
    public static class KGAuthArea
    {
        public static void Map(WebApplication app, Api api, PlatformData data)
        {
            var store = KGPlayers.Of(data);
            var signins = KGSignins.Of(data);
            signins.Map(app);
            var kg = KGApi.Of(api);
            kg.Map(app);

            kg.Add("auth://v3/zd3/createToken", "v3/device/accessToken/create", call => store.Locked(() =>
            {
                if (CheckApp(data, call) is ApiReply failed)
                    return failed;
                var deviceId = KGApi.Value(call, "deviceId");
                if (string.IsNullOrEmpty(deviceId))
                    return new ApiReply(400, "deviceId is missing");
                var token = "dt-" + System.Guid.NewGuid().ToString("N");
                store.DeviceTokens[token] = (KGApi.Value(call, "appId"), deviceId, PlayerState.Now + 30L * 86400000L);
                return ApiReply.Ok(new JsonObject { ["accessToken"] = token });
            }));

            kg.Add("auth://v3/auth/loginZinnyDevice3", "v3/auth/loginDevice", call => store.Locked(() =>
            {
                var deviceId = KGApi.Value(call, "deviceId");
                var known = store.DeviceTokens.TryGetValue(KGApi.Value(call, "accessToken") ?? "", out var token)
                    && token.AppId == KGApi.Value(call, "appId") && token.DeviceId == deviceId && token.Expiry > PlayerState.Now;
                return Login(data, store, call, "zd3", known ? deviceId : null);
            }));
            kg.Add("auth://v3/auth/loginObnenix", "v3/auth/loginObnenix", call => store.Locked(() =>
            {
                var user = signins.ObnenixUserOf(KGApi.Value(call, "accessToken"));
                return Login(data, store, call, "kakaocapri", user != null && signins.ObnenixId(user) == KGApi.Value(call, "idpId") ? signins.ObnenixId(user) : null);
            }));
            kg.Add("auth://v3/auth/loginFacebook", "v3/auth/loginFacebook", call => store.Locked(() =>
            {
                var user = signins.FacebookUserOf(KGApi.Value(call, "accessToken"));
                return Login(data, store, call, "facebook", user != null && signins.FacebookId(user) == KGApi.Value(call, "idpId") ? signins.FacebookId(user) : null);
            }));

            kg.Add("auth://v3/zat/login", "v3/zat/login", call => store.Locked(() =>
            {
                if (CheckApp(data, call) is ApiReply failed)
                    return failed;
                if (OwnSession(store, call, out var session) is ApiReply refused)
                    return refused;
                if (Refusal(store.Players[session.PlayerId]) is ApiReply barred)
                    return barred;
                store.End(session);
                return Issue(store, store.Players[session.PlayerId], call);
            }));
            kg.Add("auth://v3/zat/refreshToken", "v3/zat/refresh", call => store.Locked(() =>
            {
                if (CheckApp(data, call) is ApiReply failed)
                    return failed;
                if (OwnSession(store, call, out var session) is ApiReply refused)
                    return refused;
                store.End(session);
                var renewed = store.Issue(store.Players[session.PlayerId], call.Connection);
                return ApiReply.Ok(new JsonObject { ["zat"] = renewed.Zat, ["zatExpiryTime"] = renewed.Expiry });
            }));
            kg.Add("auth://v3/zat/logout", "v3/zat/logout", call => store.Locked(() =>
            {
                if (OwnSession(store, call, out var session) is ApiReply refused)
                    return refused;
                store.End(session);
                return ApiReply.Ok(new JsonObject());
            }));

            foreach (var (idp, code, path) in new[] { ("obnenix", "kakaocapri", "Obnenix"), ("facebook", "facebook", "Facebook") })
                kg.Add("auth://v3/connect/" + idp, "v3/account/connect" + path, call => store.Locked(() =>
                {
                    var player = store.Caller(call);
                    if (player == null)
                        return new ApiReply(401, "not logged in");
                    string idpId = null;
                    if (code == "kakaocapri" && signins.ObnenixUserOf(KGApi.Value(call, "accessToken")) is string user)
                        idpId = signins.ObnenixId(user);
                    else if (code == "facebook" && signins.FacebookUserOf(KGApi.Value(call, "accessToken")) is string fbUser)
                        idpId = signins.FacebookId(fbUser);
                    if (idpId == null || idpId != KGApi.Value(call, "idpId"))
                        return new ApiReply(401, "invalid idp access token");
                    var owner = store.PlayerOf(player.AppId, code, idpId);
                    if (owner != null && owner != player)
                        return new ApiReply(4090, "the account already belongs to another player", new JsonObject { ["playerId"] = owner.PlayerId });
                    if (KGPlayers.IdpId(player, code) != null && owner != player)
                        return new ApiReply(4091, "the player already has an account of that IdP");
                    if (owner == null)
                        player.Idps.Add((code, idpId));
                    return ApiReply.Ok(new JsonObject());
                }));

            kg.Add("profile://v2/player/waitForRemove", "v3/player/waitForRemove", call => store.Locked(() =>
            {
                var player = store.Caller(call);
                if (player == null)
                    return new ApiReply(401, "not logged in");
                player.RemoveRequestedAt = PlayerState.Now;
                foreach (var session in new System.Collections.Generic.List<KGPlayers.Session>(store.Sessions.Values))
                    if (session.PlayerId == player.PlayerId)
                        store.End(session);
                return ApiReply.Ok(new JsonObject());
            }));
            kg.Add(null, "v3/player/cancelForRemove", call => store.Locked(() =>
            {
                if (CheckApp(data, call) is ApiReply failed)
                    return failed;
                if (!store.Players.TryGetValue(KGApi.Value(call, "playerId") ?? "", out var player) || player.AppId != KGApi.Value(call, "appId"))
                    return new ApiReply(404, "no such player");
                if (player.RemoveRequestedAt == 0)
                    return new ApiReply(400, "the player is not being removed");
                player.RemoveRequestedAt = 0;
                return ApiReply.Ok(new JsonObject());
            }));
            kg.Add(null, "v3/token/capri/refresh", call => store.Locked(() =>
            {
                if (CheckApp(data, call) is ApiReply failed)
                    return failed;
                if (store.SessionOf(call) == null)
                    return new ApiReply(401, "invalid zat");
                var answer = signins.Refresh(KGApi.Value(call, "refreshToken"), null);
                return answer == null ? new ApiReply(401, "invalid refresh token") : ApiReply.Ok(answer);
            }));
        }

        static ApiReply CheckApp(PlatformData data, ApiCall call)
        {
            var app = data.App(KGApi.Value(call, "appId"));
            if (app == null)
                return new ApiReply(401, "unknown app");
            return (string)app["appSecret"] != KGApi.Value(call, "appSecret") ? new ApiReply(401, "wrong app secret") : null;
        }

        // An IdP login: idpId is null when the token was not accepted.
        static ApiReply Login(PlatformData data, KGPlayers store, ApiCall call, string code, string idpId)
        {
            if (CheckApp(data, call) is ApiReply failed)
                return failed;
            if (idpId == null)
                return new ApiReply(401, "invalid access token");
            var appId = KGApi.Value(call, "appId");
            var player = store.PlayerOf(appId, code, idpId) ?? store.Create(appId, code, idpId);
            return Issue(store, player, call);
        }

        // The zat of the call must be a session of the playerId: 406 when it has expired, 401 when unknown.
        static ApiReply OwnSession(KGPlayers store, ApiCall call, out KGPlayers.Session session)
        {
            store.Sessions.TryGetValue(KGApi.Value(call, "zat") ?? "", out session);
            if (session == null || session.PlayerId != KGApi.Value(call, "playerId"))
                return new ApiReply(401, "invalid zat");
            if (session.Expiry <= PlayerState.Now)
            {
                store.End(session);
                return new ApiReply(406, "zat expired");
            }
            return null;
        }

        // A player who asked to be removed answers 463, a punished one 461.
        static ApiReply Refusal(KGPlayers.Player player)
        {
            if (player.RemoveRequestedAt != 0)
                return new ApiReply(463, "the player is unregistered", new JsonObject
                {
                    ["player"] = new JsonObject { ["playerId"] = player.PlayerId, ["removeRequestedTime"] = player.RemoveRequestedAt },
                });
            if (player.Punishment != null)
                return new ApiReply(461, "the player is punished", new JsonObject
                {
                    ["player"] = new JsonObject { ["playerId"] = player.PlayerId },
                    ["punishment"] = player.Punishment.DeepClone(),
                });
            return null;
        }

        // A new session of the player, unless it is refused.
        static ApiReply Issue(KGPlayers store, KGPlayers.Player player, ApiCall call)
        {
            if (Refusal(player) is ApiReply refused)
                return refused;
            if (KGApi.Value(call, "lang") is string lang && player.Lang == null)
                player.Lang = lang;
            var session = store.Issue(player, call.Connection);
            var json = new JsonObject { ["playerId"] = player.PlayerId };
            if (player.Lang != null)
                json["lang"] = player.Lang;
            return ApiReply.Ok(new JsonObject { ["player"] = json, ["zat"] = session.Zat, ["zatExpiryTime"] = session.Expiry });
        }
    }
}
