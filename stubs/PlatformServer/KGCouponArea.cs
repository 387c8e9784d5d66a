// The older generation's coupons (coupon://v2/coupon/useForApp | /kg/service/v3/coupon/use), for the app's "coupons" of the
// data file: {code: {title, body, items, beginTime, endTime (ms; 0 leaves that side open), validDays}}. A code can be used
// once: its title, body and items reach the player's mailbox as a message from "coupon". Errors as the client reads them:
// 403 an unknown code or one not valid yet, 460 a code already used, 462 a code past its end time.
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class KGCouponArea
    {
        public static void Register(KGServiceRoutes.Routes routes)
        {
            var state = routes.State;
            routes.Add("coupon://v2/coupon/useForApp", "v3/coupon/use", (call, app, playerId) =>
            {
                var code = call["couponCode"] ?? "";
                var now = PlayerState.Now;
                if (!((app["coupons"] as JsonObject)?[code] is JsonObject coupon) || KGServiceRoutes.Number(coupon["beginTime"], 0) > now)
                    return new ApiReply(403, "invalid coupon");
                if (state.UsedCoupons.ContainsKey($"{call.AppId}|{code}"))
                    return new ApiReply(460, "coupon already used");
                if (!KGServiceRoutes.Active(coupon, now))
                    return new ApiReply(462, "coupon expired");
                state.UsedCoupons[$"{call.AppId}|{code}"] = (playerId, now);
                state.Deliver(call.AppId, playerId, coupon, "coupon");
                return ApiReply.Ok(new JsonObject());
            });
        }
    }
}
