// The in-house gateway's talk message (inhousegw talk/message/send): the sender must be an Obnenix player who granted the
// "talk_message" scope (else requiredScopes names it), the receiver (by uuid) one of the sender's Obnenix friends who does
// not block game messages. Sent messages are kept.
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class TalkArea
    {
        public static void Register(Api api, PlayerState state)
        {
            api.Add("inhousegw://v3/talk/message/send", "POST", "v3/talk/message/send", call => AuthArea.Locked(state, () =>
            {
                if (!state.Players.TryGetValue(call["senderPlayerId"] ?? "", out var sender) || sender.AppId != call.AppId)
                    return new ApiReply(401, "unknown player");
                var obnenixId = sender.Idps.FirstOrDefault(i => i.Code == "kakaocapri").Id;
                var user = obnenixId == null ? null : state.Signins.ObnenixUserById(obnenixId);
                if (user == null)
                    return new ApiReply(400, "the sender has no Obnenix account");
                if (!state.Signins.HasScope(user, "talk_message"))
                    return new ApiReply(403, "insufficient scopes", new JsonObject { ["requiredScopes"] = new JsonArray("talk_message") });
                var receiver = state.Signins.Friends(user).FirstOrDefault(f => state.Signins.ObnenixUuid(f) == call["receiverId"]);
                if (call["receiverIdType"] != "uuid" || receiver == null)
                    return new ApiReply(400, "the receiver is not a friend");
                if (state.Signins.IsMessageBlocked(receiver))
                    return new ApiReply(400, "the receiver blocks game messages");
                var sent = call.Body.DeepClone().AsObject();
                sent["receiver"] = receiver;
                state.TalkMessages.Add(sent);
                return ApiReply.Ok(new JsonObject());
            }));
        }
    }
}
