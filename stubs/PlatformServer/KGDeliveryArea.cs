// The older generation's mailbox (delivery://v3/message/... | /kg/service/v3/message/...). A player's mailbox gets the app's
// "mailbox" gifts of the data file at its first call here (once per player), and the rewards of used coupons and applied
// promotions. Listing filters by box (none: every box) and by the states asked ("unread", "read", "deleted", "expired";
// a message past its expiry time is "expired" unless deleted), newest first, paged by message id (nextPageKey -1: no more).
// Marking read turns unread messages read with the time; deleting (finishing) marks them deleted.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class KGDeliveryArea
    {
        public static void Register(KGServiceRoutes.Routes routes)
        {
            var state = routes.State;
            routes.Add("delivery://v3/message/getMessages", "v3/message/getList", (call, app, playerId) => WithMailbox(state, call, app, playerId, box =>
            {
                var states = KGServiceRoutes.List(call, "states");
                var pageKey = KGServiceRoutes.Long(call, "nextPageKey", long.MaxValue);
                var count = (int)KGServiceRoutes.Long(call, "count", 20);
                if (count < 1)
                    return new ApiReply(400, "count less than 1");
                var matching = box.Where(m => states.Contains(StateOf(m))).OrderByDescending(m => m.MessageId).ToList();
                var page = matching.Where(m => m.MessageId < pageKey).Take(count).ToList();
                var more = page.Count > 0 && matching.Any(m => m.MessageId < page.Last().MessageId);
                return ApiReply.Ok(new JsonObject
                {
                    ["messages"] = new JsonArray(page.Select(m => (JsonNode)Json(m)).ToArray()),
                    ["nextPageKey"] = more ? page.Last().MessageId : -1,
                    ["maxCount"] = count,
                    ["totalCount"] = matching.Count,
                });
            }));
            routes.Add("delivery://v3/message/getUnreadMessageCount", "v3/message/getUnreadCount", (call, app, playerId) =>
                WithMailbox(state, call, app, playerId, box => ApiReply.Ok(new JsonObject { ["count"] = box.Count(m => StateOf(m) == "unread") })));
            routes.Add("delivery://v3/message/markAsRead", "v3/message/markAsRead", (call, app, playerId) => WithMailbox(state, call, app, playerId, box =>
            {
                foreach (var message in Asked(call, box).Where(m => StateOf(m) == "unread"))
                {
                    message.State = "read";
                    message.ConfirmedTime = PlayerState.Now;
                }
                return ApiReply.Ok(new JsonObject());
            }));
            routes.Add("delivery://v3/message/deleteMessages", "v3/message/finish", (call, app, playerId) => WithMailbox(state, call, app, playerId, box =>
            {
                foreach (var message in Asked(call, box))
                    message.State = "deleted";
                return ApiReply.Ok(new JsonObject());
            }));
        }

        /// <summary>The player's messages (of the box asked, if any), after the app's gifts were delivered to it once.</summary>
        private static ApiReply WithMailbox(KGGameState state, ApiCall call, JsonObject app, string playerId, System.Func<List<KGGameState.Message>, ApiReply> then)
        {
            if (call["receiverId"] != null && call["receiverId"] != playerId)
                return new ApiReply(401, "not the receiver");
            if (state.GiftsDelivered.Add($"{call.AppId}|{playerId}"))
                foreach (var gift in (app["mailbox"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    state.Deliver(call.AppId, playerId, gift, "admin");
            var boxId = call["messageBoxId"];
            return then(state.Messages.Where(m => m.AppId == call.AppId && m.ReceiverId == playerId && (boxId == null || m.MessageBoxId == boxId)).ToList());
        }

        private static IEnumerable<KGGameState.Message> Asked(ApiCall call, List<KGGameState.Message> box)
        {
            var ids = KGServiceRoutes.List(call, "messageIds");
            return box.Where(m => ids.Contains(m.MessageId.ToString()));
        }

        private static string StateOf(KGGameState.Message message) =>
            message.State != "deleted" && message.ExpiredTime < PlayerState.Now ? "expired" : message.State;

        /// <summary>An item's state follows its message: confirmed once the message is finished, expired with it.</summary>
        private static JsonObject Json(KGGameState.Message message)
        {
            var state = StateOf(message);
            var items = new JsonArray(message.Items.OfType<JsonObject>().Select(item => (JsonNode)new JsonObject
            {
                ["itemId"] = item["itemId"]?.DeepClone(),
                ["itemCode"] = item["itemCode"]?.DeepClone(),
                ["quantity"] = item["quantity"]?.DeepClone(),
                ["validityTime"] = item["validityTime"]?.DeepClone() ?? 0,
                ["expiredTime"] = (item["expiredTime"] ?? item["expiryTime"])?.DeepClone() ?? message.ExpiredTime,
                ["state"] = state == "deleted" ? "confirmed" : state == "expired" ? "expired" : "unconfirmed",
            }).ToArray());
            return new JsonObject
            {
                ["messageId"] = message.MessageId.ToString(),
                ["messageBoxId"] = message.MessageBoxId,
                ["state"] = state,
                ["senderId"] = message.SenderId,
                ["title"] = message.Title,
                ["body"] = message.Body,
                ["items"] = items,
                ["confirmedTime"] = message.ConfirmedTime,
                ["expiredTime"] = message.ExpiredTime,
                ["resourceMap"] = message.ResourceMap.DeepClone(),
            };
        }
    }
}
