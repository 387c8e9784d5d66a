/*
 * Forwards store operations from the game to the native layer through BrokerManager.RequestAsync,
 * with one named route per operation. Each method passes a lambda that builds the parameter
 * dictionary and a handler that wraps the ResponseBody in a MILATRAResult before handing it to the
 * optional callback. Only Products turns the raw payload into typed objects; the other methods
 * report status alone. Several methods first check the Windows environment and, on the wrong side
 * of that check, answer with a not-supported result at once, before any broker request is made.
 */
using System.Collections.Generic;
using System.Linq;

using MidaVex.Core;
using MidaVex.Core.RawResult;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;
using MidaVex.Core.Unity.Logger;


namespace MidaVex.API
{
    public sealed class MILATRAPayment
    {
        /// <summary>
        /// The id list is sent as is under "productIds". On success the callback gets a map from
        /// product id to MILATRAMarketProduct, so a payload {"p1": {...}, "p2": {...}} yields two
        /// entries keyed p1 and p2.
        /// </summary>
        public static void Products(List<string> productIds, MILATRAResultCallback<Dictionary<string, MILATRAMarketProduct>> callback)
        {
            BrokerManager.RequestAsync("Tube://Payment.products",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "productIds", productIds },
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult<Dictionary<string, MILATRAMarketProduct>>(apiResult);
                if(result.IsSuccess)
                {
                    // Both casts assume the payload is a dictionary whose values are dictionaries.
                    // Any other shape throws InvalidCastException inside this handler, and the
                    // callback below is then never reached.
                    result.Content = ((Dictionary<string, object>) apiResult.ResultValue)
                                        .ToDictionary(k => k.Key, k => new MILATRAMarketProduct((Dictionary<string, object>) k.Value));
                }

                // A failed result still reaches the callback, but Content is not assigned by this
                // method.
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// developerPayload is sent unchanged next to productId, and the callback receives status
        /// only, with no purchase details.
        /// </summary>
        public static void StartPayment(string productId, Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync("Tube://Payment.startPayment",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "productId", productId },
                    { "developerPayload", developerPayload }
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }

        public static void RequestIncompleteTransaction(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            // This method refuses on the Windows environment and runs everywhere else, the reverse
            // of the two variants below. The useWindowsSdk flag from the editor config feeds that
            // check.
            if(SdkRuntimePlatform.IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk)) { callback?.Invoke(MILATRAResult.CreateNotSupportedResult()); return; }

            BrokerManager.RequestAsync("Tube://Payment.requestIncompleteTransaction",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "developerPayload", developerPayload }
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }

        public static void RequestIncompleteTransactionAndRefreshPaymentTokenIfInvalid(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            // Runs only on the Windows environment; elsewhere the not-supported result is
            // delivered before any request is made.
            if(!SdkRuntimePlatform.IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk)) { callback?.Invoke(MILATRAResult.CreateNotSupportedResult()); return; }

            BrokerManager.RequestAsync("Tube://Payment.requestIncompleteTransactionAndRefreshPaymentTokenIfInvalid",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "developerPayload", developerPayload }
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }

        public static void RequestIncompleteTransactionAndIgnoreInvalidPaymentToken(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            // Uses the same gate as the refresh variant; the two methods differ only in the route
            // they call.
            if(!SdkRuntimePlatform.IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk)) { callback?.Invoke(MILATRAResult.CreateNotSupportedResult()); return; }
            
            BrokerManager.RequestAsync("Tube://Payment.requestIncompleteTransactionAndIgnoreInvalidPaymentToken",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "developerPayload", developerPayload }
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// There is no platform check here, so the request is sent on every environment.
        /// </summary>
        public static void ShowRefundProducts(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync("Tube://Payment.showRefundProducts",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "developerPayload", developerPayload }
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }

        public static void ResetGooglePaymentToken(MILATRAResultCallback callback)
        {
            // Gated to the Windows environment like the two variants above. The method takes no
            // parameters, so the builder sends an empty dictionary.
            if(!SdkRuntimePlatform.IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk)) { callback?.Invoke(MILATRAResult.CreateNotSupportedResult()); return; }

            BrokerManager.RequestAsync("Tube://Payment.resetGooglePaymentToken",
            ()=>
            {
                return new Dictionary<string, object>{};
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }
    }
}
