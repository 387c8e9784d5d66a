// The older generation's promotions (promotion://v2/... | /kg/service/v3/promotion/...), for the app's "promotions" of the
// data file: [{seq, name, popup "starting" | "ending" | "hidden", beginTime, endTime (ms; 0 leaves that side open),
// markets (none: every market), linkUrl, verticalImageUrl, horizontalImageUrl (a path from "/" is served by this stand-in),
// applyType "none" | "click" | "show", title, body, items}]. A promotion is listed while its window holds, for its markets,
// and until the player applied it. Applying is recorded once per player and promotion (again: 409); a promotion of apply
// type none can't be applied (400). An applied promotion's items reach the player's mailbox as a message from "promotion".
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class KGPromotionArea
    {
        public static void Register(KGServiceRoutes.Routes routes)
        {
            var state = routes.State;
            routes.Add("promotion://v2/getStartingPopupPromotions", "v3/promotion/getStartingPopups", (call, app, playerId) =>
                ApiReply.Ok(new JsonObject { ["promotions"] = new JsonArray(Listed(routes, call, app, playerId, "starting").Select(p => (JsonNode)Json(routes, p)).ToArray()) }));
            routes.Add("promotion://v2/getHiddenPromotions", "v3/promotion/getHiddenList", (call, app, playerId) =>
                ApiReply.Ok(new JsonObject { ["promotions"] = new JsonArray(Listed(routes, call, app, playerId, "hidden").Select(p => (JsonNode)Json(routes, p)).ToArray()) }));
            routes.Add("promotion://v2/getEndingPopupPromotion", "v3/promotion/getEndingPopup", (call, app, playerId) =>
            {
                var ending = Listed(routes, call, app, playerId, "ending").FirstOrDefault();
                return ApiReply.Ok(ending == null ? new JsonObject() : new JsonObject { ["promotion"] = Json(routes, ending) });
            });
            routes.Add("promotion://v2/applyPromotion", "v3/promotion/apply", (call, app, playerId) =>
            {
                var seq = KGServiceRoutes.Long(call, "seq", -1);
                var promotion = Promotions(app).FirstOrDefault(p => KGServiceRoutes.Number(p["seq"], -1) == seq && KGServiceRoutes.Active(p, PlayerState.Now));
                if (promotion == null)
                    return new ApiReply(404, "no such promotion running");
                if (ApplyType(promotion) == "none")
                    return new ApiReply(400, "the promotion has nothing to apply");
                if (state.PromotionApplies.Any(a => a.AppId == call.AppId && a.Seq == seq && a.PlayerId == playerId))
                    return new ApiReply(409, "already applied");
                state.PromotionApplies.Add((call.AppId, seq, playerId, call["deviceId"], PlayerState.Now));
                if (promotion["items"] is JsonArray items && items.Count > 0)
                    state.Deliver(call.AppId, playerId, new JsonObject
                    {
                        ["title"] = promotion["title"]?.DeepClone() ?? promotion["name"]?.DeepClone(),
                        ["body"] = promotion["body"]?.DeepClone(),
                        ["items"] = items.DeepClone(),
                    }, "promotion");
                return ApiReply.Ok(new JsonObject());
            });
        }

        private static IEnumerable<JsonObject> Promotions(JsonObject app) => (app["promotions"] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

        private static string ApplyType(JsonObject promotion) => ((string)promotion["applyType"] ?? "none").ToLowerInvariant();

        private static List<JsonObject> Listed(KGServiceRoutes.Routes routes, ApiCall call, JsonObject app, string playerId, string popup)
        {
            var now = PlayerState.Now;
            var market = call["market"];
            return Promotions(app).Where(p => (string)p["popup"] == popup && KGServiceRoutes.Active(p, now)
                && (!(p["markets"] is JsonArray markets) || markets.Count == 0 || markets.Any(m => (string)m == market))
                && !routes.State.PromotionApplies.Any(a => a.AppId == call.AppId && a.Seq == KGServiceRoutes.Number(p["seq"], -1) && a.PlayerId == playerId)).ToList();
        }

        private static JsonObject Json(KGServiceRoutes.Routes routes, JsonObject promotion)
        {
            string Url(string key) => (string)promotion[key] is string url && url.StartsWith("/") ? routes.ServerUrl + url : (string)promotion[key];
            return new JsonObject
            {
                ["seq"] = promotion["seq"]?.DeepClone(),
                ["name"] = promotion["name"]?.DeepClone(),
                ["beginTime"] = promotion["beginTime"]?.DeepClone() ?? 0,
                ["endTime"] = promotion["endTime"]?.DeepClone() ?? 0,
                ["linkUrl"] = promotion["linkUrl"]?.DeepClone(),
                ["verticalImageUrl"] = Url("verticalImageUrl"),
                ["horizontalImageUrl"] = Url("horizontalImageUrl"),
                ["applyType"] = ApplyType(promotion),
            };
        }
    }
}
