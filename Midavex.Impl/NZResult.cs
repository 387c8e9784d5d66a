/*
 * Carries the outcome of an SDK call as a serializable dictionary with code, description and
 * message entries. NZResultCode holds the numeric codes: HTTP-style server statuses, SDK ranges
 * from 1001 up, and feature-specific codes that reuse HTTP numbers. A result either comes from a
 * server dictionary or is built from a code, and the code-only constructor fills the description
 * from GetDefaultDescription. isSuccess is true only for code 200.
 */
using Midavex.Base;
using Midavex.Impl.Internal;
using System;
using System.Collections.Generic;

namespace Midavex.Impl
{
    [System.Serializable]
    public class NZResult : NZObject<string, object>
    {
        /// <summary>
        /// These are constants, not an enum, so different names can share a value:
        /// UnderMainternance and ServiceUnavailable are both 503, and PlayerUnregistered,
        /// CouponExceed and MessageBoxIdNotFound are all 463. A code's meaning therefore depends on
        /// which call returned it.
        /// </summary>
        public class NZResultCode
        {
            public const int Success = 200;
            public const int BadRequest = 400;
            public const int AuthFailure = 401;
            public const int Forbidden = 403;
            public const int NotFound = 404;
            public const int NotExistData = 406;
            public const int ConflictData = 409;
            public const int PlayerPunishment = 461;
            public const int PlayerUnregistered = 463;
            public const int InternalError = 500;
            public const int UnderMainternance = 503;
            public const int ServiceUnavailable = 503;

            public const int NetworkFailure = 1001;

            public const int ServerTimeout = 2001;
            public const int ServerException = 2002;
            public const int ServerInvalidResponse = 2003;
            public const int ServerConnectionFailed = 2004;

            public const int InitializationFailed = 3000;
            public const int NotInitialized = 3001;
            public const int NotAuthorized = 3002;

            public const int InvalidParameter = 4000;
            public const int ClientException = 4001;
            public const int InvalidState = 4002;
            public const int IdpAuthFailure = 4010;

            public const int NotSupported = 5001;

            public const int ExceedMonthlyUsage = 7001;
            public const int ExceedDailyUsage = 7002;
            public const int ExceedMaxUploadSize = 7003;
            public const int ExceedMaxUploadNumber = 7004;

            public const int MessageSettingDisable = 7101;

            public const int ObnenixTalkNotInstalled = 7201;
            public const int NotObnenixTalkUser = 7202;
            public const int UnderAgePlayer = 7203;

            public const int UserCanceled = 9001;
            public const int AppTerminate = 9900;

            public const int Failure = 9999;

            // Promotion
            public const int PromotionNotExist = 406;
            // Coupon
            public const int CouponInvalid = 403;
            /// <summary>
            /// PromotionNotExist equals NotExistData (406) and gets its description. Coupon codes
            /// overlap too: CouponInvalid is Forbidden (403), CouponSoldout equals PlayerPunishment
            /// (461), and CouponServerError is 503.
            /// </summary>
            public const int CouponUsed = 460;
            public const int CouponSoldout = 461;
            public const int CouponExpired = 462;
            public const int CouponExceed = 463;
            public const int CouponNotOwner = 464;
            public const int CouponInProgressing = 465;
            public const int CouponCountOver = 469;
            public const int CouponServerError = 503;

            // MessageBox
            public const int MessageBoxIdNotFound = 463;
        }

        /// <summary>Codes under the names the Obnenix callers use.</summary>
        public enum Code
        {
            /// <summary>
            /// Each member takes its value from an NZResultCode constant, so casting code to Code
            /// matches these three entries.
            /// </summary>
            KGAPIResponseParseException = NZResultCode.ServerInvalidResponse,
            KGNotLoggedIn = NZResultCode.NotAuthorized,
            KGPlatformUnsupport = NZResultCode.NotSupported,
        }

        public int code
        {
            // A result without a code entry reads as 9999, Failure, so an empty NZResult() is
            // never a success.
            get { return this.GetValueOrDefault(keyCode, 9999); }
            internal set { this[keyCode] = value; }
        }

        public string description
        {
            get { return this.GetValueOrDefault(keyDescription, (string)null); }
            internal set { this[keyDescription] = value; }
        }

        public string message
        {
            // message falls back to an empty string, while description falls back to null.
            get { return this.GetValueOrDefault(keyMessage, ""); }
            internal set { this[keyMessage] = value; }
        }

        public bool isSuccess
        {
            get
            {
                return (code == NZResultCode.Success);
            }
        }

        public static NZResult Success(string desc = "")
        {
            // The description is the given text, empty by default, not the "Success" text that the
            // code-only constructor would supply.
            var ret = new NZResult(NZResultCode.Success, desc);
            return ret;
        }

        public override string ToString()
        {
            // Example: new NZResult(3002).ToString() gives {"code":3002,description:"Not
            // authorized"}; a null description prints as nothing between the quotes.
            var text = "{" + $"\"code\":{code},description:\"{description}\"" + "}";
            return text;
        }

        /// <summary>
        /// Maps known codes to English text; codes not listed, including every 7000-range code,
        /// NotSupported, Failure, ServerConnectionFailed and InvalidParameter, fall through to
        /// "Unknown error".
        /// </summary>
        private string GetDefaultDescription(int code)
        {
            switch (code)
            {
                case NZResultCode.Success:
                    return "Success";

                case NZResultCode.BadRequest:
                    return "Invalid request";
                case NZResultCode.AuthFailure:
                    return "Failed to authenticate";
                case NZResultCode.Forbidden:
                    return "Request is forbidden";
                case NZResultCode.NotFound:
                    return "Not found";
                case NZResultCode.NotExistData:
                    return "Data is not exist";
                case NZResultCode.ConflictData:
                    return "Data has conflicted";
                case NZResultCode.InternalError:
                    return "System fault";
                // Because UnderMainternance shares 503, this case also covers it; a second label
                // for 503 would not compile.
                case NZResultCode.ServiceUnavailable:
                    return "Service unavailable";

                case NZResultCode.NetworkFailure:
                    return "Network connection fault";

                case NZResultCode.ServerTimeout:
                    return "Time out";
                case NZResultCode.ServerException:
                    return "An exception has raised in network operation";
                case NZResultCode.ServerInvalidResponse:
                    return "Invalid network protocol";

                case NZResultCode.InitializationFailed:
                    return "Initialization failed";
                case NZResultCode.NotInitialized:
                    return "Not initialized";
                case NZResultCode.NotAuthorized:
                    return "Not authorized";

                case NZResultCode.ClientException:
                    return "An exception has raised in client operation";
                case NZResultCode.InvalidState:
                    return "Invalid state";
                case NZResultCode.IdpAuthFailure:
                    return "IDP Authorization failed";

                case NZResultCode.UserCanceled:
                    return "User canceled operation";
                case NZResultCode.AppTerminate:
                    return "App terminated";
            }

            return "Unknown error";
        }

        // default constructor
        public NZResult()
        {
        }

        private static readonly string keyCode = "code";
        private static readonly string keyDescription = "description";
        private static readonly string keyMessage = "message";

        // constructors
        internal NZResult(Dictionary<string, object> dic) : base(dic)
        {

        }

        /// <summary>
        /// Stores the description as given, even null, whereas NZResult(int) derives it.
        /// </summary>
        public NZResult(int code, string description)
        {
            this.code = code;
            this.description = description;
        }

        public NZResult(int code)
        {
            this.code = code;
            // Example: new NZResult(NZResultCode.InvalidParameter) gets "Unknown error", since
            // 4000 has no case; callers that want text pass it explicitly, as the coupon and
            // promotion checks do.
            this.description = GetDefaultDescription(code);
        }
    }
}
