// Authentication of the open API: guest device tokens, login by IdP token (login/idp) or by platform token (login/player),
// connecting another IdP (connection), token refresh and revoke, the IdP terms check (member/terms), the player's agreement
// (member/agreement/player) and the agreement web page (/agreement) whose answer goes back to the SDK's web view.
// IdP tokens are checked with the sign-in stand-ins: zd3 (guest) tokens are the platform's own device tokens,
// kakaocapri tokens are Obnenix's and facebook tokens Facebook's.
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
    public static class AuthArea
    {
        /// <summary>Where the agreement page sends its answer: the SDK's web view takes it from there.</summary>
        public const string WebViewAnswerUrl = "midavex://webview/answer";

        public static void Register(Api api, WebApplication app, PlayerState state)
        {
            api.Add(null, "POST", "v3/device/accessToken/create", call => Locked(state, () => DeviceToken(state, call)));
            api.Add("tube-auth://v1/login/idp", "POST", "v5/auth/login/idp", call => Locked(state, () => LoginIdp(state, call)));
            api.Add("tube-auth://v1/login/player", "POST", "v5/auth/login/player", call => Locked(state, () => LoginPlayer(state, call)));
            api.Add("tube-auth://v1/connection", "POST", "v5/auth/connection", call => Locked(state, () => Connect(state, call)));
            api.Add("tube-auth://v1/token/refresh", "POST", "v5/auth/token/refresh", call => Locked(state, () => Refresh(state, call)));
            api.Add("tube-auth://v1/token/revoke", "POST", "v5/auth/token/revoke", call => Locked(state, () =>
            {
                state.Tokens.RemoveAll(t => t.RefreshToken == call["refreshToken"]);
                return ApiReply.Ok(new JsonObject());
            }));
            api.Add("tube-member://v1/players/agreements/idp", "GET", "v5/member/terms", call => Locked(state, () => Terms(state, call)));
            api.Add("tube-member://v1/agreement/player", "GET", "v5/member/agreement/player", call => Locked(state, () =>
            {
                var token = state.ByAccessToken(call["accessToken"]);
                if (token == null || token.PlayerId != call["playerId"] || !state.Players.TryGetValue(token.PlayerId, out var player))
                    return new ApiReply(401, "invalid access token");
                var agreement = new JsonObject();
                foreach (var pair in player.Agreement)
                    agreement[pair.Key] = pair.Value;
                return ApiReply.Ok(agreement);
            }));
            app.MapGet("/agreement", context => AgreementPage(context, state));
            app.MapPost("/agreement", context => AgreementPage(context, state));
        }

        internal static ApiReply Locked(PlayerState state, Func<ApiReply> handler)
        {
            lock (state.Lock)
                return handler();
        }

        internal static string Header(ApiCall call, string name) =>
            call.Header.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.ToString();

        private static ApiReply CheckApp(PlayerState state, ApiCall call, string appSecret)
        {
            var app = state.Data.App(call.AppId);
            if (app == null)
                return new ApiReply(404, $"unknown app: {call.AppId}");
            if (app["appSecret"] is JsonNode secret && (string)secret != appSecret)
                return new ApiReply(401, "wrong app secret");
            return null;
        }

        // A guest token for the device: the same device keeps its guest id.
        private static ApiReply DeviceToken(PlayerState state, ApiCall call)
        {
            var appId = Header(call, "appId");
            var failed = CheckApp(state, new ApiCall(null, new JsonObject { ["appId"] = appId }), Header(call, "appSecret"));
            if (failed != null)
                return failed;
            var deviceId = call["deviceId"];
            if (string.IsNullOrEmpty(deviceId))
                return new ApiReply(400, "deviceId is missing");
            if (!state.DeviceGuests.TryGetValue(appId + "|" + deviceId, out var guestId))
                state.DeviceGuests[appId + "|" + deviceId] = guestId = "g" + state.NextId();
            var token = "gt-" + Guid.NewGuid().ToString("N");
            var expiry = PlayerState.Now + 30L * 86400000L;
            state.GuestTokens[token] = (appId, guestId, expiry);
            return ApiReply.Ok(new JsonObject { ["accessToken"] = token, ["userId"] = guestId, ["expiryTime"] = expiry });
        }

        /// <summary>The IdP user id of an IdP token, checked with its IdP; null with the failure otherwise.</summary>
        private static string Identify(PlayerState state, string appId, JsonObject authKey, out ApiReply failure)
        {
            var code = (string)authKey?["idpCode"];
            var token = (string)authKey?["idpToken"];
            string idpId = null;
            failure = null;
            switch (code)
            {
                case "zd3":
                    if (token != null && state.GuestTokens.TryGetValue(token, out var guest) && guest.AppId == appId && guest.Expiry > PlayerState.Now)
                        idpId = guest.GuestId;
                    break;
                case "kakaocapri":
                    var obnenixUser = state.Signins.ObnenixUserOf(token);
                    idpId = obnenixUser == null ? null : state.Signins.ObnenixId(obnenixUser);
                    break;
                case "facebook":
                    var facebookUser = state.Signins.FacebookUserOf(token);
                    idpId = facebookUser == null ? null : state.Signins.FacebookId(facebookUser);
                    break;
                default:
                    failure = new ApiReply(400, $"unsupported idp: {code}");
                    return null;
            }
            if (idpId == null)
                failure = new ApiReply(401, $"invalid {code} token");
            return idpId;
        }

        // The publisher's terms (data "publisher": {"terms", "uselessTerms"}), agreed per IdP user.
        private static List<string> PublisherTerms(PlayerState state, string key) =>
            ((state.Data.Root["publisher"] as JsonObject)?[key] as JsonArray)?.Select(t => (string)t).ToList() ?? new List<string>();

        // Records the agreement sent with a login or connection; fails when a term of the app is still not agreed.
        private static ApiReply Agree(PlayerState state, string code, string idpId, JsonNode sent)
        {
            var key = $"{code}|{idpId}";
            if (!state.IdpAgreements.TryGetValue(key, out var agreed))
                agreed = new Dictionary<string, string>();
            foreach (var pair in sent as JsonObject ?? new JsonObject())
                agreed[pair.Key] = pair.Value?.ToString();
            if (PublisherTerms(state, "terms").Any(t => !agreed.TryGetValue(t, out var v) || v != "y"))
                return new ApiReply(412, "the terms are not agreed");
            state.IdpAgreements[key] = agreed;
            return null;
        }

        private static ApiReply LoginIdp(PlayerState state, ApiCall call)
        {
            var failed = CheckApp(state, call, call["appSecret"]);
            if (failed != null)
                return failed;
            var authKey = call.Body["authKey"] as JsonObject;
            var idpId = Identify(state, call.AppId, authKey, out failed);
            if (failed != null)
                return failed;
            var code = (string)authKey["idpCode"];
            failed = Agree(state, code, idpId, call.Body["agreement"]);
            if (failed != null)
                return failed;
            var player = state.PlayerOf(call.AppId, code, idpId);
            var first = player == null;
            player ??= state.CreatePlayer(call.AppId, code, idpId);
            player.Agreement = new Dictionary<string, string>(state.IdpAgreements[$"{code}|{idpId}"]);
            return ApiReply.Ok(state.LoginData(player, state.IssueToken(player.PlayerId), first));
        }

        private static ApiReply LoginPlayer(PlayerState state, ApiCall call)
        {
            var failed = CheckApp(state, call, call["appSecret"]);
            if (failed != null)
                return failed;
            var authKey = call.Body["authKey"] as JsonObject;
            var token = state.ByAccessToken((string)authKey?["accessToken"]);
            if (token == null || token.RefreshToken != (string)authKey?["refreshToken"] || !state.Players.TryGetValue(token.PlayerId, out var player))
                return new ApiReply(4020, "invalid access token");
            return ApiReply.Ok(state.LoginData(player, token, false));
        }

        private static ApiReply Connect(PlayerState state, ApiCall call)
        {
            var failed = CheckApp(state, call, call["appSecret"]);
            if (failed != null)
                return failed;
            var token = state.ByAccessToken(Header(call, "accessToken") ?? call["accessToken"]);
            if (token == null || !state.Players.TryGetValue(token.PlayerId, out var player))
                return new ApiReply(401, "invalid access token");
            var authKey = call.Body["authKey"] as JsonObject;
            var idpId = Identify(state, call.AppId, authKey, out failed);
            if (failed != null)
                return failed;
            var code = (string)authKey["idpCode"];
            if (player.Idps.Any(i => i.Code == code))
                return new ApiReply(400, $"{code} is connected already");
            if (state.PlayerOf(call.AppId, code, idpId) != null)
                return new ApiReply(400, $"this {code} account belongs to another player");
            failed = Agree(state, code, idpId, call.Body["agreement"]);
            if (failed != null)
                return failed;
            player.Idps.Add((code, idpId));
            return ApiReply.Ok(state.LoginData(player, token, false));
        }

        // The refresh token comes in the body (session mode) or as a header.
        private static ApiReply Refresh(PlayerState state, ApiCall call)
        {
            var refreshToken = call["refreshToken"] ?? Header(call, "refreshToken");
            var token = state.Tokens.FirstOrDefault(t => t.RefreshToken == refreshToken && t.RefreshExpiry > PlayerState.Now);
            if (token == null)
                return new ApiReply(406, "no such refresh token");
            var renewed = state.IssueToken(token.PlayerId);
            state.Tokens.Remove(renewed);
            token.AccessToken = renewed.AccessToken;
            token.AccessExpiry = renewed.AccessExpiry;
            return ApiReply.Ok(new JsonObject
            {
                ["token"] = new JsonObject
                {
                    ["accessToken"] = token.AccessToken,
                    ["accessTokenExpiryTime"] = token.AccessExpiry,
                    ["refreshToken"] = token.RefreshToken,
                    ["refreshTokenExpiryTime"] = token.RefreshExpiry,
                },
            });
        }

        // The terms web page is shown while the IdP user has not agreed to every term of the publisher.
        private static ApiReply Terms(PlayerState state, ApiCall call)
        {
            state.IdpAgreements.TryGetValue($"{call["idpCode"]}|{call["idpId"]}", out var agreed);
            return ApiReply.Ok(new JsonObject
            {
                ["country"] = call["country"] ?? state.Data.GeoCountry,
                ["agreementPopup"] = PublisherTerms(state, "terms").Any(t => agreed == null || !agreed.TryGetValue(t, out var v) || v != "y"),
                ["uselessTermsList"] = new JsonArray(PublisherTerms(state, "uselessTerms").Select(t => (JsonNode)t).ToArray()),
            });
        }

        // The agreement page: terms given as <term>=y in the address are shown as agreed; a POST of the form
        // (<term>=y for each agreed term) answers the web view with the agreement as JSON.
        private static async Task AgreementPage(HttpContext context, PlayerState state)
        {
            var agreement = new JsonObject();
            foreach (var pair in context.Request.Query.Where(q => q.Value == "y"))
                agreement[pair.Key] = "y";
            if (!HttpMethods.IsPost(context.Request.Method))
            {
                context.Response.ContentType = "text/html";
                await context.Response.WriteAsync($"<html><head><title>terms (agreed: {string.Join(",", agreement.Select(a => a.Key))})</title></head><body><form method=\"post\"></form></body></html>");
                return;
            }
            foreach (var pair in (await context.Request.ReadFormAsync()).Where(f => f.Value == "y"))
                agreement[pair.Key] = "y";
            context.Response.Redirect(WebViewAnswerUrl + "?data=" + WebUtility.UrlEncode(agreement.ToJsonString()));
        }
    }
}
