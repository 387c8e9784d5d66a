// The older generation's (Midavex.Impl) game APIs: leaderboards, mailbox (delivery), coupons, promotions, push and logs.
// Each has a tube URI on the shared session socket and an HTTP twin POST /kg/service/{path} (served through KGApi: the
// content flat, the result code as the HTTP status). Where the newer generation uses the same tube URI (leaderboard://,
// delivery://, log://), a call that names a newer-generation player goes to the newer API. Every call needs a logged-in
// player (KGPlayers: the socket's login, or over HTTP the playerId and zat headers); otherwise 401. Everything the areas
// keep (KGGameState) lives in memory; the app data (leaderboards, mailbox gifts, coupons, promotions) is read from the
// data file at each call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;

namespace PlatformServer
{
    /// <summary>What the older game APIs keep: scores, ranking properties, messages, used coupons, promotion applies, pushes, logs.</summary>
    public sealed class KGGameState
    {
        public sealed class Score
        {
            public long Value;
            public long Time;
        }

        public sealed class Message
        {
            public long MessageId;
            public string AppId;
            public string ReceiverId;
            public string MessageBoxId;
            public string SenderId;
            public string State = "unread";   // unread, read, deleted
            public long RegTime;
            public long ConfirmedTime;
            public long ExpiredTime;
            public string Title;
            public string Body;
            public JsonArray Items;
            public JsonObject ResourceMap;
        }

        public readonly object Lock = new object();
        // (appId|leaderboardId|season) -> playerId -> score
        public readonly Dictionary<string, Dictionary<string, Score>> Scores = new Dictionary<string, Dictionary<string, Score>>();
        // (appId|playerId) -> ranking properties
        public readonly Dictionary<string, JsonObject> RankingProperties = new Dictionary<string, JsonObject>();
        public readonly List<Message> Messages = new List<Message>();
        // (appId|playerId) whose mailbox got the app's gifts
        public readonly HashSet<string> GiftsDelivered = new HashSet<string>();
        // (appId|code) -> who used it, when
        public readonly Dictionary<string, (string PlayerId, long Time)> UsedCoupons = new Dictionary<string, (string, long)>();
        public readonly List<(string AppId, long Seq, string PlayerId, string DeviceId, long Time)> PromotionApplies = new List<(string, long, string, string, long)>();
        public readonly List<JsonObject> OfflinePushes = new List<JsonObject>();
        public readonly List<JsonObject> Logs = new List<JsonObject>();

        private long lastId = 70000000;

        public long NextId() => System.Threading.Interlocked.Increment(ref lastId);

        /// <summary>A new unread message in the player's mailbox, valid for the days given.</summary>
        public Message Deliver(string appId, string playerId, JsonObject gift, string senderId)
        {
            var now = PlayerState.Now;
            var message = new Message
            {
                MessageId = NextId(),
                AppId = appId,
                ReceiverId = playerId,
                MessageBoxId = (string)gift["messageBoxId"] ?? "inbox",
                SenderId = (string)gift["senderId"] ?? senderId,
                RegTime = now,
                ExpiredTime = now + KGServiceRoutes.Number(gift["validDays"], 30) * 86400000L,
                Title = (string)gift["title"],
                Body = (string)gift["body"],
                Items = gift["items"]?.DeepClone() as JsonArray ?? new JsonArray(),
                ResourceMap = gift["resourceMap"]?.DeepClone() as JsonObject ?? new JsonObject(),
            };
            Messages.Add(message);
            return message;
        }
    }

    public static class KGServiceRoutes
    {
        /// <summary>Serves the older game APIs with a new empty state.</summary>
        public static KGGameState Register(WebApplication app, Api api, PlayerState newer)
        {
            var state = new KGGameState();
            var routes = new Routes(app, api, newer, state);
            KGLeaderboardArea.Register(routes);
            KGDeliveryArea.Register(routes);
            KGCouponArea.Register(routes);
            KGPromotionArea.Register(routes);
            KGPushArea.Register(routes, app, api);
            KGLogArea.Register(routes, app);
            return state;
        }

        public sealed class Routes
        {
            private readonly WebApplication app;
            private readonly Api api;
            private readonly PlayerState newer;

            public KGGameState State { get; }
            public PlatformData Data => api.Data;

            public Routes(WebApplication app, Api api, PlayerState newer, KGGameState state)
            {
                this.app = app;
                this.api = api;
                this.newer = newer;
                State = state;
            }

            /// <summary>Adds an API: the handler gets the call, its app's data and the calling player's id, under the state's lock.</summary>
            public void Add(string tubeUri, string httpPath, Func<ApiCall, JsonObject, string, ApiReply> handler)
            {
                api.AddFirst(tubeUri, call =>
                {
                    var caller = Caller(call);
                    return caller == null && NamesNewerPlayer(call) ? null : Answer(call, caller, false, handler);
                });
                KGApi.Of(api).Add(null, httpPath, call => Answer(call, Caller(call), true, handler));
                KGApi.Of(api).Map(app);
            }

            /// <summary>The logged-in older-generation player of the call (its socket's login or its zat), or null.</summary>
            private KGPlayers.Player Caller(ApiCall call)
            {
                var players = KGPlayers.Of(Data);
                lock (players.Lock)
                    return players.Caller(call);
            }

            private bool NamesNewerPlayer(ApiCall call)
            {
                lock (newer.Lock)
                    return newer.PlayerOfCall(call) != null;
            }

            private ApiReply Answer(ApiCall call, KGPlayers.Player caller, bool http, Func<ApiCall, JsonObject, string, ApiReply> handler)
            {
                var appData = Data.App(call.AppId ?? AuthArea.Header(call, "appId"));
                if (appData == null)
                    return new ApiReply(404, "unknown app");
                if (http && (string)appData["appSecret"] != AuthArea.Header(call, "appSecret"))
                    return new ApiReply(401, "wrong app secret");
                if (caller == null || caller.AppId != (call.AppId ?? AuthArea.Header(call, "appId")))
                    return new ApiReply(401, "not logged in");
                lock (State.Lock)
                    return handler(call, appData, caller.PlayerId);
            }

            /// <summary>The stand-in's own address (for the paths of the data file that it serves itself).</summary>
            public string ServerUrl => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        // Reading call values: JSON values of the session socket, strings of HTTP.
        public static long Long(ApiCall call, string key, long fallback = 0) => PlayerState.Long(call, key, fallback);

        public static List<string> List(ApiCall call, string key) => PlayerState.List(call, key);

        /// <summary>A begin/end window of the data file holds now (0 leaves that side open).</summary>
        public static bool Active(JsonObject entry, long now) =>
            Number(entry["beginTime"], 0) <= now && (Number(entry["endTime"], 0) is var end && (end == 0 || now < end));

        /// <summary>A number of the data file (or one a test set), or the fallback when it is missing.</summary>
        public static long Number(JsonNode node, long fallback) =>
            node == null ? fallback : (long)double.Parse(node.ToString(), System.Globalization.CultureInfo.InvariantCulture);
    }
}
