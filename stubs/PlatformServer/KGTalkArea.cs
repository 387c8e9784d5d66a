// The in-house gateway's talk calls of the older generation (Midavex.Impl), on the session socket and under /kg/service/:
//   inhousegw://v3/talk/plusFriend/check | v3/plusFriend/check  {appId, playerId, plusFriendId} -> {is_friend}
//   inhousegw://v3/talk/plusFriend/add   | v3/plusFriend/add    {appId, playerId, plusFriendId}
//   inhousegw://v3/talk/message/send     | v3//talk/message/send  {appId, senderPlayerId, receiverIdType, receiverId,
//     templateVer?, templateId, templateArgs}: to a friend by uuid (invite), to a friend who plays the app by player id
//     (game message) or to a chat of data.obnenixChats the sender is a member of (group chat). The newer generation uses
//     the same tube URI: a call from no older-generation session is left to TalkArea.
// Plus-friend channels are those of data.obnenixPlusFriends; the channels a user added and the messages sent are kept.
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class KGTalkArea
    {
        public static void Register(Api api, KGSocialState state)
        {
            var kg = KGApi.Of(api);
            kg.Add("inhousegw://v3/talk/plusFriend/check", "v3/plusFriend/check", call => state.Locked(() => PlusFriend(state, call, add: false)));
            kg.Add("inhousegw://v3/talk/plusFriend/add", "v3/plusFriend/add", call => state.Locked(() => PlusFriend(state, call, add: true)));
            api.AddFirst("inhousegw://v3/talk/message/send", call => state.Locked(() => state.Players.Caller(call) == null ? null : Send(state, call)));
            kg.Add(null, "v3//talk/message/send", call => state.Locked(() => Send(state, call)));
        }

        static ApiReply PlusFriend(KGSocialState state, ApiCall call, bool add)
        {
            var user = state.ObnenixUserOf(state.Caller(call, "playerId"));
            if (user == null)
                return KGSocialState.Failure(401, -401, "not an Obnenix player of the app");
            if (!long.TryParse(call["plusFriendId"], out var channel)
                || !(state.Data.Root["obnenixPlusFriends"] as JsonArray ?? new JsonArray()).Any(c => (long?)c == channel))
                return KGSocialState.Failure(400, -2, "no such plus friend");
            if (add)
            {
                state.PlusFriends.Add((user, channel));
                return ApiReply.Ok(new JsonObject());
            }
            return ApiReply.Ok(new JsonObject { ["is_friend"] = state.PlusFriends.Contains((user, channel)) });
        }

        static ApiReply Send(KGSocialState state, ApiCall call)
        {
            var sender = state.ObnenixUserOf(state.Caller(call, "senderPlayerId"));
            if (sender == null)
                return KGSocialState.Failure(401, -401, "not an Obnenix player of the app");
            var receiverId = call["receiverId"];
            string receiver;
            switch (call["receiverIdType"])
            {
                case "uuid":
                    receiver = state.Signins.Friends(sender).FirstOrDefault(f => state.Signins.ObnenixUuid(f) == receiverId);
                    break;
                case "playerId":
                    state.Players.Players.TryGetValue(receiverId ?? "", out var player);
                    receiver = player != null && player.AppId == call.AppId ? state.ObnenixUserOf(player) : null;
                    receiver = state.Signins.Friends(sender).Contains(receiver) ? receiver : null;
                    break;
                case "chatId":
                    var chat = (state.Data.Root["obnenixChats"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                        .FirstOrDefault(c => c["id"]?.ToString() == receiverId);
                    receiver = chat != null && (chat["members"] as JsonArray ?? new JsonArray()).Any(m => (string)m == sender) ? "chat:" + receiverId : null;
                    break;
                default:
                    return KGSocialState.Failure(400, -2, "unknown receiverIdType");
            }
            if (receiver == null)
                return KGSocialState.Failure(400, -2, "no such friend or chat of the sender: " + receiverId);
            if (string.IsNullOrEmpty(call["templateId"]))
                return KGSocialState.Failure(400, -2, "no templateId");
            var sent = call.Body.DeepClone().AsObject();
            sent["sender"] = sender;
            sent["receiver"] = receiver;
            state.TalkMessages.Add(sent);
            return ApiReply.Ok(new JsonObject());
        }
    }
}
