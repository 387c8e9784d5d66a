// The stand-in's memory of the older generation's (Midavex.Impl) social calls: plus-friend channels added, talk and guild
// chat messages, invitation messages with their records, story posts and uploaded images. Players and sessions are the
// older generation's store (KGPlayers), Obnenix users and tokens the sign-in stand-in's (KGSignins). What a record shows
// (joined or only invited, reward states) follows from the players the platform holds; nothing is stored on disk.
// Register serves KGTalkArea, KGGuildChatArea, KGInvitationArea and KGObnenixApiArea over one such state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace PlatformServer
{
    public sealed class KGSocialState
    {
        /// <summary>The platform's IdP code of Obnenix accounts.</summary>
        public const string ObnenixIdp = "kakaocapri";

        public sealed class Invitation
        {
            public string AppId;
            public int EventId;
            public string SenderPlayerId;
            public string SenderUser;      // Obnenix user names
            public string ReceiverUser;
            public string TemplateId;
            public JsonNode TemplateArgs;
            public long SentAt;
            public long JoinedAt;          // 0 until the receiver is seen as a player of the app
        }

        public readonly object Lock = new object();
        public readonly HashSet<(string User, long Channel)> PlusFriends = new HashSet<(string, long)>();
        public readonly List<JsonObject> TalkMessages = new List<JsonObject>();
        public readonly List<JsonObject> GuildMessages = new List<JsonObject>();
        public readonly List<Invitation> Invitations = new List<Invitation>();
        public readonly Dictionary<string, (string Sender, string Friend)> Impressions = new Dictionary<string, (string, string)>();
        public readonly List<JsonObject> StoryPosts = new List<JsonObject>();
        public readonly Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();

        public PlatformData Data { get; }
        public KGPlayers Players => KGPlayers.Of(Data);
        public KGSignins Signins => KGSignins.Of(Data);

        static readonly ConditionalWeakTable<PlatformData, KGSocialState> all = new ConditionalWeakTable<PlatformData, KGSocialState>();

        KGSocialState(PlatformData data)
        {
            Data = data;
        }

        /// <summary>The state of the server of that data.</summary>
        public static KGSocialState Of(PlatformData data) => all.GetValue(data, d => new KGSocialState(d));

        /// <summary>Serves the older generation's talk, guild chat, invitation and Obnenix API stand-ins.</summary>
        public static KGSocialState Register(Api api, WebApplication app, PlatformData data)
        {
            var state = Of(data);
            KGTalkArea.Register(api, state);
            KGGuildChatArea.Register(api, state);
            KGInvitationArea.Register(api, state);
            KGObnenixApiArea.Map(app, state);
            KGApi.Of(api).Map(app);
            return state;
        }

        /// <summary>The Obnenix user name linked to the player, or null.</summary>
        public string ObnenixUserOf(KGPlayers.Player player)
        {
            var id = player == null ? null : KGPlayers.IdpId(player, ObnenixIdp);
            return id == null ? null : Signins.ObnenixUserById(id);
        }

        /// <summary>The app's player of the Obnenix user, or null.</summary>
        public KGPlayers.Player PlayerOfUser(string appId, string user) =>
            user == null ? null : Players.PlayerOf(appId, ObnenixIdp, Signins.ObnenixId(user));

        /// <summary>The logged-in player making the call, when the key names it and it belongs to the calling app; else null.</summary>
        public KGPlayers.Player Caller(ApiCall call, string key) =>
            Players.Caller(call) is KGPlayers.Player player && player.PlayerId == KGApi.Value(call, key) && player.AppId == call.AppId ? player : null;

        public JsonObject User(string user) => Signins.User("obnenix", user) ?? new JsonObject();

        public string Nickname(string user) => Signins.Nickname(user);

        public string ProfileImage(string user) => $"https://img.obnenix.example/{Signins.ObnenixId(user)}_s.png";

        /// <summary>Runs the handler holding the player store's lock, then this state's.</summary>
        public ApiReply Locked(Func<ApiReply> handler)
        {
            lock (Players.Lock)
            lock (Lock)
                return handler();
        }

        /// <summary>The member key by which invitation lists name a friend to the app.</summary>
        public string MemberKey(string user) => "mk-" + Signins.ObnenixId(user);

        /// <summary>The app's invitation events (data: apps.{appId}.invitationEvents).</summary>
        public IEnumerable<JsonObject> Events(string appId) =>
            (Data.App(appId)?["invitationEvents"] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

        public JsonObject Event(string appId, int eventId) =>
            Events(appId).FirstOrDefault(e => (int?)e["invitationEventId"] == eventId);

        public static bool IsRunning(JsonObject ev, long now) =>
            ((long?)ev["beginTime"] ?? 0) <= now && ((long?)ev["endTime"] ?? 0) is long end && (end == 0 || now <= end)
            && ((bool?)ev["enabled"] ?? true);

        /// <summary>The app's invitation records of the event; a receiver who became a player of the app has joined.</summary>
        public List<Invitation> Records(string appId, int eventId)
        {
            var records = Invitations.Where(i => i.AppId == appId && i.EventId == eventId).ToList();
            foreach (var record in records.Where(r => r.JoinedAt == 0 && PlayerOfUser(appId, r.ReceiverUser) != null))
                record.JoinedAt = PlayerState.Now;
            return records;
        }

        /// <summary>A failure of the in-house gateway: the Obnenix-style code and message in the content.</summary>
        public static ApiReply Failure(int status, int code, string msg) =>
            new ApiReply(status, msg, new JsonObject { ["code"] = code, ["msg"] = msg });

        public static string Iso(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
    }
}
