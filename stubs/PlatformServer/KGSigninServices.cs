// Stand-ins for the sign-in services the older generation (Midavex.Impl) calls from the desktop, served by the same
// program. Their addresses are the game's settings (KGSharedData.json, configuration.serverInfo):
//   Obnenix, under /kg-obnenix/ (settings obnenixKapiUrl, obnenixKauthUrl, obnenixGameApiUrl, obnenixGameKapiUrl and
//   obnenixLoginPageUrl = <server>/kg-obnenix/login):
//     GET/POST login?appKey=   the login page the SDK opens in the browser: a POST of id and password signs the user in
//                              to the app (key appKey, one of "obnenixClientIds"), links the user to the app and shows the
//                              auth info {"access_token", "refresh_token"} that the user pastes into the SDK's screen;
//     POST v1/user/me          (Bearer) the user: id, uuid, remaining_invite_count, remaining_group_msg_count,
//                              properties {nickname, thumbnail_image, profile_image}; -401 for an unknown token;
//     POST v1/user/signup      (Bearer) links the user to the app: {id};
//     POST oauth/token         grant_type=refresh_token, client_id, refresh_token: new tokens;
//     GET  v1/friends          (Bearer) friends (friend_filter=registered: only those linked to the app), offset, limit:
//                              {elements [{id, uuid, profile_nickname, profile_thumbnail_image, talk_os, allowed_msg,
//                              app_registered}], total_count};
//     POST v1/user/logout      (Bearer) ends the token: {id}.
//   Facebook Graph, under /kg-facebook/ (settings facebookGraphUrl, and the Facebook SDK stand-in's graphUrl):
//     GET/POST explorer        a page where a user signs in (id, password) and gets a user access token for the app
//                              (app_id, one of "facebookClientIds");
//     GET  me, v3.1/me         access_token: {id, name, picture {data {url}}}; 400 with error for an unknown token.
// Users, passwords, nicknames and friends come from the data file ("obnenixUsers", "facebookUsers"); tokens and app links
// are kept in memory. Errors answer {"code", "msg"} as the services do (-401 invalid token, -2 bad parameter).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    public sealed class KGSignins
    {
        sealed class Grant
        {
            public string Service;
            public string User;
            public string AppKey;
            public long Expiry;
        }

        static readonly ConditionalWeakTable<PlatformData, KGSignins> all = new ConditionalWeakTable<PlatformData, KGSignins>();

        readonly PlatformData data;
        readonly object gate = new object();
        readonly Dictionary<string, Grant> accessTokens = new Dictionary<string, Grant>();
        readonly Dictionary<string, Grant> refreshTokens = new Dictionary<string, Grant>();
        readonly HashSet<string> links = new HashSet<string>();   // appKey|user
        bool mapped;

        KGSignins(PlatformData data)
        {
            this.data = data;
        }

        /// <summary>The sign-in stand-ins' state for the server of that data.</summary>
        public static KGSignins Of(PlatformData data) => all.GetValue(data, d => new KGSignins(d));

        long TokenLifetimeMs => ((long?)(data.Root["auth"] as JsonObject)?["idpTokenLifetimeSec"] ?? 43200) * 1000L;

        JsonObject Users(string service) => data.Root[service + "Users"] as JsonObject ?? new JsonObject();

        /// <summary>The data file's record of an Obnenix or Facebook user ("obnenix" / "facebook"), or null.</summary>
        public JsonObject User(string service, string name) => name != null ? Users(service)[name] as JsonObject : null;

        /// <summary>The user name of a live Obnenix access token, or null.</summary>
        public string ObnenixUserOf(string accessToken) => Holder("obnenix", accessToken)?.User;

        /// <summary>The user name of a live Facebook access token, or null.</summary>
        public string FacebookUserOf(string accessToken) => Holder("facebook", accessToken)?.User;

        public string ObnenixId(string user) => Convert.ToString(User("obnenix", user)?["id"]);

        public string FacebookId(string user) => Convert.ToString(User("facebook", user)?["id"]);

        public string ObnenixUserById(string id) => Users("obnenix").FirstOrDefault(u => Convert.ToString(u.Value?["id"]) == id).Key;

        public string Nickname(string user) => (string)User("obnenix", user)?["nickname"] ?? user;

        public string ObnenixUuid(string user) => "uuid-" + ObnenixId(user);

        public List<string> Friends(string user) =>
            (User("obnenix", user)?["friends"] as JsonArray)?.Select(f => (string)f).Where(f => User("obnenix", f) != null).ToList() ?? new List<string>();

        /// <summary>Whether the Obnenix user has signed up to (is linked to) the app of that key.</summary>
        public bool IsLinked(string appKey, string user)
        {
            lock (gate)
                return links.Contains(appKey + "|" + user);
        }

        Grant Holder(string service, string token)
        {
            lock (gate)
                return token != null && accessTokens.TryGetValue(token, out var grant) && grant.Service == service && grant.Expiry > PlayerState.Now ? grant : null;
        }

        public void Map(WebApplication app)
        {
            if (mapped)
                return;
            mapped = true;
            app.MapGet("/kg-obnenix/login", context => Login(context));
            app.MapPost("/kg-obnenix/login", context => Login(context));
            app.MapPost("/kg-obnenix/v1/user/me", context => WithBearer(context, grant => Json(context, Me(grant.User))));
            app.MapPost("/kg-obnenix/v1/user/signup", context => WithBearer(context, grant =>
            {
                lock (gate)
                    links.Add(grant.AppKey + "|" + grant.User);
                return Json(context, new JsonObject { ["id"] = long.Parse(ObnenixId(grant.User)) });
            }));
            app.MapPost("/kg-obnenix/v1/user/logout", context => WithBearer(context, grant =>
            {
                lock (gate)
                    foreach (var token in accessTokens.Where(t => t.Value == grant).Select(t => t.Key).ToList())
                        accessTokens.Remove(token);
                return Json(context, new JsonObject { ["id"] = long.Parse(ObnenixId(grant.User)) });
            }));
            app.MapGet("/kg-obnenix/v1/friends", context => WithBearer(context, grant => Json(context, FriendList(grant, context.Request.Query))));
            app.MapPost("/kg-obnenix/oauth/token", RefreshToken);

            app.MapGet("/kg-facebook/explorer", Explorer);
            app.MapPost("/kg-facebook/explorer", Explorer);
            app.MapGet("/kg-facebook/me", FacebookMe);
            app.MapGet("/kg-facebook/v3.1/me", FacebookMe);
        }

        // The login page: a form of id and password; signing in answers the auth info to paste into the SDK.
        async Task Login(HttpContext context)
        {
            var appKey = (string)context.Request.Query["appKey"];
            if (!Known("obnenixClientIds", appKey))
            {
                await Page(context, 400, $"obnenix: unknown app key '{appKey}'");
                return;
            }
            if (!HttpMethods.IsPost(context.Request.Method))
            {
                await Page(context, 200, "obnenix: sign in (id, password)");
                return;
            }
            var form = await context.Request.ReadFormAsync();
            var user = User("obnenix", form["id"]);
            if (user == null || (string)user["password"] != (string)form["password"])
            {
                await Page(context, 401, "obnenix: wrong id or password");
                return;
            }
            lock (gate)
                links.Add(appKey + "|" + form["id"]);
            await Json(context, Issue("obnenix", form["id"], appKey, true));
        }

        /// <summary>New access (and refresh) tokens of the user for the app.</summary>
        public JsonObject Issue(string service, string user, string appKey, bool withRefresh)
        {
            var now = PlayerState.Now;
            var answer = new JsonObject
            {
                ["access_token"] = service + "-at-" + Guid.NewGuid().ToString("N"),
                ["token_type"] = "bearer",
                ["expires_in"] = TokenLifetimeMs / 1000,
            };
            lock (gate)
            {
                accessTokens[(string)answer["access_token"]] = new Grant { Service = service, User = user, AppKey = appKey, Expiry = now + TokenLifetimeMs };
                if (withRefresh)
                {
                    answer["refresh_token"] = service + "-rt-" + Guid.NewGuid().ToString("N");
                    refreshTokens[(string)answer["refresh_token"]] = new Grant { Service = service, User = user, AppKey = appKey, Expiry = now + 60L * 86400000L };
                }
            }
            return answer;
        }

        /// <summary>New Obnenix tokens for a live refresh token (of that app key, when one is given), or null.</summary>
        public JsonObject Refresh(string refreshToken, string appKey)
        {
            Grant grant;
            lock (gate)
                if (refreshToken == null || !refreshTokens.TryGetValue(refreshToken, out grant) || grant.Expiry <= PlayerState.Now
                    || (appKey != null && grant.AppKey != appKey))
                    return null;
            return Issue("obnenix", grant.User, grant.AppKey, false);
        }

        async Task RefreshToken(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            var answer = form["grant_type"] == "refresh_token" ? Refresh(form["refresh_token"], form["client_id"]) : null;
            if (answer == null)
                await Json(context, new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "refresh token not found" }, 401);
            else
                await Json(context, answer);
        }

        JsonObject Me(string user) => new JsonObject
        {
            ["id"] = long.Parse(ObnenixId(user)),
            ["uuid"] = ObnenixUuid(user),
            ["remaining_invite_count"] = (int?)User("obnenix", user)["inviteCount"] ?? 30,
            ["remaining_group_msg_count"] = (int?)User("obnenix", user)["groupMessageCount"] ?? 10,
            ["properties"] = new JsonObject
            {
                ["nickname"] = Nickname(user),
                ["thumbnail_image"] = $"https://img.obnenix.example/{ObnenixId(user)}_s.png",
                ["profile_image"] = $"https://img.obnenix.example/{ObnenixId(user)}.png",
            },
        };

        JsonObject FriendList(Grant grant, IQueryCollection query)
        {
            var registeredOnly = (string)query["friend_filter"] == "registered";
            var friends = Friends(grant.User).Where(f => !registeredOnly || IsLinked(grant.AppKey, f)).ToList();
            int.TryParse(query["offset"], out var offset);
            var limit = int.TryParse(query["limit"], out var l) ? l : 100;
            var elements = new JsonArray();
            foreach (var friend in friends.Skip(offset).Take(limit))
                elements.Add(new JsonObject
                {
                    ["id"] = long.Parse(ObnenixId(friend)),
                    ["uuid"] = ObnenixUuid(friend),
                    ["profile_nickname"] = Nickname(friend),
                    ["profile_thumbnail_image"] = $"https://img.obnenix.example/{ObnenixId(friend)}_s.png",
                    ["talk_os"] = (string)User("obnenix", friend)["talkOs"] ?? "android",
                    ["allowed_msg"] = true,
                    ["app_registered"] = IsLinked(grant.AppKey, friend),
                });
            return new JsonObject { ["elements"] = elements, ["total_count"] = friends.Count };
        }

        // The Graph explorer page: a signed-in user gets a user access token for the app.
        async Task Explorer(HttpContext context)
        {
            var appId = (string)context.Request.Query["app_id"];
            if (!Known("facebookClientIds", appId))
            {
                await Page(context, 400, $"facebook: unknown app '{appId}'");
                return;
            }
            if (!HttpMethods.IsPost(context.Request.Method))
            {
                await Page(context, 200, "facebook: sign in (id, password) to get a user access token");
                return;
            }
            var form = await context.Request.ReadFormAsync();
            var user = User("facebook", form["id"]);
            if (user == null || (string)user["password"] != (string)form["password"])
            {
                await Page(context, 401, "facebook: wrong id or password");
                return;
            }
            context.Response.ContentType = "text/plain";
            await context.Response.WriteAsync((string)Issue("facebook", form["id"], appId, false)["access_token"]);
        }

        Task FacebookMe(HttpContext context)
        {
            var grant = Holder("facebook", context.Request.Query["access_token"]);
            if (grant == null)
                return Json(context, new JsonObject { ["error"] = new JsonObject { ["message"] = "Invalid OAuth access token.", ["type"] = "OAuthException", ["code"] = 190 } }, 400);
            var id = FacebookId(grant.User);
            return Json(context, new JsonObject
            {
                ["id"] = id,
                ["name"] = (string)User("facebook", grant.User)["name"] ?? grant.User,
                ["picture"] = new JsonObject { ["data"] = new JsonObject { ["url"] = $"https://graph.facebook.example/{id}/picture" } },
            });
        }

        bool Known(string listKey, string id) => !string.IsNullOrEmpty(id) && data.Root[listKey] is JsonArray known && known.Any(k => (string)k == id);

        Task WithBearer(HttpContext context, Func<Grant, Task> then)
        {
            var header = (string)context.Request.Headers["Authorization"] ?? "";
            var grant = Holder("obnenix", header.StartsWith("Bearer ") ? header.Substring(7) : null);
            return grant != null ? then(grant) : Json(context, new JsonObject { ["code"] = -401, ["msg"] = "this access token does not exist" }, 401);
        }

        static Task Json(HttpContext context, JsonObject body, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body.ToJsonString());
        }

        static Task Page(HttpContext context, int status, string title)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/html";
            return context.Response.WriteAsync($"<html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><form method=\"post\"></form></body></html>");
        }
    }
}
