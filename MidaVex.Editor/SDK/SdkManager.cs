/*
 * Runs the editor-side SDK lifecycle. Initialize stores the configuration, derives the preference
 * namespace and initializes the dependent managers; StartAsync then resolves the country code,
 * loads and applies Infodesk data and tries an automatic login from a stored IDP account. Infodesk
 * values arriving through OnInfodesk set the session URL, the timeouts, the heartbeat interval,
 * and whether requests use a WebSocket session or plain HTTPS. The login, connect and logout
 * callbacks update the shared Player and send CoreEvent notifications to registered handlers under
 * one lock, and a small back-off counter lets callers wait longer between retries of failing
 * requests.
 */
using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Server.Http;
using MidaVex.Editor.Core.Server.WebSocket;
using MidaVex.Editor.Core.Unity;
using MidaVex.Editor.Core.Unity.Util;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Agreement;
using MidaVex.Editor.SDK.Authentication;
using MidaVex.Editor.SDK.IDP;
using MidaVex.Editor.SDK.Infodesk;
using MidaVex.Editor.SDK.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MidaVex.Editor.SDK
{
    internal class SdkManager : LazySingleton<SdkManager>
    {
        /// <summary>
        /// Tracks the registered handlers so UnregisterAllCoreEventHandler can detach each delegate
        /// from CoreEventHandlers; guarded by _lock.
        /// </summary>
        private readonly List<ICoreEventHandler> _handlers = new List<ICoreEventHandler>();

        /// <summary>
        /// waitCount grows by at most one per wait cycle, because each increment clears
        /// useWaitCount and only a finished RetryWaitingAsync delay or ResetWaitTime sets it again.
        /// </summary>
        private long waitCount = 0L;
        private bool useWaitCount = true;
        /// <summary>
        /// Back-off terms in seconds: the delay is initial * multiply * waitCount + sum *
        /// waitCount, capped at maxRequestWaitingTime.
        /// </summary>
        private long maxRequestWaitingTime = 60L;
        private long initialRequestWaitingTime = 1L;
        private long nextValueToMultiply = 2L;
        private long nextValueToSum = 0L;

        /// <summary>
        /// Set by Initialize; ConnectionType reads and writes preferences under this name, so that
        /// property needs Initialize to have run.
        /// </summary>
        private string prefName;

        public enum ServerConnectionType
        {
            WSS,
            Https
        }
        
        public ServerConnectionType ConnectionType
        {
            get
            {
                // The value is stored in lower case and parsed case-insensitively; a missing,
                // empty or unrecognised entry falls back to WSS.
                var ctype = PreferenceUtil.GetString(prefName, keyServerConnectionType, StringUtil.ToLowerString(ServerConnectionType.WSS));
                if (!string.IsNullOrEmpty(ctype) && Enum.TryParse(ctype, true, out ServerConnectionType result))
                    return result;
                return ServerConnectionType.WSS;
            }
            set => PreferenceUtil.SetString(prefName, keyServerConnectionType, StringUtil.ToLowerString(value));
        }

        private static readonly string TAG = typeof(SdkManager).Name;
        private static readonly string keyServerConnectionType = "serverConnectionType";
        /// <summary>
        /// A single lock is shared by IsStarting, the handler list and the event, so a thread
        /// notifying handlers also blocks access to the starting flag.
        /// </summary>
        private static readonly object _lock = new object();

        private bool isStarting = false;
        /// <summary>
        /// StartAsync checks this flag and returns InProgress while it is true, and it clears the
        /// flag in its finally block.
        /// </summary>
        public bool IsStarting
        {
            get
            {
                lock (_lock)
                {
                    return isStarting;
                }
            }
            private set
            {
                lock (_lock)
                {
                    isStarting = value;
                }
            }
        }

        public InfodeskData Infodesk { get; private set; }

        public CustomOptionData CustomOption { set; get; }

        public LocalPlayer Player { get; private set; }
        
        public EditorConfiguration Configuration { get; private set; }

        public enum CoreEvent
        {
            Login,
            Logout,
            Connect
        }

        public void Initialize(EditorConfiguration configuration)
        {
            Configuration = configuration;
            // Release uses the bare AppId as the preference name, and other server types append
            // "_" plus the lower-cased server type, so each environment keeps its own stored
            // connection type.
            if (configuration.ServerType == TALVORIXServerType.Release)
            {
                prefName = configuration.AppId;
            }
            else
            {
                prefName = $"{configuration.AppId}_{StringUtil.ToLowerString(configuration.ServerType)}";
            }

            // OnExitingPlayMode runs after leaving play mode and stops the Infodesk and
            // online-alarm timers, the heartbeat and the socket.
            EditorUtil.SetActionForAfterQuit(OnExitingPlayMode);
            LocaleManager.Instance.Initialize();
            ServerManager.Instance.Initialize(configuration);
            HttpManager.Instance.Initialize(configuration);
            // WebSocketManager receives ActionForSessionClose as a callback, which drives the
            // reconnect path below.
            WebSocketManager.Instance.Initialize(configuration, ActionForSessionClose);
            IdpAuthManager.Instance.Initialize();
            AuthManager.Instance.Initialize();
            NativePluginManager.Instance.Initialize();

            AgreementManager.Instance.Initialize();
        }

        private void OnExitingPlayMode()
        {
            InfodeskManager.Instance.StopInfodeskTimer();
            OnlineAlarmManager.Instance.StopOnlineAlarmTimer();
            HeartbeatService.StopHeartbeat();
            WebSocketManager.Instance.Close();
        }

        /// <summary>
        /// Ignores explicit closes, sessions without a platform login and sockets that still report
        /// connected; otherwise it runs auto-login in the background.
        /// </summary>
        private void ActionForSessionClose()
        {
            if (WebSocketManager.Instance.IsExplictClose)
                return;

            if (AuthManager.Instance.IsPlatformLoggedIn)
            {
                if (!WebSocketManager.Instance.IsConnected)
                {
                    AsyncManager.Instance.RunAsyncAction(async () =>
                    {
                        // Marks the attempt as a reconnect; HeartbeatService.StartHeartbeat treats
                        // this as a one-shot flag, clearing it and leaving the current timer
                        // running instead of restarting it.
                        WebSocketManager.Instance.IsReconnect = true;
                        var autoLoginResult = await AuthManager.Instance.AutoLoginTubeAsync();
                        GameLog.Verbose(TAG, $"ActionForSessionClose - AutoLogin : {autoLoginResult}");
                        if (!autoLoginResult.IsSuccess)
                        {
                            // Cleared on failure so a later StartHeartbeat is not skipped because
                            // of a leftover reconnect flag.
                            WebSocketManager.Instance.IsReconnect = false;
                            IdpAccount lastLoginIdpAccount = IdpAuthManager.Instance.LoadIdpAccount(false);
                            var handleLoginResult = await AuthManager.Instance.HandleLoginResultAsync(lastLoginIdpAccount, autoLoginResult, true);
                            if (!handleLoginResult.IsSuccess)
                            {
                                await OnLoginFailed(handleLoginResult, lastLoginIdpAccount);
                                if (handleLoginResult.Code == ResultCode.Unregistered)
                                {
                                    // 개발중 Unrigstered 에러코드 받으면 플레이 종료 
                                    EditorUtil.QuitEditorPlay();
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Steps run in order: country code, Infodesk load, Infodesk handling, then auto-login if a
        /// stored IDP account exists. A failure in an earlier step is returned as is, while a
        /// missing account or a failed auto-login still ends in success after
        /// HandleLoginResultAsync and OnLoginFailed have handled it.
        /// </summary>
        public async Task<SdkResult<Nothing>> StartAsync()
        {
            if (IsStarting)
            {
                return new SdkResult<Nothing>(ResultCode.InProgress, "Already starting");
            }

            try
            {
                IsStarting = true;

                // This is reached only when Initialize has not stored a configuration yet.
                if (Configuration == null)
                {
                    return new SdkResult<Nothing>(ResultCode.NotInitialized, "MelvaVioDK is not initialized");
                }

                var countryCoderesult = await LocaleManager.Instance.SetCountryCodeAsync();
                if (!countryCoderesult.IsSuccess)
                {
                    GameLog.Error(TAG, "StartAsync - Failed to get CountryCode");
                    return countryCoderesult;
                }
                GameLog.Verbose(TAG, $"StartAsync - {countryCoderesult}");

                var infodeskResult = await InfodeskManager.Instance.LoadInfodeskAsync(false);
                if (!infodeskResult.IsSuccess)
                {
                    GameLog.Error(TAG, $"StartAsync - Failed to load Infodesk : {infodeskResult}");
                    return infodeskResult.ConvertType<Nothing>();
                }
                var handleResult = InfodeskManager.Instance.HandleInfodesk(false);
                if (!handleResult.IsSuccess)
                {
                    return handleResult;
                }

                IdpAccount idpAccount = IdpAuthManager.Instance.LoadIdpAccount(false);
                // Without a stored account there is nothing to auto-login, so start succeeds with
                // nobody logged in.
                if (idpAccount == null)
                {
                    return SdkResult<Nothing>.MakeSuccessResult();
                }

                var autoLoginResult = await AuthManager.Instance.AutoLoginTubeAsync();
                if (!autoLoginResult.IsSuccess)
                {
                    IdpAccount lastLoginIdpAccount = IdpAuthManager.Instance.LoadIdpAccount(false);
                    var handleLoginResult = await AuthManager.Instance.HandleLoginResultAsync(lastLoginIdpAccount, autoLoginResult, false);
                    if (!handleLoginResult.IsSuccess)
                    {
                        await OnLoginFailed(handleLoginResult, lastLoginIdpAccount);
                    }
                }

                return SdkResult<Nothing>.MakeSuccessResult();
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult<Nothing>(ResultCode.ClientException);
            }
            finally
            {
                // The finally block runs on every path, including early returns and caught
                // exceptions, so the flag is cleared and the geo country request is issued after
                // each start attempt.
                IsStarting = false;

                await LocaleManager.Instance.RequestGeoCountryCodeAsync();
            }
        }

        /// <summary>
        /// Optional sdk entries override the session URL, the session timeout and the heartbeat
        /// interval, and the interval is later used as the timer period in milliseconds.
        /// </summary>
        public void OnInfodesk(InfodeskData infodeskData)
        {
            this.Infodesk = infodeskData;
            if (this.Infodesk.Sdk.TryGetValue("session", out object sdkSession))
            {
                WebSocketManager.Instance.SessionUrl = Convert.ToString(sdkSession);
            }

            if (this.Infodesk.Sdk.TryGetValue("sessionTimeout", out object sessionTimeout))
            {
                WebSocketManager.Instance.SessionTimeout = Convert.ToInt64(sessionTimeout);
            }

            if (this.Infodesk.Sdk.TryGetValue("heartbeatInterval", out object hbInterval))
            {
                HeartbeatService.HeartbeatInterval = Convert.ToInt64(hbInterval);
            }

            // A recognised type is saved and turns session use off only for Https; a missing or
            // unrecognised value keeps the previously stored ConnectionType and forces session use
            // on.
            if (Enum.TryParse(this.Infodesk.ServerConnectionType, true, out ServerConnectionType type))
            {
                ConnectionType = type;
                ServerManager.Instance.UseSession = ConnectionType != ServerConnectionType.Https;
            }
            else
            {
                ServerManager.Instance.UseSession = true;
            }

            // This reads the stored ConnectionType, so if the Infodesk value is unrecognised, an
            // earlier Https setting from preferences can still switch the heartbeat to HTTP.
            if (ConnectionType == ServerConnectionType.Https && this.Infodesk.AppOption.ContainsKey("useHttpHeartbeat"))
            {
                HeartbeatService.UseHttpHeartbeat();
            }
        }

        /// <summary>
        /// Registering the same handler twice subscribes it twice; each UnregisterCoreEventHandler
        /// call removes one subscription.
        /// </summary>
        public void RegisterCoreEventHandler(ICoreEventHandler handler)
        {
            lock (_lock)
            {
                _handlers.Add(handler);
                CoreEventHandlers += handler.OnCoreEventAsync;
            }
        }

        public void UnregisterCoreEventHandler(ICoreEventHandler handler)
        {
            lock (_lock)
            {
                // The Contains check keeps the list and the event in step, so a handler that was
                // never registered is not detached.
                if (_handlers.Contains(handler))
                {
                    _handlers.Remove(handler);
                    CoreEventHandlers -= handler.OnCoreEventAsync;
                }
            }
        }

        /// <summary>
        /// Only handlers tracked in _handlers are detached; delegates added to the public event
        /// directly stay subscribed.
        /// </summary>
        public void UnregisterAllCoreEventHandler()
        {
            lock (_lock)
            {
                foreach (ICoreEventHandler _handler in _handlers)
                {
                    CoreEventHandlers -= _handler.OnCoreEventAsync;
                }
                _handlers.Clear();
            }
        }

        public class CoreEventArgs : EventArgs
        {
            public CoreEvent Event { get; }
            public LocalPlayer Player { get; }

            public CoreEventArgs(CoreEvent @event, LocalPlayer player)
            {
                Event = @event;
                Player = player;
            }
        }

        public event EventHandler<CoreEventArgs> CoreEventHandlers;

        /// <summary>
        /// Handlers run synchronously on the caller's thread while _lock is held, so other threads
        /// that register, unregister or read IsStarting wait until every handler returns.
        /// </summary>
        public void NotifiyCoreEvent(CoreEvent @event, LocalPlayer player)
        {
            lock (_lock)
            {
                CoreEventHandlers?.Invoke(this, new CoreEventArgs(@event, player));
            }
        }
        public interface ICoreEventHandler
        {
            void OnCoreEventAsync(object sender, CoreEventArgs e);
        }

        public void ResetWaitTime()
        {
            waitCount = 0L;
            useWaitCount = true;
        }

        /// <summary>
        /// With the initial field values the delay is 1 * 2 * waitCount + 0 * waitCount seconds, so
        /// a waitCount of 3 waits 6 seconds, and 31 would give 62, capped to 60. A count of zero
        /// returns at once, and after a finished delay the next IncreaseWaitCount may raise the
        /// count again.
        /// </summary>
        public async Task RetryWaitingAsync()
        {
            if (waitCount == 0) return;

            long time = initialRequestWaitingTime * nextValueToMultiply * waitCount + nextValueToSum * waitCount;
            if (time > maxRequestWaitingTime) time = maxRequestWaitingTime;
            
            if (time == 0) return;

            await Task.Delay(TimeSpan.FromSeconds(time));
            useWaitCount = true;
        }

        /// <summary>
        /// Repeated failures before the next RetryWaitingAsync delay finishes leave the count
        /// unchanged.
        /// </summary>
        public void IncreaseWaitCount()
        {
            if (useWaitCount)
            {
                waitCount++;
                useWaitCount = false;
            }
        }

        /// <summary>
        /// Player is created before the Login event so handlers receive it; the heartbeat starts
        /// last, after the Infodesk refresh settings are updated.
        /// </summary>
        public void OnLogin(LoginData loginData, IdpAccount idpAccount)
        {
            Player = new LocalPlayer(loginData, idpAccount);
            NotifiyCoreEvent(CoreEvent.Login, Player);
            InfodeskManager.Instance.UpdateRefreshSetting();
            HeartbeatService.StartHeartbeat();
        }

        /// <summary>
        /// Needs the Player created by OnLogin. It refreshes only the token data and the connected
        /// IDP set, and it replaces the IDP account only when the current one is a guest.
        /// </summary>
        public void OnConnect(LoginData loginData, IdpAccount idpAccount)
        {
            Player.LoginData.TokenData = loginData.TokenData;
            Player.LoginData.ConnectedIdpSet = loginData.ConnectedIdpSet;
            if (Player.IdpAccount.IdpCodeEnum == TALVORIXIdpCode.Guest)
                Player.IdpAccount = idpAccount;
            NotifiyCoreEvent(CoreEvent.Connect, Player);
        }

        /// <summary>
        /// The Logout event fires first while Player is still set; cookies, the socket and the
        /// Infodesk timer are torn down afterwards, and Player is cleared last.
        /// </summary>
        public async Task OnLogout()
        {
            NotifiyCoreEvent(CoreEvent.Logout, Player);
            await NativePluginManager.Instance.DeleteAllCookiesAsync();
            WebSocketManager.Instance.Close();
            InfodeskManager.Instance.StopInfodeskTimer();
            Player = null;
        }
        
        public async Task OnLoginFailed(SdkResult<Nothing> result, IdpAccount lastLoginIdpAccount)
        {
            GameLog.Warning(TAG, $"OnLoginFailed - {result}");
            // A NotAuthorized result only logs; every other failure also logs out the last used
            // IDP account.
            if (result.Code == ResultCode.NotAuthorized)
                return;
            
            var idpLogoutResult = await AuthManager.Instance.LogoutAsync(lastLoginIdpAccount);
            GameLog.Verbose(TAG, $"OnLoginFailed - idpLogout : {idpLogoutResult}");
        }
    }
}
