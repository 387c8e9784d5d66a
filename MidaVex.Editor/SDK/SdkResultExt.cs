/*
 * Sorts SdkResult codes for retry and login handling into three groups: server-side failures that
 * call for waiting, codes listed per IDP in the Infodesk TrtError table, and authentication
 * failures. Each method only compares result.Code and changes no state.
 */
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;
using System.Collections.Generic;

namespace MidaVex.Editor.SDK
{
    internal static class SdkResultExt
    {
        /// <summary>
        /// True for any code from 500 through 599, such as 503, and for three named server-side
        /// codes.
        /// </summary>
        public static bool IsNeedToWaitError<T>(this SdkResult<T> result)
        {
            if (result.Code >= 500 && result.Code <= 599)
                return true;
            else if (result.Code == ResultCode.ServerTimeout)
                return true;
            else if (result.Code == ResultCode.ServerException)
                return true;
            else if (result.Code == ResultCode.ServiceUnavailable)
                return true;
            else
                return false;
        }

        public static bool IsTrtError<T>(this SdkResult<T> result, string idpCodeServerName)
        {
            // Needs SdkManager's Infodesk to be loaded. An IDP name missing from TrtError gives an
            // empty list, so the method returns false.
            Dictionary<string, dynamic> trtError = LazySingleton<SdkManager>.Instance.Infodesk.TrtError;
            var errorCodes = DictionaryUtil.GetValueOrDefault(trtError, idpCodeServerName, new List<int>());
            return errorCodes.Contains(result.Code);
        }

        /// <summary>
        /// True only for the six listed authentication, punishment, registration and precondition
        /// codes.
        /// </summary>
        public static bool IsAuthError<T>(this SdkResult<T> result)
        {
            if (result.Code == ResultCode.AuthFailure)
                return true;
            else if (result.Code == ResultCode.IdpAuthFailure)
                return true;
            else if (result.Code == ResultCode.Punishment)
                return true;
            else if (result.Code == ResultCode.Unregistered)
                return true;
            else if (result.Code == ResultCode.PlayerMarketRefundPunishment)
                return true;
            else if (result.Code == ResultCode.PreconditionFailed)
                return true;
            else
                return false;
        }


    }
}
