/*
 * Loads app settings (the infodesk) over HTTP or over an open session, runs startup notices and
 * auto-login, signs players in, links a guest account to another account, and handles logout and
 * account removal. One lazily created NZCore holds the shared state: the loaded NZInfodesk, the
 * current account (_account), the session data with its zat and expiry (_authData) and the local
 * player. SendRequest picks the open session or HTTP from the infodesk's connection type, so an
 * infodesk must be loaded before any request. After a successful Login, controller timers call
 * SendHeartbeat, RefreshZinnyAccessToken and RefreshInfodesk, each stopping its own timer once
 * isAuthorized turns false.
 */
using Midavex.Base;
using System;
using System.Collections.Generic;
using System.Text;
using Midavex.Impl.Common;
using Midavex.Impl.Obnenix;
using AOT;
using System.Runtime.InteropServices;

namespace Midavex.Impl.Internal
{
	/// <summary>
	/// NZCore provides functions for ZinnyAPI
	/// </summary>
	public sealed class NZCore
	{
		#region singletone
		/// <summary>
		/// Created on the first read of instance and never replaced afterwards, so every caller
		/// shares one set of session, account and infodesk state.
		/// </summary>
		private static NZCore _instance = null;
		
		/// <summary>
		/// Holds the action from the latest CreateObnenix call. ObnenixLogin_OnCreate reads it when the
		/// KGObnenixJS object reports that it was created, so a second CreateObnenix call before that
		/// report replaces the first action.
		/// </summary>
		private Action<KGObnenixJS> onCreateCallback;
		
		/// <summary>
		/// The instance.
		/// </summary>
		public static NZCore instance
		{
			get
			{
				if (_instance == null)
				{
					KGDebug.Debug("NZCore is null");
					_instance = new NZCore();
				}
				
				return _instance;
			}
		}
		
		/// <summary>
		/// Builds the async manager and the session connection before anything can send a request.
		/// It also registers the lifecycle listener through NZUnity, so constructing a core has
		/// that side effect too.
		/// </summary>
		internal NZCore()
		{
			_asyncManager = new NZAsyncManager();
			_sessionConnection = new NZSessionConnection(false);
			NZUnity.instance.CreateLifecycleListener();
		}
		#endregion
		
		#region Configuration
		private KGConfiguration _configuration;
		/// <summary>
		/// The configuration.
		/// </summary>
		public KGConfiguration configuration
		{
			// Creates an empty KGConfiguration on first read. Every read, not only the first, also
			// calls NZSystemInternal.CreateInstance, so code that reads configuration values can
			// then use NZSystemInternal.instance.
			get
			{
				if (_configuration == null) _configuration = new KGConfiguration();
				
				NZSystemInternal.CreateInstance();
				
				return _configuration;
			}
			set
			{
				_configuration = value;
			}
		}
		#endregion
		
		#region Handler
		private NZAsyncManager _asyncManager;
		public NZAsyncManager asyncManager { get { return _asyncManager;} }
		#endregion
		
		#region General-Purpose Connection
		private NZSessionConnection _sessionConnection;
		/// <summary>
		/// The session connection.
		/// </summary>
		public NZSessionConnection sessionConnection { get { return _sessionConnection; } }
		#endregion
		
		#region Constants Values
		/// <summary>
		/// Fallbacks used when no infodesk is loaded or reading it throws. The 120-second heartbeat
		/// default is what StartHeartbeat gets before any infodesk exists.
		/// </summary>
		private static readonly float defaultSessionTimeoutSecond = 10f;
		private static readonly float defaultHeartbeatIntervalSecond = 120f;

		private bool _isInStartProcess = false;
		public bool isInStartProcess
		{
			get
			{
				return _isInStartProcess;
			}
			set
			{
				_isInStartProcess = value;
			}
		}
		/// <summary>
		/// sessionTimeoutSecond is saved in infodesk data.
		/// Return value included the sessionTimeout current using infodesk.
		/// </summary>
		/// <value>The session timeout from infodesk.</value>
		internal float sessionTimeoutFromInfodesk
		{
			// The infodesk stores the timeout in milliseconds, and this divides by 1000f to give
			// seconds: a sessionTimeout of 30000 becomes 30. With no infodesk, or if reading it
			// throws, the result is the 10-second default.
			get
			{
				try
				{
					if (_infodesk != null) {
						KGDebug.Verbose("Session Timeout: " + (_infodesk.sessionTimeout / 1000f));
						return _infodesk.sessionTimeout / 1000f;
					}
					return defaultSessionTimeoutSecond;
				}
				catch (Exception e)
				{
					KGDebug.Exception(e);
					return defaultSessionTimeoutSecond;
				}
			}
		}
		
		/// <summary>
		/// Converts the infodesk heartbeat interval from milliseconds to seconds, for example 60000
		/// becomes 60. SendHeartbeat multiplies it by 1000 again to put the value into the request.
		/// </summary>
		private float heartbeatIntervalFromInfodesk
		{
			get
			{
				try
				{
					if (_infodesk != null) {
						return _infodesk.heartbeatInterval / 1000f;
					}
					return defaultHeartbeatIntervalSecond;
				}
				catch (Exception e)
				{
					KGDebug.Exception(e);
					return defaultHeartbeatIntervalSecond;
				}
			}
		}
		
		private float refreshZatIntervalFromAppOption
		{
			get
			{
				try
				{
					if (_infodesk != null) {
						string zatRefreshInterval = _infodesk.zatRefreshInterval;
						if (!string.IsNullOrEmpty(zatRefreshInterval)) {
							return (float)Convert.ToDouble(zatRefreshInterval) * 60f;
						}
					}
					return 0f;
				}
				catch (Exception e)
				{
					KGDebug.Exception(e);
					return 0f;
				}
			}
		}
		
		/// <summary>
		/// Same minutes-to-seconds conversion as the zat interval: "10" becomes 600 seconds. A
		/// result of 0, from a missing value or a parse failure, makes StartRefreshInfodesk skip
		/// its timer.
		/// </summary>
		private float refreshInfodeskIntervalFromAppOption
		{
			get
			{
				try
				{
					if (_infodesk != null) {
						string refreshInfodeskInterval = _infodesk.refreshInfodeskInterval;
						if (!string.IsNullOrEmpty(refreshInfodeskInterval)) {
							return (float)Convert.ToDouble(refreshInfodeskInterval)  * 60f;
						}
					}
					return 0f;
				}
				catch (Exception e)
				{
					KGDebug.Exception(e);
					return 0f;
				}
			}
		}
		
		/// <summary>
		/// Invoked by Start and ConnectAndUpdateInfodeskAndLogin with the notices to show, the
		/// update status, the market URL and a continuation. It is called without a null check, so
		/// it must be set first. The login flow resumes only when the receiver invokes the
		/// continuation.
		/// </summary>
		public Action<List<NZInfodesk.NZInfodeskNotice>, NZInfodesk.NZInfodeskAppUpdateStatus, string, Action> noticeCallback { get; set; }
		
		/// <summary>
		/// Same shape as noticeCallback, but used by RefreshInfodesk. Its continuation is the only
		/// place that restarts the infodesk refresh timer, so a listener that never calls it leaves
		/// periodic refresh stopped.
		/// </summary>
		public Action<List<NZInfodesk.NZInfodeskNotice>, NZInfodesk.NZInfodeskAppUpdateStatus, string, Action> refreshInfodeskListener { get; set; }
		
		/// <summary>
		/// Asks the infodesk for the SDK version that it flags for the running sdkVersion.
		/// StartLogWarningSDK acts only when this value equals NZUnity.sdkVersion exactly.
		/// </summary>
		private string logWarningSDKVersionFromSdkOption
		{
			get
			{
				try
				{
					if (_infodesk != null) {
						string sdkVersion = _infodesk.WarningSDKVersion (NZUnity.sdkVersion);
						if (!string.IsNullOrEmpty(sdkVersion)) {
							return sdkVersion;
						}
					}
					return "";
				}
				catch (Exception e)
				{
					KGDebug.Exception(e);
					return "";
				}
			}
		}
		
		/// <summary>
		/// Returns -1 when no infodesk is loaded or the lookup throws. StartLogWarningSDK treats 0
		/// as "start the repeating warning timer" and any other level as "log once", once the
		/// version matches.
		/// </summary>
		private int logWarningSDKLevelFromSdkOption
		{
			get
			{
				try
				{
					if (_infodesk != null) {
						int logLevel = _infodesk.WarningSDKLevel(NZUnity.sdkVersion);
						return logLevel;
					}
					return -1;
				}
				catch (Exception e)
				{
					KGDebug.Exception(e);
					return -1;
				}
			}
		}
		#endregion
		
		#region Session
		/// <summary>
		/// Closes the session.
		/// </summary>
		/// <param name="closeGameServerSession">If set to <c>true</c> close game server session.</param>
		public void CloseSession(bool closeGameServerSession=true)
		{
			// Disconnects the game server session only when that feature is enabled and the caller
			// asks for it. The session connection, heartbeat timer and ping timer are always
			// stopped. Timers for zat refresh and infodesk refresh are not touched here.
			if (PririLixerverSession.isEnabled && closeGameServerSession)
			{
				PririLixerverSession.instance.Disconnect();
			}

			_sessionConnection.Close();
			StopHeartbeat();
			StopPing();
		}
		
		/// <summary>
		/// Used when the infodesk selects WSS, or when an HTTP request has no openUri. The work
		/// runs through the async manager so the caller does not block on the connection check.
		/// </summary>
		private void SendRequestOnSession(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
		{

			_asyncManager.RunAsync(
				() =>
				{
					// An open connection sends at once. Otherwise the request waits for Resume to
					// reconnect and log in again, and if that fails the callback gets the Resume
					// result with null content.
					if (_sessionConnection.IsOpened())
					{
						_sessionConnection.Send(request, callback);
					}
					else
					{
						// Resume starts connection and login flows that use callbacks and timers,
						// so it is queued onto the main thread rather than called from the async
						// worker.
						RunOnMainThread ( 
						                 () =>
						                 {
						                 	Resume(
						                 		(NZResult result) =>
						                 		{
						                 			if (result.isSuccess)
						                 			{
						                 				_sessionConnection.Send(request, callback);
						                 			}
						                 			else
						                 			{
						                 				if (callback != null) callback(result, null);
						                 			}
						                 		});
						                 }
						                 );
					}
				});	
		}
		
		/// <summary>
		/// Sends the request over HTTP, or over the session when it has no open URI.
		/// </summary>
		/// <param name="request">Request.</param>
		/// <param name="callback">Callback.</param>
		private void SendRequestOnHttp(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
		{
			// Requests without an openUri cannot be sent to the open API over HTTP, so they fall
			// back to the session path even when the infodesk selects HTTPS.
			if (string.IsNullOrEmpty(request.openUri)) {
				SendRequestOnSession(request, callback);
			} else {
				// The URL is openApiUrl, then "/service/", then request.openUri. The line below
				// replaces it with openApiUrl followed by request.uri when the uri starts with
				// ":10443/service".
				string urlString = instance.configuration.openApiUrl + "/service/" + request.openUri;
				Dictionary<string, object> parameters = request.header;
				
				// The credentials are added into request.header itself, not into a copy. The
				// previous line's configuration read made sure _configuration is not null here.
				// Dictionary.Add throws if the header already holds one of these keys.
				parameters.Add("appId", _configuration.appId);
				parameters.Add("appSecret", _configuration.appSecret);

				// The player id and zat are sent only once a login has stored them, so requests
				// made before login carry the app credentials only.
				if (_localPlayer != null && !string.IsNullOrEmpty(_localPlayer.playerId))
					parameters.Add("playerId", _localPlayer.playerId);
				
				if (_authData != null && !string.IsNullOrEmpty(_authData.zinnyAccessToken))
					parameters.Add("zat", _authData.zinnyAccessToken);

				if (request.uri.StartsWith(":10443/service")) urlString = instance.configuration.openApiUrl + request.uri;

				// The header dictionary goes as the HTTP parameters and request.body as the body.
				// The result and contents are passed on unchanged to the caller's callback, which
				// may be null.
				NZWWW.Request(urlString, NZWWW.NZHttpMethod.Post, parameters, request.body, false, (NZResult result, Dictionary<string, object> contents) => 
				              {
					if (callback!=null) callback(result, contents);
				});
			}
			
		}
		
		/// <summary>
		/// Sends request message to Zinny API platform.
		/// </summary>
		/// <param name="request">Request.</param>
		/// <param name="callback">Callback.</param>
		public void SendRequest(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback )
		{
			KGDebug.Enter("KGCore::SendRequest");
			// A null request is answered with code 4000 on the main thread, and the method returns
			// before it logs the Leave line.
			if (AssertCallback(request != null, new NZResult(NZResult.NZResultCode.InvalidParameter, "request is null"), null, callback)) return;

			// Reads instance.infodesk without a null check, so an infodesk must already be loaded
			// by UpdateInfodeskViaHTTP or UpdateInfodesk. Every connection type other than WSS
			// goes to SendRequestOnHttp.
			if (instance.infodesk.serverConnectionType == NZInfodesk.KGServerConnectionType.WSS) {
				SendRequestOnSession(request, callback);
			} else {
				SendRequestOnHttp(request, callback);
			}
			KGDebug.Leave("KGCore::SendRequest");
		}
		
		#region Helpers
		/// <summary>
		/// Run on the main thread.
		/// </summary>
		/// <param name="action">Action.</param>
		public void RunOnMainThread (Action action)
		{
			_asyncManager.QueueOnMainThread(action);
		}
		
		/// <summary>
		/// Asserts the callback.
		/// </summary>
		/// <returns><c>true</c>, if callback was asserted, <c>false</c> otherwise.</returns>
		/// <param name="expression">If set to <c>true</c> expression.</param>
		/// <param name="param">Parameter.</param>
		/// <param name="callback">Callback.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public bool AssertCallback<T>(bool expression, T param, Action<T> callback)
		{
			// Returns true when the expression is false, so callers write "if
			// (AssertCallback(...)) return;". The failure callback is queued on the main thread,
			// so it runs after the caller has returned, never within the same call. Only the first
			// parameter is logged. The overloads below follow the same rule for two to five
			// callback arguments.
			if (!expression)
			{
				KGDebug.Error("KGCore::AssertCallback called : " + param);
				_asyncManager.QueueOnMainThread (() =>
					{
						if (callback != null) callback(param);
					});
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Asserts the callback.
		/// </summary>
		/// <returns><c>true</c>, if callback was asserted, <c>false</c> otherwise.</returns>
		/// <param name="expression">If set to <c>true</c> expression.</param>
		/// <param name="param1">Param1.</param>
		/// <param name="param2">Param2.</param>
		/// <param name="callback">Callback.</param>
		/// <typeparam name="T1">The 1st type parameter.</typeparam>
		/// <typeparam name="T2">The 2nd type parameter.</typeparam>
		public bool AssertCallback<T1, T2>(bool expression, T1 param1, T2 param2, Action<T1, T2> callback)
		{
			// Same contract with two arguments. SendRequest uses it to answer with an NZResult and
			// null content.
			if (!expression)
			{
				KGDebug.Error("KGCore::AssertCallback called : " + param1);
				_asyncManager.QueueOnMainThread (() =>
					{
						if (callback != null) callback(param1, param2);
					});
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Asserts the callback.
		/// </summary>
		/// <returns><c>true</c>, if callback was asserted, <c>false</c> otherwise.</returns>
		/// <param name="expression">If set to <c>true</c> expression.</param>
		/// <param name="param1">Param1.</param>
		/// <param name="param2">Param2.</param>
		/// <param name="param3">Param3.</param>
		/// <param name="callback">Callback.</param>
		/// <typeparam name="T1">The 1st type parameter.</typeparam>
		/// <typeparam name="T2">The 2nd type parameter.</typeparam>
		/// <typeparam name="T3">The 3rd type parameter.</typeparam>
		public bool AssertCallback<T1, T2, T3>(bool expression, T1 param1, T2 param2, T3 param3, Action<T1, T2, T3> callback)
		{
			if (!expression)
			{
				KGDebug.Error("KGCore::AssertCallback called : " + param1);
				_asyncManager.QueueOnMainThread (() =>
					{
						if (callback != null) callback(param1, param2, param3);
					});
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Asserts the callback.
		/// </summary>
		/// <returns><c>true</c>, if callback was asserted, <c>false</c> otherwise.</returns>
		/// <param name="expression">If set to <c>true</c> expression.</param>
		/// <param name="param1">Param1.</param>
		/// <param name="param2">Param2.</param>
		/// <param name="param3">Param3.</param>
		/// <param name="param4">Param4.</param>
		/// <param name="callback">Callback.</param>
		/// <typeparam name="T1">The 1st type parameter.</typeparam>
		/// <typeparam name="T2">The 2nd type parameter.</typeparam>
		/// <typeparam name="T3">The 3rd type parameter.</typeparam>
		/// <typeparam name="T4">The 4th type parameter.</typeparam>
		public bool AssertCallback<T1, T2, T3, T4>(bool expression, T1 param1, T2 param2, T3 param3, T4 param4, Action<T1, T2, T3, T4> callback)
		{
			if (!expression)
			{
				KGDebug.Error("KGCore::AssertCallback called : " + param1);
				_asyncManager.QueueOnMainThread (() =>
					{
						if (callback != null) callback(param1, param2, param3, param4);
					});
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Asserts the callback.
		/// </summary>
		/// <returns><c>true</c>, if callback was asserted, <c>false</c> otherwise.</returns>
		/// <param name="expression">If set to <c>true</c> expression.</param>
		/// <param name="param1">Param1.</param>
		/// <param name="param2">Param2.</param>
		/// <param name="param3">Param3.</param>
		/// <param name="param4">Param4.</param>
		/// <param name="param5">Param5.</param>
		/// <param name="callback">Callback.</param>
		/// <typeparam name="T1">The 1st type parameter.</typeparam>
		/// <typeparam name="T2">The 2nd type parameter.</typeparam>
		/// <typeparam name="T3">The 3rd type parameter.</typeparam>
		/// <typeparam name="T4">The 4th type parameter.</typeparam>
		/// <typeparam name="T5">The 5th type parameter.</typeparam>
		public bool AssertCallback<T1, T2, T3, T4, T5>(bool expression, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, Midavex.Base.Action<T1, T2, T3, T4, T5> callback)
		{
			if (!expression)
			{
				KGDebug.Error("KGCore::AssertCallback called : " + param1);
				_asyncManager.QueueOnMainThread(
					() =>
					{
						if (callback != null) callback(param1,param2,param3, param4, param5);
					});
				return true;
			}
			return false;
		}
		#endregion
		
		#endregion
		
		#region Facebook
		
		private void HandleAction(NZResult arg1, KGFacebookProfile arg2)
		{
			
		}
		#endregion
		
		#region Login related
		private KGObnenixJS _obnenixJS;
		private KGLocalPlayer _localPlayer;
		private KGIdpProfile _account;
		private KGSessionData _authData;
		private Dictionary<string, object> _idpProfile;
		
		public Dictionary<string, object> playerErrorDic { get; set; }
		
		/// <summary>
		/// Gets a value indicating whether this instance is authorized.
		/// </summary>
		/// <value><c>true</c> if this instance is authorized; otherwise, <c>false</c>.</value>
		public bool isAuthorized { get { return _authData != null && _authData.IsValid() && _account != null; } }

		/// <summary>
		/// The local player.
		/// </summary>
		public KGLocalPlayer localPlayer { get { return _localPlayer; } }
		
		public KGIdpProfile account { get { return _account; } }
		public KGSessionData authData {get { return _authData; } }
		public Dictionary<string, object> idpProfile { get { return _idpProfile; } set { _idpProfile = value; } }
		public KGObnenixJS obnenixJS {get { return _obnenixJS; } }
		
		[MonoPInvokeCallback(typeof(Action<int>))]
		public static void ObnenixLogin_OnCreate(int result) {
			KGDebug.Verbose("ObnenixJS Created!");
			// Runs when the JS side reports that KGObnenixJS was created, and hands the stored
			// object to the action saved by CreateObnenix. It is static because native code can only
			// call static methods marked with MonoPInvokeCallback.
			instance.onCreateCallback(instance.obnenixJS);
		}
		
		/// <summary>
		/// When no KGObnenixJS exists yet, the action runs later from ObnenixLogin_OnCreate. When one
		/// already exists, it runs at once on the calling thread.
		/// </summary>
		public void CreateObnenix(Action<KGObnenixJS> action) {
			KGDebug.Verbose("CreateObnenix");
			onCreateCallback = action;
			if (_obnenixJS == null)
				_obnenixJS = new KGObnenixJS(KGSession.configuration.obnenixJavascriptKey, ObnenixLogin_OnCreate);
			else
				action(_obnenixJS);
		}
		
		#region Local Player Part
		
		/// <summary>
		/// Remove authData instance and authData/account in PersistentStorage if request
		/// </summary>
		/// <param name="persistent">If set to <c>true</c> - remove authData/account in PersistentStorage</param>
		private void RemoveAuthData(bool persistent)
		{
			// Clears the in-memory login state only. Persistent copies of the account and session
			// data are deleted only when persistent is true, so a later AutoLogin can still find
			// them when it is false.
			_account = null;
			_authData = null;
			_localPlayer = null;
			if (persistent) 
			{
				KGIdpProfile.RemovePersistentStorage();
				KGSessionData.RemovePersistentStorage();
			}
		}
		#endregion
		
		[MonoPInvokeCallback(typeof(Action<IntPtr>))]
		public static void ObnenixLogin_OnLogin(IntPtr ptr) {
			// The native side passes a pointer to a JSON string that must contain access_token and
			// refresh_token. The dictionary indexer throws if either key is missing.
			string jsonResult = Marshal.PtrToStringAuto(ptr);
			KGDebug.Verbose("[ObnenixLogin_OnLogin] received");
			Dictionary<string, object> content = KGJson.JsonToObject<Dictionary<string, object>>(jsonResult);

			string accessToken = (string)content["access_token"];
			string refreshToken = (string)content["refresh_token"];
			
			KGDebug.Debug("accessToken and refreshToken received");
			// Keeps the userId of the stored profile and replaces its tokens with the new ones.
			// This path is reached from AutoLogin's Obnenix branch, which only runs when a stored
			// profile existed.
			KGIdpProfile beforeProfile = KGIdpProfile.LoadFromPersistentStorage();
			KGIdpProfile obnenixAccount = KGIdpProfile.CreateObnenixAccount(beforeProfile.userId, accessToken, refreshToken);
			// autoLoginCallback is the static field that AutoLogin set before starting the manual
			// login, so the result of this login reaches the original caller of Start.
			requestMyProfile(obnenixAccount, autoLoginCallback);
		}
		
		/// <summary>
		/// Static because ObnenixLogin_OnLogin is static and cannot reach an instance field. Each
		/// manual Obnenix login overwrites it.
		/// </summary>
		static Action<NZResult, bool> autoLoginCallback;
		
		/// <summary>
		/// Fetching the profile checks that the access token works before the platform login. Login
		/// is then done with null session data, so the server issues a fresh zat. The bool passed
		/// to the callback is isAuthorized after the attempt.
		/// </summary>
		static void requestMyProfile(KGIdpProfile account, Action<NZResult, bool> callback) {
			KGObnenixRequest.RequestMyProfile(account.accessToken, true, (meResult, myProfile) => {
				if (!meResult.isSuccess) {
					if (callback != null) callback(meResult, false);
				} else {
					instance.ConnectAndUpdateInfodeskAndLogin(account, null, (loginResult) => {
						if (callback != null) callback(loginResult, instance.isAuthorized);
					}); 
				}
			});
		}
		
		/// <summary>
		/// Picks how to log in again from the stored account's idpCode. With no stored account the
		/// callback gets success and false, which means "no one to log in", not an error. A stored
		/// session data value of null is allowed and passed on as it is.
		/// </summary>
		private void AutoLogin(Action<NZResult, bool> callback) {
			KGIdpProfile account = KGIdpProfile.LoadFromPersistentStorage();
			KGSessionData authData = KGSessionData.LoadFromPersistentStorage();
			
			if (authData == null) KGDebug.Debug("AuthData missing");
			if (account == null) KGDebug.Debug("Account missing");

			if (account == null) {
				KGDebug.Debug("authData or account is null");
				callback(NZResult.Success(""), false);
			} else if (account.idpCode.Equals(KGIdpCode.Guest)) {
				// Guest accounts are rebuilt from a new device authentication, not from the stored
				// tokens. A failed device login reports code 1001.
				NZDeviceAuth.Login((isLoggedIn, userId, accessToken) => {
					if (isLoggedIn) {
						account = KGIdpProfile.CreateDeviceAccount(userId, accessToken);
						ConnectAndUpdateInfodeskAndLogin(account, authData, (loginResult) => {
							if (callback != null) callback(loginResult, instance.isAuthorized);
						});
					} else {
						if (callback != null) {
							NZResult result = new NZResult(NZResult.NZResultCode.NetworkFailure);
							callback(result, false);
						}
					}
				});
			} else if (account.idpCode.Equals(KGIdpCode.Obnenix)) {
				KGDebug.Debug("obnenix access token loaded");
				// Outside the editor, the Obnenix token is refreshed first. If that fails, the
				// player is sent through the interactive JS login and the result comes back
				// through autoLoginCallback. The return skips the editor path below.
				if (!NZSystemInternal.IsUnityEditor()) {
					KGObnenixRequest.RefreshAccessToken(account, authData, (result, newAccount) => {
						if (!result.isSuccess) {
							KGDebug.Debug("Obnenix Refresh Token Failed! Obnenix Manual Login.");
							CreateObnenix((jsObnenix) =>
							            {
								autoLoginCallback = callback;
								jsObnenix.SetOnLogin(ObnenixLogin_OnLogin);
								jsObnenix.ObnenixLogin();
							});
						} else requestMyProfile(newAccount, callback);
					});
					return;
				}
				// Editor path: try the stored access token, and if the profile request fails,
				// refresh the token once and retry with the new account and null session data.
				// Every outcome reports NZResult(200), so callers must read the bool flag to learn
				// whether the login took effect.
				KGObnenixRequest.RequestMyProfile(account.accessToken, (meTaskResult, myProfile) => {
					if (meTaskResult.isSuccess) {
						idpProfile = myProfile;
						ConnectAndUpdateInfodeskAndLogin(account, authData, (loginResult) => {
							if (callback != null) callback(new NZResult(200), instance.isAuthorized);
						}); 
					} else {
						KGObnenixRequest.RequestRefreshAccessToken(account, (refreshResult, newAccount) => {
							if (refreshResult.isSuccess) {
								KGObnenixRequest.RequestMyProfile(newAccount.accessToken, (meTaskResult2, myProfile2) => {
									if (meTaskResult2.isSuccess) {
										idpProfile = myProfile2;
										ConnectAndUpdateInfodeskAndLogin(newAccount, null, (loginResult) => {
											if (callback != null) callback(new NZResult(200), instance.isAuthorized);
										}); 
									} else callback(new NZResult(200), false);
								});
							} else callback(new NZResult(200), false);
						});
					}
				});
			} else if (account.idpCode.Equals(KGIdpCode.Facebook)) {
				// The result of AutoLoginFacebook is not checked. The platform login is attempted
				// with the stored account either way.
				KGFacebook.AutoLoginFacebook((result) => {
					ConnectAndUpdateInfodeskAndLogin(account, authData, (loginResult) => {
						if (callback != null) callback(loginResult, instance.isAuthorized);	
					});
				});
			} else {
				// Any other idpCode logs in directly with the stored account and session data.
				ConnectAndUpdateInfodeskAndLogin(account, authData, (loginResult) => {
					if (callback != null) callback(loginResult, instance.isAuthorized);	
				});
			}
		}
		
		public void Start(Action<NZResult, bool> callback) {

			// Closes any earlier session first, so Start can be called again to restart from a
			// clean connection.
			CloseSession(true);

			KGDebug.Verbose("KGCore::Start()");

			NZSystemInternal.GetLocaleData((countryCode)=>
			                               {
				// The first infodesk load always goes over HTTP, because SendRequest cannot choose
				// a transport until an infodesk exists.
				UpdateInfodeskViaHTTP((NZResult infodeskResult) =>
				                      {
					if (infodeskResult.isSuccess)
					{

						// Keeps only the notices the infodesk says should be shown, and works out
						// whether an update prompt is due for appLatestVersion.
						List<NZInfodesk.NZInfodeskNotice> needToPresentNotices = new List<NZInfodesk.NZInfodeskNotice>();
						foreach (NZInfodesk.NZInfodeskNotice infodeskNotice in infodesk.notices)
						{
							if (infodesk.ShouldPresentNotice(infodeskNotice)) needToPresentNotices.Add(infodeskNotice);
						}
						NZInfodesk.NZInfodeskAppUpdateStatus presentUpdateStatus = infodesk.ShouldPresentUpdate(infodesk.appUpdateStatus, infodesk.appLatestVersion );
						// Auto-login waits for the continuation, so notices and update prompts
						// always come before login. Marking notices and the update as read happens
						// only after the receiver calls the continuation.
						noticeCallback(needToPresentNotices, presentUpdateStatus, infodesk.marketUrl, () =>
						               {
							infodesk.WriteNoticeRead(needToPresentNotices);
							infodesk.WriteUpdateRead(infodesk.appLatestVersion);
							StartLogWarningSDK();
							AutoLogin(callback);
						});
					}
					else
					{
						callback(infodeskResult, false);
					}
				});
			});
			
		}
		
		/// <summary>
		/// On WSS the sequence is: open the session at configuration["sessionUrl"], reload the
		/// infodesk over it, show notices, call Login, then UpdateLocalPlayer. The final callback
		/// gets the local player result. The Open result is not checked before the infodesk
		/// request. On HTTPS it only calls Login and maps success to NZResult.Success("").
		/// </summary>
		internal void ConnectAndUpdateInfodeskAndLogin(KGIdpProfile account, KGSessionData authData, Action<NZResult> callback) {
			KGDebug.Verbose("KGCore::ConnectAndUpdateInfodeskAndLogin(" + account + ", " + authData + ")");
			// Dereferences _infodesk, so an infodesk must already be loaded, as Start and Resume
			// make sure.
			if (_infodesk.serverConnectionType == NZInfodesk.KGServerConnectionType.WSS) {
				string sessionServerUrl = (string)instance.configuration["sessionUrl"];
				_sessionConnection.Open(sessionServerUrl, (NZResult x) =>
				                        {
					KGDebug.Verbose("_sessionConnection.Open !!!");
					UpdateInfodesk((NZResult infodeskResult) =>
					               {
						if (infodeskResult.isSuccess)
						{
							
							List<NZInfodesk.NZInfodeskNotice> needToPresentNotices = new List<NZInfodesk.NZInfodeskNotice>();
							foreach (NZInfodesk.NZInfodeskNotice infodeskNotice in infodesk.notices)
							{
								if (infodesk.ShouldPresentNotice(infodeskNotice)) needToPresentNotices.Add(infodeskNotice);
							}
							NZInfodesk.NZInfodeskAppUpdateStatus presentUpdateStatus = infodesk.ShouldPresentUpdate(infodesk.appUpdateStatus, infodesk.appLatestVersion );
							noticeCallback(needToPresentNotices, presentUpdateStatus, infodesk.marketUrl, () =>
							               {
								infodesk.WriteNoticeRead(needToPresentNotices);
								infodesk.WriteUpdateRead(infodesk.appLatestVersion);
								StartLogWarningSDK();
								Login(account, authData, (loginResult) =>
								      {
									if (loginResult.isSuccess)
									{
										UpdateLocalPlayer((localPlayerResult) =>
										                  {
											KGDebug.Verbose("UpdateLocalPlayer" + localPlayerResult.ToString());
											if (callback!=null) callback(localPlayerResult);
										});
									}
									else
									{
										if (callback!=null) callback(loginResult);
									}
								});
								
							});
						}
						else
						{
							if (callback!=null) callback(infodeskResult);
						}
					});
				});
			}
			else
			{
				Login(account, authData, (loginResult) =>
				      {
					if (loginResult.isSuccess)
					{
						if (callback!=null) callback(NZResult.Success(""));
					}
					else
					{
						if (callback!=null) callback(loginResult);
					}
				});
			}
		}
		
		/// <summary>
		/// Linking flow used to attach a new account to a guest player. The callback gets the
		/// infodesk result first, and as the second value the local player result on success, the
		/// Connect result on failure, or null when the infodesk update fails.
		/// </summary>
		internal void ConnectAndUpdateInfodeskAndConnect(KGIdpProfile account, Action<NZResult, NZResult> callback) {
			KGDebug.Verbose("KGCore::ConnectAndUpdateInfodeskAndConnect(" + account + ")");
			string sessionServerUrl = (string)instance.configuration["sessionUrl"];
			_sessionConnection.Open(sessionServerUrl, (NZResult x) =>
			                        {
				UpdateInfodesk((NZResult infodeskResult) =>
				               {
					if (infodeskResult.isSuccess)
					{
						Connect(account, (connectResult) =>
						        {
							if (connectResult.isSuccess)
							{
								UpdateLocalPlayer( (localPlayerResult) =>
								                  {
									if (callback!=null) callback(infodeskResult, localPlayerResult);
								});
							}
							else
							{
								if (callback!=null) callback(infodeskResult, connectResult);
							}
						});
					}
					else
					{
						if (callback!=null) callback(infodeskResult, null);
					}
				});
			});
		}
		
		#region NZAuthApi
		private void Login(KGIdpProfile idpAccount, KGSessionData sessionAuthData, Action<NZResult> callback)
		{
			KGDebug.Verbose("KGCore::Login(" + idpAccount + ", " + sessionAuthData + ")");
			// Requires a valid account, but the session data may be null: AutoLogin and
			// requestMyProfile pass null to ask the server for a new zat.
			if (AssertCallback(idpAccount != null && idpAccount.IsValid(), new NZResult(NZResult.NZResultCode.InvalidParameter, "account is null"), callback)) return;
			
			NZSessionRequest request = NZSessionRequest.LoginRequest(idpAccount, sessionAuthData);
			
			SendRequest(request,
				(NZResult result, Dictionary<string, object> content) =>
				{
					try
					{
						if (result.isSuccess)
						{
							KGDebug.Debug("NZSessionRequest.LoginRequest Success");
							// The player dictionary must be present in a successful response. A
							// missing key or a failed cast throws into the catch below, which
							// turns it into code 4001.
							KGPlayer aPlayer = new KGPlayer((Dictionary<string, object>)content["player"]);
							if (aPlayer == null || string.IsNullOrEmpty(aPlayer.playerId))
							{
								if (callback != null) callback(new NZResult(NZResult.NZResultCode.ServerInvalidResponse));
								return;
							}

							// save account, zat
							_account = idpAccount;

							string zat = Convert.ToString(content["zat"]);
							long expiryTime = Convert.ToInt64(content["zatExpiryTime"]);
							// The new session data is built from the player id and the returned
							// zat and zatExpiryTime. It is saved together with the account, so
							// AutoLogin can reuse both after a restart.
							_authData = new KGSessionData(aPlayer.playerId, zat, expiryTime);
							_account.SaveToPersistentStorage();
							_authData.SaveToPersistentStorage();

							KGIdpProfile createdIdpProfile = null;
							
							KGDebug.Debug("KGCore::UpdateLocalPlayer: create IDP Profile");
							// The profile stored in the player depends on the account type. Obnenix
							// builds one from the tokens and the idpProfile dictionary set
							// earlier. Facebook and Guest reuse the account itself. Any other type
							// stores null.
							if (_account.idpCode.Equals(KGIdpCode.Obnenix))
							{
								createdIdpProfile = KGObnenixProfile.CreateCurrentIdpProfile(_account.accessToken, _account.refreshToken, idpProfile);
							}
							else if (_account.idpCode.Equals(KGIdpCode.Facebook))
								createdIdpProfile = instance.account;
							else if (_account.idpCode.Equals(KGIdpCode.Guest))
								createdIdpProfile = instance.account;

							((Dictionary<string, object>)content["player"]).Add("idpProfile", createdIdpProfile);
							((Dictionary<string, object>)content["player"]).Add("isOnline", true);

							// Both keys are added to the response's player dictionary before
							// KGLocalPlayer is built from it. Add throws if the server already
							// sent either key, and the catch reports that as 4001.
							_localPlayer = new KGLocalPlayer((Dictionary<string, object>)content["player"]);
							
							KGDebug.Debug("KGCore::Login local player : " + _localPlayer);
							
							// The timers start only after _account and _authData are set, because
							// their callbacks check isAuthorized and would stop themselves
							// otherwise.
							StartHeartbeat();
							StartRefreshZat();
							if (!NZInfodesk.currentInfodesk.hasStopAutoRefreshInfodesk) StartRefreshInfodesk();
							SendSocialPush();
							
							KGDebug.Debug("KGCore::Login result : " + result);
						}
						else
						{
							// Stored credentials are deleted only for codes 401 and 406. Other
							// failures clear memory but keep storage, so a later AutoLogin can
							// retry with them.
							RemoveAuthData(result.code == 401 || result.code == 406);
							CloseSession();
							
							// For 461 the whole response is kept in playerErrorDic. For 463 only
							// its player entry is kept, and only when that entry exists.
							if (result.code == 461) playerErrorDic = content;
							if (result.code == 463) {
								if (content.ContainsKey("player"))
									playerErrorDic = (Dictionary<string, object>)content["player"];
							}
							
							KGDebug.Error("KGCore::Login result : " + result);
						}
					}
					catch (Exception exception)
					{
						KGDebug.Exception(exception);
						result = new NZResult(NZResult.NZResultCode.ClientException, exception.ToString());
					}
					
					// The callback is always called exactly once, with the server result, or with
					// 4001 if anything above threw.
					if (callback != null) callback(result);
				});
		}
		
		private void Connect(KGIdpProfile after, Action<NZResult> callback)
		{
			KGDebug.Verbose("KGCore::Connect(" + after.idpCode + ")");

			// _localPlayer must be set, because its profile is read before any check. Only a guest
			// account may be linked: other accounts are answered with 4000 through AssertCallback.
			KGIdpProfile before = _localPlayer.idpProfile;
			KGDebug.Debug(before != null ? before.ToString() : "null");
			if (AssertCallback(before != null && before.IsValid(), new NZResult(NZResult.NZResultCode.InvalidParameter, "account is null"), callback)) return;
			if (AssertCallback(before.idpCode == KGIdpCode.Guest, new NZResult(NZResult.NZResultCode.InvalidParameter, "current account != guest"), callback)) return;
			
			NZSessionRequest request = NZSessionRequest.ConnectRequest(after);
			
			SendRequest(request,
				(NZResult result, Dictionary<string, object> content) =>
				{
					try
					{
						if (result.isSuccess)
						{
							// On success only the account is replaced and saved. The session data
							// and local player stay as they are until UpdateLocalPlayer refreshes
							// them.
							_account = after;
							_account.SaveToPersistentStorage();
						}
						
						KGDebug.Error("KGCore::Connect result : " + result);
					}
					catch (Exception exception)
					{
						KGDebug.Exception(exception);
						result = new NZResult(NZResult.NZResultCode.ClientException, exception.ToString());
					}
					
					if (callback != null) callback(result);
				});
		}

		internal void Logout(Action<NZResult> callback)
		{
			KGDebug.Verbose("KGCore::Logout()");

			// Both account and session data must be valid, otherwise the callback gets 3002 and no
			// request is sent.
			if (AssertCallback(_account != null && _account.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			if (AssertCallback(_authData != null && _authData.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			
			NZSessionRequest request = NZSessionRequest.ZATLogoutRequest(_authData);
			
			SendRequest(request,
				(NZResult result, Dictionary<string, object> content) =>
				{
					try
					{
						if (result.isSuccess)
						{
							// Only a confirmed logout deletes the stored credentials and closes
							// the session. On failure the player stays logged in locally.
							RemoveAuthData(true);
							CloseSession();
							
							KGDebug.Debug("KGCore::Logout result : " + result);
						}
						else
						{
							KGDebug.Error("KGCore::Logout result : " + result);
						}
					}
					catch (Exception exception)
					{
						KGDebug.Exception(exception);
						result = new NZResult(NZResult.NZResultCode.ClientException, exception.ToString());
					}
					
					if (callback != null) callback(result);
				});
		}

		/// <summary>
		/// Same checks and cleanup as Logout. A successful account removal wipes stored
		/// credentials, so AutoLogin finds no account afterwards.
		/// </summary>
		internal void Unregister(Action<NZResult> callback)
		{
			KGDebug.Verbose("KGCore::Unregister()");

			if (AssertCallback(_account != null && _account.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			if (AssertCallback(_authData != null && _authData.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			
			NZSessionRequest request = NZSessionRequest.UnregisterRequest(_authData);
			
			SendRequest(request,
				(NZResult result, Dictionary<string, object> content) =>
				{
					try
					{
						if (result.isSuccess)
						{
							RemoveAuthData(true);
							CloseSession();
							KGDebug.Debug("KGCore::Unregister result : " + result);
						}
						else
						{
							KGDebug.Error("KGCore::Unregister result : " + result);
						}
					}
					catch (Exception exception)
					{
						KGDebug.Exception(exception);
						result = new NZResult(NZResult.NZResultCode.ClientException, exception.ToString());
					}
					
					if (callback != null) callback(result);
				});
		}

		public void CancelUnregister(string playerId, Action<NZResult> callback)
		{
			KGDebug.Verbose("KGCore::CancelUnregister()");
			
			// Posts straight to a fixed open-API path, bypassing SendRequest, so it works without
			// a loaded infodesk or an open session. The playerId comes from the caller, not from
			// _localPlayer.
			string urlString = instance.configuration.openApiUrl + "/service/v3/player/cancelForRemove";
			
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["appId"] = instance.configuration.appId;
			body["appSecret"] = instance.configuration.appSecret;
			
			// playerId and zat are sent only when present. After a removal the zat is usually
			// gone, leaving the app credentials and the player id.
			if (!string.IsNullOrEmpty(playerId)) body["playerId"] = playerId;
			if (instance.authData != null && !string.IsNullOrEmpty(instance.authData.zinnyAccessToken)) body["zat"] = instance.authData.zinnyAccessToken;
			
			Dictionary<string, object> header = new Dictionary<string, object>();
			
			// The dictionary named body goes in the argument slot that SendRequestOnHttp uses for
			// its parameters, and the empty header dictionary goes in the slot used there for
			// request.body. The callback is invoked without a null check.
			NZWWW.Request (urlString, NZWWW.NZHttpMethod.Post, body, header, false, (NZResult result, Dictionary<string, object> contents) =>
			               {
				KGDebug.Verbose ("NZWWW.Request - " + result);
				callback (result);
			});
		}

		public void Resume(Action<NZResult> callback)
		{
			KGDebug.Verbose("KGCore::Resume()");
			
			// With no account, or no valid login, there is nothing to restore, and the callback
			// gets code 200 at once. This branch calls the callback without a null check.
			if (account == null || instance.isAuthorized==false)
			{
				callback(new NZResult(200, ""));
			}
			else
			{
				// Device accounts get a new device authentication before reconnecting. Every other
				// account reconnects with the account and session data already in memory.
				if (account.idpCode.Equals(KGIdpProfile.NZIdpCode.Device))
				{
					NZDeviceAuth.Login((bool isLogin, string userId, string accessToken)=>
					{
						if(isLogin)
						{							
							_account = KGIdpProfile.CreateDeviceAccount(userId, accessToken);
							ConnectAndUpdateInfodeskAndLogin(_account, _authData, (result) =>
							{
								if (result.isSuccess)
								{
									KGDebug.Debug("KGCore::Resume result : " + result);
								}
								else
								{
									KGDebug.Error("KGCore::Resume result : " + result);
								}
								
								if (callback != null) callback(result);
							});
						}
						else
						{
							NZResult result = new NZResult(NZResult.NZResultCode.NetworkFailure);
							if (result.isSuccess)
							{
								KGDebug.Debug("KGCore::Resume result : " + result);
							}
							else
							{
								KGDebug.Error("KGCore::Resume result : " + result);
							}
							
							if (callback != null) callback(result);
						}
					});

				}
				else
				{
					ConnectAndUpdateInfodeskAndLogin(_account, _authData, (result) =>
					{
						if (result.isSuccess)
						{
							KGDebug.Debug("KGCore::Resume result : " + result);
						}
						else
						{
							KGDebug.Error("KGCore::Resume result : " + result);
						}
						
						if (callback != null) callback(result);
					});
				}
			}
		}
		
		/// <summary>
		/// Requires a valid account and session data, otherwise 3002. It replaces _localPlayer from
		/// the server's player data and rebuilds its profile the same way Login does.
		/// </summary>
		private void UpdateLocalPlayer(Action<NZResult> callback)
		{
			if (AssertCallback(account != null && account.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			if (AssertCallback(authData != null && authData.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			
			NZSessionRequest request = NZSessionRequest.LocalPlayerRequest(_authData);
			
			SendRequest(request,
				(NZResult result, Dictionary<string, object> content) =>
				{
					try
					{
						// content["player"] is read before the success check, so a failed response
						// without a player entry ends in the catch and reports 4001 instead of the
						// server's code.
						KGDebug.Debug("KGCore::UpdateLocalPlayer result : " + content["player"]);
						
						if (result.isSuccess)
						{
							KGIdpProfile createdIdpProfile = null;

							KGDebug.Debug("KGCore::UpdateLocalPlayer: create IDP Profile");
							if (_account.idpCode.Equals(KGIdpCode.Obnenix)) {
								createdIdpProfile = KGObnenixProfile.CreateCurrentIdpProfile(_account.accessToken, _account.refreshToken, idpProfile);
							}
							else if (_account.idpCode.Equals(KGIdpCode.Facebook))
								createdIdpProfile = instance.account;
							else if (_account.idpCode.Equals(KGIdpCode.Guest))
								createdIdpProfile = instance.account;
							
							((Dictionary<string, object>)content["player"]).Add("idpProfile", createdIdpProfile);
							((Dictionary<string, object>)content["player"]).Add("isOnline", true);
							
							_localPlayer = new KGLocalPlayer((Dictionary<string, object>)content["player"]);

							KGDebug.Debug("KGCore::UpdateLocalPlayer local player : " + _localPlayer);
						}
						
						callback(result);
					}
					catch (Exception exception)
					{
						KGDebug.Exception(exception);
						result = new NZResult(NZResult.NZResultCode.ClientException, exception.ToString());
						callback(result);
					}
				});
		}
		#endregion
		#endregion

		#region Social Push
		/// <summary>
		/// Swap function for Shuffling social push list of players
		/// </summary>
		/// <param name="playerIds">Player identifier list.</param>
		/// <param name="indexA">Index a.</param>
		/// <param name="indexB">Index b.</param>
		private void Swap(List<string> playerIds, int indexA, int indexB)
		{
			string temp = playerIds[indexA];
			playerIds[indexA] = playerIds[indexB];
			playerIds[indexB] = temp;
		}

		/// <summary>
		/// Random the player identifiers from friends.
		/// </summary>
		/// <returns>The player identifiers from friends.</returns>
		/// <param name="players">Players.</param>
		/// <param name="receiverCount">Receiver count.</param>
		private List<string> RandomPlayerIdsFromFriends(List<KGPlayer> players, int receiverCount)
		{
			// Copies the friends' ids into a list, shuffles it in place with Swap, and keeps the
			// first receiverCount entries. With 5 friends and receiverCount 3 it returns 3 ids.
			// With receiverCount 10 it returns all 5. With receiverCount 0 it returns an empty
			// list.
			List<string> playerIds = new List<string> ();
			foreach (KGPlayer player in players) {
				KGDebug.Debug("friend playerId : " + player.playerId);
				playerIds.Add (player.playerId);
			}
			// Shuffle
			var rng = new System.Random ();
			int numPlayers = players.Count;
			for (int i = 0; i < numPlayers; ++i) {
				int r = rng.Next(i, numPlayers);
				Swap(playerIds, i, r);
			}
			if (receiverCount < playerIds.Count) return playerIds.GetRange (0, receiverCount);
			
			return playerIds;
		}

		/// <summary>
		/// Sends the social push.
		/// </summary>
		private void SendSocialPush()
		{
			// Runs right after Login sets _account, so in practice only Obnenix accounts go on to
			// send a push.
			if (_account != null && _account.idpCode != KGIdpCode.Obnenix) return;

			string message = NZInfodesk.currentInfodesk.socialPushMessage;
			if (string.IsNullOrEmpty(message)) return;
			// The receiver count is read only after its key is confirmed, so a missing setting
			// skips the push instead of sending to a default number of friends.
			if (NZInfodesk.currentInfodesk.ContainsKey("socialPushReceiverCount") == false) return;
			int receiverCount = NZInfodesk.currentInfodesk.socialPushReceiverCount;
			KGDebug.Debug("socialPushMessage : " + message + ", count : " + receiverCount);
			_asyncManager.RunAsync(            
			() =>
			{
				// Loads the friend list on the async manager. The push is sent only if the session
				// is open at that moment, and no callback is given, so results and load failures
				// are only logged.
				KGPlayer.LoadFriendPlayers ((result, players) => {
					if (result.isSuccess) {
						// Get the player identifiers from friends
						List<string> playerIds = RandomPlayerIdsFromFriends (players, receiverCount);
						
						NZSessionRequest request = NZSessionRequest.PushRequest(playerIds, "KGUnity3", message);
						if (_sessionConnection.IsOpened())
							_sessionConnection.Send(request, null);
					}
					else {
						KGDebug.Debug("LoadRegisteredFriendProfiles failed.. in SendSocialPush");
					}
				});
			});
		}
		#endregion

		#region Infodesk
		private NZInfodesk _infodesk;
		public NZInfodesk infodesk { get { return _infodesk; } }
		private void UpdateInfodeskViaHTTP(Action<NZResult> callback) {
			KGDebug.Verbose ("KGCore::UpdateInfodeskViaHTTP");

			// Checks every value that goes into the query string. The first missing value is
			// reported as 4000 naming it, and no request is made.
			if (AssertCallback(!string.IsNullOrEmpty(instance.configuration.infodeskUrl), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid infodeskUrl"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(instance.configuration.appId), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid appId"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(instance.configuration.appVersion), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid appVersion"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(NZUnity.sdkVersion), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid sdkVersion"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.os), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid os"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(instance.configuration.market), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid market"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.languageCode), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid languageCode"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.deviceId), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid deviceId"), callback)) return;

			// Builds the GET URL from infodeskUrl and seven query values, each appended as it is.
			StringBuilder sb = new StringBuilder(instance.configuration.infodeskUrl);
			sb.Append("?appId="    + instance.configuration.appId);
			sb.Append("&appVer="   + instance.configuration.appVersion);
			sb.Append("&sdkVer="   + NZUnity.sdkVersion);
			sb.Append("&os="       + NZSystemInternal.instance.os);
			sb.Append("&market="   + instance.configuration.market);
			sb.Append("&lang="     + NZSystemInternal.instance.languageCode);
			sb.Append("&deviceId=" + NZSystemInternal.instance.deviceId);
			
			KGDebug.Debug("Infodesk url : " + sb.ToString());
			NZWWW.Request (sb.ToString(), NZWWW.NZHttpMethod.Get, null, null, false, (NZResult result, Dictionary<string, object> contents) => {
				if (result.isSuccess) {
					// A non-null content replaces _infodesk before the status is checked, so a
					// response with an error status can still update the settings.
					if (contents["content"] != null) {
						if (_infodesk != null) _infodesk = null;
						_infodesk = new NZInfodesk((Dictionary<string, object>)contents["content"]);
					}
					// The returned result comes from the response's status and desc fields, for
					// example status 200 with desc "OK" gives NZResult(200, "OK"). A response
					// without status becomes 2003, and a failed HTTP request becomes 1001.
					if (contents.ContainsKey("status")) {
						result = new NZResult(Convert.ToInt32(contents["status"]), (string)contents["desc"]);
						KGDebug.Debug("KGCore::UpdateInfodesk result : " + result);
					}
					else {
						result = new NZResult(NZResult.NZResultCode.ServerInvalidResponse);
						KGDebug.Error("KGCore::UpdateInfodesk result : " + result);
					}
				}
				else {
					result = new NZResult(NZResult.NZResultCode.NetworkFailure, "Infodesk request fail");
					KGDebug.Error("KGCore::UpdateInfodesk result : " + result);
				}
				if (callback != null) callback(result);
			});
		}
		/// <summary>
		/// Reloads the infodesk through SendRequest, which routes on the current infodesk's
		/// connection type. Unlike the HTTP version, the whole response content becomes the new
		/// NZInfodesk. A failure keeps the old one.
		/// </summary>
		private void UpdateInfodesk(Action<NZResult> callback) {
			KGDebug.Verbose("KGCore::UpdateInfodesk");

			if (AssertCallback(!string.IsNullOrEmpty(instance.configuration.appId), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid appId"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(instance.configuration.appVersion), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid appVersion"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(NZUnity.sdkVersion), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid sdkVersion"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.os), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid os"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(instance.configuration.market), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid market"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.languageCode), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid languageCode"), callback)) return;
			if (AssertCallback(!string.IsNullOrEmpty(NZSystemInternal.instance.deviceId), new NZResult(NZResult.NZResultCode.InvalidParameter, "invalid deviceId"), callback)) return;
			
			NZSessionRequest request = NZSessionRequest.InfodeskRequest();
			
			SendRequest(request,
				(NZResult result, Dictionary<string, object> content) =>
				{
					if (result.isSuccess)
					{
						if (_infodesk != null)
							_infodesk = null;
						_infodesk = new NZInfodesk(content);
						KGDebug.Debug("KGCore::UpdateInfodesk result : " + result);
					}
					else
					{
						
						KGDebug.Error("KGCore::UpdateInfodesk result : " + result);
					}
					
					if (callback != null) callback(result);
					
				});
		}
		#endregion

		#region Timer related

		#region Heart Beat

		/// <summary>
		/// Reset to 1 by each StartHeartbeat and sent with every heartbeat. The interval fields
		/// keep the values read when each timer last started.
		/// </summary>
		private long _heartbeatSequence;
		private float _heartbeatInterval;
		private float _pingInterval;
		private float _refreshZatInterval;
		private float _refreshInfodeskInterval;

		/// <summary>
		/// Stops any running heartbeat, so calling this twice never leaves two timers. The interval
		/// is in seconds, and a value of 0 or less starts no timer.
		/// </summary>
		private void StartHeartbeat()
		{
			StopHeartbeat();

			_heartbeatSequence = 1L;
			_heartbeatInterval = heartbeatIntervalFromInfodesk;
			if (_heartbeatInterval > 0f) 
			{
				KGDebug.Debug("KGCore::StartHeartbeat heartbeatInterval(" + _heartbeatInterval + ")");
				if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StartHeartbeat(_heartbeatInterval);
			}
		}

		private void StopHeartbeat()
		{
			KGDebug.Debug("KGCore::StopHeartbeat");
			if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StopHeartbeat();
		}

		internal void SendHeartbeat()
		{
			// Called by the controller timer. Once the login is gone it stops the timer instead of
			// sending anything.
			if (isAuthorized == false)
			{
				StopHeartbeat();
			}
			else
			{
				// Heartbeats are sent on WSS, and on HTTPS only when the infodesk enables HTTP
				// heartbeats. The interval goes back to milliseconds, so 120 seconds is sent as
				// 120000.
				if (_infodesk.serverConnectionType == NZInfodesk.KGServerConnectionType.WSS ||
				    (_infodesk.serverConnectionType == NZInfodesk.KGServerConnectionType.HTTPS && _infodesk.isUseHttpHeartbeat)) {
					NZSessionRequest heartbeat = NZSessionRequest.HeartbeatRequest(_authData, _heartbeatSequence, (long)(_heartbeatInterval * 1000));
					SendRequest(heartbeat, null);
				}

				// Refreshes the zat when it expires within the next 1,200,000 ms (20 minutes). If
				// expiryTime is 15 minutes ahead, the refresh runs. If it is 30 minutes ahead,
				// nothing happens until a later beat.
				long time = NZDateTime.GetMilliSeconds(DateTime.UtcNow) + 1200000L;
				if (time > _authData.expiryTime) RefreshZAT(null);

			}
		}

		#endregion

		#region Ping
		private void StartPing()
		{
			StopPing();

			// Unlike the other timers, the ping interval is fixed at 5 seconds and not read from
			// the infodesk.
			_pingInterval = (float)(5);
			if (_pingInterval > 0f) 
			{
				KGDebug.Debug("KGCore::StartPing pingInterval(" + _pingInterval + ")");
				if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StartPing(_pingInterval);
			}
		}

		private void StopPing()
		{
			KGDebug.Debug("KGCore::StopPing");
			if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StopPing();
		}

		internal void SendPing()
		{
			if (isAuthorized == false)
			{
				StopPing();
			}
			else
			{
				// The connection check runs on the async manager, and a closed session triggers
				// Resume back on the main thread, with no callback, to reconnect and log in again.
				_asyncManager.RunAsync(
				() =>
				{
					KGDebug.Enter("KGCore::SendPing");

					if (_sessionConnection.IsOpened()==false)
					{
						RunOnMainThread(
						        () =>
						        {
							Resume( null );
						});
					}
				});
			}
		}
		#endregion

		#region RefreshZAT
		private void StartRefreshZat()
		{
			StopRefreshZat();

			// The interval comes from zatRefreshInterval in seconds. When the infodesk has none,
			// the only refresh left is the expiry check in SendHeartbeat.
			_refreshZatInterval = refreshZatIntervalFromAppOption;
			if (_refreshZatInterval > 0f) 
			{
				KGDebug.Debug("KGCore::StartRefreshZat refreshZatInterval(" + _refreshZatInterval + ")");
				if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StartRefreshZat(_refreshZatInterval);
			}
		}
		
		private void StopRefreshZat()
		{
			KGDebug.Debug("KGCore::StopRefreshZat");
			if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StopRefreshZat();
		}

		/// <summary>
		/// Target of the zat refresh timer. It stops the timer once the login is gone, and
		/// otherwise refreshes with no callback.
		/// </summary>
		internal void RefreshZinnyAccessToken() 
		{
			if (isAuthorized == false)
			{
				StopRefreshZat();
			}
			else
			{
				RefreshZAT(null);
			}
		}
		#endregion

		#region RefreshInfodesk
		private void StartRefreshInfodesk()
		{
			StopRefreshInfodesk();
			
			// A result of 0 disables the timer. Login skips this call when the infodesk sets
			// hasStopAutoRefreshInfodesk.
			_refreshInfodeskInterval = refreshInfodeskIntervalFromAppOption;
			if (_refreshInfodeskInterval > 0f) 
			{
				KGDebug.Debug("KGCore::StartRefreshInfodesk refreshInfodeskInterval(" + _refreshInfodeskInterval + ")");
				if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StartRefreshInfodesk(_refreshInfodeskInterval);

			}
		}
		
		private void StopRefreshInfodesk()
		{
			KGDebug.Debug("KGCore::StopRefreshInfodesk");
			if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StopRefreshInfodesk();
		}
		
		internal void RefreshInfodesk()
		{
			if (isAuthorized == false)
			{
				StopRefreshInfodesk();
			}
			else
			{
				// A heartbeat goes out first under the same condition as SendHeartbeat, then the
				// infodesk is reloaded over HTTP, not over the session.
				if (_infodesk.serverConnectionType == NZInfodesk.KGServerConnectionType.WSS ||
				    (_infodesk.serverConnectionType == NZInfodesk.KGServerConnectionType.HTTPS && _infodesk.isUseHttpHeartbeat)) {
					NZSessionRequest heartbeat = NZSessionRequest.HeartbeatRequest(_authData, _heartbeatSequence, (long)(_heartbeatInterval * 1000f));
					SendRequest(heartbeat, null);
				}

				UpdateInfodeskViaHTTP((result) =>
				                      {
					if (result.isSuccess)
					{
						
						List<NZInfodesk.NZInfodeskNotice> needToPresentNotices = new List<NZInfodesk.NZInfodeskNotice>();
						foreach (NZInfodesk.NZInfodeskNotice infodeskNotice in infodesk.notices)
						{
							if (infodesk.ShouldPresentNotice(infodeskNotice)) needToPresentNotices.Add(infodeskNotice);
						}
						NZInfodesk.NZInfodeskAppUpdateStatus presentUpdateStatus = infodesk.ShouldPresentUpdate(infodesk.appUpdateStatus, infodesk.appLatestVersion );
						
						// Uses refreshInfodeskListener, not noticeCallback. The refresh timer is
						// restarted only from this continuation, and on a failed reload the
						// listener is not called at all.
						refreshInfodeskListener(needToPresentNotices, presentUpdateStatus, infodesk.marketUrl, () =>
						                        {
							infodesk.WriteNoticeRead(needToPresentNotices);
							infodesk.WriteUpdateRead(infodesk.appLatestVersion);
							StartRefreshInfodesk();
						});
					
					}
				});
			}
		}
		#endregion
		
		#region Refresh ZAT
		/// <summary>
		/// Requires valid account and session data, otherwise 3002. On success the zat and expiry
		/// in the current _authData are replaced and saved. A failure is handled by its code.
		/// </summary>
		internal void RefreshZAT(Action<NZResult> callback)
		{
			if (AssertCallback(account != null && account.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
			if (AssertCallback(authData != null && authData.IsValid(), new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;

			NZSessionRequest request = NZSessionRequest.ZATRefreshRequest(_authData);
			
			SendRequest(request,
				(NZResult result, Dictionary<string, object> content) =>
				{
					try
					{
						if (result.isSuccess)
						{
							// refresh ZAT success case
							KGDebug.Debug("Before refresh zat");
							_authData.zinnyAccessToken = Convert.ToString(content["zat"]);
							_authData.expiryTime = Convert.ToInt64(content["zatExpiryTime"]);
							KGDebug.Debug("After refresh zat");
							
							_authData.SaveToPersistentStorage();

							KGDebug.Debug("KGCore::RefreshZAT result : " + result);
						}
						else
						{
							KGDebug.Error("KGCore::RefreshZAT result : " + result);
							
							// Code 406 triggers a full login with the stored account and session
							// data. Only a failure of that login clears the stored credentials and
							// closes the session.
							if (result.code == 406)
							{
								// refresh zat fail because zat expiry case by timer manager handling
								// to obnenix login -> login all case
								// next time, subscribe API call or auto login case -> each case handling zat expire case
								// no action for next zat first request case
								NZSessionRequest idpLoginRequest = NZSessionRequest.LoginRequest(_account, _authData);
								SendRequest(idpLoginRequest,
								            (NZResult idpLoginResult, Dictionary<string, object> idpLoginContent) =>
								            {
									if (idpLoginResult.isSuccess)
									{
										_authData.zinnyAccessToken = Convert.ToString(idpLoginContent["zat"]);
										_authData.expiryTime = Convert.ToInt64(idpLoginContent["zatExpiryTime"]);
										_authData.SaveToPersistentStorage();
									}
									else
									{
										RemoveAuthData(true);
										CloseSession();
									}
								});
							}
							else if (result.code == 400 || result.code == 500 /** Time out */ || result.code == 503 /** NZResultServiceUnavailable */)
							{
								KGDebug.Debug("RefreshZAT() will be called after heartbeat timer");
							}
							else
							{
								RemoveAuthData(true);
								CloseSession();
							}
						}
					}
					catch (Exception exception)
					{
						KGDebug.Exception(exception);
						result = new NZResult(NZResult.NZResultCode.ClientException, exception.ToString());
					}
					
					// The zat refresh timer restarts after every outcome, success, failure or
					// exception, and before the callback runs.
					StartRefreshZat();

					if (callback != null) callback(result);
					
				});
		}
		#endregion
		
		#region Log SDK Warning Alert
		private string _logWarningSDKString;
		private int _logWarningSDKLevel;
		
		/// <summary>
		/// Nothing happens unless the running SDK version equals the one the infodesk flags. Level
		/// 0 hands the warning to a repeating controller timer. Any other matching level logs it
		/// once through LogWarningSDK.
		/// </summary>
		private void StartLogWarningSDK()
		{
			StopLogWarningSDK();

			_logWarningSDKLevel = logWarningSDKLevelFromSdkOption;
			_logWarningSDKString = logWarningSDKVersionFromSdkOption;
			string sdkVersionString = NZUnity.sdkVersion;
			
			if (sdkVersionString == _logWarningSDKString)
			{
				if (_logWarningSDKLevel == 0)
				{
					KGDebug.Debug("KGCore::StartLogWarningSDK ()");
					if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StartLogWarningSDK();
				}
				else
				{
					LogWarningSDK();
				}
			}
		}
		
		private void StopLogWarningSDK()
		{
			KGDebug.Debug("KGCore::StopLogWarningSDK");
			if (NZUnity.instance.controller!=null) NZUnity.instance.controller.StopLogWarningSDK();
		}
		
		/// <summary>
		/// Called once by StartLogWarningSDK, or repeatedly by the controller timer when the level
		/// is 0. It only writes an error log.
		/// </summary>
		internal void LogWarningSDK()
		{
			KGDebug.Error ("The current MelvaVioDK version is dangerous.\\nPlease update the SDK to the latest version.");
		}
		#endregion
		#endregion
	}
}
