/*
 * Builds and sends the authentication and player-account requests for the SDK. Each public method
 * assembles nested dictionaries (an auth key, device and locale data, app credentials and, for the
 * login and connect calls, stored agreements), wraps them with a ServerRequest.Builder against one
 * of the static endpoint descriptors, and awaits ServerManager.SendRequestAsync. The SdkResult is
 * returned unchanged. Shared state comes only from singletons: LocaleManager supplies device and
 * locale fields, SdkManager supplies configuration and the current player's login data, and
 * AgreementManager supplies stored agreements. RefreshTokenAsync is the one method whose body
 * shape and protocol change with ServerManager.UseSession.
 */
using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Agreement;
using MidaVex.Editor.SDK.IDP;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace MidaVex.Editor.SDK.Authentication
{
    /// <summary>
    /// Static class that keeps no state of its own; every call rebuilds its dictionaries from the
    /// singletons, so values such as language, network type or the current player's tokens are read
    /// at call time rather than captured once.
    /// </summary>
    internal static class AuthService
    {
        private static readonly string TAG = typeof(AuthService).Name;

        /// <summary>
        /// Each descriptor pairs a first address, a relative path and an HTTP method; the builder
        /// carries it to SendRequestAsync alongside the protocol chosen by the calling method.
        /// </summary>
        private static readonly ServerApiInfo loginIdpUris = new ServerApiInfo("tube-auth://v1/login/idp", "v5/auth/login/idp", HttpMethod.Post);
        private static readonly ServerApiInfo loginPlayerUris = new ServerApiInfo("tube-auth://v1/login/player", "v5/auth/login/player", HttpMethod.Post);
        private static readonly ServerApiInfo connectUris = new ServerApiInfo("tube-auth://v1/connection", "v5/auth/connection", HttpMethod.Post);
        private static readonly ServerApiInfo tokenRevokeUris = new ServerApiInfo("tube-auth://v1/token/revoke", "v5/auth/token/revoke", HttpMethod.Post);

        private static readonly ServerApiInfo tubePauseUris = new ServerApiInfo("tube-auth://v1/token/pause", "v5/auth/token/pause", HttpMethod.Post);
        private static readonly ServerApiInfo tubeConnectionUris = new ServerApiInfo("tube-auth://v1/connection", "v5/auth/connection", HttpMethod.Post);
        /// <summary>
        /// Used by both branches of RefreshTokenAsync; only the request contents and protocol
        /// differ between them.
        /// </summary>
        private static readonly ServerApiInfo tokenRefreshUris = new ServerApiInfo("tube-auth://v1/token/refresh", "v5/auth/token/refresh", HttpMethod.Post);

        /// <summary>
        /// These two descriptors use ServerConstants.NotUsed for the first address, and in this
        /// class they are sent only with ProtocolType.WS, authenticated by a one-time token header.
        /// </summary>
        private static readonly ServerApiInfo playerDeleteImmediatelyUris = new ServerApiInfo(ServerConstants.NotUsed, "v5/member/player/immediately", HttpMethod.Delete);
        private static readonly ServerApiInfo playerDeleteUris = new ServerApiInfo("tube-member://v1/player", "v5/member/player", HttpMethod.Delete);
        private static readonly ServerApiInfo playerActivateUris = new ServerApiInfo(ServerConstants.NotUsed, "v5/member/player/activate", HttpMethod.Put);
        /// <summary>
        /// GET descriptor shared by both GetPlayerListAsync overloads, which differ only in the
        /// lookup keys placed in the body.
        /// </summary>
        private static readonly ServerApiInfo playerListUri = new ServerApiInfo("tube-member://v1/player-list", "v5/member/player-list", HttpMethod.Get);

        /// <summary>
        /// Logs in with an identity-provider token. The body combines app id, app secret and
        /// platform with an auth key carrying the provider code and its access token, the device
        /// data block and the agreements map, then goes out over WEB.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> LoginIdpAsync(IdpAccount idpAccount, LoginType loginType)
        {
            // The token type is a fixed constant; only the provider code name and its access token
            // vary per account.
            var authKey = new Dictionary<string, object>
            {
                { ServerConstants.keyIdpCode, idpAccount.IdpCodeServerName },
                { ServerConstants.keyIdpTokenType, ServerConstants.valueIdpTokenType },
                { ServerConstants.keyIdpToken, idpAccount.AccessToken },
            };

            // Same twelve device and locale entries sent by the other login-type calls, plus the
            // lowercased login type, which only this method sends. The device id appears twice,
            // once under its own key and once as the white key.
            var additionalData = new Dictionary<string, object>
            {
                { ServerConstants.keyDeviceId, LazySingleton<LocaleManager>.Instance.DeviceId },
                { ServerConstants.keyLanguage, LazySingleton<LocaleManager>.Instance.LanguageCode },
                { ServerConstants.keyCountry, LazySingleton<LocaleManager>.Instance.CountryCode },
                { ServerConstants.keyMarket, LazySingleton<SdkManager>.Instance.Configuration.Market },
                { ServerConstants.keyAppVer, LazySingleton<SdkManager>.Instance.Configuration.AppVersion },
                { ServerConstants.keySdkVer, SdkVersion.Version },
                { ServerConstants.keyOs, LazySingleton<LocaleManager>.Instance.Os },
                { ServerConstants.keyOsVer, LazySingleton<LocaleManager>.Instance.OsVersion },
                { ServerConstants.keyTelecom, LazySingleton<LocaleManager>.Instance.Telecom },
                { ServerConstants.keyDeviceModel, LazySingleton<LocaleManager>.Instance.DeviceModel },
                { ServerConstants.keyNetwork, LazySingleton<LocaleManager>.Instance.NetworkType },
                { ServerConstants.keyWhiteKey, LazySingleton<LocaleManager>.Instance.DeviceId },
                { ServerConstants.keyLoginType, loginType.ToLowerString() }
            };

            // App credentials travel in the body of every login-type request, so each of these
            // methods reads SdkManager.Configuration and needs it populated before the call.
            var body = new Dictionary<string, object>
            {
                { ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
                { ServerConstants.keyAppSecret, LazySingleton<SdkManager>.Instance.Configuration.AppSecret },
                { ServerConstants.keyPlatform, ServerConstants.valuePlatform },
                { ServerConstants.keyAuthKey, authKey },
                { ServerConstants.keyAdditionalData, additionalData },
            };

            // The empty-dictionary fallback means this request always carries the agreement key,
            // with an empty map when nothing was stored, so the condition below always passes.
            var agreements = LazySingleton<AgreementManager>.Instance.LoadIdpAgreement() ?? new Dictionary<string, string>();
            if (agreements != null)
            {
                body.Add(ServerConstants.keyAgreement, agreements);
            }

            var request = new ServerRequest.Builder()
                .SetServerApiInfo(loginIdpUris)
                .AddBody(body)
                .Build();
            // The result is awaited and passed straight back; success or failure is judged by
            // callers from the SdkResult, not here.
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WEB);
        }

        /// <summary>
        /// Resumes a session from saved tokens instead of a provider token. The auth key holds the
        /// player's access and refresh tokens, and the device data block carries no login type.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> LoginPlayerAsync(LoginData loginData)
        {
            var authKey = new Dictionary<string, object>
            {
                { ServerConstants.keyAccessToken, loginData.AccessToken },
                { ServerConstants.keyRefreshToken, loginData.RefreshToken },
            };

            var additionalData = new Dictionary<string, object>
            {
                { ServerConstants.keyDeviceId, LazySingleton<LocaleManager>.Instance.DeviceId },
                { ServerConstants.keyLanguage, LazySingleton<LocaleManager>.Instance.LanguageCode },
                { ServerConstants.keyCountry, LazySingleton<LocaleManager>.Instance.CountryCode },
                { ServerConstants.keyMarket, LazySingleton<SdkManager>.Instance.Configuration.Market },
                { ServerConstants.keyAppVer, LazySingleton<SdkManager>.Instance.Configuration.AppVersion },
                { ServerConstants.keySdkVer, SdkVersion.Version },
                { ServerConstants.keyOs, LazySingleton<LocaleManager>.Instance.Os },
                { ServerConstants.keyOsVer, LazySingleton<LocaleManager>.Instance.OsVersion },
                { ServerConstants.keyTelecom, LazySingleton<LocaleManager>.Instance.Telecom },
                { ServerConstants.keyDeviceModel, LazySingleton<LocaleManager>.Instance.DeviceModel },
                { ServerConstants.keyNetwork, LazySingleton<LocaleManager>.Instance.NetworkType },
                { ServerConstants.keyWhiteKey, LazySingleton<LocaleManager>.Instance.DeviceId },
            };

            var body = new Dictionary<string, object>
            {
                { ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
                { ServerConstants.keyAppSecret, LazySingleton<SdkManager>.Instance.Configuration.AppSecret },
                { ServerConstants.keyPlatform, ServerConstants.valuePlatform },
                { ServerConstants.keyAuthKey, authKey },
                { ServerConstants.keyAdditionalData, additionalData },
            };

            // Unlike LoginIdpAsync there is no fallback here, so when LoadIdpAgreement returns
            // null the agreement key is left out of the body entirely.
            var agreements = LazySingleton<AgreementManager>.Instance.LoadIdpAgreement();
            if (agreements != null)
            {
                body.Add(ServerConstants.keyAgreement, agreements);
            }

            var request = new ServerRequest.Builder()
                .SetServerApiInfo(loginPlayerUris)
                .AddBody(body)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WEB);
        }

        /// <summary>
        /// Links a provider account to the player identified by loginData. The player's access
        /// token is sent twice, as a request header and again as a body field next to the provider
        /// auth key.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> ConnectAsync(IdpAccount idpAccount, LoginData loginData)
        {
            // Header entries are added through the builder's dictionary overload; this one carries
            // only the player's access token.
            var header = new Dictionary<string, object>
            {
                { ServerConstants.keyAccessToken, loginData.AccessToken }
            };

            var authKey = new Dictionary<string, object>
            {
                { ServerConstants.keyIdpCode, idpAccount.IdpCodeServerName },
                { ServerConstants.keyIdpTokenType, ServerConstants.valueIdpTokenType },
                { ServerConstants.keyIdpToken, idpAccount.AccessToken },
            };

            var additionalData = new Dictionary<string, object>
            {
                { ServerConstants.keyDeviceId, LazySingleton<LocaleManager>.Instance.DeviceId },
                { ServerConstants.keyLanguage, LazySingleton<LocaleManager>.Instance.LanguageCode },
                { ServerConstants.keyCountry, LazySingleton<LocaleManager>.Instance.CountryCode },
                { ServerConstants.keyMarket, LazySingleton<SdkManager>.Instance.Configuration.Market },
                { ServerConstants.keyAppVer, LazySingleton<SdkManager>.Instance.Configuration.AppVersion },
                { ServerConstants.keySdkVer, SdkVersion.Version },
                { ServerConstants.keyOs, LazySingleton<LocaleManager>.Instance.Os },
                { ServerConstants.keyOsVer, LazySingleton<LocaleManager>.Instance.OsVersion },
                { ServerConstants.keyTelecom, LazySingleton<LocaleManager>.Instance.Telecom },
                { ServerConstants.keyDeviceModel, LazySingleton<LocaleManager>.Instance.DeviceModel },
                { ServerConstants.keyNetwork, LazySingleton<LocaleManager>.Instance.NetworkType },
                { ServerConstants.keyWhiteKey, LazySingleton<LocaleManager>.Instance.DeviceId },
            };

            var body = new Dictionary<string, object>
            {
                { ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
                { ServerConstants.keyAppSecret, LazySingleton<SdkManager>.Instance.Configuration.AppSecret },
                { ServerConstants.keyPlatform, ServerConstants.valuePlatform },
                { ServerConstants.keyAccessToken, loginData.AccessToken },
                { ServerConstants.keyAuthKey, authKey },
                { ServerConstants.keyAdditionalData, additionalData },
            };

            // Same optional agreement handling as LoginPlayerAsync: a null result omits the key.
            var agreements = LazySingleton<AgreementManager>.Instance.LoadIdpAgreement();
            if (agreements != null)
            {
                body.Add(ServerConstants.keyAgreement, agreements);
            }

            // Only ConnectAsync among the body-carrying login calls sets a header; LoginIdpAsync
            // and LoginPlayerAsync rely on body contents alone.
            var request = new ServerRequest.Builder()
                .SetServerApiInfo(connectUris)
                .AddHeader(header)
                .AddBody(body)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WEB);
        }

        /// <summary>
        /// Takes no arguments; the refresh token and player id come from
        /// SdkManager.Instance.Player.LoginData, so that login data must be set before calling or
        /// the property access fails before any request is built.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> RevokeTokenAsync()
        {
            var additionalData = new Dictionary<string, object>
            {
                { ServerConstants.keyDeviceId, LazySingleton<LocaleManager>.Instance.DeviceId },
                { ServerConstants.keyLanguage, LazySingleton<LocaleManager>.Instance.LanguageCode },
                { ServerConstants.keyCountry, LazySingleton<LocaleManager>.Instance.CountryCode },
                { ServerConstants.keyMarket, LazySingleton<SdkManager>.Instance.Configuration.Market },
                { ServerConstants.keyAppVer, LazySingleton<SdkManager>.Instance.Configuration.AppVersion },
                { ServerConstants.keySdkVer, SdkVersion.Version },
                { ServerConstants.keyOs, LazySingleton<LocaleManager>.Instance.Os },
                { ServerConstants.keyOsVer, LazySingleton<LocaleManager>.Instance.OsVersion },
                { ServerConstants.keyTelecom, LazySingleton<LocaleManager>.Instance.Telecom },
                { ServerConstants.keyDeviceModel, LazySingleton<LocaleManager>.Instance.DeviceModel },
                { ServerConstants.keyNetwork, LazySingleton<LocaleManager>.Instance.NetworkType },
                { ServerConstants.keyWhiteKey, LazySingleton<LocaleManager>.Instance.DeviceId },
            };

            // No auth key or agreements here; the refresh token and player id sit directly in the
            // body alongside the app credentials and device data.
            var body = new Dictionary<string, object>
            {
                { ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
                { ServerConstants.keyAppSecret, LazySingleton<SdkManager>.Instance.Configuration.AppSecret },
                { ServerConstants.keyPlatform, ServerConstants.valuePlatform },
                { ServerConstants.keyRefreshToken, LazySingleton<SdkManager>.Instance.Player.LoginData.RefreshToken },
                { ServerConstants.keyAdditionalData, additionalData },
                { ServerConstants.keyPlayerId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId }
            };

            var request = new ServerRequest.Builder()
                .SetServerApiInfo(tokenRevokeUris)
                .AddBody(body)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WEB);
        }

        /// <summary>
        /// Sends no body at all; the request is identified only by the current player's access
        /// token placed in a header, using the DELETE descriptor.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> DeletePlayerAsync()
        {
            var request = new ServerRequest.Builder()
                .SetServerApiInfo(playerDeleteUris)
                .AddHeader(ServerConstants.keyAccessToken, LazySingleton<SdkManager>.Instance.Player.LoginData.AccessToken)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WEB);
        }

        /// <summary>
        /// Authenticates with a caller-supplied one-time token instead of the player's access
        /// token, and is sent over WS, unlike the session-based delete above.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> DeletePlayerImmediatelyAsync(string onetimeToken)
        {
            var request = new ServerRequest.Builder()
                .SetServerApiInfo(playerDeleteImmediatelyUris)
                .AddHeader(ServerConstants.keyOnetimeToken, onetimeToken)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WS);
        }

        /// <summary>
        /// Renews tokens for the given loginData. The device data block is built first because both
        /// branches send it, while app credentials, player id and protocol depend on whether the
        /// server manager runs in session mode.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> RefreshTokenAsync(LoginData loginData)
        {
            var additionalData = new Dictionary<string, object>
            {
                { ServerConstants.keyDeviceId, LazySingleton<LocaleManager>.Instance.DeviceId },
                { ServerConstants.keyLanguage, LazySingleton<LocaleManager>.Instance.LanguageCode },
                { ServerConstants.keyCountry, LazySingleton<LocaleManager>.Instance.CountryCode },
                { ServerConstants.keyMarket, LazySingleton<SdkManager>.Instance.Configuration.Market },
                { ServerConstants.keyAppVer, LazySingleton<SdkManager>.Instance.Configuration.AppVersion },
                { ServerConstants.keySdkVer, SdkVersion.Version },
                { ServerConstants.keyOs, LazySingleton<LocaleManager>.Instance.Os },
                { ServerConstants.keyOsVer, LazySingleton<LocaleManager>.Instance.OsVersion },
                { ServerConstants.keyTelecom, LazySingleton<LocaleManager>.Instance.Telecom },
                { ServerConstants.keyDeviceModel, LazySingleton<LocaleManager>.Instance.DeviceModel },
                { ServerConstants.keyNetwork, LazySingleton<LocaleManager>.Instance.NetworkType },
                { ServerConstants.keyWhiteKey, LazySingleton<LocaleManager>.Instance.DeviceId },
            };

            // Example: with UseSession true the body holds app id, secret, platform, refresh
            // token, device data and player id and goes over HTTP; with it false the refresh token
            // moves into a header, the body holds only the device data block, and the request goes
            // over WS.
            if (LazySingleton<ServerManager>.Instance.UseSession)
            {
                // Session mode uses the same body layout as RevokeTokenAsync, but reads the
                // refresh token and player id from the argument rather than the current player.
                var useSessionBody = new Dictionary<string, object>()
                {
                    { ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
                    { ServerConstants.keyAppSecret, LazySingleton<SdkManager>.Instance.Configuration.AppSecret },
                    { ServerConstants.keyPlatform, ServerConstants.valuePlatform },
                    { ServerConstants.keyRefreshToken, loginData.RefreshToken },
                    { ServerConstants.keyAdditionalData, additionalData },
                    { ServerConstants.keyPlayerId, loginData.PlayerId },
                };

                var useSessionRequest = new ServerRequest.Builder()
                    .SetServerApiInfo(tokenRefreshUris)
                    .AddBody(useSessionBody)
                    .Build();
                // This is the only call in the class sent with ProtocolType.HTTP.
                return await LazySingleton<ServerManager>.Instance.SendRequestAsync(useSessionRequest, ServerManager.ProtocolType.HTTP);
            }
            else
            {
                // Outside session mode no app id, secret or player id is sent; the refresh token
                // header is the only credential on the request.
                var header = new Dictionary<string, object>
                {
                    { ServerConstants.keyRefreshToken, loginData.RefreshToken },
                };

                var body = new Dictionary<string, object>
                {
                    { ServerConstants.keyAdditionalData, additionalData },
                };

                var nonSessionRequest = new ServerRequest.Builder()
                    .SetServerApiInfo(tokenRefreshUris)
                    .AddHeader(header)
                    .AddBody(body)
                    .Build();
                // Both branches return directly, so exactly one request is sent per call.
                return await LazySingleton<ServerManager>.Instance.SendRequestAsync(nonSessionRequest, ServerManager.ProtocolType.WS);
            }
        }

        /// <summary>
        /// Mirrors DeletePlayerImmediatelyAsync: header-only request carrying the one-time token,
        /// sent over WS, against the PUT activation descriptor.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> ActivatePlayerAsync(string onetimeToken)
        {
            var request = new ServerRequest.Builder()
                .SetServerApiInfo(playerActivateUris)
                .AddHeader(ServerConstants.keyOnetimeToken, onetimeToken)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WS);
        }

        /// <summary>
        /// Looks players up by player id. The list is placed in the body as given, so an empty or
        /// null list is passed through unchanged for the server to handle.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> GetPlayerListAsync(List<string> playerIds)
        {
            var body = new Dictionary<string, object>
            {
                { ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
                { ServerConstants.keyPlayerIds, playerIds }
            };

            var request = new ServerRequest.Builder()
                .SetServerApiInfo(playerListUri)
                .AddBody(body)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WEB);
        }

        /// <summary>
        /// Overload that looks players up by provider account ids instead, sending the provider
        /// code next to the id list on the same GET descriptor and WEB protocol as the player-id
        /// version.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> GetPlayerListAsync(string idpCode, List<string> idpIds)
        {
            var body = new Dictionary<string, object>
            {
                { ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
                { ServerConstants.keyIdpCode, idpCode },
                { ServerConstants.keyIdpIds, idpIds }
            };

            var request = new ServerRequest.Builder()
                .SetServerApiInfo(playerListUri)
                .AddBody(body)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(request, ServerManager.ProtocolType.WEB);
        }
    }
}
