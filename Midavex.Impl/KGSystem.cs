using System;
using Midavex.Base;
using Midavex.Impl.Internal;
using Midavex.Impl.Common;

namespace Midavex.Impl
{
    public sealed class KGSystem
    {
        /// <summary>
        /// This network has internet connection.
        /// </summary>
        [ResponseId("networkConnected")]
        public static bool isNetworkConnected
        {
            get 
            {
                return NZSystemInternal.instance.isNetworkConnected;
            }
        }

        /// <summary>
        /// This attribute is deviceUniqueIdentifier of iPhone or androidId of Android.
        /// </summary>
        public static string deviceId
        {
            get
            {
                return NZSystemInternal.instance.deviceId;
            }
        }

        /// <summary>
        /// Network type (WIFI, LTE or empty text)
        /// </summary>
        /// <remarks>Caution: It starts to get from native after launchStart()<remarks>
        /// <example>
        ///     WIFI : WIFI and VPN
        ///     LTE : Mobile data 
        ///     ETC : No data or Invalid Country, VPN
        /// </example>
        public static string networkType
        {
            get
            {
                return NZSystemInternal.instance.networkType;
            }
        }

        /// <summary>
        /// Country Code (KR, AR, JP and etc.)
        /// </summary>
        /// <remarks>Caution: It starts to get from native after launchStart()<remarks>
        /// <example>
        ///     KR : SKT, KT, BELL, Verizon, ATT
        ///     JP : Softbank, KDDI
        ///     AR : Movistar, Claro 
        /// </example>
        public static string countryCode
        {
            get
            {
                return NZSystemInternal.instance.countryCode;
            }
        }

        /// <summary>
        /// Language Code (한국어 - ko, Deutsch - de, Español - es, 日本語 - ja, English - en, Filipino - fil, Português - pt, Türkçe - tr, Русский - ru, ภาษาไทย - th, Bahasa Indonesia - id, 粵語 - zh-Hant-HK)
        /// </summary>
        /// <remarks>Caution: It starts to get from native after launchStart()<remarks>
        /// <example>
        ///     ko : 한국어
        ///     de : Deutsch
        ///     en : English
        ///     es : Español 
        ///     ja : 日本語 
        ///     fil : Filipino 
        ///     pt : Português 
        ///     tr : Türkçe 
        ///     ru : Русский 
        ///     th : ภาษาไทย
        ///     id : Bahasa Indonesia
        ///     zh-Hant-HK : 粵語
        /// </example>
        public static string languageCode
        {
            get 
            {
                return NZSystemInternal.instance.languageCode; 
            }
        }

        /// <summary>
        /// Device Model Name
        /// </summary>
        public static string deviceModel
        {
            get
            {
                return NZSystemInternal.instance.deviceModel;
            }
        }
        
        /// <summary>
        /// 변경한 언어 정보를 서버에 업데이트 합니다.
        /// </summary>
        /// <param name="languageCode">언어 코드</param>
        /// <param name="callback">언어 정보 업데이트 결과 콜백</param>
        public static void UpdateLanguageCode(string languageCode, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResultCode.CommonUnauthorized), callback))
                return;

            NZSessionRequest request = NZSessionRequest.SetLanguageCodeRequest(NZCore.instance.authData, languageCode);
            NZCore.instance.SendRequest(request, (result, content) =>
            {
                try
                {
                    if (result.isSuccess)
                    {
                        KGLocalPlayer.currentPlayer["lang"] = languageCode;
                        PlayerPrefs.SetString("languageCode", languageCode);

                        KGDebug.Debug("KGSystem::UpdateLanguageCode result : " + result);
                    }
                    else
                    {
                        KGDebug.Error("KGSystem::UpdateLanguageCode result : " + result);
                    }
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);

                    result = new NZResult(NZResultCode.ClientException, e.ToString());
                }

                if (callback != null)
                    callback(result);
            });
        }
    }
}
