using System;
using System.Collections.Generic;
using MidaVex.Core.Unity.InterfaceBroker;

namespace MidaVex.Internal
{
    public sealed class MILATRAInternal
    {
        public static long AccessTokenExpiryTime
        {
            get
            {
                // Nothing is cached, so reading this property twice sends two requests and may
                // return two different values.
                var resultPayload = BrokerManager.RequestSync("Tube://Internal.getAccessTokenExpiryTime", () =>
                {
                    return new Dictionary<string, object>
                    {
                    };
                });

                object resultValue = resultPayload.ResultValue;
                // Convert.ToInt64 maps a null result to 0, parses a numeric string such as "120"
                // to 120, and throws for values it cannot convert.
                return Convert.ToInt64(resultValue);
            }
        }

        public static string LocalPushToken
        {
            get
            {
                var resultPayload = BrokerManager.RequestSync("Tube://Internal.getLocalPushToken", () =>
                {
                    return new Dictionary<string, object>
                    {
                    };
                });

                object resultValue = resultPayload.ResultValue;
                // A non-string result, such as a number, is turned into its text form rather than
                // rejected.
                return Convert.ToString(resultValue);
            }
        }

        public static bool IsWhiteList
        {
            get
            {
                var resultPayload = BrokerManager.RequestSync("Tube://Internal.isWhiteList", () =>
                {
                    return new Dictionary<string, object>
                    {
                    };
                });

                object resultValue = resultPayload.ResultValue;
                // Convert.ToBoolean maps null to false, accepts "true" or "False" strings in any
                // case, and turns numbers into true unless they are zero.
                return Convert.ToBoolean(resultValue);
            }
        }

        public static void DeletePromotionSkipData()
        {
            BrokerManager.RequestSync("Tube://Internal.deletePromotionSkipData", () =>
            {
                return new Dictionary<string, object>
                {
                };
            });
        }

        public static void SetLanguageCode(string languageCode)
        {
            BrokerManager.RequestSync("Tube://Internal.setLanguageCode", () =>
            {
                // The lambda captures the parameter, so the dictionary carries the value given to
                // this call under the key "languageCode".
                return new Dictionary<string, object>
                {
                    { "languageCode", languageCode },
                };
            });
        }
        public static void SetCountryCode(string countryCode)
        {
            BrokerManager.RequestSync("Tube://Internal.setCountryCode", () =>
            {
                return new Dictionary<string, object>
                {
                    { "countryCode", countryCode },
                };
            });
        }

        public static void CrashTest()
        {
            BrokerManager.RequestSync("Tube://Internal.crashTest", () =>
            {
                return new Dictionary<string, object>
                {
                };
            });
        }

        public static void SetInstallReferrer(string referrer)
        {
            BrokerManager.RequestSync("Tube://Internal.setInstallReferrer", () =>
            {
                return new Dictionary<string, object>
                {
                    { "referrer", referrer },
                };
            });
        }

        public static void SetObnenixServiceErrorCode(int code)
        {
            // The int is boxed into the object-valued dictionary under the key "code". The Google
            // variant below uses the same key, so only the route tells the two requests apart.
            BrokerManager.RequestSync("Tube://Internal.setObnenixServiceErrorCode", () =>
            {
                return new Dictionary<string, object>
                {
                    { "code", code },
                };
            });
        }

        public static void SetGoogleServiceErrorCode(int code)
        {
            BrokerManager.RequestSync("Tube://Internal.setGoogleServiceErrorCode", () =>
            {
                return new Dictionary<string, object>
                {
                    { "code", code },
                };
            });
        }

        public static void RemoveDeviceCertificationData()
        {
            BrokerManager.RequestSync("Tube://Internal.removeDeviceCertificationData", () =>
            {
                return new Dictionary<string, object>
                {
                };
            });
        }
    }
}
