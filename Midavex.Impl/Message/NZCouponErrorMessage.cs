/*
 * Resolves coupon redemption error codes to Korean or English text. It is the first link of a
 * fallback chain: coupon codes here, then the common network codes, then the generic unknown-error
 * text. The static constructor fills both tables once, before the first use of any member. Get
 * picks the table from the system language code, and only "ko" selects Korean.
 */
namespace Midavex.Impl.Message
{
    class NZCouponErrorMessage
    {
        static NZCouponErrorMessage()
        {
            InitCoupon();
        }

        private static void InitCoupon()
        {
            ko = new System.Collections.Generic.Dictionary<int, string>();
            en = new System.Collections.Generic.Dictionary<int, string>();

            // Keys must match between ko and en. A code present in only one table would fall back
            // to the common table in the other language.
            ko[403] = "유효하지 않은 쿠폰입니다. 쿠폰정보를 확인해주세요.";
            ko[460] = "이미 사용된 쿠폰입니다.";
            ko[461] = "쿠폰 수량이 모두 소진되었습니다.";
            ko[462] = "쿠폰 유효기간이 만료되었습니다.";
            ko[463] = "계정당 사용횟수를 초과하였습니다.";
            ko[464] = "해당 쿠폰을 사용할 수 없는 계정입니다. 쿠폰 정보를 확인해주세요.";
            ko[503] = "일시적인 오류가 발생하였습니다. 잠시 후 다시 시도해 주세요.";

            en[403] = "The code is invalid.  Please check it again. ";
            en[460] = "The code has already been used.";
            en[461] = "Maximum redeem limit has been exceeded. This code cannot be used anymore.";
            en[462] = "The coupon has expired.";
            en[463] = "This account has exceeded coupon usage limit. ";
            en[464] = "Current account cannot redeem the coupon code. Please confirm the coupon information. ";
            en[503] = "A temporary error has occurred. Please try again later.";
        }

        private static System.Collections.Generic.Dictionary<int, string> ko { get; set; }
        private static System.Collections.Generic.Dictionary<int, string> en { get; set; }

        /// <summary>
        /// Returns coupon error message defined in the document.
        /// </summary>
        public static string GetKo(int code)
        {
            // Coupon texts contain no {0} placeholder, so Format returns them unchanged. A code
            // not listed here, such as 1001, is passed on to the common table.
            if(ko.ContainsKey(code))
                return string.Format(ko[code], code);
            else
                return NZCommonErrorMessage.GetKo(code);
        }

        /// <summary>
        /// Returns coupon error message defined in the document.
        /// </summary>
        public static string GetEn(int code)
        {
            if(en.ContainsKey(code))
                return string.Format(en[code], code);
            else
                return NZCommonErrorMessage.GetEn(code);
        }

        public static string Get(int code)
        {
            if(NZSystem.languageCode == "ko")
                return GetKo(code);
            else
                return GetEn(code);
        }
    }
}
