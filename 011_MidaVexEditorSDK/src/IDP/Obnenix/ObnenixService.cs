using System.Collections.Generic;
using System.Threading.Tasks;
using MidaVex.Editor.Core;

namespace MidaVex.Editor.SDK.IDP.Obnenix
{
    /// <summary>
    /// The Obnenix sign-in and API calls. They come with the login part (issue C, with the sign-in stand-in);
    /// until then every call answers NotSupported.
    /// </summary>
    internal static class ObnenixService
    {
        private static Task<SdkResult<T>> NotYet<T>() =>
            Task.FromResult(new SdkResult<T>(ResultCode.NotSupported, "Obnenix sign-in is not set up in this Editor"));

        public static Task<SdkResult<ObnenixTokenInfo>> RequestWebLogin(string scopes) => NotYet<ObnenixTokenInfo>();
        public static Task<SdkResult<ObnenixUserMeInfo>> RequestUserMe(ObnenixTokenInfo tokenInfo, bool isLogin = false) => NotYet<ObnenixUserMeInfo>();
        public static Task<SdkResult<Nothing>> RequestLogout(ObnenixTokenInfo tokenInfo) => NotYet<Nothing>();
        public static Task<SdkResult<ObnenixTokenInfo>> RequestRefreshToken(ObnenixTokenInfo tokenInfo) => NotYet<ObnenixTokenInfo>();
        public static Task<SdkResult<Nothing>> RequestUnlink(ObnenixTokenInfo tokenInfo) => NotYet<Nothing>();
        public static Task<SdkResult<Nothing>> ShowFeedblockView(ObnenixTokenInfo tokenInfo) => NotYet<Nothing>();
        public static Task<SdkResult<ObnenixTalkProfile>> RequestTalkProfile(ObnenixTokenInfo tokenInfo) => NotYet<ObnenixTalkProfile>();
        public static Task<SdkResult<List<ObnenixFriend>>> RequestTalkFriends(ObnenixTokenInfo tokenInfo) => NotYet<List<ObnenixFriend>>();
    }
}
