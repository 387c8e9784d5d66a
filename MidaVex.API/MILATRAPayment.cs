using System.Collections.Generic;
using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;
using MidaVex.Payment;

namespace MidaVex.API
{
    public sealed class MILATRAPayment
    {
        /// <summary>
        /// The response is handed to the generic HandleResponse with MILATRAMarketProduct as its
        /// type argument. That matches a callback typed as a dictionary of products keyed by
        /// string.
        /// </summary>
        public static void Products(List<string> productIds, MILATRAResultCallback<Dictionary<string, MILATRAMarketProduct>> callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Payment.products",
                () => new Dictionary<string, object>
                {
                    ["productIds"] = productIds,
                }, (response) => callback?.HandleResponse<MILATRAMarketProduct>(response));
        }

        public static void StartPayment(string productId, Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            // The popup's close action ends the payment process through
            // MILATRAInternal.EndPaymentProcess when its button is pressed, and true keeps that
            // button interactable.
            if (SdkRuntimePlatform.UseWindowsSdk() && MILATRAInternal.IsGPGPayment)
            {
                bool isSuccess = PaymentUIManager.Instance.OpenProcessingPopup(() =>
                {
                    MILATRAInternal.EndPaymentProcess();
                }, true);
                
                // OpenProcessingPopup returns false when the popup text could not be fetched. In
                // that case the request is never sent, and the callback gets a ClientException
                // result instead.
                if (!isSuccess)
                {
                    callback?.Invoke(new MILATRAResult(MILATRAResultCode.ClientException, "Failed to open ProcessingPopup"));
                    return;
                }
            }
            BrokerManager.RequestAsync(
                "Tube://Payment.startPayment",
                () => new Dictionary<string, object>
                {
                    ["productId"] = productId,
                    ["developerPayload"] = developerPayload,
                }, (response) => 
                {
                    // The platform and GPG check runs again when the response arrives. The popup
                    // close is queued before the callback sees the response.
                    if (SdkRuntimePlatform.UseWindowsSdk() && MILATRAInternal.IsGPGPayment)
                    {
                        PaymentUIManager.Instance.CloseProcessingPopup();
                    }
                    callback?.HandleResponse(response); 
                });
        }

        /// <summary>
        /// Works like StartPayment but sends the product's whole internal dictionary rather than
        /// only its id. The product is dereferenced when the payload lambda runs, so it must not be
        /// null.
        /// </summary>
        public static void StartProductPayment(MILATRAMarketProduct product, Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            if (SdkRuntimePlatform.UseWindowsSdk() && MILATRAInternal.IsGPGPayment)
            {
                bool isSuccess = PaymentUIManager.Instance.OpenProcessingPopup(() =>
                {
                    MILATRAInternal.EndPaymentProcess();
                }, true);
                
                if (!isSuccess)
                {
                    callback?.Invoke(new MILATRAResult(MILATRAResultCode.ClientException, "Failed to open ProcessingPopup"));
                    return;
                }
            }
            BrokerManager.RequestAsync(
                "Tube://Payment.startProductPayment",
                () => new Dictionary<string, object>
                {
                    ["product"] = product.InternalDictionary,
                    ["developerPayload"] = developerPayload,
                }, (response) => 
                {
                    if (SdkRuntimePlatform.UseWindowsSdk() && MILATRAInternal.IsGPGPayment)
                    {
                        PaymentUIManager.Instance.CloseProcessingPopup();
                    }
                    callback?.HandleResponse(response); 
                });
        }

        public static void RequestIncompleteTransaction(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Payment.requestIncompleteTransaction",
                () => new Dictionary<string, object>
                {
                    ["developerPayload"] = developerPayload,
                }, (response) => callback?.HandleResponse(response));
        }

        /// <summary>
        /// Windows SDK only; on any other platform the callback gets HandleNotSupported and no
        /// request is made.
        /// </summary>
        public static void RequestIncompleteTransactionAndRefreshPaymentTokenIfInvalid(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            if (!SdkRuntimePlatform.UseWindowsSdk()) 
            {
                callback?.HandleNotSupported();
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://Payment.requestIncompleteTransactionAndRefreshPaymentTokenIfInvalid",
                () => new Dictionary<string, object>
                {
                    ["developerPayload"] = developerPayload,
                }, (response) => callback?.HandleResponse(response));
        }

        /// <summary>
        /// Windows SDK only, with the same not-supported path as the method above, but it uses its
        /// own route.
        /// </summary>
        public static void RequestIncompleteTransactionAndIgnoreInvalidPaymentToken(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            if (!SdkRuntimePlatform.UseWindowsSdk()) 
            {
                callback?.HandleNotSupported();
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://Payment.requestIncompleteTransactionAndIgnoreInvalidPaymentToken",
                () => new Dictionary<string, object>
                {
                    ["developerPayload"] = developerPayload,
                }, (response) => callback?.HandleResponse(response));
        }

        /// <summary>
        /// Uses the same popup open, fail and close sequence as the two payment-start methods.
        /// </summary>
        public static void ShowRefundProducts(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            if (SdkRuntimePlatform.UseWindowsSdk() && MILATRAInternal.IsGPGPayment)
            {
                bool isSuccess = PaymentUIManager.Instance.OpenProcessingPopup(() =>
                {
                    MILATRAInternal.EndPaymentProcess();
                }, true);
                
                if (!isSuccess)
                {
                    callback?.Invoke(new MILATRAResult(MILATRAResultCode.ClientException, "Failed to open ProcessingPopup"));
                    return;
                }
            }
            BrokerManager.RequestAsync(
                "Tube://Payment.showRefundProducts",
                () => new Dictionary<string, object>
                {
                    ["developerPayload"] = developerPayload,
                },(response) => 
                {
                    if (SdkRuntimePlatform.UseWindowsSdk() && MILATRAInternal.IsGPGPayment)
                    {
                        PaymentUIManager.Instance.CloseProcessingPopup();
                    }
                    callback?.HandleResponse(response);
                });
        }

        /// <summary>
        /// Windows SDK only, and it uses the RequestAsync overload that takes no payload factory.
        /// </summary>
        public static void ResetGooglePaymentToken(MILATRAResultCallback callback)
        {
            if (!SdkRuntimePlatform.UseWindowsSdk()) 
            {
                callback?.HandleNotSupported();
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://Payment.resetGooglePaymentToken",
                (response) => callback?.HandleResponse(response));
        }

        /// <summary>
        /// iOS SDK only; every other platform gets HandleNotSupported without a request.
        /// </summary>
        public static void RestorePurchases(Dictionary<string, object> developerPayload, MILATRAResultCallback callback)
        {
            if (!SdkRuntimePlatform.UseIosSdk()) 
            {
                callback?.HandleNotSupported();
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://Payment.restorePurchases",
                () => new Dictionary<string, object>
                {
                    ["developerPayload"] = developerPayload,
                }, (response) => callback?.HandleResponse(response));
        }
    }
}
