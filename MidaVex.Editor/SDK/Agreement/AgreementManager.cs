/*
 * Decides whether an identity-provider login must first show a terms-agreement web view, and keeps
 * the results. CheckAgreementForIdpLoginAsync asks the server through AgreementService, updates
 * the country code, and opens the web view only when the server sets the popup flag. The web
 * view's answer is stored in preferences until a Login or Connect core event clears it. On Login,
 * the player's agreements are also fetched and kept in PlayerAgreement.
 */
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Unity;
using MidaVex.Editor.Core.Unity.Util;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.IDP;
using MidaVex.Editor.SDK.IDP.Facebook;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MidaVex.Editor.SDK.Agreement
{
    /// <summary>
    /// Registers itself for SDK core events in Initialize, so it reacts to Login and Connect only
    /// after that call.
    /// </summary>
    internal class AgreementManager : LazySingleton<AgreementManager>, SdkManager.ICoreEventHandler
    {
        //-------------------------------------------------------------------------------------------------------------
        public enum AgreementCheckType
        {
            /// <summary>
            /// Each value is sent to the server in lower case as the action field of the IDP
            /// agreement request.
            /// </summary>
            Login,
            Connection,
            Info
        }
        private static readonly string TAG = typeof(AgreementManager).Name;
        /// <summary>
        /// Preference group under which the web view's agreement string is stored.
        /// </summary>
        private static readonly string prefName = "Agreement";
        private static readonly string keyAgreementForIdp = "agreementForIdp";

        /// <summary>
        /// Response key whose boolean value decides whether the agreement web view is shown.
        /// </summary>
        private static readonly string keyAgreementPopup = "agreementPopup";
        /// <summary>
        /// Response key holding term names that are sent to the web view preset to "y".
        /// </summary>
        private static readonly string keyUselessTermsList = "uselessTermsList";

        /// <summary>
        /// Null until a login fetch succeeds; a failed fetch leaves the previous value in place.
        /// </summary>
        public Dictionary<string, string> PlayerAgreement { get; private set; }

        public void Initialize()
        {
            LazySingleton<SdkManager>.Instance.RegisterCoreEventHandler(this);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. On Login, the
        /// stored IDP agreement is cleared only after the player agreement fetch finishes, whether
        /// it succeeded or not.
        /// </summary>
        public async void OnCoreEventAsync(object sender, SdkManager.CoreEventArgs e)
        {
            GameLog.Verbose(TAG, $"OnCoreEventAsync - Event: {e.Event}");
            switch (e.Event)
            {
                case SdkManager.CoreEvent.Login:
                    var saveResult = await SaveAgreementOnLoginAsync(e.Player.LoginData.PlayerId, e.Player.LoginData.AccessToken);
                    GameLog.Verbose(TAG, $"OnCoreEventAsync - {saveResult}");
                    ClearIdpAgreement();
                    break;

                case SdkManager.CoreEvent.Connect:
                    ClearIdpAgreement();
                    break;
            }
        }

        public async Task<SdkResult<Nothing>> CheckAgreementForIdpLoginAsync(IdpAccount idpAccount, AgreementCheckType checkType)
        {
            var agreementForIdpResult = await AgreementService.GetAgreementForIdpAsync(idpAccount, checkType);
            if(agreementForIdpResult.IsSuccess == false)
            {
                return agreementForIdpResult.ConvertType<Nothing>();
            }

            // The server's country replaces the local one before the parameters below are built,
            // so the web view URL carries the updated country; a missing key passes an empty
            // string.
            var countryCode = agreementForIdpResult.Content.GetValueOrDefault("country", string.Empty);
            GameLog.Verbose(TAG, $"CheckAgreementForIdpLoginAsync - new country : {countryCode}");
            LazySingleton<LocaleManager>.Instance.UpdateCountryCode(countryCode);

            var agreemeContent = agreementForIdpResult.Content;
            bool showPopup = agreemeContent.GetValueOrDefault(keyAgreementPopup, false);
            // When the flag is absent or false, the login goes ahead as a success without any web
            // view.
            if (showPopup == false)
            {
                return SdkResult<Nothing>.MakeSuccessResult(null);
            }

            var agreementParameters = new Dictionary<string, object>
            {
                { ServerConstants.keyPlatform, ServerConstants.valuePlatform },
                { ServerConstants.keyIdpCode, idpAccount.IdpCodeServerName },
                { ServerConstants.keyCountry, LazySingleton<LocaleManager>.Instance.CountryCode },
                { ServerConstants.keyLanguage, LazySingleton<LocaleManager>.Instance.LanguageCode }
            };
            var uselessTermList = agreemeContent.GetValueOrDefault(keyUselessTermsList, new List<object>()).ToStringList();
            // For example, a list of ["a", "b"] adds a=y and b=y to the URL parameters,
            // overwriting any same-named key set above.
            foreach (var term in uselessTermList)
            {
                agreementParameters[term] = "y";
            }
            return await ShowAgreementWebViewAsync(idpAccount, checkType, agreementParameters);
        }

        /// <summary>
        /// The cookie for the agreement URL is deleted before the page opens, and the static
        /// callback is set before OpenWebView so the response cannot arrive unhandled. The task
        /// finishes only when the callback fires, and each call replaces any callback set by an
        /// earlier one.
        /// </summary>
        private async Task<SdkResult<Nothing>> ShowAgreementWebViewAsync(IdpAccount idpAccount, AgreementCheckType checkType, Dictionary<string, object> agreementParameters)
        {
            var agreementUrl = LazySingleton<SdkManager>.Instance.Infodesk.AgreementUrl;
            await LazySingleton<NativePluginManager>.Instance.DeleteCookieAsync(LazySingleton<SdkManager>.Instance.Infodesk.AgreementUrl);
            agreementUrl = StringUtil.AddParametersToUrl(agreementUrl, agreementParameters);
            GameLog.Verbose(TAG, $"ShowAgreementWebViewAsync - {agreementUrl}");

            var tcs = new TaskCompletionSource<SdkResult<string>>();
            NativePluginManager.Callback = response =>
            {
                // An empty response becomes a ClientException. "close" in any letter case stops
                // editor play mode and reports UserCanceled. Any other text is stored as the
                // agreement and reported as success.
                if (string.IsNullOrEmpty(response)) 
                {
                    tcs.SetResult(new SdkResult<string>(ResultCode.ClientException, string.Empty, null));
                }
                else if(string.Equals(response, "close", System.StringComparison.OrdinalIgnoreCase)) 
                {
                    EditorUtil.QuitEditorPlay();
                    tcs.SetResult(new SdkResult<string>(ResultCode.UserCanceled, string.Empty, null));
                }
                else
                {
                    SaveIdpAgreement(response);
                    tcs.SetResult(SdkResult<string>.MakeSuccessResult(null));
                }
            };

            LazySingleton<NativePluginManager>.Instance.OpenWebView(agreementUrl, null);
            var result = await tcs.Task;
            return result.ConvertType<Nothing>();
        }

        private void SaveIdpAgreement(string agreementString)
        {
            // Empty strings are ignored, so an earlier stored agreement is kept rather than
            // blanked.
            if (string.IsNullOrEmpty(agreementString) == false)
            {
                PreferenceUtil.SetString(prefName, keyAgreementForIdp, agreementString);
            }
        }

        public void ClearIdpAgreement()
        {
            PreferenceUtil.DeleteKey(prefName, keyAgreementForIdp);
        }

        /// <summary>
        /// Returns null when nothing is stored; otherwise the stored text is parsed as JSON into
        /// string keys and string values.
        /// </summary>
        public Dictionary<string, string> LoadIdpAgreement()
        {
            var agreementString = PreferenceUtil.GetString(prefName, keyAgreementForIdp, string.Empty);
            if (string.IsNullOrEmpty(agreementString) == false)
            {
                return JsonUtil.JsonToObject<Dictionary<string, string>>(agreementString);
            }
            return null;
        }

        public async Task<SdkResult<Nothing>> SaveAgreementOnLoginAsync(string playerId, string accessToken)
        {
            var agreementForPlayerResult = await AgreementService.GetAgreementForPlayerAsync(playerId, accessToken);
            if(agreementForPlayerResult.IsSuccess == false)
            {
                return agreementForPlayerResult.ConvertType<Nothing>();
            }            

            // Each value is turned into a string with Convert.ToString, so a null value becomes an
            // empty string and a number becomes its text form.
            PlayerAgreement = agreementForPlayerResult.Content.ToDictionary(kvp => kvp.Key, kvp => System.Convert.ToString(kvp.Value));
            return SdkResult<Nothing>.MakeSuccessResult(null);
        }
    }


    /// <summary>
    /// Builds agreement requests from the current player, IDP account and locale, then sends them
    /// through ServerManager. On failure, it passes the server's code and message back with no
    /// content.
    /// </summary>
    internal static class AgreementService
    {
        /// <summary>
        /// Each endpoint pairs two paths with an HTTP method.
        /// </summary>
        private static readonly ServerApiInfo getIdpAgreementsUris = new ServerApiInfo(
            "tube-member://v1/players/agreements/idp",
            "v5/member/terms",
            HttpMethod.Get
        );
        private static readonly ServerApiInfo getPlayerAgreementsUris = new ServerApiInfo(
            "tube-member://v1/agreement/player",
            "v5/member/agreement/player",
            HttpMethod.Get
        );
        private static readonly ServerApiInfo setAgreementsUris = new ServerApiInfo(
            "tube-member://v1/agreement",
            "v5/member/agreement",
            HttpMethod.Put
        ); 

        public static async Task<SdkResult<Dictionary<string, object>>> GetAgreementForPlayerAsync(string playerId, string accessToken)
        {
            var body = new Dictionary<string, object>
            {
                { ServerConstants.keyPlayerId, playerId },
                { ServerConstants.keyAccessToken, accessToken },
            };
            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(getPlayerAgreementsUris)
                .AddBody(body)
                .Build();

            // Player agreements go over the TubeApiForAgreement protocol, while IDP agreements
            // below use Guard.
            var apiResult = await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest, ServerManager.ProtocolType.TubeApiForAgreement);
            if(apiResult.IsSuccess == false)
            {
                return new SdkResult<Dictionary<string, object>>(apiResult.Code, apiResult.Message, null);                
            }
            return SdkResult<Dictionary<string, object>>.MakeSuccessResult(apiResult.Content.ResponseContent);
        }

        public static async Task<SdkResult<Dictionary<string, object>>> GetAgreementForIdpAsync(IdpAccount idpAccount, AgreementManager.AgreementCheckType checkType)
        {
            var body = new Dictionary<string, object>
            {
                { ServerConstants.keyIdpCode, idpAccount.IdpCodeServerName },
                { ServerConstants.keyIdpId, idpAccount.UserId },
                { ServerConstants.keyCountry, LazySingleton<LocaleManager>.Instance.CountryCode },
                { ServerConstants.keyAction, checkType.ToLowerString() }
            };

            // Only Facebook accounts add a business token, taken from the Facebook profile data
            // stored on the account, which is cast to a dictionary and so must be present in that
            // form.
            if (idpAccount.IdpCodeEnum == TALVORIXIdpCode.Facebook)
            {
                body.Add(ServerConstants.keyFacebookBusinessToken, FacebookUserInfo.Create((Dictionary<string, object>)idpAccount[IdpAccount.keyFacebookMeInfo]).TokenForBusiness);
            }

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(getIdpAgreementsUris)
                .AddBody(body)
                .Build();

            var apiResult = await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest, ServerManager.ProtocolType.Guard);
            if(apiResult.IsSuccess == false)
            {
                return new SdkResult<Dictionary<string, object>>(apiResult.Code, apiResult.Message, null);
            }
            return SdkResult<Dictionary<string, object>>.MakeSuccessResult(apiResult.Content.ResponseContent);
        }
    }
}
