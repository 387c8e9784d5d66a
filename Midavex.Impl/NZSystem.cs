/*
 * Exposes device and locale facts as static read-only properties that forward to the internal
 * system singleton. It also updates the player's language on the server. UpdateLanguageCode first
 * checks for an authorized session, then sends one request. Only if that request succeeds does it
 * record the new code on the local player and in player prefs. The message classes read the
 * languageCode getter here to choose Korean or English.
 */
namespace Midavex.Impl
{
    using System;
    using System.Collections.Generic;
    using Base;
    using Impl.Internal;
    using Impl.Common;

    public sealed class NZSystem
    {
        public static string deviceId
        {
            get
            {
                return NZSystemInternal.instance.deviceId;
            }
        }

        public static string networkType
        {
            get
            {
                return NZSystemInternal.instance.networkType;
            }
        }

        [ResponseId("networkConnected")]
        public static bool isNetworkConnected
        {
            get
            {
                return NZSystemInternal.instance.isNetworkConnected;
            }
        }

        public static string countryCode
        {
            get
            {
                return NZSystemInternal.instance.countryCode;
            }
        }

        public static string languageCode
        {
            get
            {
                return NZSystemInternal.instance.languageCode;
            }
        }

        public static string deviceModel
        {
            get
            {
                return NZSystemInternal.instance.deviceModel;
            }
        }

        /// <summary>
        /// 언어 정보 업데이트하기
        /// </summary>
        public static void UpdateLanguageCode(string languageCode, Action<NZResult> callback)
        {
            // If AssertCallback returns true, no request is sent. AssertCallback receives the
            // NotAuthorized result and the callback.
            if((NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)))
                return;

            var request = NZSessionRequest.SetLanguageCodeRequest(NZCore.instance.authData, languageCode);
            NZCore.instance.SendRequest(request, (NZResult result, Dictionary<string, object> content) => {
                try
                {
                    if(result.isSuccess)
                    {
                        // The local player entry and the stored preference change only on success.
                        // A failure is only logged, and the previous code stays in place.
                        KGLocalPlayer.currentPlayer["lang"] = languageCode;
                        PlayerPrefs.SetString("languageCode", languageCode);
                        KGDebug.Debug("NZSystem::UpdateLanguageCode result : " + result.ToString());
                    }
                    else
                        KGDebug.Error("NZSystem::UpdateLanguageCode result : " + result.ToString());
                }
                catch(Exception e)
                {
                    // An exception while recording the change replaces the result with a
                    // ClientException, so the callback still runs and sees a failure.
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }

                // A null callback is allowed. The update and logging still happen.
                if(callback != null)
                    callback(result);
            });
        }
    }
}
