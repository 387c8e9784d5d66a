// Friend invitations of the older generation (Midavex.Impl), on the session socket and under /kg/service/:
//   inhousegw://v4/talk/friend/getInvitableList | v3/talk/friend/getInvitableList  {appId, playerId, recommendLimit?, offset,
//     limit} -> {elements, totalCount}: the caller's Obnenix friends who don't play the app yet, the first recommendLimit
//     marked recommended; each listing hands out impression ids that a send must quote.
//   inhousegw://v4/talk/friend/sendInvitationMessage | v3/talk/friend/sendInvitationMessage  {appId, senderPlayerId,
//     invitationEventId, receiverMemberKey, impressionId, templateId, templateArgs?}: one invitation a friend and running
//     event; failures carry {code, msg}.
//   promotion://v4/invitation/event/list | v3/promotion/invitation/event/list  {appId} -> {invitationEvents} (running ones)
//   promotion://v4/invitation/record/{sender|receiver}/{count|list} | v3/promotion/invitation/record/...  {appId, userId,
//     invitationEventId}: senders = who invited the caller, receivers = whom the caller invited ("invite" until the friend
//     plays the app, then "join").
// Events come from the data file (apps.{appId}.invitationEvents); invitations are kept in KGSocialState.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class KGInvitationArea
    {
        public static void Register(Api api, KGSocialState state)
        {
            var kg = KGApi.Of(api);
            kg.Add("inhousegw://v4/talk/friend/getInvitableList", "v3/talk/friend/getInvitableList", call => Locked(state, () => InvitableList(state, call)));
            kg.Add("inhousegw://v4/talk/friend/sendInvitationMessage", "v3/talk/friend/sendInvitationMessage", call => Locked(state, () => Send(state, call)));
            kg.Add("promotion://v4/invitation/event/list", "v3/promotion/invitation/event/list", call => Locked(state, () =>
                ApiReply.Ok(new JsonObject
                {
                    ["invitationEvents"] = new JsonArray(state.Events(call.AppId).Where(e => KGSocialState.IsRunning(e, PlayerState.Now)).Select(e => (JsonNode)new JsonObject
                    {
                        ["invitationEventId"] = e["invitationEventId"]?.DeepClone(),
                        ["beginTime"] = e["beginTime"]?.DeepClone() ?? 0,
                        ["endTime"] = e["endTime"]?.DeepClone() ?? 0,
                        ["description"] = e["description"]?.DeepClone() ?? "",
                    }).ToArray()),
                })));
            foreach (var side in new[] { "sender", "receiver" })
            {
                kg.Add($"promotion://v4/invitation/record/{side}/count", $"v3/promotion/invitation/record/{side}/count", call => Locked(state, () => Records(state, call, side, list: false)));
                kg.Add($"promotion://v4/invitation/record/{side}/list", $"v3/promotion/invitation/record/{side}/list", call => Locked(state, () => Records(state, call, side, list: true)));
            }
        }

        static ApiReply Locked(KGSocialState state, Func<ApiReply> handler) => state.Locked(handler);

        static ApiReply InvitableList(KGSocialState state, ApiCall call)
        {
            var user = state.ObnenixUserOf(state.Caller(call, "playerId"));
            if (user == null)
                return KGSocialState.Failure(401, -401, "not an Obnenix player of the app");
            var friends = state.Signins.Friends(user).Where(f => state.PlayerOfUser(call.AppId, f) == null).ToList();
            var recommend = PlayerState.Long(call, "recommendLimit", -1);
            var elements = new JsonArray();
            foreach (var (friend, rank) in friends.Select((f, i) => (f, i)).Skip((int)PlayerState.Long(call, "offset")).Take((int)PlayerState.Long(call, "limit", friends.Count)))
            {
                var impression = "imp-" + Guid.NewGuid().ToString("N");
                state.Impressions[impression] = (user, friend);
                elements.Add(new JsonObject
                {
                    ["profileNickname"] = state.Nickname(friend),
                    ["profileThumbnailImage"] = state.ProfileImage(friend),
                    ["talkOs"] = (string)state.User(friend)["talkOs"] ?? "android",
                    ["uuid"] = state.Signins.ObnenixUuid(friend),
                    ["allowedMsg"] = true,
                    ["appRegistered"] = false,
                    ["recommended"] = rank < recommend ? 1 : 0,
                    ["memberKey"] = state.MemberKey(friend),
                    ["impressionId"] = impression,
                });
            }
            return ApiReply.Ok(new JsonObject { ["elements"] = elements, ["totalCount"] = friends.Count });
        }

        static ApiReply Send(KGSocialState state, ApiCall call)
        {
            var sender = state.Caller(call, "senderPlayerId");
            var user = state.ObnenixUserOf(sender);
            if (user == null)
                return KGSocialState.Failure(401, -401, "not an Obnenix player of the app");
            var eventId = (int)PlayerState.Long(call, "invitationEventId");
            var ev = state.Event(call.AppId, eventId);
            if (ev == null || !KGSocialState.IsRunning(ev, PlayerState.Now))
                return KGSocialState.Failure(400, -2, "no such running invitation event");
            if (!state.Impressions.TryGetValue(call["impressionId"] ?? "", out var shown) || shown.Sender != user
                || state.MemberKey(shown.Friend) != call["receiverMemberKey"])
                return KGSocialState.Failure(400, -2, "the receiver was not listed as invitable to the sender");
            var friend = shown.Friend;
            if (state.PlayerOfUser(call.AppId, friend) != null)
                return KGSocialState.Failure(400, -2, "the friend already plays the app");
            if (state.Invitations.Any(i => i.AppId == call.AppId && i.EventId == eventId && i.SenderUser == user && i.ReceiverUser == friend))
                return KGSocialState.Failure(400, -2, "the friend was already invited in this event");
            state.Invitations.Add(new KGSocialState.Invitation
            {
                AppId = call.AppId, EventId = eventId, SenderPlayerId = sender.PlayerId, SenderUser = user, ReceiverUser = friend,
                TemplateId = call["templateId"], TemplateArgs = call.Body["templateArgs"]?.DeepClone(), SentAt = PlayerState.Now,
            });
            return ApiReply.Ok(new JsonObject());
        }

        static ApiReply Records(KGSocialState state, ApiCall call, string side, bool list)
        {
            var caller = state.Caller(call, "userId");
            var user = state.ObnenixUserOf(caller);
            if (user == null)
                return new ApiReply(401, "not an Obnenix player of the app");
            var records = state.Records(call.AppId, (int)PlayerState.Long(call, "invitationEventId"));
            if (side == "sender")
            {
                var senders = records.Where(r => r.ReceiverUser == user).GroupBy(r => r.SenderUser).Select(g => g.First()).ToList();
                if (!list)
                    return ApiReply.Ok(new JsonObject { ["count"] = senders.Count });
                return ApiReply.Ok(new JsonObject
                {
                    ["records"] = new JsonArray(senders.Select(r => (JsonNode)new JsonObject
                    {
                        ["senderUserId"] = r.SenderPlayerId,
                        ["state"] = r.JoinedAt != 0 ? "join" : "invite",
                        ["obnenixProfile"] = Profile(state, r.SenderUser),
                        ["unregistered"] = !state.Players.Players.ContainsKey(r.SenderPlayerId),
                    }).ToArray()),
                });
            }
            var mine = records.Where(r => r.SenderUser == user).ToList();
            if (!list)
                return ApiReply.Ok(new JsonObject { ["totalCount"] = mine.Count, ["registeredCount"] = mine.Count(r => r.JoinedAt != 0) });
            return ApiReply.Ok(new JsonObject
            {
                ["records"] = new JsonArray(mine.Select(r =>
                {
                    var record = new JsonObject { ["state"] = r.JoinedAt != 0 ? "join" : "invite", ["obnenixProfile"] = Profile(state, r.ReceiverUser) };
                    if (r.JoinedAt != 0)
                    {
                        var player = state.PlayerOfUser(call.AppId, r.ReceiverUser);
                        record["receiverUserId"] = player?.PlayerId ?? "";
                        record["unregistered"] = player == null;
                    }
                    return (JsonNode)record;
                }).ToArray()),
            });
        }

        static JsonObject Profile(KGSocialState state, string user) =>
            new JsonObject { ["nickname"] = state.Nickname(user), ["profileImage"] = state.ProfileImage(user) };
    }
}
