/*
 * Gets a guest account by posting the app's id and secret as headers, and the app, SDK, OS,
 * market, device and serial values as the body, to the platform's device token endpoint over
 * HTTPS. The answer's user id, access token and expiry time form the account. Automatic sign-in
 * keeps a saved account until its expiry passes and then asks for a new token. Logout and
 * unregister change nothing and report success.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;
using SdkResult = MidaVex.Editor.Core.SdkResult<MidaVex.Editor.Core.Nothing>;

namespace MidaVex.Editor.SDK.IDP.Guest
{
    /// <summary>Guest sign-in: the platform's guest token for this device (the same device stays the same guest).</summary>
    internal class GuestAuthHandler : IIdpAuthHandler
    {
        private static readonly string TAG = typeof(GuestAuthHandler).Name;
        private static readonly ServerApiInfo deviceTokenUris = new ServerApiInfo(ServerConstants.NotUsed, "v3/device/accessToken/create", HttpMethod.Post);

        public SdkResult Initialize()
        {
            return SdkResult.MakeSuccessResult();
        }

        public async Task<SdkResult<IdpAccount>> ManualLoginAsync()
        {
            var locale = LazySingleton<LocaleManager>.Instance;
            var configuration = LazySingleton<SdkManager>.Instance.Configuration;
            var request = new ServerRequest.Builder()
                .SetServerApiInfo(deviceTokenUris)
                .AddHeader(ServerConstants.keyAppId, configuration.AppId)
                .AddHeader(ServerConstants.keyAppSecret, configuration.AppSecret)
                .AddBody(new Dictionary<string, object>
                {
                    { ServerConstants.keyAppVer, configuration.AppVersion },
                    { ServerConstants.keySdkVer, SdkVersion.Version },
                    { ServerConstants.keyOs, locale.Os },
                    { ServerConstants.keyMarket, configuration.Market },
                    { ServerConstants.keyDeviceId, locale.DeviceId },
                    { "serialNo", locale.SerialNo },
                })
                .Build();
            var result = await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.Https);
            GameLog.Verbose(TAG, $"ManualLoginAsync - {result}");
            if (!result.IsSuccess)
                return result.ConvertType<IdpAccount>();

            var content = result.Content.ResponseContent;
            // A missing userId or accessToken becomes an empty string, and a missing expiry
            // becomes 0, which AutoLoginAsync treats as already expired.
            return SdkResult<IdpAccount>.MakeSuccessResult(IdpAccount.CreateGuestAccount(content.GetValueOrDefault(ServerConstants.keyUserId, string.Empty),
                content.GetValueOrDefault(ServerConstants.keyAccessToken, string.Empty), content.GetValueOrDefault(IdpAccount.keyExpiryTime, 0L)));
        }

        /// <summary>The saved guest account while its token lasts, else a new token for the device.</summary>
        public async Task<SdkResult<IdpAccount>> AutoLoginAsync(IdpAccount account)
        {
            // Expiry is compared in milliseconds since the epoch: with expiry 5,000 and now 4,000
            // the saved account is returned; at now 5,000 or later a new token is requested.
            if (account.GetValueOrDefault(IdpAccount.keyExpiryTime, 0L) > TimeUtil.CurrentTimeMillis())
                return SdkResult<IdpAccount>.MakeSuccessResult(account);
            return await ManualLoginAsync();
        }

        public Task<SdkResult> LogoutAsync(IdpAccount account) => Task.FromResult(SdkResult.MakeSuccessResult());

        public Task<SdkResult> UnregisterAsync(IdpAccount account) => Task.FromResult(SdkResult.MakeSuccessResult());
    }
}
