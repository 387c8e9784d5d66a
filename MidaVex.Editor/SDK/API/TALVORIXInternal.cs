/*
 * Exposes the logged-in player's access-token expiry time to the interface broker through a
 * synchronous delegate, and answers 0 when there is no player or no login data.
 */
namespace MidaVex.Editor.SDK.API
{
    using MidaVex.Editor.Core;
    using MidaVex.Editor.Core.Unity.InterfaceBroker;
    using System.Collections.Generic;

    internal static class TALVORIXInternal
    {
        /// <summary>
        /// EditorBlindSDK Class Tag.
        /// </summary>
        public static readonly string TAG = typeof(TALVORIXInternal).Name;

        /// <summary>
        /// The scheme name drops the tag's first eight characters, so "TALVORIXInternal" becomes
        /// "Internal" and is combined with the method name.
        /// </summary>
        private static void Initialize()
        {
            // AccessTokenExpiryTime
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("GetAccessTokenExpiryTime"), (interfaceRequest) =>
            {
                // The expiry is read when a request arrives, not at registration, so each call
                // sees the current login data.
                var dic = new Dictionary<string, object>
                {
                    [InterfaceBrokerManager.KeyResult] = AccessTokenExpiryTime
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(dic);
                return result?.ToTubeProtocol(interfaceRequest);
            });
        }

        /// <summary>
        /// AccessTokenExpiryTime.
        /// </summary>
        public static long AccessTokenExpiryTime { get => Core.Util.LazySingleton<SdkManager>.Instance.Player?.LoginData?.AccessTokenExpiryTime ?? 0L; }
    }
}
