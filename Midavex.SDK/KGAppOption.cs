using System;
using System.Collections.Generic;
using UnityEngine;
using Midavex.Impl;
using Midavex.SDK;
using Midavex.SDK.Internal;

namespace Midavex.SDK
{
    public sealed class KGAppOption
    {
        public static bool isInReview {
            get {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                    return Midavex.Impl.KGAppOption.isInReview;
                } else {
                    return InterfaceBroker.RequestGet<bool>("Valrinor://AppOption.isInReview");
                }
            }
        }
        public static string gameServerAddress
        {
            get {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                    return Midavex.Impl.KGAppOption.gameServerAddress;
                } else {
                    return InterfaceBroker.RequestGet<string>("Valrinor://AppOption.getGameServerAddress");
                }
            }
        }
        public static string cdnAddress
        {
            get {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                    return Midavex.Impl.KGAppOption.cdnAddress;
                } else {
                    return InterfaceBroker.RequestGet<string>("Valrinor://AppOption.getCDNAddress");
                }
            }
        }
        public static string GetValue(string key)
        {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                return Midavex.Impl.KGAppOption.GetValue(key);
            } else {
                var result = InterfaceBroker.RequestGet<string>("Valrinor://AppOption.getValue", new Dictionary<string, object> {
                    {"key", key}
                });

                // On device, a null or empty reply is turned into null, so callers see a single
                // value for a missing key. The off-device path returns the managed result
                // unchanged.
                if (string.IsNullOrEmpty(result)) {
                    return null;
                }

                return result;
            }
        }

        /// <summary>
        /// Private worker that takes a plain Action; the public method below adapts the SDK
        /// delegate type to it.
        /// </summary>
        static void _ShowUpdateRecommendedPopupWithTitleMessage(string titleMessage, string updateButton, string laterButton,  Action<KGResult, bool> callback)
        {
            // This local is captured by the lambdas below. The content handler sets it from the
            // reply, and the completion handler reports whatever value it holds at that time, so
            // it stays false unless content arrives.
            var isUpdateRequired = false;

            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                // Off device, no request is sent; the callback gets NotSupported and false before
                // the method returns.
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor / Webgl."), false);
                return;
            }

            InterfaceBroker.RequestAsync("Valrinor://AppOption.showUpdateRecommendedPopup", delegate
            {
                var request = new Dictionary<string, object>();

                request.Add("titleMessage", titleMessage);
                request.Add("updateButton", updateButton);
                request.Add("laterButton", laterButton);

                return request;
            }, delegate(Dictionary<string, object> content)
            {
                // Convert.ToBoolean accepts a boolean or text such as true. If the reply has no
                // isUpdateRequired key, the dictionary indexer throws KeyNotFoundException.
                isUpdateRequired = Convert.ToBoolean(content["isUpdateRequired"]);
            }, delegate(KGResult result)
            {
                if (callback != null)
                {
                    callback(result, isUpdateRequired);
                }
            });
        }

        public static void ShowUpdateRecommendedPopupWithTitleMessage(string titleMessage, string updateButton, string laterButton, KGResultWithIsUpdateRequired callback)
        {
            // Wraps the SDK delegate in an Action. A null callback is tolerated here because the
            // wrapper checks for null before invoking it.
            _ShowUpdateRecommendedPopupWithTitleMessage(titleMessage, updateButton, laterButton, delegate (KGResult x, bool y)
            {
                if (callback != null)
                {
                    callback(x, y);
                }
            });
        }
    }
}
