// Stand-ins for the sign-in and profile services of two IdPs, served by the same program under their own prefixes (their
// addresses are the game's settings obnenix.signInUrl = <server>/obnenix and facebook.signInUrl = <server>/facebook):
//   Obnenix:  GET/POST oauth/authorize (sign-in and consent page, 302 to redirect_uri?code=), POST oauth/token
//             (authorization_code, refresh_token), GET v2/user/me, POST v1/user/logout, POST v1/user/unlink,
//             GET v1/api/talk/profile, GET v1/api/talk/friends, GET/POST feedblock (message-block setting page).
//   Facebook: GET/POST dialog/oauth (sign-in page, 302 to redirect_uri?code=), GET oauth/access_token, GET me,
//             DELETE me/permissions.
// Users, passwords and friends come from the data file ("obnenixUsers", "facebookUsers"); codes, tokens, granted scopes,
// sign-in cookies and message-block settings are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    /// <summary>
    /// Plays two sign-in providers in memory. The authorize page signs a browser in by a cookie,
    /// records the scopes granted per service and user, and hands out a single-use code. The token
    /// endpoints trade that code for an access token, plus a refresh token for Obnenix's
    /// authorization_code grant. The profile, friend, logout, unlink, permission and message-block
    /// routes then look up the caller's unexpired access token. Every dictionary is read and
    /// written under one lock, while users, ids and friends are read from the data file on each
    /// call.
    /// </summary>
    public sealed class SigninServices
    {
        private sealed class Grant
        {
            public string Service;
            public string User;
            public string ClientId;
            public string Scopes;
            public long Expiry;
        }

        private readonly PlatformData data;
        private readonly object gate = new object();
        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> refreshTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();   // cookie -> service|user
        private readonly Dictionary<string, HashSet<string>> consents = new Dictionary<string, HashSet<string>>();   // service|user
        private readonly HashSet<string> messageBlocked = new HashSet<string>();

        public SigninServices(PlatformData data)
        {
            this.data = data;
        }

        private long TokenLifetimeMs => ((long?)(data.Root["auth"] as JsonObject)?["idpTokenLifetimeSec"] ?? 43200) * 1000L;

        private JsonObject Users(string service) => data.Root[service + "Users"] as JsonObject ?? new JsonObject();

        private JsonObject User(string service, string name) => name != null ? Users(service)[name] as JsonObject : null;

        /// <summary>The Obnenix user name of an access token (for the platform's IdP login), or null.</summary>
        public string ObnenixUserOf(string accessToken) => Holder("obnenix", accessToken)?.User;

        /// <summary>The Facebook user name of an access token, or null.</summary>
        public string FacebookUserOf(string accessToken) => Holder("facebook", accessToken)?.User;

        /// <summary>The Obnenix user's id (as the platform links it).</summary>
        public string ObnenixId(string user) => Convert.ToString(User("obnenix", user)?["id"]);

        public string FacebookId(string user) => Convert.ToString(User("facebook", user)?["id"]);

        public string ObnenixUserById(string id) =>
            Users("obnenix").FirstOrDefault(u => Convert.ToString(u.Value?["id"]) == id).Key;

        public string ObnenixUuid(string user) => "uuid-" + ObnenixId(user);

        public bool HasScope(string user, string scope)
        {
            lock (gate)
                return consents.TryGetValue("obnenix|" + user, out var granted) && granted.Contains(scope);
        }

        public bool IsMessageBlocked(string user)
        {
            lock (gate)
                return messageBlocked.Contains(user);
        }

        public List<string> Friends(string user) =>
            (User("obnenix", user)?["friends"] as JsonArray)?.Select(f => (string)f).ToList() ?? new List<string>();

        private Grant Holder(string service, string accessToken)
        {
            lock (gate)
                return accessToken != null && accessTokens.TryGetValue(accessToken, out var grant) && grant.Service == service
                    && grant.Expiry > PlayerState.Now ? grant : null;
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/obnenix/oauth/authorize", context => Authorize(context, "obnenix"));
            app.MapPost("/obnenix/oauth/authorize", context => Authorize(context, "obnenix"));
            app.MapPost("/obnenix/oauth/token", ObnenixToken);
            app.MapGet("/obnenix/v2/user/me", context => WithBearer(context, "obnenix", grant => Json(context, UserMe(grant.User))));
            app.MapPost("/obnenix/v1/user/logout", context => WithBearer(context, "obnenix", grant => Json(context, Revoke(grant, false))));
            app.MapPost("/obnenix/v1/user/unlink", context => WithBearer(context, "obnenix", grant => Json(context, Revoke(grant, true))));
            app.MapGet("/obnenix/v1/api/talk/profile", context => WithBearer(context, "obnenix", grant => Json(context, TalkProfile(grant.User))));
            app.MapGet("/obnenix/v1/api/talk/friends", context => WithBearer(context, "obnenix", grant => Json(context, TalkFriends(grant.User))));
            app.MapGet("/obnenix/feedblock", FeedBlock);
            app.MapPost("/obnenix/feedblock", FeedBlock);

            app.MapGet("/facebook/dialog/oauth", context => Authorize(context, "facebook"));
            app.MapPost("/facebook/dialog/oauth", context => Authorize(context, "facebook"));
            app.MapGet("/facebook/oauth/access_token", FacebookToken);
            app.MapGet("/facebook/me", context => WithToken(context, "facebook", (string)context.Request.Query["access_token"],
                grant => Json(context, FacebookMe(grant.User))));
            // The answer carries the user's id alongside success, unlike Facebook, whose
            // permission removal answers with success alone.
            app.MapDelete("/facebook/me/permissions", context => WithToken(context, "facebook", (string)context.Request.Query["access_token"],
                grant => Json(context, Revoke(grant, true).Also(o => o["success"] = true))));
        }

        // The sign-in page: a signed-in browser (its cookie) that has granted the scopes asked is sent on at once; otherwise
        // the page asks for the user's id and password (or, when signed in, the consent to the new scopes) and a POST of the
        // form signs in, grants the scopes and sends the browser to redirect_uri?code=.
        private async Task Authorize(HttpContext context, string service)
        {
            var query = context.Request.Query;
            string clientId = query["client_id"], redirectUri = query["redirect_uri"];
            var scopes = ((string)query["scope"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var known = data.Root[service + "ClientIds"] as JsonArray;
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(redirectUri) || known == null || !known.Any(k => (string)k == clientId))
            {
                await Page(context, 400, $"{service}: unknown client '{clientId}'");
                return;
            }

            string user;
            lock (gate)
                user = sessions.TryGetValue(context.Request.Cookies[service + "_session"] ?? "", out var signedIn) && signedIn.StartsWith(service + "|")
                    ? signedIn.Substring(service.Length + 1) : null;
            if (HttpMethods.IsPost(context.Request.Method))
            {
                var form = await context.Request.ReadFormAsync();
                var named = User(service, form["id"]);
                if (named != null && (string)named["password"] == (string)form["password"])
                    user = form["id"];
                else if (user == null || form["agree"] != "y")
                {
                    await Page(context, 401, $"{service}: wrong id or password");
                    return;
                }
                var cookie = Guid.NewGuid().ToString("N");
                lock (gate)
                {
                    sessions[cookie] = service + "|" + user;
                    if (!consents.TryGetValue(service + "|" + user, out var granted))
                        consents[service + "|" + user] = granted = new HashSet<string> { "profile", "friends" };
                    granted.UnionWith(scopes);
                }
                context.Response.Cookies.Append(service + "_session", cookie);
            }

            bool consented;
            lock (gate)
                consented = user != null && consents.TryGetValue(service + "|" + user, out var granted) && scopes.All(granted.Contains);
            if (!consented)
            {
                await Page(context, 200, user == null ? $"{service}: sign in (id, password)" : $"{service}: {user}, agree to {string.Join(",", scopes)} (agree=y)");
                return;
            }
            var code = Guid.NewGuid().ToString("N");
            lock (gate)
                codes[code] = new Grant { Service = service, User = user, ClientId = clientId, Scopes = string.Join(",", scopes), Expiry = PlayerState.Now + 600000 };
            // Only the code is added to redirect_uri, and a state parameter in the request is not
            // passed back. Facebook does return state with the code.
            context.Response.Redirect(redirectUri + (redirectUri.Contains('?') ? "&" : "?") + "code=" + code);
        }

        private async Task ObnenixToken(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            Grant from = null;
            lock (gate)
            {
                if (form["grant_type"] == "authorization_code" && codes.Remove(form["code"], out var byCode) && byCode.Expiry > PlayerState.Now)
                    from = byCode;
                else if (form["grant_type"] == "refresh_token" && refreshTokens.TryGetValue(form["refresh_token"], out var byRefresh) && byRefresh.Expiry > PlayerState.Now)
                    from = byRefresh;
            }
            if (from == null || from.Service != "obnenix" || from.ClientId != form["client_id"])
            {
                await Json(context, new JsonObject { ["error"] = "invalid_grant" }, 401);
                return;
            }
            var answer = Issue(from, withRefresh: form["grant_type"] == "authorization_code");
            await Json(context, answer);
        }

        private async Task FacebookToken(HttpContext context)
        {
            Grant from = null;
            // The code is checked only against client_id, and neither client_secret nor
            // redirect_uri is read. Facebook's code exchange requires both.
            lock (gate)
                if (codes.Remove((string)context.Request.Query["code"] ?? "", out var byCode) && byCode.Service == "facebook"
                    && byCode.ClientId == context.Request.Query["client_id"])
                    from = byCode;
            if (from == null)
            {
                await Json(context, new JsonObject { ["error"] = new JsonObject { ["message"] = "invalid code", ["code"] = 100 } }, 400);
                return;
            }
            await Json(context, Issue(from, withRefresh: false));
        }

        private JsonObject Issue(Grant from, bool withRefresh)
        {
            var now = PlayerState.Now;
            var access = new Grant { Service = from.Service, User = from.User, ClientId = from.ClientId, Scopes = from.Scopes, Expiry = now + TokenLifetimeMs };
            var answer = new JsonObject
            {
                ["access_token"] = "idp-at-" + Guid.NewGuid().ToString("N"),
                ["token_type"] = "bearer",
                ["expires_in"] = TokenLifetimeMs / 1000,
                ["scope"] = from.Scopes,
            };
            lock (gate)
            {
                accessTokens[(string)answer["access_token"]] = access;
                if (withRefresh)
                {
                    var refresh = new Grant { Service = from.Service, User = from.User, ClientId = from.ClientId, Scopes = from.Scopes, Expiry = now + 60L * 86400000L };
                    answer["refresh_token"] = "idp-rt-" + Guid.NewGuid().ToString("N");
                    answer["refresh_token_expires_in"] = 60L * 86400L;
                    refreshTokens[(string)answer["refresh_token"]] = refresh;
                }
            }
            return answer;
        }

        // logout ends the token; unlink (and Facebook's permission removal) also ends every token and consent of the user.
        private JsonObject Revoke(Grant grant, bool unlink)
        {
            lock (gate)
            {
                foreach (var token in accessTokens.Where(t => t.Value == grant || (unlink && t.Value.Service == grant.Service && t.Value.User == grant.User)).ToList())
                    accessTokens.Remove(token.Key);
                if (unlink)
                {
                    foreach (var token in refreshTokens.Where(t => t.Value.Service == grant.Service && t.Value.User == grant.User).ToList())
                        refreshTokens.Remove(token.Key);
                    consents.Remove(grant.Service + "|" + grant.User);
                }
            }
            return new JsonObject { ["id"] = grant.Service == "obnenix" ? (JsonNode)long.Parse(ObnenixId(grant.User)) : FacebookId(grant.User) };
        }

        private JsonObject UserMe(string user) => new JsonObject
        {
            ["id"] = long.Parse(ObnenixId(user)),
            ["for_partner"] = new JsonObject { ["uuid"] = ObnenixUuid(user), ["remaining_invite_count"] = (int?)User("obnenix", user)["inviteCount"] ?? 30 },
            ["properties"] = new JsonObject { ["msg_blocked"] = IsMessageBlocked(user) ? "true" : "false", ["nickname"] = (string)User("obnenix", user)["nickname"] },
        };

        private JsonObject TalkProfile(string user) => new JsonObject
        {
            ["nickName"] = (string)User("obnenix", user)["nickname"] ?? user,
            ["profileImageURL"] = $"https://img.obnenix.example/{ObnenixId(user)}.png",
            ["thumbnailURL"] = $"https://img.obnenix.example/{ObnenixId(user)}_s.png",
        };

        private JsonObject TalkFriends(string user)
        {
            var elements = new JsonArray();
            foreach (var friend in Friends(user).Where(f => User("obnenix", f) != null))
                elements.Add(new JsonObject
                {
                    ["id"] = long.Parse(ObnenixId(friend)),
                    ["uuid"] = ObnenixUuid(friend),
                    ["favorite"] = false,
                    ["profile_nickname"] = (string)User("obnenix", friend)["nickname"] ?? friend,
                    ["profile_thumbnail_image"] = $"https://img.obnenix.example/{ObnenixId(friend)}_s.png",
                });
            return new JsonObject { ["elements"] = elements, ["total_count"] = elements.Count };
        }

        /// <summary>
        /// token_for_business and name are always returned, and a fields parameter is ignored.
        /// Facebook's /me returns only id and name unless more fields are asked for.
        /// </summary>
        private JsonObject FacebookMe(string user) => new JsonObject
        {
            ["id"] = FacebookId(user),
            ["name"] = (string)User("facebook", user)["name"] ?? user,
            ["token_for_business"] = "tfb-" + FacebookId(user),
        };

        // The message-block setting page of the signed-in user (access_token in the query): a POST with msg_blocked=true|false
        // stores the choice and returns to redirect_uri.
        private async Task FeedBlock(HttpContext context)
        {
            var grant = Holder("obnenix", context.Request.Query["access_token"]);
            if (grant == null)
            {
                await Page(context, 401, "obnenix: not signed in");
                return;
            }
            if (!HttpMethods.IsPost(context.Request.Method))
            {
                await Page(context, 200, $"obnenix: game messages {(IsMessageBlocked(grant.User) ? "blocked" : "allowed")} (msg_blocked=true|false)");
                return;
            }
            var form = await context.Request.ReadFormAsync();
            lock (gate)
            {
                if (form["msg_blocked"] == "true") messageBlocked.Add(grant.User);
                else messageBlocked.Remove(grant.User);
            }
            context.Response.Redirect(context.Request.Query["redirect_uri"]);
        }

        private Task WithBearer(HttpContext context, string service, Func<Grant, Task> then)
        {
            var header = (string)context.Request.Headers["Authorization"] ?? "";
            return WithToken(context, service, header.StartsWith("Bearer ") ? header.Substring(7) : null, then);
        }

        private Task WithToken(HttpContext context, string service, string token, Func<Grant, Task> then)
        {
            var grant = Holder(service, token);
            return grant != null ? then(grant) : Json(context, new JsonObject { ["msg"] = "this access token does not exist", ["code"] = -401 }, 401);
        }

        private static Task Json(HttpContext context, JsonObject body, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body.ToJsonString());
        }

        private static Task Page(HttpContext context, int status, string title)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/html";
            return context.Response.WriteAsync($"<html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><form method=\"post\"></form></body></html>");
        }
    }

    internal static class JsonObjectExtensions
    {
        public static JsonObject Also(this JsonObject o, Action<JsonObject> change)
        {
            change(o);
            return o;
        }
    }
}
