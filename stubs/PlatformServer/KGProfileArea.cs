// The older generation's players, sessions and profiles, kept in memory (KGPlayers, one store per server; other areas
// reach it with KGPlayers.Of(data) and find the calling player with Caller), and its profile and presence APIs:
//   profile://v2/player/getLocal | v3/player/getLocal              {player {playerId, customProperty, lang, memberKey, ...}}
//   profile://v2/player/getList | v3/player/getList                playerIds, fields, fillInOnline: {players [...]}
//   profile://v2/player/getListWithIdpId | v3/player/getListWithIdpId  idpCode (zd3, kakaocapri, facebook), idpIds
//   profile://v2/player/update | v3/player/update                  customProperty (merged), lang
//   presence://v2/player/heartbeat | v3/player/heartbeat           seq, heartbeatIntervals (ms): the player is online
//                                                                  until two intervals pass without one
//   inhousegw://v3/talk/recommend/friend/get | v3/talk/recommend/friend/get   the Obnenix friends of the player who
//        don't play the app (invitable), the first recommendLimit of them (3 when not given) marked recommended:
//        {elements [{profile_nickname, profile_thumbnail_image, talk_os, uuid, allowed_msg, app_registered, recommended,
//        service_user_id}], total_count}
// The heartbeat URI is shared with the newer generation: a socket call of no older-generation player goes on to its handler.
// A caller is logged in when its session socket has logged in (and not out), or, over HTTP, when its playerId and zat
// headers name a live session; otherwise 401.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using System;

namespace PlatformServer
{
    public sealed class KGPlayers
    {
        public sealed class Player
        {
            public string AppId;
            public string PlayerId;
            public readonly List<(string Code, string Id)> Idps = new List<(string, string)>();
            public readonly Dictionary<string, string> CustomProperty = new Dictionary<string, string>();
            public string Lang;
            public long LastSeen;
            public long OnlineFor = 120000;   // ms after the last login or heartbeat (two heartbeat intervals)
            public long Heartbeats;
            public long RemoveRequestedAt;    // waitForRemove: the player is unregistered (login answers 463) until cancelled
            public JsonObject Punishment;     // set by an operator: login answers 461 with it
        }

        public sealed class Session
        {
            public string Zat;
            public string PlayerId;
            public string AppId;
            public long Expiry;
        }

        static readonly ConditionalWeakTable<PlatformData, KGPlayers> all = new ConditionalWeakTable<PlatformData, KGPlayers>();

        public readonly object Lock = new object();
        public readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();                         // by zat
        public readonly Dictionary<string, (string AppId, string DeviceId, long Expiry)> DeviceTokens = new Dictionary<string, (string, string, long)>();
        public readonly Dictionary<string, string> Connections = new Dictionary<string, string>();                         // socket -> zat
        long lastId = 20000000;

        public PlatformData Data { get; }

        KGPlayers(PlatformData data)
        {
            Data = data;
        }

        /// <summary>The store of the server of that data.</summary>
        public static KGPlayers Of(PlatformData data) => all.GetValue(data, d => new KGPlayers(d));

        /// <summary>How long a zat lives: data "kgAuth.zatLifetimeSec" (default a day).</summary>
        public long ZatLifetimeMs => long.Parse((Data.Root["kgAuth"] as JsonObject)?["zatLifetimeSec"]?.ToString() ?? "86400") * 1000L;

        public Player PlayerOf(string appId, string idpCode, string idpId) =>
            Players.Values.FirstOrDefault(p => p.AppId == appId && p.Idps.Contains((idpCode, idpId)));

        public Player Create(string appId, string idpCode, string idpId)
        {
            var player = new Player { AppId = appId, PlayerId = (++lastId).ToString() };
            player.Idps.Add((idpCode, idpId));
            Players[player.PlayerId] = player;
            return player;
        }

        /// <summary>A new session (zat) of the player; over a socket it becomes the connection's login.</summary>
        public Session Issue(Player player, string connection)
        {
            var session = new Session { Zat = "zat-" + Guid.NewGuid().ToString("N"), PlayerId = player.PlayerId, AppId = player.AppId, Expiry = PlayerState.Now + ZatLifetimeMs };
            Sessions[session.Zat] = session;
            if (connection != null)
                Connections[connection] = session.Zat;
            player.LastSeen = PlayerState.Now;
            return session;
        }

        /// <summary>Ends the session and every socket login on it.</summary>
        public void End(Session session)
        {
            Sessions.Remove(session.Zat);
            foreach (var connection in Connections.Where(c => c.Value == session.Zat).Select(c => c.Key).ToList())
                Connections.Remove(connection);
        }

        /// <summary>The live session of the call: its socket's login, or its zat (body or header) with a matching playerId.</summary>
        public Session SessionOf(ApiCall call)
        {
            string zat = null;
            if (call.Connection != null)
                Connections.TryGetValue(call.Connection, out zat);
            zat = KGApi.Value(call, "zat") ?? zat;
            if (zat == null || !Sessions.TryGetValue(zat, out var session) || session.Expiry <= PlayerState.Now)
                return null;
            var playerId = KGApi.Value(call, "playerId");
            return playerId == null || playerId == session.PlayerId ? session : null;
        }

        /// <summary>The logged-in player making the call, or null.</summary>
        public Player Caller(ApiCall call)
        {
            var session = SessionOf(call);
            return session != null && Players.TryGetValue(session.PlayerId, out var player) ? player : null;
        }

        public bool IsOnline(Player player) =>
            player.LastSeen + player.OnlineFor > PlayerState.Now && Sessions.Values.Any(s => s.PlayerId == player.PlayerId && s.Expiry > PlayerState.Now);

        /// <summary>The idp id of the player for that code, or null.</summary>
        public static string IdpId(Player player, string code) => player.Idps.FirstOrDefault(i => i.Code == code).Id;

        /// <summary>The player's fields as the profile APIs answer them.</summary>
        public JsonObject PlayerJson(Player player, IEnumerable<string> fields)
        {
            var json = new JsonObject();
            foreach (var field in fields)
            {
                switch (field)
                {
                    case "playerId": json["playerId"] = player.PlayerId; break;
                    case "customProperty":
                        var properties = new JsonObject();
                        foreach (var pair in player.CustomProperty)
                            properties[pair.Key] = pair.Value;
                        json["customProperty"] = properties;
                        break;
                    case "memberKey": json["memberKey"] = "m" + player.PlayerId; break;
                    case "lang": if (player.Lang != null) json["lang"] = player.Lang; break;
                    case "pushOption": json["pushOption"] = new JsonObject { ["night"] = true, ["player"] = true }; break;
                    case "agreement": json["agreement"] = new JsonObject(); break;
                    case "secureProperty": json["secureProperty"] = new JsonObject(); break;
                }
            }
            return json;
        }

        public static List<string> List(ApiCall call, string key) =>
            (call.Body[key] as JsonArray)?.Select(v => v?.ToString()).ToList() ?? new List<string>();

        public ApiReply Locked(Func<ApiReply> handler)
        {
            lock (Lock)
                return handler();
        }
    }

    public static class KGProfileArea
    {
        static readonly string[] localFields = { "playerId", "customProperty", "lang", "memberKey" };

        public static void Map(WebApplication app, Api api, PlatformData data)
        {
            var store = KGPlayers.Of(data);
            var kg = KGApi.Of(api);
            kg.Map(app);
            kg.Add("profile://v2/player/getLocal", "v3/player/getLocal", call => store.Locked(() =>
            {
                var player = store.Caller(call);
                if (player == null)
                    return new ApiReply(401, "not logged in");
                var fields = KGPlayers.List(call, "fields");
                return ApiReply.Ok(new JsonObject { ["player"] = store.PlayerJson(player, fields.Count > 0 ? fields.Union(new[] { "lang" }) : localFields) });
            }));
            kg.Add("profile://v2/player/getList", "v3/player/getList", call => store.Locked(() =>
                Players(store, call, KGPlayers.List(call, "playerIds").Select(id => store.Players.TryGetValue(id ?? "", out var p) ? p : null))));
            kg.Add("profile://v2/player/getListWithIdpId", "v3/player/getListWithIdpId", call => store.Locked(() =>
            {
                var code = KGApi.Value(call, "idpCode");
                return Players(store, call, KGPlayers.List(call, "idpIds").Select(id => store.PlayerOf(KGApi.Value(call, "appId"), code, id)), code);
            }));
            kg.Add("profile://v2/player/update", "v3/player/update", call => store.Locked(() =>
            {
                var player = store.Caller(call);
                if (player == null)
                    return new ApiReply(401, "not logged in");
                if (call.Body["customProperty"] is JsonObject properties)
                    foreach (var pair in properties)
                        player.CustomProperty[pair.Key] = pair.Value?.ToString();
                if (KGApi.Value(call, "lang") is string lang)
                    player.Lang = lang;
                return ApiReply.Ok(new JsonObject());
            }));
            Func<ApiCall, ApiReply> heartbeat = call => store.Locked(() =>
            {
                var player = store.Caller(call);
                if (player == null)
                    return call.Connection != null ? null : new ApiReply(401, "not logged in");
                player.Heartbeats++;
                player.LastSeen = PlayerState.Now;
                if (long.TryParse(KGApi.Value(call, "heartbeatIntervals"), out var interval) && interval > 0)
                    player.OnlineFor = 2 * interval;
                return ApiReply.Ok(new JsonObject());
            });
            kg.Add(null, "v3/player/heartbeat", heartbeat);
            api.AddFirst("presence://v2/player/heartbeat", heartbeat);   // the newer generation's players beat on the same URI
            kg.Add("inhousegw://v3/talk/recommend/friend/get", "v3/talk/recommend/friend/get", call => store.Locked(() => InvitableFriends(store, call)));
        }

        // The players among the ids that play the caller's app; online only when asked (fillInOnline).
        static ApiReply Players(KGPlayers store, ApiCall call, IEnumerable<KGPlayers.Player> found, string idpCode = null)
        {
            var caller = store.Caller(call);
            if (caller == null)
                return new ApiReply(401, "not logged in");
            var fields = KGPlayers.List(call, "fields");
            var online = KGApi.Value(call, "fillInOnline") == "true" || KGApi.Value(call, "fillInOnline") == "True";
            var players = new JsonArray();
            foreach (var player in found.Where(p => p != null && p.AppId == caller.AppId && p.RemoveRequestedAt == 0).Distinct())
            {
                var json = store.PlayerJson(player, fields.Count > 0 ? fields : new List<string> { "playerId", "customProperty" });
                if (idpCode != null)
                    json["idpId"] = KGPlayers.IdpId(player, idpCode);
                if (online)
                    json["online"] = store.IsOnline(player);
                players.Add(json);
            }
            return ApiReply.Ok(new JsonObject { ["players"] = players });
        }

        static ApiReply InvitableFriends(KGPlayers store, ApiCall call)
        {
            var caller = store.Caller(call);
            if (caller == null)
                return new ApiReply(401, "not logged in", new JsonObject { ["code"] = -401, ["msg"] = "not logged in" });
            var signins = KGSignins.Of(store.Data);
            var user = signins.ObnenixUserById(KGPlayers.IdpId(caller, "kakaocapri") ?? "");
            if (user == null)
                return new ApiReply(400, "not an Obnenix player", new JsonObject { ["code"] = -2, ["msg"] = "the player has no Obnenix account" });
            var invitable = signins.Friends(user).Where(f => store.PlayerOf(caller.AppId, "kakaocapri", signins.ObnenixId(f)) == null).ToList();
            var recommendLimit = int.TryParse(KGApi.Value(call, "recommendLimit"), out var limit) ? limit : 3;
            int.TryParse(KGApi.Value(call, "offset"), out var offset);
            var count = int.TryParse(KGApi.Value(call, "limit"), out var c) ? c : 100;
            var elements = new JsonArray();
            for (var i = offset; i < invitable.Count && i < offset + count; i++)
            {
                var friend = invitable[i];
                elements.Add(new JsonObject
                {
                    ["profile_nickname"] = signins.Nickname(friend),
                    ["profile_thumbnail_image"] = $"https://img.obnenix.example/{signins.ObnenixId(friend)}_s.png",
                    ["talk_os"] = (string)signins.User("obnenix", friend)["talkOs"] ?? "android",
                    ["uuid"] = signins.ObnenixUuid(friend),
                    ["allowed_msg"] = true,
                    ["app_registered"] = false,
                    ["recommended"] = i < recommendLimit ? 1 : 0,
                    ["service_user_id"] = long.Parse(signins.ObnenixId(friend)),
                });
            }
            return ApiReply.Ok(new JsonObject { ["elements"] = elements, ["total_count"] = invitable.Count });
        }
    }
}
