/*
 * KGSession is a static front for the shared NZCore instance: login, logout, unregister, lifecycle
 * and state reads all forward to NZCore.instance, some wrapping the callback on the way. Device
 * login first obtains credentials from NZDeviceAuth, then follows the same Authorize path as
 * Login. Online push listeners are wrapped in adapters that drop the uri, and listenerPair keeps
 * each adapter so the exact delegate can later be removed from the session connection.
 */
using Midavex.Impl.Internal;
using System;
using System.Collections.Generic;
using KGDebug = Midavex.Base.KGDebug;

#pragma warning disable 162

namespace Midavex.Impl
{
    public sealed class KGSession
    {
        [ResponseId("response")]
        public static void Request(string uri, Dictionary<string, object> header, Dictionary<string, object> body, long timeOut, Action<NZResult, Dictionary<string, object>> callback)
        {
            // Only a null or empty uri is turned away; header and body go into the request as
            // given, and the raw response content goes straight to callback.
            if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(uri), new NZResult(NZResult.NZResultCode.InvalidParameter, "request is null"), null, callback))
                return;

            var request = new NZSessionRequest(uri, "", header, body);
            NZCore.instance.SendRequest(request, callback);
        }

        /// <summary>
        /// Maps each caller's listener to the adapter actually registered, since removal needs the
        /// same delegate that was added; created on first registration.
        /// </summary>
        private static Dictionary<Action<Dictionary<string, object>>, Action<string, Dictionary<string, object>>> listenerPair { get; set; }

        public static void RegisterOnlinePushListener(Action<Dictionary<string, object>> listener)
        {
            if (listenerPair == null)
                listenerPair = new Dictionary<Action<Dictionary<string, object>>, Action<string, Dictionary<string, object>>>();

            // The adapter drops the uri, so callers receive only the message.
            var a = new Action<string, Dictionary<string, object>>((uri, message) =>
            {
                listener(message);
            });
            Action<string, Dictionary<string, object>> previous;
            // Registering the same listener again first removes its earlier adapter, so it is
            // never attached twice; delegates with the same target and method count as one key. A
            // null listener throws ArgumentNullException from this lookup.
            if (listenerPair.TryGetValue(listener, out previous))
                NZCore.instance.sessionConnection.RemoveOnlinePushListener(previous);
            listenerPair[listener] = a;

            NZCore.instance.sessionConnection.AddOnlinePushListener(a);
        }

        /// <summary>
        /// Does nothing for a null listener or one that was never registered.
        /// </summary>
        public static void UnregisterOnlinPushListener(Action<Dictionary<string, object>> listener)
        {
            Action<string, Dictionary<string, object>> a;
            if (listenerPair == null || listener == null || !listenerPair.TryGetValue(listener, out a))
                return;
            listenerPair.Remove(listener);
            NZCore.instance.sessionConnection.RemoveOnlinePushListener(a);
        }

		public static KGIdpProfile account
		{
            get { return NZCore.instance.account; }
		}

        public static KGIdpProfile idpAccount
        {
            get { return NZCore.instance.account; }
        }

		/// <summary>
		/// When authData is absent or holds no token, NZClientLog.GetZatFailed is called and null
		/// is returned.
		/// </summary>
		public static string accessToken
        {
			get {
				String ret = null;
				if(NZCore.instance.authData != null)
					ret = NZCore.instance.authData.zinnyAccessToken;
				if (ret == null)
					NZClientLog.GetZatFailed();
				return ret;
			}
		}

        public static bool isLoggedIn
        {
            get { return NZCore.instance.isAuthorized; }
        }

        public static void DeviceLogin(Action<NZResult> callback)
        {
            // On success the device user id and token become a device account that goes through
            // Authorize; on failure the callback gets IdpAuthFailure.
            NZDeviceAuth.Login((isLogin, userId, accessToken) =>
            {
                if (isLogin)
                {
                    KGIdpProfile account = KGIdpProfile.CreateDeviceAccount(userId, accessToken);
                    Authorize(account, callback);
                }
                else
                {
                    KGDebug.Error("Device Login Fail.");
                    if (callback != null)
                        callback(new NZResult(NZResult.NZResultCode.IdpAuthFailure, "Device login fail"));
                }
            });
        }

        public static void Login(KGIdpProfile idpAccount, Action<NZResult> callback)
        {
            Authorize(idpAccount, callback);
        }

        public static void Connect(KGIdpProfile idpAccount, Action<NZResult> callback)
        {
            // Reports the infodesk failure when that step fails, otherwise the connect result.
            NZCore.instance.ConnectAndUpdateInfodeskAndConnect(idpAccount, (infodeskResult, connectResult) =>
            {
                if (callback != null)
                    callback(infodeskResult.isSuccess ? connectResult : infodeskResult);
            });
        }

        public static void Logout(Action<NZResult> callback)
        {
            NZCore.instance.Logout(callback);
        }

		/// <summary>
		/// When a session is already authorized, NZClientLog.HasPrevLoginData is told about the new
		/// account before the login starts.
		/// </summary>
		public static void Authorize(KGIdpProfile account, Action<NZResult> callback)
        {
            if (isLoggedIn)
                NZClientLog.HasPrevLoginData(account);

            NZCore.instance.ConnectAndUpdateInfodeskAndLogin(account, null, (loginResult) =>
            {
                if (callback != null)
                    callback(loginResult);
            });
        }

        /// <summary>
        /// Makes the same call as Logout.
        /// </summary>
        public static void Unauthorize(Action<NZResult> callback)
        {
            NZCore.instance.Logout(callback);
        }

        public static void Unregister(Action<NZResult> callback)
        {
            NZCore.instance.Unregister(callback);
        }

        public static void CancelUnregister(string playerId, Action<NZResult> callback)
        {
            NZCore.instance.CancelUnregister(playerId, callback);
        }

        /// <summary>
        /// Makes the same call as Unregister.
        /// </summary>
        public static void RequestUnregister(Action<NZResult> callback)
        {
            NZCore.instance.Unregister(callback);
        }

        private static bool initialized { get; set; }


        public static string sdkVersion
        {
            get { return NZUnity.sdkVersion; }
        }

        public static KGConfiguration configuration
        {
            get { return NZCore.instance.configuration; }
        }

        public static Dictionary<string, object> playerErrorDic
        {
            get { return NZCore.instance.playerErrorDic; }
        }

        /// <summary>
        /// Only logs and reports success; callback is invoked directly, so it must not be null.
        /// </summary>
        public static void Initialize(Action<NZResult> callback)
        {
            KGDebug.Verbose("Initialize");
            callback(NZResult.Success());
        }

        public static void SetNoticeCallback(Action<List<NZInfodesk.NZInfodeskNotice>, NZInfodesk.NZInfodeskAppUpdateStatus, string, Action> callback)
        {
            NZCore.instance.noticeCallback = callback;
        }

        public static void Start(Action<NZResult, bool> callback)
        {
            NZCore.instance.Start((result, isAuthorized) =>
            {
                callback(result, isAuthorized);
            });
        }

        public static void Resume(Action<NZResult> callback)
        {
            NZCore.instance.Resume(callback);
        }

        /// <summary>
        /// Closes the session through CloseSession(false); Resume hands recovery to NZCore.Resume.
        /// </summary>
        public static void Pause()
        {
            NZCore.instance.CloseSession(false);
        }

        public static void SetRefreshInfodeskListener(Action<List<NZInfodesk.NZInfodeskNotice>, NZInfodesk.NZInfodeskAppUpdateStatus, string, Action> listener)
        {
            NZCore.instance.refreshInfodeskListener = listener;
        }
    }
}
