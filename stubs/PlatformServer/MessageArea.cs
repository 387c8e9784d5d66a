// The player's mailbox (delivery): each new player gets the app's "mailbox" gifts of the data file. Listing filters by
// box and state ("unread", "read", "expired"), newest first, pages by message id; marking read changes the state and read
// time; a finished (deleted) message is gone.
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class MessageArea
    {
        public static void Register(Api api, PlayerState state)
        {
            api.Add("delivery://v3/message/getMessages", "POST", "v5/message/getList", call => WithReceiver(state, call, player =>
            {
                var states = PlayerState.List(call, "states");
                var pageKey = PlayerState.Long(call, "nextPageKey", long.MaxValue);
                var count = (int)PlayerState.Long(call, "count", 20);
                var box = Box(state, call, player).Where(m => states.Contains(StateOf(m)) && m.MessageId < pageKey)
                    .OrderByDescending(m => m.MessageId).ToList();
                var page = box.Take(count > 0 ? count : 20).ToList();
                var messages = new JsonArray(page.Select(m => (JsonNode)new JsonObject
                {
                    ["messageId"] = m.MessageId.ToString(),
                    ["messageBoxId"] = m.MessageBoxId,
                    ["senderId"] = m.SenderId,
                    ["state"] = StateOf(m),
                    ["regTime"] = m.RegTime,
                    ["readTime"] = m.ReadTime,
                    ["expiryTime"] = m.ExpiryTime,
                    ["message"] = m.Content.DeepClone(),
                }).ToArray());
                return ApiReply.Ok(new JsonObject
                {
                    ["messages"] = messages,
                    ["nextPageKey"] = box.Count > page.Count ? page.Last().MessageId : -1,
                    ["maxCount"] = count,
                    ["totalCount"] = box.Count,
                });
            }));
            api.Add("delivery://v3/message/getUnreadMessageCount", "POST", "v5/message/getUnreadCount", call => WithReceiver(state, call, player =>
                ApiReply.Ok(new JsonObject { ["count"] = Box(state, call, player).Count(m => StateOf(m) == "unread") })));
            api.Add("delivery://v3/message/markAsRead", "POST", "v5/message/markAsRead", call => WithReceiver(state, call, player =>
            {
                foreach (var message in Asked(state, call, player).Where(m => m.State == "unread"))
                {
                    message.State = "read";
                    message.ReadTime = PlayerState.Now;
                }
                return ApiReply.Ok(new JsonObject());
            }));
            api.Add("delivery://v3/message/deleteMessages", "POST", "v5/message/finish", call => WithReceiver(state, call, player =>
            {
                var asked = Asked(state, call, player).ToList();
                state.Messages.RemoveAll(asked.Contains);
                return ApiReply.Ok(new JsonObject());
            }));
        }

        private static ApiReply WithReceiver(PlayerState state, ApiCall call, System.Func<PlayerState.Player, ApiReply> then) =>
            AuthArea.Locked(state, () =>
            {
                var player = state.PlayerOfCall(call);
                return player == null || call["receiverId"] != player.PlayerId ? new ApiReply(401, "unknown player") : then(player);
            });

        private static string StateOf(PlayerState.Message message) => message.ExpiryTime < PlayerState.Now ? "expired" : message.State;

        private static System.Collections.Generic.IEnumerable<PlayerState.Message> Box(PlayerState state, ApiCall call, PlayerState.Player player) =>
            state.Messages.Where(m => m.AppId == call.AppId && m.ReceiverId == player.PlayerId && m.MessageBoxId == call["messageBoxId"]);

        private static System.Collections.Generic.IEnumerable<PlayerState.Message> Asked(PlayerState state, ApiCall call, PlayerState.Player player)
        {
            var ids = PlayerState.List(call, "messageIds");
            return state.Messages.Where(m => m.ReceiverId == player.PlayerId && ids.Contains(m.MessageId.ToString()));
        }
    }
}
