// Stand-in for the Obnenix API calls of the older generation's (Midavex.Impl) talk, story and invitation jobs, served
// with the other Obnenix stand-ins under /kg-obnenix/ (the kapi, game-api, game-kapi and upload addresses are the game's
// settings, see KGSigninServices). Every call but the talk image upload carries "Authorization: Bearer <access token>" of
// KGSignins; the upload sends the token as the form field kapi_token. Errors answer {code, msg} (-401 bad token, -2 bad
// parameter, -5 not allowed).
//   GET  v1/api/talk/chat/list?offset&limit      the user's chats (data.obnenixChats with the user among "members"):
//                                                {elements [{id, title, image_url, member_count, display_member_images,
//                                                chat_type}], total_count}
//   POST upload/game-sdk/                        multipart file_1 + kapi_token: {access_key, info {original {filename}}}
//   GET  v1/api/story/isstoryuser                {isStoryUser} (data: obnenixUsers.{user}.storyUser)
//   POST playgame/v2/story_feed/template/{id}/app_post   form content: a story of that template (story users only)
//   POST v1/api/story/upload                     multipart file: {url} (the image's path, kept)
//   POST v1/api/story/post                       form content, image_url (an uploaded image), permission: {id}
//   GET  common/v1/invitation_events             the running events of the apps the user plays:
//                                                {invitation_events [{id, starts_at, ends_at, enabled}]}
//   GET  common/v1/invitation_events/{id}        {invitation_event {..., max_sender_rewards_count, sender_reward,
//                                                receiver_reward, invitation_sender {invitation_url, total_receivers_count}}}
//   GET  common/v1/invitation_events/{id}/invitation_sender       who invited the user (the first), or {}
//   GET  common/v1/invitation_events/{id}/invitation_sender_list  everyone who invited the user
//   GET  common/v1/invitation_events/{id}/invitation_states       the user's invitees who joined: {total_count,
//                                                invitation_states [{user_id, sender_reward, sender_reward_state (1, or 2
//                                                past max_sender_rewards_count), receiver_reward, receiver_reward_state,
//                                                created_at}]}
// Story posts and uploaded images are kept in KGSocialState; invitations are those the platform recorded.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    public static class KGObnenixApiArea
    {
        const string Root = "/kg-obnenix/";

        public static void Map(WebApplication app, KGSocialState state)
        {
            app.MapGet(Root + "v1/api/talk/chat/list", context => WithUser(state, context, user => Json(context, Chats(state, user, context.Request.Query))));
            app.MapPost(Root + "upload/game-sdk/", context => TalkUpload(state, context));
            app.MapGet(Root + "v1/api/story/isstoryuser", context => WithUser(state, context, user =>
                Json(context, new JsonObject { ["isStoryUser"] = (bool?)state.User(user)["storyUser"] ?? false })));
            app.MapPost(Root + "playgame/v2/story_feed/template/{templateId}/app_post", context => WithUser(state, context, async user =>
            {
                var form = await context.Request.ReadFormAsync();
                await Post(state, context, user, new JsonObject
                {
                    ["templateId"] = (string)context.Request.RouteValues["templateId"],
                    ["content"] = (string)form["content"],
                });
            }));
            app.MapPost(Root + "v1/api/story/upload", context => WithUser(state, context, async user =>
            {
                var file = await FileOf(context, "file");
                if (file == null)
                {
                    await Error(context, 400, -2, "no file");
                    return;
                }
                var path = $"/{Guid.NewGuid():N}/{file.Value.Name}";
                lock (state.Lock)
                    state.Images[path] = file.Value.Data;
                await Json(context, new JsonObject { ["url"] = path });
            }));
            app.MapPost(Root + "v1/api/story/post", context => WithUser(state, context, async user =>
            {
                var form = await context.Request.ReadFormAsync();
                bool uploaded;
                lock (state.Lock)
                    uploaded = state.Images.ContainsKey((string)form["image_url"] ?? "");
                if (!uploaded)
                {
                    await Error(context, 400, -2, "image_url is not an uploaded image");
                    return;
                }
                await Post(state, context, user, new JsonObject
                {
                    ["content"] = (string)form["content"],
                    ["imageUrl"] = (string)form["image_url"],
                    ["permission"] = (string)form["permission"],
                });
            }));
            app.MapGet(Root + "common/v1/invitation_events", context => WithUser(state, context, user => Json(context, state.Locked(() =>
                ApiReply.Ok(new JsonObject
                {
                    ["invitation_events"] = new JsonArray(AppsOf(state, user).SelectMany(appId => state.Events(appId))
                        .Where(e => KGSocialState.IsRunning(e, PlayerState.Now)).Select(e => (JsonNode)EventJson(e)).ToArray()),
                })).Content)));
            app.MapGet(Root + "common/v1/invitation_events/{eventId}/{part?}", context => WithUser(state, context, user =>
            {
                var reply = state.Locked(() => Invitation(state, context, user, (string)context.Request.RouteValues["part"]));
                return reply.Status == 200 ? Json(context, reply.Content) : Error(context, reply.Status, -2, reply.Desc);
            }));
        }

        static JsonObject Chats(KGSocialState state, string user, IQueryCollection query)
        {
            var chats = (state.Data.Root["obnenixChats"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Where(c => (c["members"] as JsonArray ?? new JsonArray()).Any(m => (string)m == user)).ToList();
            int.TryParse(query["offset"], out var offset);
            var limit = int.TryParse(query["limit"], out var l) ? l : 30;
            var elements = new JsonArray();
            foreach (var chat in chats.Skip(offset).Take(limit))
            {
                var members = (chat["members"] as JsonArray).Select(m => (string)m).ToList();
                elements.Add(new JsonObject
                {
                    ["id"] = chat["id"]?.DeepClone(),
                    ["title"] = chat["title"]?.DeepClone() ?? string.Join(", ", members.Select(state.Nickname)),
                    ["image_url"] = chat["imageUrl"]?.DeepClone() ?? "",
                    ["member_count"] = members.Count,
                    ["display_member_images"] = new JsonArray(members.Where(m => m != user).Select(m => (JsonNode)state.ProfileImage(m)).ToArray()),
                    ["chat_type"] = chat["chatType"]?.DeepClone() ?? "multi",
                });
            }
            return new JsonObject { ["elements"] = elements, ["total_count"] = chats.Count };
        }

        static async Task TalkUpload(KGSocialState state, HttpContext context)
        {
            if (!context.Request.HasFormContentType)
            {
                await Error(context, 400, -2, "not a form");
                return;
            }
            var form = await context.Request.ReadFormAsync();
            if (state.Signins.ObnenixUserOf(form["kapi_token"]) == null)
            {
                await Error(context, 401, -401, "this access token does not exist");
                return;
            }
            var file = await FileOf(context, "file_1");
            if (file == null)
            {
                await Error(context, 400, -2, "no file_1");
                return;
            }
            var key = Guid.NewGuid().ToString("N");
            lock (state.Lock)
                state.Images["/" + key + "/" + file.Value.Name] = file.Value.Data;
            await Json(context, new JsonObject
            {
                ["access_key"] = key,
                ["info"] = new JsonObject { ["original"] = new JsonObject { ["filename"] = file.Value.Name, ["length"] = file.Value.Data.Length } },
            });
        }

        static Task Post(KGSocialState state, HttpContext context, string user, JsonObject post)
        {
            if (!((bool?)state.User(user)["storyUser"] ?? false))
                return Error(context, 403, -5, "not a story user");
            if (string.IsNullOrEmpty((string)post["content"]))
                return Error(context, 400, -2, "no content");
            post["user"] = user;
            post["id"] = "story-" + Guid.NewGuid().ToString("N");
            lock (state.Lock)
                state.StoryPosts.Add(post);
            return Json(context, new JsonObject { ["id"] = post["id"]?.DeepClone() });
        }

        // The apps in which the user plays.
        static string[] AppsOf(KGSocialState state, string user) =>
            state.Players.Players.Values.Where(p => KGPlayers.IdpId(p, KGSocialState.ObnenixIdp) == state.Signins.ObnenixId(user)).Select(p => p.AppId).Distinct().ToArray();

        static JsonObject EventJson(JsonObject e) => new JsonObject
        {
            ["id"] = e["invitationEventId"]?.DeepClone(),
            ["starts_at"] = KGSocialState.Iso((long?)e["beginTime"] ?? 0),
            ["ends_at"] = KGSocialState.Iso(((long?)e["endTime"] ?? 0) is long end && end != 0 ? end : 4102444800000L),
            ["enabled"] = (bool?)e["enabled"] ?? true,
        };

        static ApiReply Invitation(KGSocialState state, HttpContext context, string user, string part)
        {
            var appId = AppsOf(state, user).FirstOrDefault(a => int.TryParse((string)context.Request.RouteValues["eventId"], out var id) && state.Event(a, id) != null);
            if (appId == null)
                return new ApiReply(404, "no such invitation event");
            var ev = state.Event(appId, int.Parse((string)context.Request.RouteValues["eventId"]));
            var records = state.Records(appId, (int)ev["invitationEventId"]);
            var myJoiners = records.Where(r => r.SenderUser == user && r.JoinedAt != 0).OrderBy(r => r.JoinedAt).ToList();
            var invitedMe = records.Where(r => r.ReceiverUser == user).OrderBy(r => r.SentAt).GroupBy(r => r.SenderUser).Select(g => g.First()).ToList();
            JsonObject Sender(KGSocialState.Invitation r) => new JsonObject
            {
                ["user_id"] = long.Parse(state.Signins.ObnenixId(r.SenderUser)),
                ["total_receivers_count"] = records.Count(x => x.SenderUser == r.SenderUser && x.JoinedAt != 0),
                ["nickname"] = state.Nickname(r.SenderUser),
                ["profile_image_url"] = state.ProfileImage(r.SenderUser),
            };
            switch (part)
            {
                case null:
                    var json = EventJson(ev);
                    json["max_sender_rewards_count"] = ev["maxHostRewardCount"]?.DeepClone() ?? 0;
                    json["sender_reward"] = ev["hostRewardCode"]?.DeepClone() ?? "";
                    json["receiver_reward"] = ev["joinRewardCode"]?.DeepClone() ?? "";
                    json["invitation_sender"] = new JsonObject
                    {
                        ["invitation_url"] = $"http://{context.Request.Host}{Root}invite/{ev["invitationEventId"]}/{state.Signins.ObnenixId(user)}",
                        ["total_receivers_count"] = myJoiners.Count,
                    };
                    return ApiReply.Ok(new JsonObject { ["invitation_event"] = json });
                case "invitation_sender":
                    var first = invitedMe.FirstOrDefault();
                    return ApiReply.Ok(first == null ? new JsonObject { ["invitation_sender"] = new JsonObject() }
                        : new JsonObject { ["invitation_sender"] = Sender(first), ["nickname"] = state.Nickname(first.SenderUser), ["profile_image_url"] = state.ProfileImage(first.SenderUser) });
                case "invitation_sender_list":
                    return ApiReply.Ok(new JsonObject { ["invitation_sender_list"] = new JsonArray(invitedMe.Select(r => (JsonNode)Sender(r)).ToArray()) });
                case "invitation_states":
                    var max = (int?)ev["maxHostRewardCount"] ?? 0;
                    return ApiReply.Ok(new JsonObject
                    {
                        ["total_count"] = myJoiners.Count,
                        ["invitation_states"] = new JsonArray(myJoiners.Select((r, i) => (JsonNode)new JsonObject
                        {
                            ["user_id"] = long.Parse(state.Signins.ObnenixId(r.ReceiverUser)),
                            ["sender_reward"] = ev["hostRewardCode"]?.DeepClone() ?? "",
                            ["sender_reward_state"] = i < max ? "1" : "2",
                            ["receiver_reward"] = ev["joinRewardCode"]?.DeepClone() ?? "",
                            ["receiver_reward_state"] = "1",
                            ["created_at"] = KGSocialState.Iso(r.JoinedAt),
                        }).ToArray()),
                    });
                default:
                    return new ApiReply(404, "no such invitation event part");
            }
        }

        static async Task<(string Name, byte[] Data)?> FileOf(HttpContext context, string field)
        {
            if (!context.Request.HasFormContentType)
                return null;
            var file = (await context.Request.ReadFormAsync()).Files[field];
            if (file == null)
                return null;
            var data = new MemoryStream();
            await file.CopyToAsync(data);
            return (Path.GetFileName(file.FileName), data.ToArray());
        }

        static Task WithUser(KGSocialState state, HttpContext context, Func<string, Task> then)
        {
            var header = (string)context.Request.Headers["Authorization"] ?? "";
            var user = state.Signins.ObnenixUserOf(header.StartsWith("Bearer ") ? header.Substring(7) : null);
            return user != null ? then(user) : Error(context, 401, -401, "this access token does not exist");
        }

        static Task Error(HttpContext context, int status, int code, string msg) =>
            Json(context, new JsonObject { ["code"] = code, ["msg"] = msg }, status);

        static Task Json(HttpContext context, JsonObject body, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body.ToJsonString());
        }
    }
}
