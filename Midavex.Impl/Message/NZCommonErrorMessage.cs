/*
 * Maps the common network error codes 1001 and 2001 to Korean and English message templates. Any
 * other code falls back to the unknown-error messages. The static constructor fills both
 * dictionaries before any member is first used, so GetKo and GetEn read them without null checks.
 * Get chooses between the two languages from the system language code.
 */
namespace Midavex.Impl.Message
{
    class NZCommonErrorMessage
    {
        static NZCommonErrorMessage()
        {
            InitCommon();
        }

        private static void InitCommon()
        {
            ko = new System.Collections.Generic.Dictionary<int, string>();
            en = new System.Collections.Generic.Dictionary<int, string>();

            ko[1001] = "네트워크 오류({0})입니다.";
            ko[2001] = "네트워크 오류({0})입니다.";

            en[1001] = "Network error({0}) has occurred.";
            en[2001] = "Network error({0}) has occurred.";
        }

        private static System.Collections.Generic.Dictionary<int, string> ko { get; set; }
        private static System.Collections.Generic.Dictionary<int, string> en { get; set; }

        /// <summary>
        /// Returns error message defined in the document.
        /// </summary>
        public static string GetKo(int code)
        {
            // The template's {0} is filled with the code itself, so 1001 gives "Network
            // error(1001) has occurred."
            if(ko.ContainsKey(code))
                return string.Format(ko[code], code);
            else
                return NZUnknownErrorMessage.GetKo(code);
        }

        /// <summary>
        /// Returns error message defined in the document.
        /// </summary>
        public static string GetEn(int code)
        {
            if(en.ContainsKey(code))
                return string.Format(en[code], code);
            else
                return NZUnknownErrorMessage.GetEn(code);
        }

        public static string Get(int code)
        {
            // Only an exact "ko" selects Korean. Every other value, null included, gets English.
            if(NZSystem.languageCode == "ko")
                return GetKo(code);
            else
                return GetEn(code);
        }
    }
}
