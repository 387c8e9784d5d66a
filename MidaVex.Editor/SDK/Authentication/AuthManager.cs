/*
 * Manages the editor-side sign-in lifecycle: manual login, connecting another IDP, automatic login
 * from stored data, token refresh, logout and account deletion. Each of these returns an SdkResult
 * instead of throwing. Manual login and connect first pass a prerequisite check that raises a busy
 * flag. They can then ask the user to pick an IDP through a native dialog, log in to that IDP,
 * check agreements, call AuthService, and turn its ServerResponse into LoginData that is reported
 * to SdkManager. Once Initialize has registered this object with SdkManager, core Login, Logout
 * and Connect events reach OnCoreEventAsync, which saves or deletes the stored login data and sets
 * the logged-in flag. The three state flags share one static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MidaVex.Core;
using MidaVex.Editor.SDK.API;
using MidaVex.Editor.SDK.IDP;
using MidaVex.Editor.SDK.IDP.Obnenix;
using MidaVex.Editor.SDK.Agreement;

using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Server.WebSocket;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.Core.Unity;
using MidaVex.Editor.Core.Unity.Util;

namespace MidaVex.Editor.SDK.Authentication
{
    internal class AuthManager : LazySingleton<AuthManager>, SdkManager.ICoreEventHandler
    {

        /// <summary>
        /// Tag passed to every GameLog call in this class.
        /// </summary>
        private static readonly string TAG = typeof(AuthManager).Name;
        /// <summary>
        /// prefName and keyLoginData together name the one preference slot for login data. The
        /// encrypted form (a base64 string) and the plain form (a dictionary) both use it, so a
        /// reader must pass the same encrypt/decrypt choice the writer used.
        /// </summary>
        private static readonly string prefName = "Auth";
        private static readonly string keyLoginData = "loginData";

        /// <summary>
        /// One static lock guards the three flags below and the handler registration in Initialize;
        /// each getter and setter takes it on its own.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Set by OnCoreEventAsync on Login and cleared on Logout. Login requires it false, while
        /// connect and unregister require it true. LogoutAsync revokes the token only while it is
        /// set.
        /// </summary>
        private bool isPlatformLoggedIn = false;
        public bool IsPlatformLoggedIn
        {
            get
            {
                lock (_lock)
                {
                    return this.isPlatformLoggedIn;
                }
            }
            private set
            {
                lock (_lock)
                {
                    this.isPlatformLoggedIn = value;
                }
            }
        }

        /// <summary>
        /// Raised by ValidateLoginPrerequisites and cleared in LoginAsnyc's finally block, so a
        /// second LoginAsnyc while one is running is refused with InProgress.
        /// </summary>
        private bool isLoginProcess = false;
        public bool IsLoginProcess
        {
            get
            {
                lock (_lock)
                {
                    return this.isLoginProcess;
                }
            }
            private set
            {
                lock (_lock)
                {
                    this.isLoginProcess = value;
                }
            }
        }

        /// <summary>
        /// Raised by ValidateConnectPrerequisites and cleared in ConnectAsnyc's finally block, so
        /// overlapping connect calls are refused with InProgress.
        /// </summary>
        private bool isConnectProcess = false;
        public bool IsConnectProcess
        {
            get
            {
                lock (_lock)
                {
                    return this.isConnectProcess;
                }
            }
            private set
            {
                lock (_lock)
                {
                    this.isConnectProcess = value;
                }
            }
        }

        /// <summary>
        /// Login and Connect both store the event's player login data unencrypted, but only Login
        /// marks the platform as logged in, since connect already requires a logged-in session.
        /// Logout deletes the stored data and clears the flag. Other events are ignored.
        /// </summary>
        public void OnCoreEventAsync(object sender, SdkManager.CoreEventArgs e)
        {
            GameLog.Verbose(TAG, $"OnCoreEventAsync - Event: {e.Event}");

            switch (e.Event)
            {
                case SdkManager.CoreEvent.Login:
                    {
                        SaveLoginData(e.Player.LoginData, encrypt: false);
                        IsPlatformLoggedIn = true;
                    }
                    break;
                case SdkManager.CoreEvent.Logout:
                    {
                        RemoveLoginData();
                        IsPlatformLoggedIn = false;
                    }
                    break;
                case SdkManager.CoreEvent.Connect:
                    {
                        SaveLoginData(e.Player.LoginData, encrypt: false);
                    }
                    break;
            }
        }

        /// <summary>
        /// The encrypted path turns LoginData into compact JSON, encrypts it with AES-256 using a
        /// key and IV derived from the device id, and stores the result as a base64 string. The
        /// plain path stores the LoginData's internal dictionary as is. Both write under the same
        /// key.
        /// </summary>
        public void SaveLoginData(LoginData tubeLoginData, bool encrypt = false)
        {
            if (encrypt)
            {
                string loginDataJson = tubeLoginData.ToJson(pretty: false);

                // The key and IV come from the device id alone, so the same device id must be in
                // effect when LoadLoginData decrypts.
                AES256Util.TryGetKeyAndIV(LazySingleton<LocaleManager>.Instance.DeviceId, out byte[] aesKey256, out byte[] aesIV128);
                byte[] cipherBytes = AES256Util.EncryptStringToBytes(loginDataJson, aesKey256, aesIV128);
                PreferenceUtil.SetString(prefName, keyLoginData, Convert.ToBase64String(cipherBytes));
            }
            else
            {
                // InternalDictionary must actually be a Dictionary<string, object>, or this cast
                // throws InvalidCastException.
                var loginDataObj = (Dictionary<string, object>)tubeLoginData.InternalDictionary;

                PreferenceUtil.SetDictionary(prefName, keyLoginData, loginDataObj);
            }
        }

        /// <summary>
        /// Returns null when nothing is stored. On the decrypt path that means an empty base64
        /// string; on the plain path it means an empty dictionary, which is the default passed in.
        /// </summary>
        public LoginData LoadLoginData(bool decrypt = false)
        {
            if (decrypt)
            {
                AES256Util.TryGetKeyAndIV(LazySingleton<LocaleManager>.Instance.DeviceId, out byte[] aesKey256, out byte[] aesIV128);
                string loginDataBase64 = PreferenceUtil.GetString(prefName, keyLoginData, string.Empty);

                if (string.IsNullOrEmpty(loginDataBase64))
                    return null;

                // Reverses SaveLoginData's encrypted path; base64 or decryption errors are not
                // caught here and reach the caller.
                var loginDataJson = AES256Util.DecryptStringFromBytes(Convert.FromBase64String(loginDataBase64), aesKey256, aesIV128);

                return SdkObject.ToObject<LoginData>(loginDataJson);
            }
            else
            {
                var loginDataObj = PreferenceUtil.GetDictionary(prefName, keyLoginData, new());

                if (!loginDataObj.Any())
                    return null;

                return new LoginData(loginDataObj);
            }
        }

        /// <summary>
        /// Removes stored login data in either format, since both share the key.
        /// </summary>
        public void RemoveLoginData()
        {
            PreferenceUtil.DeleteKey(prefName, keyLoginData);
        }

        /// <summary>
        /// Until this runs, Login and Logout core events do not update IsPlatformLoggedIn or the
        /// stored login data.
        /// </summary>
        public void Initialize()
        {
            lock (_lock)
            {
                LazySingleton<SdkManager>.Instance.RegisterCoreEventHandler(this);
            }
        }

        /// <summary>
        /// Checks run in order: configuration present, SdkManager not still starting, Infodesk
        /// present, not already logged in, no login running. Only when all pass is IsLoginProcess
        /// set, and the caller then owns clearing it. For example, a call while logged in returns
        /// InProgress "login is already finished" and leaves the flag untouched.
        /// </summary>
        private SdkResult<Nothing> ValidateLoginPrerequisites()
        {
            if (LazySingleton<SdkManager>.Instance.Configuration == null)
                return new(ResultCode.NotInitialized, message: "'config' is empty. please call 'initSDK' first.");

            if (LazySingleton<SdkManager>.Instance.IsStarting)
                return new(ResultCode.InProgress, message: "start is not finished");

            if (LazySingleton<SdkManager>.Instance.Infodesk == null)
                return new(ResultCode.NotInitialized, message: "Editor SDK is not initialized(start)");

            if (IsPlatformLoggedIn)
                return new(ResultCode.InProgress, message: "login is already finished");

            if (IsLoginProcess)
                return new(ResultCode.InProgress, message: "login is not finished");

            IsLoginProcess = true;

            return SdkResult<Nothing>.MakeSuccessResult();
        }

        /// <summary>
        /// Same checks as the login variant, except the session must already be logged in
        /// (NotAuthorized otherwise) and the busy flag is IsConnectProcess, which the caller then
        /// owns.
        /// </summary>
        private SdkResult<Nothing> ValidateConnectPrerequisites()
        {
            if (LazySingleton<SdkManager>.Instance.Configuration == null)
                return new(ResultCode.NotInitialized, message: "'config' is empty. please call 'initSDK' first.");

            if (LazySingleton<SdkManager>.Instance.IsStarting)
                return new(ResultCode.InProgress, message: "start is not finished");

            if (LazySingleton<SdkManager>.Instance.Infodesk == null)
                return new(ResultCode.NotInitialized, message: "Editor SDK is not initialized(start)");

            if (!IsPlatformLoggedIn)
                return new(ResultCode.NotAuthorized, message: "not authorized");

            if (IsConnectProcess)
                return new(ResultCode.InProgress, message: "connect is not finished");

            IsConnectProcess = true;

            return SdkResult<Nothing>.MakeSuccessResult();
        }

        // ### Login ###
        private async Task<SdkResult<string>> ShowIdpListDialog()
        {
            // Turns the native IDP picker's callback into an awaitable task, replacing the
            // callback property on each call. An empty response maps to ClientException, and
            // "close" in any letter case (e.g. "CLOSE") maps to UserCanceled. Any other text is
            // taken as the chosen IDP code.
            var tcs = new TaskCompletionSource<SdkResult<string>>();

            NativePluginManager.Callback = (response) =>
            {
                if (string.IsNullOrEmpty(response))
                {
                    tcs.SetResult(new(ResultCode.ClientException));
                    return;
                }

                if (string.Equals(response, "close", StringComparison.OrdinalIgnoreCase))
                    tcs.SetResult(new(ResultCode.UserCanceled));
                else
                    tcs.SetResult(SdkResult<string>.MakeSuccessResult(response));
            };

            // The callback is assigned before the dialog opens, so a response arriving straight
            // away still completes the task.
            LazySingleton<NativePluginManager>.Instance.OpenIdpListDialog();

            var dialogResult = await tcs.Task;
            return dialogResult;
        }

        public async Task<SdkResult<Nothing>> LoginAsnyc(string idpCode)
        {
            // Validation runs outside the try, so a refusal caused by another running login never
            // reaches the finally block and cannot clear that other call's IsLoginProcess.
            var validateResult = ValidateLoginPrerequisites();
            if (!validateResult.IsSuccess)
                return validateResult;

            try
            {
                // An empty idpCode lets the user pick an IDP; closing the dialog ends the login
                // with UserCanceled.
                if (string.IsNullOrEmpty(idpCode))
                {
                    var dialogResult = await ShowIdpListDialog();
                    if (dialogResult.IsSuccess)
                        idpCode = dialogResult.Content;
                    else
                        return dialogResult.ConvertType<Nothing>();
                }

                var idpLoginResult = await LazySingleton<IdpAuthManager>.Instance.LoginAsync(idpCode);
                if (!idpLoginResult.IsSuccess)
                {
                    return idpLoginResult.ConvertType<Nothing>();
                }
                var idpAccount = idpLoginResult.Content;

                // Obnenix accounts skip the agreement check here; every other IDP must pass the
                // Login agreement check before the platform login.
                if (idpAccount.IdpCodeEnum != TALVORIXIdpCode.Obnenix)
                {
                    var checkAgreementResult = await LazySingleton<AgreementManager>.Instance.CheckAgreementForIdpLoginAsync(idpAccount, AgreementManager.AgreementCheckType.Login);
                    if (!checkAgreementResult.IsSuccess)
                    {
                        return checkAgreementResult;
                    }
                }

                var tubeLoginResult = await LoginTubeAsync(idpAccount);
                // On success SdkManager.OnLogin receives the new data. On failure,
                // HandleLoginResultAsync logs out both the IDP and the platform,
                // SdkManager.OnLoginFailed is told, and the failure code is returned.
                if (tubeLoginResult.IsSuccess)
                {
                    LoginData loginData = tubeLoginResult.Content;
                    LazySingleton<SdkManager>.Instance.OnLogin(loginData, idpAccount);
                }
                else
                {
                    var handleLoginResult = await HandleLoginResultAsync(idpAccount, tubeLoginResult, isReconnectProcess: false);
                    if (!handleLoginResult.IsSuccess)
                        await LazySingleton<SdkManager>.Instance.OnLoginFailed(handleLoginResult, idpAccount);

                    return handleLoginResult;
                }

                return SdkResult<Nothing>.MakeSuccessResult();
            }
            catch (Exception e)
            {
                // Any exception becomes ClientException with the exception text as its message;
                // the finally block still clears IsLoginProcess.
                return new(ResultCode.ClientException, message: e.ToString());
            }
            finally
            {
                IsLoginProcess = false;
            }
        }

        /// <summary>
        /// Runs a manual platform login after awaiting SdkManager's retry wait. Errors for which
        /// IsNeedToWaitError is true raise SdkManager's wait count, and a success resets the wait
        /// time.
        /// </summary>
        private async Task<SdkResult<LoginData>> LoginTubeAsync(IdpAccount idpAccount)
        {
            await LazySingleton<SdkManager>.Instance.RetryWaitingAsync();

            LoginData loginData = null;
            var loginResult = await LoginTubeInternalAsync(idpAccount, loginData, LoginType.Manual);
            if (!loginResult.IsSuccess)
            {
                if (loginResult.IsNeedToWaitError())
                    LazySingleton<SdkManager>.Instance.IncreaseWaitCount();
            }
            else
            {
                LazySingleton<SdkManager>.Instance.ResetWaitTime();
            }

            return loginResult;
        }

        /// <summary>
        /// Opens the socket session first and returns its failure unchanged. Manual and Auto log in
        /// with the IDP account through LoginIdpAsync; any other type (TokenAuto in this class)
        /// logs in with the stored loginData through LoginPlayerAsync. Manual always converts the
        /// response, while the other two return a failure directly when it carries no response
        /// content.
        /// </summary>
        private async Task<SdkResult<LoginData>> LoginTubeInternalAsync(IdpAccount idpAccount, LoginData loginData, LoginType loginType)
        {
            var sessionConnectResult = LazySingleton<WebSocketManager>.Instance.RequestSessionConnect();
            if (!sessionConnectResult.IsSuccess)
                return sessionConnectResult.ConvertType<LoginData>();

            if (loginType == LoginType.Manual)
            {
                var loginResult = await AuthService.LoginIdpAsync(idpAccount, LoginType.Manual);
                var convertResult = ConvertServerResponseToLoginData(loginResult);

                return convertResult;
            }
            else if (loginType == LoginType.Auto)
            {
                var loginResult = await AuthService.LoginIdpAsync(idpAccount, LoginType.Auto);
                if (!loginResult.IsSuccess && loginResult.Content == null)
                {
                    return loginResult.ConvertType<LoginData>();
                }

                var convertResult = ConvertServerResponseToLoginData(loginResult);
                if (convertResult.IsSuccess)
                {
                    if (convertResult.Content == null)
                        return new(convertResult.Code, convertResult.Message, (LoginData)null);
                }

                return convertResult;
            }
            else
            {
                var loginResult = await AuthService.LoginPlayerAsync(loginData);
                if (!loginResult.IsSuccess && loginResult.Content == null)
                {
                    return loginResult.ConvertType<LoginData>();
                }

                var convertResult = ConvertServerResponseToLoginData(loginResult);
                if (convertResult.IsSuccess)
                {
                    if (convertResult.Content == null)
                        return new(convertResult.Code, convertResult.Message, (LoginData)null);
                }

                return convertResult;
            }
        }

        // ### Connect ###
        public async Task<SdkResult<Nothing>> ConnectAsnyc(string idpCode)
        {
            // Adds another IDP to the logged-in player. After validation and an optional IDP pick,
            // it refuses the Self IDP and any IDP already in the player's connected list. It then
            // logs in to the new IDP, checks Connection agreements unless the account is Obnenix,
            // and sends the new account with the current login data to AuthService.ConnectAsync. A
            // converted success is passed to SdkManager.OnConnect.
            var validateResult = ValidateConnectPrerequisites();
            if (!validateResult.IsSuccess)
                return validateResult;

            try
            {
                if (string.IsNullOrEmpty(idpCode))
                {
                    var dialogResult = await ShowIdpListDialog();
                    if (dialogResult.IsSuccess)
                        idpCode = dialogResult.Content;
                    else
                        return dialogResult.ConvertType<Nothing>();
                }

                // idpCode is compared, ignoring case, with the lower-case string of
                // TALVORIXIdpCode.Self.
                if (string.Equals(idpCode, StringUtil.ToLowerString(TALVORIXIdpCode.Self), StringComparison.OrdinalIgnoreCase))
                    return new(ResultCode.InvalidParameter, message: $"{idpCode} idp is not supported to connect");

                // 이미 연결한 IDP는 추가하지 않음
                if (TALVORIXPlayer.CurrentPlayer.ConnectedIdpCode.ConvertAll(code => StringUtil.ToLowerString(code)).Contains(idpCode))
                    return new(ResultCode.InvalidParameter, message: $"{idpCode} is connected already");

                var idpLoginResult = await LazySingleton<IdpAuthManager>.Instance.LoginAsync(idpCode);
                if (!idpLoginResult.IsSuccess)
                {
                    return idpLoginResult.ConvertType<Nothing>();
                }
                var newIdpAccount = idpLoginResult.Content;

                if (newIdpAccount.IdpCodeEnum != TALVORIXIdpCode.Obnenix)
                {
                    var checkAgreementResult = await LazySingleton<AgreementManager>.Instance.CheckAgreementForIdpLoginAsync(newIdpAccount, AgreementManager.AgreementCheckType.Connection);
                    if (!checkAgreementResult.IsSuccess)
                    {
                        return checkAgreementResult;
                    }
                }

                // The current player's LoginData identifies the session the new IDP is attached
                // to; the server's answer is passed on through OnConnect.
                var connectResult = await AuthService.ConnectAsync(newIdpAccount, LazySingleton<SdkManager>.Instance.Player.LoginData);

                var convertResult = ConvertServerResponseToLoginData(connectResult);
                if (convertResult.IsSuccess)
                {
                    LoginData newLoginData = convertResult.Content;
                    LazySingleton<SdkManager>.Instance.OnConnect(newLoginData, newIdpAccount);

                    return SdkResult<Nothing>.MakeSuccessResult();
                }
                else
                {
                    // 실패
                    return convertResult.ConvertType<Nothing>();
                }
            }
            catch (Exception e)
            {
                return new(ResultCode.ClientException, message: e.ToString());
            }
            finally
            {
                // Cleared on every exit after validation passed, including early refusals and
                // exceptions.
                IsConnectProcess = false;
            }
        }

        // ### Other ###
        private SdkResult<LoginData> ConvertServerResponseToLoginData(SdkResult<ServerResponse> serverResponse)
        {
            // On success, a response with no player data or no player id is rejected as
            // InvalidResponse carrying the original message. On a failure that has content, the
            // LoginData parsed from that content stays on the failed result, and BlockedByPolicy
            // uses the server's message when one is present. A failure without content is passed
            // through with only its type changed.
            if (serverResponse.IsSuccess)
            {
                LoginData loginData = new(serverResponse.Content.ResponseContent);
                if (!loginData.PlayerData.Any() || string.IsNullOrEmpty(loginData.PlayerId))
                {
                    return new(ResultCode.InvalidResponse, message: serverResponse.Message);
                }

                // 최초 로그인에 성공하면 토큰이 없을 수 있음.
                // - 이때는, 요청에 사용한 토큰 정보로 보정함.
                if (!loginData.TokenData.Any())
                {
                    // The token data comes from the current player's login data, which is the data
                    // the request was made with.
                    loginData.TokenData = LazySingleton<SdkManager>.Instance.Player.LoginData.TokenData;
                }

                return SdkResult<LoginData>.MakeSuccessResult(loginData);
            }
            else
            {
                if (serverResponse.Content != null)
                {
                    LoginData loginData = new(serverResponse.Content.ResponseContent);

                    if (serverResponse.Code == ResultCode.BlockedByPolicy)
                    {
                        var serverMessage = serverResponse.Content.ResponseContent.GetValueOrDefault<string>(ServerConstants.keyMessage, string.Empty);
                        if (!string.IsNullOrEmpty(serverMessage))
                        {
                            return new(ResultCode.BlockedByPolicy, serverMessage, loginData);
                        }
                    }

                    return new(serverResponse.Code, serverResponse.Message, loginData);
                }

                return serverResponse.ConvertType<LoginData>();
            }
        }

        /// <summary>
        /// Forwards a one-time token to AuthService's immediate deletion and returns its outcome as
        /// an SdkResult&lt;Nothing&gt;.
        /// </summary>
        private async Task<SdkResult<Nothing>> DeletePlayerImmediatelyAsync(string onetimeToken)
        {
            var deleteResult = await AuthService.DeletePlayerImmediatelyAsync(onetimeToken);
            return deleteResult.ConvertType<Nothing>();
        }

        /// <summary>
        /// Called after a failed platform login, it always logs out the IDP and the platform first,
        /// whatever the error. Only Punishment or Lockout during a reconnect also leave editor play
        /// mode; LoginAsnyc passes false, so play mode continues there. The original failure code
        /// is returned with its type changed.
        /// </summary>
        public async Task<SdkResult<Nothing>> HandleLoginResultAsync(IdpAccount idpAccount, SdkResult<LoginData> loginResult, bool isReconnectProcess)
        {
            GameLog.Verbose(TAG, "HandleLoginResultAsync");

            int errorCode = loginResult.Code;

            GameLog.Information(TAG, $"HandleLoginResultAsync - {loginResult}");

            // Logout runs before the quit check, so the session is torn down even when play mode
            // is then exited.
            await LogoutAsync(idpAccount);

            if (errorCode == ResultCode.Punishment
                || errorCode == ResultCode.Lockout)
            {
                if (isReconnectProcess)
                    EditorUtil.QuitEditorPlay();
            }

            return loginResult.ConvertType<Nothing>();
        }

        /// <summary>
        /// Runs IDP logout, then token revocation only while the platform session is marked logged
        /// in, then SdkManager.OnLogout. Both remote results are only logged, so this returns
        /// success even if they failed.
        /// </summary>
        public async Task<SdkResult<Nothing>> LogoutAsync(IdpAccount idpAccount)
        {
            var idpLoginResult = await LazySingleton<IdpAuthManager>.Instance.LogoutAsync(idpAccount);
            GameLog.Verbose(TAG, $"LogoutAsync - idpLogout : {idpLoginResult}");

            if (IsPlatformLoggedIn)
            {
                var revokeResult = await AuthService.RevokeTokenAsync();
                GameLog.Verbose(TAG, $"LogoutAsync - revokeToken : {revokeResult}");
            }

            await LazySingleton<SdkManager>.Instance.OnLogout();

            return SdkResult<Nothing>.MakeSuccessResult();
        }

        /// <summary>
        /// The account is deleted on the server first; only after that succeeds does logout run
        /// with the current player's IDP account, and the logout's result is returned.
        /// </summary>
        public async Task<SdkResult<Nothing>> UnregisterAsync()
        {
            if (!IsPlatformLoggedIn)
                return new(ResultCode.NotAuthorized);

            var deleteResult = await AuthService.DeletePlayerAsync();
            GameLog.Verbose(TAG, $"UnregisterAsync - {deleteResult}");

            if (!deleteResult.IsSuccess)
                return deleteResult.ConvertType<Nothing>();

            return await LogoutAsync(LazySingleton<SdkManager>.Instance.Player.IdpAccount);
        }

        /// <summary>
        /// Wraps the automatic login path in the same retry-wait bookkeeping as LoginTubeAsync.
        /// </summary>
        public async Task<SdkResult<LoginData>> AutoLoginTubeAsync()
        {
            await LazySingleton<SdkManager>.Instance.RetryWaitingAsync();

            var autoLoginResult = await AutoLoginTubeInternalAsync();
            if (!autoLoginResult.IsSuccess)
            {
                if (autoLoginResult.IsNeedToWaitError())
                    LazySingleton<SdkManager>.Instance.IncreaseWaitCount();
            }
            else
            {
                LazySingleton<SdkManager>.Instance.ResetWaitTime();
            }

            return autoLoginResult;
        }

        private async Task<SdkResult<LoginData>> AutoLoginTubeInternalAsync()
        {
            // login 가능 여부 체크
            LoginData loginData = LoadLoginData(decrypt: false);
            // Both the stored login data and the stored IDP account must exist, or the result is
            // NotExistData. Login data is read unencrypted, matching how OnCoreEventAsync saves
            // it.
            var idpAccount = LazySingleton<IdpAuthManager>.Instance.LoadIdpAccount(decrypt: false);

            if (loginData == null)
            {
                return new(ResultCode.NotExistData);
            }
            if (idpAccount == null)
            {
                return new(ResultCode.NotExistData);
            }

            // 이미 로그인 되어 있는 경우는 정상 종료
            if (IsPlatformLoggedIn && LazySingleton<WebSocketManager>.Instance.IsConnected)
            {
                // Already logged in with a connected socket: the stored data is returned without
                // another login or an OnLogin call.
                return SdkResult<LoginData>.MakeSuccessResult(loginData);
            }

            // useToken means the access token is present and not expired; ableRefreshToken means
            // it is present and LoginData.CanRefresh is true. needTokenLogin becomes true only
            // when the IDP auto-login fails but the stored token can be used or refreshed.
            bool useToken = CanLoginWithToken(loginData);
            bool needTokenLogin = false;
            bool ableRefreshToken = CanRefreshToken(loginData); // 갱신 토큰 유효여부

            // IDP 자동 로그인
            var idpAutoLoginResult = await LazySingleton<IdpAuthManager>.Instance.AutoLoginAsync(idpAccount);
            // If the IDP auto-login fails with TokenLoginOnly, that result is returned. Any other
            // failure falls back to tokens when possible and otherwise ends in AuthFailure.
            // Example: the IDP fails with a network error and the token is expired but
            // refreshable, so needTokenLogin is set and the refresh step below runs.
            if (idpAutoLoginResult.IsSuccess)
            {
                idpAccount = idpAutoLoginResult.Content;
            }
            else
            {
                if (idpAutoLoginResult.Code != ResultCode.TokenLoginOnly)
                {
                    if (useToken || ableRefreshToken)
                    {
                        needTokenLogin = true;

                        // For an Obnenix account this fallback also sets
                        // ObnenixAuthHandler.IsCacheMode, and nothing in this method resets it.
                        if (idpAccount.IdpCodeEnum == TALVORIXIdpCode.Obnenix)
                        {
                            ObnenixAuthHandler.IsCacheMode = true;
                            GameLog.Warning(TAG, "AutoLoginTubeInternalAsync - On obnenix cache mode");
                        }
                    }
                    else
                    {
                        return new(ResultCode.AuthFailure, message: idpAutoLoginResult.Message);
                    }
                }
                else
                {
                    return idpAutoLoginResult.ConvertType<LoginData>();
                }
            }

            // 1. 로그인 이용약관 동의 확인
            var checkAgreementResult = await LazySingleton<AgreementManager>.Instance.CheckAgreementForIdpLoginAsync(idpAccount, AgreementManager.AgreementCheckType.Login);
            // Unlike LoginAsnyc, this agreement check applies to every IDP, Obnenix included, and
            // it runs before any token refresh.
            GameLog.Verbose(TAG, $"AutoLoginTubeInternalAsync - {checkAgreementResult}");

            if (!checkAgreementResult.IsSuccess)
            {
                return checkAgreementResult.ConvertType<LoginData>();
            }

            // - 만료준비 상태라면 먼저 갱신시도
            if (needTokenLogin)
            {
                // A refresh happens only in the fallback case and only when the token is not
                // directly usable. If the IDP auto-login succeeded but the token has expired,
                // there is no refresh and the flow goes straight to IDP login. A token object in
                // the response replaces loginData.TokenData, then useToken is forced true.
                if (!useToken && ableRefreshToken)
                {
                    var refreshResult = await AuthService.RefreshTokenAsync(loginData);
                    if (!refreshResult.IsSuccess)
                    {
                        return new(ResultCode.AuthFailure, message: refreshResult.Message);
                    }

                    var responseContent = refreshResult.Content.ResponseContent;
                    if (responseContent.TryGetValue(ServerConstants.keyToken, out var tokenDataObj))
                    {
                        loginData.TokenData = (Dictionary<string, object>)tokenDataObj;
                    }

                    useToken = true;
                }
            }

            // 2. 토큰 또는 IDP로그인
            SdkResult<LoginData> loginResult;
            // Token login passes no IDP account. An InvalidAccessToken answer retries once as an
            // IDP login with the account from the auto-login; any other token-login failure is
            // returned as is.
            if (useToken)
            {
                // - 토큰 로그인
                loginResult = await LoginTubeInternalAsync(idpAccount: null, loginData, LoginType.TokenAuto);
                if (loginResult.Code == ResultCode.InvalidAccessToken)
                {
                    // - 토큰이 유효하지 않으면 즉시 IDP 로그인으로 fallback
                    loginResult = await LoginTubeInternalAsync(idpAccount: idpAccount, loginData: null, LoginType.Auto);
                }
            }
            else
            {
                // - IDP 로그인
                loginResult = await LoginTubeInternalAsync(idpAccount: idpAccount, loginData: null, LoginType.Auto);
            }

            // Only a success reaches OnLogin, paired with the refreshed IDP account, or with the
            // stored one when the token fallback was used.
            if (!loginResult.IsSuccess)
                return loginResult;

            LoginData newLoginData = loginResult.Content;
            LazySingleton<SdkManager>.Instance.OnLogin(newLoginData, idpAccount);

            return SdkResult<LoginData>.MakeSuccessResult(newLoginData);
        }

        /// <summary>
        /// An empty access token rules out token login even if the expiry data would allow it.
        /// </summary>
        private bool CanLoginWithToken(LoginData loginData)
        {
            if (string.IsNullOrEmpty(loginData.AccessToken))
                return false;

            return !loginData.IsExpired;
        }

        /// <summary>
        /// Refresh also needs a non-empty access token, so stored data without one ends in IDP
        /// login or AuthFailure.
        /// </summary>
        private bool CanRefreshToken(LoginData loginData)
        {
            if (string.IsNullOrEmpty(loginData.AccessToken))
                return false;

            return loginData.CanRefresh;
        }

        /// <summary>
        /// Refreshes the current player's token only when LoginData.NeedRefresh is true; otherwise
        /// it returns success without a server call. Missing login data or a missing access token
        /// gives InvalidState. Failure codes choose one of three reactions: re-login, keep the
        /// session, or forced logout.
        /// </summary>
        public async Task<SdkResult<Nothing>> RefreshTokenAsync()
        {
            var loginData = LazySingleton<SdkManager>.Instance.Player.LoginData;
            if (loginData == null)
                return new(ResultCode.InvalidState, message: "No Login Data");

            if (string.IsNullOrEmpty(loginData.AccessToken))
                return new(ResultCode.InvalidState, message: "No AccessToken");

            if (!loginData.NeedRefresh)
                return SdkResult<Nothing>.MakeSuccessResult();

            var refreshResult = await AuthService.RefreshTokenAsync(loginData);
            GameLog.Verbose(TAG, $"RefreshTokenAsync - {refreshResult}");

            if (refreshResult.IsSuccess)
            {
                // A missing token entry leaves TokenData unchanged, but the data is still saved,
                // unencrypted by default. Any error while reading or saving is only logged, and
                // the refresh still counts as success.
                try
                {
                    var responseContent = refreshResult.Content.ResponseContent;
                    if (responseContent.TryGetValue(ServerConstants.keyToken, out var tokenDataObj))
                    {
                        loginData.TokenData = (Dictionary<string, object>)tokenDataObj;
                    }
                    SaveLoginData(loginData);
                }
                catch (Exception e)
                {
                    GameLog.Exception(e);
                }

                return SdkResult<Nothing>.MakeSuccessResult();
            }
            else if (refreshResult.Code == ResultCode.NotExistData)
            {
                // NotExistData triggers a full manual login with the current IDP account, and a
                // failed login logs the session out. In this case the login's result is returned
                // instead of the refresh result.
                var tubeLoginResult = await LoginTubeAsync(LazySingleton<SdkManager>.Instance.Player.IdpAccount);
                if (tubeLoginResult.IsSuccess)
                {
                    LoginData newLoginData = tubeLoginResult.Content;
                    LazySingleton<SdkManager>.Instance.OnLogin(newLoginData, LazySingleton<SdkManager>.Instance.Player.IdpAccount);
                }
                else
                {
                    await LazySingleton<SdkManager>.Instance.OnLogout();
                }

                return tubeLoginResult.ConvertType<Nothing>();
            }
            else if (refreshResult.Code == ResultCode.BadRequest
                     || refreshResult.Code == ResultCode.InternalError
                     || refreshResult.Code == ResultCode.NetworkFailure
                     || refreshResult.Code == ResultCode.ServerTimeout
                     || refreshResult.Code == ResultCode.InvalidResponse
                     || refreshResult.Code == ResultCode.ConnectionFailed)
            {
                // 에러 처리가 없이 모두 처리하면, 갱신 오류시 문제 발생함.
                // - 소켓 끊김
                // - 네트워크 문제
                // - 응답 문제
            }
            else
            {
                // - 토큰갱신 시에 ServerCode로 계정 차단 또는 운영정책으로 인해 토큰 갱신이 불가능한 경우는 강제 로그아웃
                await LazySingleton<SdkManager>.Instance.OnLogout();
            }

            // Reached for the listed transient codes, which leave the session logged in, and for
            // forced logouts; in both cases the refresh failure is returned with its type changed.
            return refreshResult.ConvertType<Nothing>();
        }

    }
}
