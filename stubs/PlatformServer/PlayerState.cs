// The stand-in platform's memory of players: accounts and their IdP links, tokens, agreements, leaderboard scores and
// properties, mailbox messages, heartbeats, written logs and sent talk messages. Everything follows from the requests
// the areas (AuthArea, PlayerArea, LeaderboardArea, MessageArea, TalkArea, LogArea) serve; nothing is stored on disk.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace PlatformServer
{
    public sealed class PlayerState
    {
        public sealed class Player
        {
            public string AppId;
            public string PlayerId;
            public readonly List<(string Code, string Id)> Idps = new List<(string, string)>();
            public Dictionary<string, string> Agreement = new Dictionary<string, string>();
            public int Heartbeats;
            public long LastHeartbeat;
        }

        public sealed class Token
        {
            public string AccessToken;
            public string RefreshToken;
            public string PlayerId;
            public long AccessExpiry;
            public long RefreshExpiry;
        }

        public sealed class Message
        {
            public long MessageId;
            public string AppId;
            public string ReceiverId;
            public string MessageBoxId;
            public string SenderId;
            public string State = "unread";
            public long RegTime;
            public long ReadTime;
            public long ExpiryTime;
            public JsonObject Content;   // title, body, resourceMap, items
        }

        public readonly object Lock = new object();
        public readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
        public readonly List<Token> Tokens = new List<Token>();
        public readonly Dictionary<string, (string AppId, string GuestId, long Expiry)> GuestTokens = new Dictionary<string, (string, string, long)>();
        public readonly Dictionary<string, string> DeviceGuests = new Dictionary<string, string>();
        public readonly Dictionary<string, Dictionary<string, string>> IdpAgreements = new Dictionary<string, Dictionary<string, string>>();
        // (appId|leaderboardId|subkey) -> playerId -> score, in the order first submitted
        public readonly Dictionary<string, Dictionary<string, long>> Scores = new Dictionary<string, Dictionary<string, long>>();
        // (appId|playerId|subkey) -> properties
        public readonly Dictionary<string, JsonObject> Properties = new Dictionary<string, JsonObject>();
        public readonly List<Message> Messages = new List<Message>();
        public readonly List<JsonObject> Logs = new List<JsonObject>();
        public readonly List<JsonObject> TalkMessages = new List<JsonObject>();

        public PlatformData Data { get; }
        public SigninServices Signins { get; }

        private long lastId = 10000000;

        public PlayerState(PlatformData data, SigninServices signins)
        {
            Data = data;
            Signins = signins;
        }

        /// <summary>Serves the player areas and the sign-in stand-ins of the server, with a new empty state.</summary>
        public static PlayerState Register(Api api, Microsoft.AspNetCore.Builder.WebApplication app, PlatformData data)
        {
            var state = new PlayerState(data, new SigninServices(data));
            state.Signins.Map(app);
            AuthArea.Register(api, app, state);
            PlayerArea.Register(api, state);
            LeaderboardArea.Register(api, state);
            MessageArea.Register(api, state);
            TalkArea.Register(api, state);
            LogArea.Register(api, state);
            return state;
        }

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public string NextId() => Interlocked.Increment(ref lastId).ToString();

        private long Setting(string key, long fallback) => (long?)(Data.Root["auth"] as JsonObject)?[key] ?? fallback;

        /// <summary>The player of an IdP identity in the app, or null.</summary>
        public Player PlayerOf(string appId, string idpCode, string idpId) =>
            Players.Values.FirstOrDefault(p => p.AppId == appId && p.Idps.Contains((idpCode, idpId)));

        /// <summary>A new player of the app with the IdP identity; the app's mailbox gifts are delivered to it.</summary>
        public Player CreatePlayer(string appId, string idpCode, string idpId)
        {
            var player = new Player { AppId = appId, PlayerId = NextId() };
            player.Idps.Add((idpCode, idpId));
            Players[player.PlayerId] = player;
            var now = Now;
            foreach (var gift in (Data.App(appId)?["mailbox"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                Messages.Add(new Message
                {
                    MessageId = long.Parse(NextId()),
                    AppId = appId,
                    ReceiverId = player.PlayerId,
                    MessageBoxId = (string)gift["messageBoxId"] ?? "inbox",
                    SenderId = (string)gift["senderId"] ?? "operator",
                    RegTime = now,
                    ExpiryTime = now + ((long?)gift["validDays"] ?? 30) * 86400000L,
                    Content = new JsonObject
                    {
                        ["title"] = gift["title"]?.DeepClone(),
                        ["body"] = gift["body"]?.DeepClone(),
                        ["resourceMap"] = gift["resourceMap"]?.DeepClone() ?? new JsonObject(),
                        ["items"] = gift["items"]?.DeepClone() ?? new JsonArray(),
                    },
                });
            }
            return player;
        }

        public Token IssueToken(string playerId)
        {
            var now = Now;
            var token = new Token
            {
                AccessToken = "at-" + Guid.NewGuid().ToString("N"),
                RefreshToken = "rt-" + Guid.NewGuid().ToString("N"),
                PlayerId = playerId,
                AccessExpiry = now + Setting("accessTokenLifetimeSec", 3600) * 1000L,
                RefreshExpiry = now + Setting("refreshTokenLifetimeSec", 2592000) * 1000L,
            };
            Tokens.Add(token);
            return token;
        }

        /// <summary>The unexpired token of that access token, or null.</summary>
        public Token ByAccessToken(string accessToken) =>
            Tokens.FirstOrDefault(t => t.AccessToken == accessToken && t.AccessExpiry > Now);

        public Player PlayerOfCall(ApiCall call) =>
            call["playerId"] is string id && Players.TryGetValue(id, out var player) && player.AppId == call.AppId ? player : null;

        public void DeletePlayer(Player player)
        {
            Players.Remove(player.PlayerId);
            Tokens.RemoveAll(t => t.PlayerId == player.PlayerId);
            Messages.RemoveAll(m => m.ReceiverId == player.PlayerId);
            foreach (var board in Scores.Values)
                board.Remove(player.PlayerId);
        }

        /// <summary>The login answer: the player, its token and additional data.</summary>
        public JsonObject LoginData(Player player, Token token, bool firstLogin) => new JsonObject
        {
            ["player"] = new JsonObject
            {
                ["playerId"] = player.PlayerId,
                ["connectedIdpSet"] = new JsonArray(player.Idps.Select(i => (JsonNode)i.Code).ToArray()),
            },
            ["token"] = new JsonObject
            {
                ["accessToken"] = token.AccessToken,
                ["accessTokenExpiryTime"] = token.AccessExpiry,
                ["refreshToken"] = token.RefreshToken,
                ["refreshTokenExpiryTime"] = token.RefreshExpiry,
                ["onetimeToken"] = "",
            },
            ["additionalData"] = new JsonObject { ["firstLogin"] = firstLogin, ["memberKey"] = "m" + player.PlayerId },
            ["csEmail"] = (string)(Data.App(player.AppId)?["appOption"] as JsonObject)?["csEmail"] ?? "",
        };

        // Reading call values: JSON values from the session socket or strings from an HTTP query.
        public static long Long(ApiCall call, string key, long fallback = 0) =>
            long.TryParse(call[key], out var value) ? value : fallback;

        public static List<string> List(ApiCall call, string key) =>
            (call.Body[key] as JsonArray)?.Select(v => v?.ToString()).ToList() ?? new List<string>();
    }
}
