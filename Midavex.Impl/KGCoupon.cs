/*
 * Redeems a coupon code through a session request and reports the server result to the caller's
 * callback. Authorization and a non-empty code are checked first; if either fails, AssertCallback
 * is handed the matching error result and the call ends.
 */
using Midavex.Impl.Internal;
using System;
using KGDebug = Midavex.Base.KGDebug;

namespace Midavex.Impl
{
    public sealed class KGCoupon
    {
        public static void UseCoupon(string couponCode, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback))
                return;

            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(couponCode), new NZResult(NZResult.NZResultCode.InvalidParameter, "couponCode is invalid"), callback))
                return;

            var request = NZSessionRequest.UseCouponRequest(couponCode);
            NZCore.instance.SendRequest(request, (result, content) =>
            {
                try
                {
                    if (result.isSuccess)
                        KGDebug.Debug("KGCoupon::UseCoupon result : " + result);
                    else
                        KGDebug.Error("KGCoupon::UseCoupon result : " + result);
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    // A throw while logging replaces the server result, so the callback gets
                    // ClientException with the exception text instead.
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                // A null callback is allowed; the request still runs.
                if (callback != null)
                    callback(result);
            });
        }
    }
}
