/*
 * Builds the last-resort message for any error code in Korean or English. It needs no table and
 * has no fallback.
 */
namespace Midavex.Impl.Message
{
    class NZUnknownErrorMessage
    {
        /// <summary>
        /// 에러 코드에 대한 메시지를 반환합니다.
        /// </summary>
        public static string GetKo(int code)
        {
            // Code 200 gets its own success word. Any other code, such as 500, gives "Unknown
            // error(500) has occurred." followed by a CRLF and a retry request.
            if(code == 200)
                return "성공";
            else
                return string.Format("알 수 없는 오류({0})가 발생했습니다.\r\n재시도 해주세요.", code);
        }

        /// <summary>
        /// Returns error message defined in the document.
        /// </summary>
        public static string GetEn(int code)
        {
            if(code == 200)
                return "Success";
            else
                return string.Format("Unknown error({0}) has occurred.\r\nPlease try again.", code);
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
