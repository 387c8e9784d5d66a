/*
 * Offers coupon actions that pick a backend by runtime platform. On Android and iPhone players
 * each request goes to InterfaceBroker.RequestAsync under a Zinny URI, with a factory that builds
 * its parameter dictionary. On any other platform it calls a local implementation, wraps the raw
 * result in a KGResult, passes it to the callback and then completes a KGFuture. Public wrappers
 * adapt KGResultCallback to the Action the private workers take.
 */
using System;
using System.Collections.Generic;
using Midavex.Base.Unity;
using Midavex.Impl;
using Midavex.SDK.Internal;
using UnityEngine;
using Logger = Midavex.Internal.Logger;

namespace Midavex.SDK
{
    public sealed class KGCoupon
    {
        /// <summary>
        /// Numeric outcome codes for coupon requests, held as static readonly ints that are fixed
        /// once the type initializes.
        /// </summary>
        class KGCouponResultCode
        {
            public static readonly int CouponInvalid = 403;
            public static readonly int CouponUsed = 460;
            public static readonly int CouponSoldout = 461;
            public static readonly int CouponExpired = 462;
            public static readonly int CouponExceed = 463;
            public static readonly int CouponNotOwner = 464;
            public static readonly int CouponInProgressing = 465;
            public static readonly int CouponServerError = 503;
        }

        private static KGFuture<KGResult> _ShowCouponPopup(Action<KGResult> callback)
        {
            using (new Logger())
            {
                // Any platform other than Android or iPhone, such as the editor or a desktop
                // build, takes the in-process path.
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    var future = new KGFuture<KGResult>();
                    Midavex.Impl.Unity.KGCoupon.ShowCouponPopup(result =>
                    {
                        var kgResult = new KGResult(result);
                        // The callback runs before Produce, so it sees the result before anything
                        // waiting on the future does.
                        callback(kgResult);
                        future.Produce(kgResult);
                    });
                    return future;
                }

                // The parameters are built by a factory, and this request sends an empty
                // dictionary.
                return InterfaceBroker.RequestAsync("Zinny://Coupon.showCouponPopup", () => new Dictionary<string, object>(), callback);
            }
        }

        public static void ShowCouponPopup(KGResultCallback callback)
        {
            _ShowCouponPopup(x =>
            {
                callback(x);
            });
        }
        
        private static KGFuture<KGResult> _UseCoupon(string couponCode, Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    var future = new KGFuture<KGResult>();
                    // Unlike the popup, this calls Midavex.Impl.KGCoupon rather than the Unity
                    // variant.
                    Midavex.Impl.KGCoupon.UseCoupon(couponCode, result =>
                    {
                        var kgResult = new KGResult(result);
                        callback(kgResult);
                        future.Produce(kgResult);
                    }); 
                    return future;
                }

                return InterfaceBroker.RequestAsync("Zinny://Coupon.useCoupon", () => new Dictionary<string, object>
                {
                    {"couponCode", couponCode}
                }, callback);
            }
        }

        /// <summary>
        /// Private, so only this class can redeem a code directly, and the future returned by
        /// _UseCoupon is discarded.
        /// </summary>
        private static void UseCoupon(string couponCode, KGResultCallback callback)
        {
            _UseCoupon(couponCode, x =>
            {
                callback(x);
            });
        }
    }
}
