/*
 * Exposes a set of static payment operations (start a payment, show the payment list, load
 * incomplete orders, complete an order, load the coin balance, set a phase) that are forwarded to
 * the native layer through InterfaceBroker.RequestAsync. Each public method wraps its typed
 * callback in an Action and hands it to a private helper of the same name with a leading
 * underscore. Every helper first rejects any platform other than iOS with a NotSupported result
 * and makes no request. Otherwise it passes a request name, a delegate that builds the parameter
 * dictionary and a completion delegate, plus a content delegate for operations that return data.
 * Those content delegates store their data in a captured local that the completion delegate then
 * reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Midavex.SDK.Internal;
using Midavex.Base;

namespace Midavex.SDK.Obnenix
{
    /**
     * @~english
     * @brief   KGResultWithCoinBalanceCallback
     * 
     * @~korean
     * @brief   KGResultWithCoinBalanceCallback
     */
    public delegate void KGResultWithCoinBalanceCallback(KGResult result, KGObnenixCoinBalance coinBalance);

    /**
     * @~english
     * @brief   KGGameShopPayment
     * 
     * @see		KGObnenixOrder
     * 
     * @~korean
     * @brief   KGGameShopPayment
     * 
     * @see     KGObnenixOrder
     */
    public sealed class KGGameShopPayment
    {
        /// <summary>
        /// The order data lives in a local that the content and completion delegates both capture.
        /// </summary>
        private static void _StartPayment(string itemCode, string developerPayload, Action<KGResult, KGObnenixOrder> callback)
        {
            Dictionary<string, object> obnenixOrderDic;
 
            // On any platform other than iOS the callback gets a NotSupported result with a null
            // order, and no request is made.
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."), null);
                return;
            }

            // The map starts out empty, so if no content is delivered before completion, the order
            // is built from an empty dictionary rather than from null.
            obnenixOrderDic = new Dictionary<string, object> ();

            // The parameter delegate sends the item code and developer payload unchanged,
            // including null values.
            InterfaceBroker.RequestAsync ("Zinny://GameShopPayment.startPayment",
                delegate {
                    return new Dictionary<string, object> () {
                        {"itemCode", itemCode},
                        {"developerPayload", developerPayload}
                    };
                }, 
                delegate(Dictionary<string, object> content) {
                    // This replaces the empty dictionary with the whole content map, and the
                    // completion delegate below reads it.
                    obnenixOrderDic = content;
                }, 
                delegate(KGResult result) {
                    // A new KGObnenixOrder is built on completion whatever the result code, so a
                    // failed request still yields a non-null order, built from whatever map is
                    // held at that point.
                    if (callback != null) 
                        callback (result, new KGObnenixOrder(obnenixOrderDic));
                });
        }

        /**
         * @~english
         * @brief   StartPayment
         * 
         * @param first                             itemCode
         * @param second                            developerPayload
         * @param third                             callback (KGResult result, KGObnenixOrder order)
         * 
         * @~korean
         * @brief   StartPayment
         * 
         * @param first                             itemCode
         * @param second                            developerPayload
         * @param third                             callback (KGResult result, KGObnenixOrder order)
         */
        public static void StartPayment(string itemCode, string developerPayload, KGResultWithOrderCallback callback)
        {
            // Adapts the public KGResultWithOrderCallback to the Action signature the helper
            // expects, passing both values through unchanged.
            _StartPayment(itemCode, developerPayload, delegate(KGResult a, KGObnenixOrder b)
                {
                    callback(a, b);
                });
        }

        /// <summary>
        /// Follows the same platform check and request pattern as the other helpers, but there is
        /// no content delegate, so only the KGResult is reported.
        /// </summary>
        private static void _ShowPaymentListView (Action<KGResult> callback)
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
                return;
            }

            // The parameter delegate returns an empty dictionary because this request takes no
            // arguments.
            InterfaceBroker.RequestAsync ("Zinny://GameShopPayment.showPaymentListView",
                delegate {
                    return new Dictionary<string, object> () {};
                }, 
                delegate(KGResult result) {
                    if (callback != null) 
                        callback(result);
                });
        }

        public static void ShowPaymentListView (KGResultCallback callback)
        {
            _ShowPaymentListView(delegate(KGResult a) {
                callback(a);
            });
        }

        /// <summary>
        /// Orders parsed from the content are collected into a captured list, which the completion
        /// delegate passes to the callback.
        /// </summary>
        private static void _LoadIncompleteOrders(Action<KGResult, List<KGObnenixOrder>> callback)
        {
            List<KGObnenixOrder> obnenixOrders;

            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."), null);
                return;
            }

            // The list is created before the request, so a request that delivers no content
            // completes with an empty list, not null.
            obnenixOrders = new List<KGObnenixOrder> ();

            InterfaceBroker.RequestAsync ("Zinny://GameShopPayment.loadIncompleteOrders",
                delegate {
                    return new Dictionary<string, object> () {};
                }, 
                delegate(Dictionary<string, object> content) {
                    // The length check skips parsing when the userOrderList entry is an empty
                    // array.
                    if(((object[])content ["userOrderList"]).Length != 0)
                    {
                        // Each entry of the array is a dictionary, and each becomes one
                        // KGObnenixOrder, appended in array order.
                        foreach (Dictionary<string, object> info in (Dictionary<string, object>[])content ["userOrderList"]) {
                            obnenixOrders.Add (new KGObnenixOrder(info));
                        }
                    }
                }, 
                delegate(KGResult result) {
                    // The callback receives the same list instance that the content delegate
                    // filled in.
                    if (callback != null) 
                        callback(result, obnenixOrders);
                });
        }

        /**
         * @~english
         * @brief   LoadIncompleteOrders
         * 
         * @param first                             callback (KGResult result, List<KGObnenixOrder> obnenixOrders)
         * 
         * @~korean
         * @brief   LoadIncompleteOrders
         * 
         * @param first                             callback (KGResult result, List<KGObnenixOrder> obnenixOrders)
         */
        public static void LoadIncompleteOrders(KGResultWithOrderListCallback callback)
        {
            _LoadIncompleteOrders(delegate(KGResult a, List<KGObnenixOrder> b)
                {
                    callback(a, b);
                });
        }

        /// <summary>
        /// Sends the order id and token given by the caller, and reports only the resulting
        /// KGResult.
        /// </summary>
        private static void _CompleteOrder(string orderId, string orderToken, Action<KGResult> callback)
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
                return;
            }

            InterfaceBroker.RequestAsync ("Zinny://GameShopPayment.completeOrder",
                delegate {
                    // Both values are passed through as given, with no check here for null or
                    // empty strings.
                    return new Dictionary<string, object> () {
                        {"orderId", orderId},
                        {"orderToken", orderToken}
                    };
                }, 
                delegate(KGResult result) {
                    if (callback != null) 
                        callback(result);
                });
        }

        public static void CompleteOrder(string orderId, string orderToken, KGResultCallback callback)
        {
            _CompleteOrder(orderId, orderToken, delegate(KGResult a) {
                callback(a);
            });
        }

        /// <summary>
        /// Builds a coin balance from the nested coinBalance map in the response, or from an empty
        /// map if that key is absent.
        /// </summary>
        private static void _LoadCoinBalance (Action<KGResult, KGObnenixCoinBalance> callback)
        {
            Dictionary<string, object> obnenixCoinBalanceDic;

            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."), null);
                return;
            }

            // The empty map is the fallback that KGObnenixCoinBalance receives when the response
            // has no coinBalance key.
            obnenixCoinBalanceDic = new Dictionary<string, object> ();

            InterfaceBroker.RequestAsync ("Zinny://GameShopPayment.loadCoinBalance",
                delegate {
                    return new Dictionary<string, object> () {};
                }, 
                delegate(Dictionary<string, object> content) {

                    // Only the nested coinBalance dictionary is kept, and any other keys in the
                    // content are ignored.
                    if (content.ContainsKey("coinBalance"))
                    {
                        obnenixCoinBalanceDic = ((Dictionary<string, object>)content["coinBalance"]);
                    }

                }, 
                delegate(KGResult result) {
                    // As with orders, a KGObnenixCoinBalance object is created even when the
                    // result reports a failure.
                    if (callback != null) 
                        callback(result, new KGObnenixCoinBalance(obnenixCoinBalanceDic));
                });
        }

        /**
         * @~english
         * @brief   LoadCoinBalance
         * 
         * @param first                             callback (KGResult result, KGObnenixCoinBalance coinBalance)
         * 
         * @~korean
         * @brief   LoadCoinBalance
         * 
         * @param first                             callback (KGResult result, KGObnenixCoinBalance coinBalance)
         */
        public static void LoadCoinBalance(KGResultWithCoinBalanceCallback callback)
        {
            _LoadCoinBalance(delegate(KGResult a, KGObnenixCoinBalance b)
                {
                    callback(a, b);
                });
        }


        /// <summary>
        /// Sends a single phase string to the native side and reports only the KGResult.
        /// </summary>
        private static void _SetPhase(string phase, System.Action<KGResult> callback)
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
                return;
            }

            InterfaceBroker.RequestAsync("Zinny://GameShopPayment.setPhase",
                delegate
                {
                    return new Dictionary<string, object>()
                    {
                        {"phase", phase},
                    };
                },
                delegate (KGResult result)
                {
                    if (callback != null)
                        callback(result);
                });
        }


        /// <summary>
        /// Adapts the public KGResultCallback to the Action the helper takes.
        /// </summary>
        public static void SetPhase(string phase, KGResultCallback callback)
        {
            _SetPhase(phase, delegate(KGResult a) {
                callback(a);
            });
        }

    }
}
