/*
 * Maps communication error codes to the codes the rest of the program reports, and converts a
 * DateTime to a millisecond count since the Unix epoch. ConvertErrorCode passes positive codes
 * through unchanged and translates a fixed set of negative codes through an if-else chain.
 * DateTimeToUnixTimestamp does not depend on it, and neither method keeps any state.
 */
using System;

namespace Midavex.Impl
{
    /// <summary>
    /// 통신 관련 기능을 제공하는 클래스
    /// </summary>
    public class KGObnenixUtil
    {
        ///<summary>
        /// 통신 에러 코드를 변환 합니다.
        /// </summary>
        /// <param name="errorCode">변환할 에러 코드</param>
        /// <returns>변경된 에러 코드</returns>
        public static int ConvertErrorCode(int errorCode)
        {
            // Both branches below assign this value, so the method has a single return point.
            int resultCode;

            //서버 에러코드우선 , 서버에러 코드 못먹으면 WWW 에러 코드 표시
            if (errorCode > 0) {
                // Any positive code is returned as is without consulting the table below; for
                // example, 1234 stays 1234.
                resultCode = errorCode;
            } else {
                // The starting value 9999 never reaches the return on its own, because the final
                // else branch assigns a value for every code that is not listed.
                int convertedResultCode = 9999;

                if (errorCode == -776)
                {
                    convertedResultCode = 4010;
                }
                else if (errorCode == -777)
                {
                    convertedResultCode = 1001;
                }
                else if (errorCode == -888)
                {
                    // This branch maps -888 explicitly to the same value as the initial default.
                    // Without it, the final else branch would return -888 unchanged.
                    convertedResultCode = 9999;
                }
                else if (errorCode == -1)
                {
                    convertedResultCode = 500;
                }
                else if (errorCode == -2)
                {
                    convertedResultCode = 4000;
                }
                else if (errorCode == -3)
                {
                    convertedResultCode = 5001;
                }
                else if (errorCode == -4)
                {
                    convertedResultCode = 461;
                }
                else if (errorCode == -5)
                {
                    convertedResultCode = 403;
                }
                else if (errorCode == -10)
                {
                    // Several negative codes collapse to one result: -10, -101, -102, -103, -201,
                    // -301, -402, -601 and -901 all become 4002. The incoming code therefore
                    // cannot be recovered from the returned value.
                    convertedResultCode = 4002;
                }
                else if (errorCode == -101)
                {
                    convertedResultCode = 4002; //cocos에서 오리지널 버전확인 실패로 코드넘어옴, ios안드는 계속 사용
                }
                else if (errorCode == -102)
                {
                    convertedResultCode = 4002;
                }
                else if (errorCode == -103)
                {
                    convertedResultCode = 4002;
                }
                else if (errorCode == -201)
                {
                    convertedResultCode = 4002;
                }
                else if (errorCode == -301)
                {
                    convertedResultCode = 4002;
                }
                else if (errorCode == -302)
                {
                    convertedResultCode = 4000;
                }
                else if (errorCode == -401)
                {
                    convertedResultCode = 4010;
                }
                else if (errorCode == -402)
                {
                    convertedResultCode = 4002;
                }
                else if (errorCode == -405)
                {
                    // -405 maps to itself, which gives the same outcome as falling through to the
                    // final else branch.
                    convertedResultCode = -405;
                }
                else if (errorCode == -406)
                {
                    convertedResultCode = 7203;
                }
                else if (errorCode == -501)
                {
                    convertedResultCode = 7202;
                }
                else if (errorCode == -504)
                {
                    convertedResultCode = 5001;
                }
                else if (errorCode == -503) {
                    convertedResultCode = 7101;
                }
                else if (errorCode == -531)
                {
                    convertedResultCode = 7001;
                }
                else if (errorCode == -532)
                {
                    convertedResultCode = 7002;
                }
                else if (errorCode == -601)
                {
                    convertedResultCode = 4002;
                }
                else if (errorCode == -602)
                {
                    convertedResultCode = 7003;
                }
                else if (errorCode == -603)
                {
                    convertedResultCode = 2001;
                }
                else if (errorCode == -604)
                {
                    convertedResultCode = 4000;
                }
                else if (errorCode == -605)
                {
                    convertedResultCode = 4000;
                }
                else if (errorCode == -606)
                {
                    convertedResultCode = 7004;
                }
                else if (errorCode == -701)
                {
                    convertedResultCode = 4000;
                }
                else if (errorCode == -901)
                {
                    convertedResultCode = 4002;
                }
                else if (errorCode == -904)
                {
                    convertedResultCode = 4000;
                }
                else if (errorCode == -9798)
                {
                    convertedResultCode = 503;
                }
                else {
                    // Zero and any unlisted negative code pass through unchanged; for example, 0
                    // returns 0 and -42 returns -42.
                    convertedResultCode = errorCode;
                }

                resultCode = convertedResultCode;
            }
            return resultCode;
        }

        /// <summary>
        /// The result is in milliseconds, not seconds. A UTC time one second after the epoch
        /// returns 1000, and the cast drops any fraction of a millisecond.
        /// </summary>
        public static long DateTimeToUnixTimestamp(DateTime dateTime)
        {
            // This value has DateTimeKind.Unspecified, but DateTime subtraction compares ticks and
            // ignores Kind, so it acts as the UTC epoch here.
            DateTime dt = new DateTime(1970, 1, 1);

            // ToUniversalTime leaves a Utc value unchanged and converts Local or Unspecified
            // values from the machine's time zone before the subtraction.
            return (long)(dateTime.ToUniversalTime() - dt).TotalMilliseconds;
        }
    }
}
