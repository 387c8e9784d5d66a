/*
 * Exposes device and locale facts: device ID, network type and state, country and language codes,
 * model, OS name and advertising ID. It also lets callers change the language code. Each member
 * checks the Unity runtime platform. On Android and iPhonePlayer it asks the native layer through
 * InterfaceBroker with a named route, and on any other platform it reads or calls
 * Midavex.Impl.KGSystem instead; osName and advertisingId answer directly rather than through
 * Impl. The language update follows the same split and converts the Impl NZResult into a KGResult,
 * so callers get one result type on every platform.
 */
using System;
using System.Collections.Generic;
using KGUnity = Midavex.Base.Unity;

namespace Midavex.SDK
{
    using NZResult = Midavex.Impl.NZResult;


    /// <summary>
    /// Static facade with no state of its own; every member is static, so each read goes to the
    /// bridge or to Impl again.
    /// </summary>
    public sealed class KGSystem
    {
        /// <summary>
        /// Android - Settings.Secure.ANDROID_ID <br/>
        /// iOS     - UIDevice.identifierForVendor
        /// </summary>
        public static string deviceId
        {
            get
            {
                // Only Android and iOS builds go through the native bridge. Every other platform,
                // such as the editor, takes its value from the managed Impl class.
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
                    return Midavex.Impl.KGSystem.deviceId;
                else
                    return Midavex.SDK.Internal.InterfaceBroker.RequestGet<string>("Zinny://System.getDeviceId");
            }
        }

        /// <summary>
        /// wifi / wwan1(3G) / wwan2(4G) /wwan3(5G) / none
        /// </summary>
        public static string networkType
        {
            get
            {
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
                    return Midavex.Impl.KGSystem.networkType;
                else
                    return Midavex.SDK.Internal.InterfaceBroker.RequestGet<string>("Zinny://System.getNetworkType");
            }
        }

        /// <summary>
        /// 네트워크 연결 여부
        /// </summary>
        public static bool isNetworkConnected
        {
            get
            {
                // Same platform split as the string getters, but the bridge reply is read as a
                // bool through RequestGet<bool>.
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
                    return Midavex.Impl.KGSystem.isNetworkConnected;
                else
                    return Midavex.SDK.Internal.InterfaceBroker.RequestGet<bool>("Zinny://System.isNetworkConnected");
            }
        }

        /// <summary>
        /// 국가코드 (KR, US, JP, etc.) <br/>
        /// CountryCode (Alpha-2) of phone. ex) KR
        /// </summary>
        public static string countryCode
        {
            get
            {
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
                    return Midavex.Impl.KGSystem.countryCode;
                else
                    return Midavex.SDK.Internal.InterfaceBroker.RequestGet<string>("Zinny://System.getCountryCode");
            }
        }

        /// <summary>
        /// 언어코드 (ko, jp, en, etc...) <br/>
        /// LanguageCode of phone. ex) ko
        /// </summary>
        public static string languageCode
        {
            get
            {
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
                    return Midavex.Impl.KGSystem.languageCode;
                else
                    return Midavex.SDK.Internal.InterfaceBroker.RequestGet<string>("Zinny://System.getLanguageCode");
            }
        }

        /// <summary>
        /// 기기모델명 (SM-G920S, iPhone9,4, Nexus 5, etc...)
        /// </summary>
        public static string deviceModel
        {
            get
            {
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
                    return Midavex.Impl.KGSystem.deviceModel;
                else
                    return Midavex.SDK.Internal.InterfaceBroker.RequestGet<string>("Zinny://System.getDeviceModel");
            }
        }

        /// <summary>
        ///  Android - return "android" <br/>
        ///  iOS     - return "ios"
        /// </summary>
        public static string osName
        {
            get
            {
                // Mobile platforms get fixed short names. Any other platform returns its
                // RuntimePlatform enum name in lower case, so WindowsEditor becomes
                // "windowseditor" and OSXPlayer becomes "osxplayer".
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
                    return "android";
                else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                    return "ios";
                else
                    return UnityEngine.Application.platform.ToString().ToLower();
            }
        }

        /// <summary>
        /// Android - Google Advertising ID <br/>
        /// iOS - Apple Adevertising ID
        /// </summary>
        public static string advertisingId
        {
            get
            {
                // There is no Impl fallback here. Any platform other than Android and iOS gets an
                // empty string, not null.
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
                    return "";
                else
                    return Midavex.SDK.Internal.InterfaceBroker.RequestGet<string>("Zinny://System.getAdvertisingId");
            }
        }

        /// <summary>
        /// Routes the update the same way as the getters. On other platforms the Impl call reports
        /// an NZResult, which is wrapped in a new KGResult. On mobile the code is sent as the
        /// languageCode parameter, and the bridge already returns a KGResult. In both branches a
        /// null callback is skipped, so the update still runs without one.
        /// </summary>
        private static void _UpdateLanguageCode(string languageCode, System.Action<KGResult> callback)
        {
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.KGSystem.UpdateLanguageCode(
                    languageCode,
                    (Midavex.Impl.NZResult result) => {
                        if (callback != null)
                            callback(new KGResult(result));
                    }
                );
            }
            else
            {
                // The parameter map is supplied as a lambda, so it is built when the broker calls
                // that lambda, not at this point.
                Midavex.SDK.Internal.InterfaceBroker.RequestAsync(
                    "Zinny://System.updateLanguageCode",
                    () => new System.Collections.Generic.Dictionary<string, object> {
                        { "languageCode", languageCode },
                    },
                    (KGResult result) => {
                        if (callback != null)
                            callback(result);
                    }
                );
            }
        }

        /// <summary>
        /// 언어 코드를 갱신합니다.
        /// </summary>
        /// <param name="languageCode"></param>
        /// <param name="callback"></param>
        public static void UpdateLanguageCode(string languageCode, System.Action<KGResult> callback)
        {
            // Passes the arguments unchanged to _UpdateLanguageCode, which picks the native or
            // Impl path.
            _UpdateLanguageCode(languageCode, callback);
        }
    }
}
