using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity.InterfaceBroker;
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS1591

namespace MidaVex.API
{
    public sealed class MILATRASystem
    {
        /**
         * IFA Deivce ID를 반환합니다.
         * iOS 는 ID For Advertiser 를 Android 는 Advertising ID 를 제공한다.
         * 사용자가 ID를 초기화한 경우 새로운 ID를 발급하므로 주의해서 사용한다.
         * @since 2020. 9. 3.
         */
        public static string DeviceId
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.deviceId",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToString(value);
            }
        }

        /**
         * 현재 네트워크 상태를 반환합니다.
         * @return "WIFI" or "4G" or "3G" or "2G" or "UNKNOWN"
         * @since 2020. 9. 3.
         */
        public static string NetworkType
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.networkType",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToString(value);
            }
        }

        /**
         * 네트워크의 연결 여부를 반환합니다.
         * @return network connection 여부
         * @since 2020. 9. 3.
         */
        public static bool IsNetworkConnected
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.isNetworkConnected",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToBoolean(value);
            }
        }

        /**
         * 현재 국가 코드를 반환합니다.
         * @since 2022. 2. 21.
         */
        public static string CountryCode
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.countryCode",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToString(value);
            }
        }

        /**
        * 언어 코드를 반환합니다.
        * @since 2020. 12. 31.
        */
        public static string LanguageCode
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.languageCode",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToString(value);
            }
        }

        /**
        * 게임세션에서 설정한 언어 코드를 반환합니다.
        * @since 2020. 12. 31.
        */
        public static string GameLanguageCode
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.gameLanguageCode",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToString(value);
            }
        }

        /**
        * 게임에서 지원하는 언어 코드를 설정합니다.
        *
        * @param languageCode 언어 코드
        * @since 2020. 12. 31.
        */
        public static void SetGameLanguageCode(MILATRALanguageCode languageCode)
        {
            BrokerManager.RequestSync(
                "Tube://System.setGameLanguageCode",
                () =>
                {
                    return new Dictionary<string, object>
                    {
                        {"languageCode", languageCode.ToLowerString().Replace("_", "-") },
                    };
                });
        }

        /**
        * (Android Only) 모델명을 반환합니다.
        * @since 2021. 05.12.
        */
        public static string DeviceModel
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.deviceModel",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToString(value);
            }
        }

        /**
        * (Android Only) 운영체제 이름을 반환한다.
        * @since 2022. 06.21.
        */
        public static string OsName
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.osName",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToString(value);
            }
        }

        /**
        * 현재 지역에 맞는 국가코드를 반환한다. geo 서버 기준이며, 결과를 못가져온 경우 빈 문자열을 반환한다.
        * @since 2021.09.09.
        */
        public static String GeoCountryCode
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.geoCountryCode",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return Convert.ToString(value);
            }
        }

        /**
        * (iOS only) App Store 에 등록된 국가코드를 반환한다.
        * @return app store 국가코드
        * @since 2021.09.09.
        */
        public static String StoreCountryCode
        {
            get
            {
                if (Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    return string.Empty;
                }
                else
                {
                    var result = BrokerManager.RequestSync(
                        "Tube://System.storeCountryCode",
                        () =>
                        {
                            return new Dictionary<string, object>();
                        });

                    var value = result.ResultValue;
                    return Convert.ToString(value);
                }
            }
        }

        /**
         * AdMob 광고식별자 인증요청 요청.
         * iOS의 ATT(App Tracking Transparency) 확장 작업후 ADMOB에서 광고식별자 사용을 위해 사용자 인증이 필요하다.
         * 인증이 끝나면 AdMob 에서 인증여부에 따라 광고 식별자를 사용할 수 없게 된다.
         *
         * Native 광고 기능 사용요청시 자동으로 호출 되기 때문에 iOS 14 이상을 타겟으로 한 게임, 혹은 광고를 사용하지 않아도 ATT가 필수인 게임에서만 사용한다.
         * @since 2021.06.28
         *
         * @param callback (MILATRAResult) result 요청결과 실패시 errorCode를 확인
         */
        public static void EnableAdConsent(MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync(
                "Tube://System.enableAdConsent",
                () =>
                {
                    return new Dictionary<string, object>
                    {
                    };
                },
                apiResult =>
                {
                    MILATRAResult result = new MILATRAResult(apiResult);
                    callback?.Invoke(result);
                }
            );
        }

        /**
         * ATT 사용자 동의 인증 상태를 조회합니다.
         *
         * @since 2021.06.28
         *
         * @return MILATRAAdConsent
         * @see MILATRAAdConsent
         */
        public static MILATRAAdConsent AdConsentState
        {
            get
            {
                var result = BrokerManager.RequestSync(
                    "Tube://System.adConsentState",
                    () =>
                    {
                        return new Dictionary<string, object>();
                    });

                var value = result.ResultValue;
                return (MILATRAAdConsent)Enum.Parse(typeof(MILATRAAdConsent), Convert.ToString(value), true);
            }
        }
    }
}
