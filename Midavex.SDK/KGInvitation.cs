using System;
using System.Collections.Generic;
using Midavex.Impl;
using Midavex.SDK.Internal;
using UnityEngine;

namespace Midavex.SDK {
    public sealed class KGInvitation {
        static void _ShowShareView(Action<KGResult> callback) {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                // On unsupported platforms the callback runs before the method returns; on device
                // it runs later, when the request completes.
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."));
                return;
            }

            InterfaceBroker.RequestAsync("Valrinor://Invitation.showShareView", delegate {
                var request = new Dictionary<string, object>();
                return request;
            }, delegate (KGResult result) {
                callback?.Invoke(result);
            });
        }

        public static void ShowShareView(KGResultCallback callback) {
            _ShowShareView(delegate (KGResult result) {
                callback(result);
            });
        }

        static void _ShowRewardView(Action<KGResult> callback) {
            // The reward view is limited to Android, so iPhone also gets NotSupported, unlike the
            // share view and badge info.
            if (Application.platform != RuntimePlatform.Android) {
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
                return;
            }

            InterfaceBroker.RequestAsync("Valrinor://Invitation.showRewardView", delegate {
                var request = new Dictionary<string, object>();

                return request;
            }, delegate (KGResult result) {
                callback?.Invoke(result);
            });
        }

        public static void ShowRewardView(KGResultCallback callback) {
            _ShowRewardView(delegate (KGResult result) {
                callback(result);
            });
        }

        static void _LoadBadgeInfo(Action<KGResult, bool> callback) {
            // The content handler sets this from the reply and the completion handler reads it, so
            // it stays false if no content is delivered.
            var hasNewBadge = false;

            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
                callback(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
                return;
            }

            InterfaceBroker.RequestAsync("Valrinor://Invitation.loadBadgeInfo", delegate {
                var request = new Dictionary<string, object>();

                return request;
            }, delegate(Dictionary<string, object> content) {
                // If the reply has no hasNewBadge key, the dictionary indexer throws
                // KeyNotFoundException.
                hasNewBadge = Convert.ToBoolean(content["hasNewBadge"]);
            }, delegate (KGResult result) {
                callback?.Invoke(result, hasNewBadge);
            });
        }

        public static void LoadBadgeInfo(KGResultWitNewBadgeCallback callback) {
            _LoadBadgeInfo(delegate (KGResult result, bool hasNewBadge) {
                callback(result, hasNewBadge);
            });
        }
    }

}
