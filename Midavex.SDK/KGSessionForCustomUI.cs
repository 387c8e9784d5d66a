/*
 * Logs in, connects, logs out and unregisters through a provider code or auth type chosen by the
 * game's own UI. Enum arguments are sent as lowercase names. Off device, provider-code calls go to
 * Midavex.Impl.Unity.KGSessionForCustomUI, while the Obnenix variants report NotSupported at once.
 * On Android and iOS each call becomes a named InterfaceBroker request. Public wrappers refresh or
 * clear the Facebook token from KGSession.isLoggedIn after the result. Logout and unregister share
 * KGSession.unityAccount and reuse KGSession.Unauthorize and ResetUnityAccount.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Midavex.Internal;
using Logger = Midavex.Internal.Logger;

namespace Midavex.SDK
{
	public sealed class KGSessionForCustomUI
	{
		/// <summary>
		/// On devices the crash player id is set only on success with a current player. The
		/// off-device branch converts the Impl result and calls the callback without a null check.
		/// </summary>
		static private void
		_Login(string idpCode, Action<KGResult> callback)
		{
			using (new Logger())
			{
                if (Application.platform != RuntimePlatform.Android &&
                    Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    Midavex.Impl.Unity.KGSessionForCustomUI.Login(idpCode, delegate (Midavex.Impl.NZResult result)
                    {
                        KGResult ret = new KGResult(result);
                        callback(ret);
                    });
                    return;
                }
                Internal.InterfaceBroker.RequestAsync("Zinny://SessionForCustomUI.login", () => new Dictionary<string, object>
				{
					{"idpCode", idpCode},
				}, (result) =>
				{
                    if (result.isSuccess)
                    {
                        if (KGLocalPlayer.currentPlayer != null) Midavex.Internal.Services.Crashlytics.playerId = KGLocalPlayer.currentPlayer.playerId;
                    }

                    if (callback != null)
					{
						Base.KGDebug.Callback("KGSessionForCustomUI.Login(" + idpCode + ")", result.ToString());
						callback(result);
					}
				});
			}
		}

		// idpCode : KGIdpCode
		public static void
		Login(KGIdpCode idpCode, KGResultCallback callback)
		{
			Base.KGDebug.Enter("KGSessionForCustomUI.Login(" + idpCode.ToString() + ")");
			// ToString yields the enum member name and ToLower lowercases it, so a member named
			// AbcDef would be sent as abcdef.
			_Login(idpCode.ToString().ToLower(), (x) =>
			{
                if (KGSession.isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }

                if (callback != null) callback(x);
			});
			Base.KGDebug.Leave("KGSessionForCustomUI.Login(" + idpCode.ToString() + ")");
		}

		/// <summary>
		/// Device only: elsewhere the callback receives NotSupported immediately and no request is
		/// made.
		/// </summary>
		static private void
		_LoginObnenix(string authType, Action<KGResult> callback)
		{
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported On Editor/Webgl."));
				return;
			}
			// The lowercase auth type is sent under the key authType; success records the current
			// player's id for crash reporting.
			Internal.InterfaceBroker.RequestAsync("Zinny://SessionForCustomUI.loginObnenix", () => new Dictionary<string, object>
			{
				{"authType", authType}
			}, (result) =>
			{
				if (result.isSuccess)
				{
					if (KGLocalPlayer.currentPlayer != null) Midavex.Internal.Services.Crashlytics.playerId = KGLocalPlayer.currentPlayer.playerId;
				}

				if (callback != null)
				{
					Base.KGDebug.Callback("KGSessionForCustomUI.LoginObnenix", "result : " + result.ToString());
					callback(result);
				}
			});
		}

		// authType : KGObnenixAuthType
		public static void
		LoginObnenix(KGObnenixAuthType authType, KGResultCallback callback)
		{
			Base.KGDebug.Enter("KGSessionForCustomUI.LoginObnenix(" + authType.ToString() + ")");
			_LoginObnenix(authType.ToString().ToLower(), (x) =>
			{
                if (KGSession.isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }
                if (callback != null) callback(x);
			});
			Base.KGDebug.Leave("KGSessionForCustomUI.LoginObnenix(" + authType.ToString() + ")");
		}

		/// <summary>
		/// Unlike the login calls, neither branch records the crash player id. The device branch
		/// passes the broker result through unchanged when a callback exists.
		/// </summary>
		static private void
		_Connect(string idpCode, Action<KGResult> callback)
		{
			using (new Logger())
			{
			    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			    {
			        var future = new Base.Unity.KGFuture<KGResult>();

			        Midavex.Impl.Unity.KGSessionForCustomUI.Connect(idpCode, delegate (Midavex.Impl.NZResult result)
			        {
			            KGResult ret = new KGResult(result);
			            callback(ret);
			        }
			        );
			        return;
			    }
                Internal.InterfaceBroker.RequestAsync("Zinny://SessionForCustomUI.connect", () => new Dictionary<string, object>
                {
                    {"idpCode", idpCode},
                },  (result) =>
                {
                    if (callback != null)
                    {
                        callback(result);
                    }
                });

			}
		}

		// idpCode : KGIdpCode
		public static void
		Connect(KGIdpCode idpCode, KGResultCallback callback)
		{
			// Uses the same lowercase conversion as Login, then refreshes the Facebook token if
			// KGSession reports logged in.
			_Connect(idpCode.ToString().ToLower(), (x) =>
			{
                if (KGSession.isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }
                if (callback != null) callback(x);
			});
		}

		/// <summary>
		/// Device only, like _LoginObnenix. On success it sets the crash player id, then logs and
		/// forwards the result.
		/// </summary>
		static private void
		_ConnectObnenix(string authType, Action<KGResult> callback)
		{
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported On Editor/Webgl."));
				return;
			}
			Internal.InterfaceBroker.RequestAsync("Zinny://SessionForCustomUI.connectObnenix", () => new Dictionary<string, object>
			{
				{"authType", authType}
			}, (result) =>
			{
				if (result.isSuccess)
				{
					if (KGLocalPlayer.currentPlayer != null) Midavex.Internal.Services.Crashlytics.playerId = KGLocalPlayer.currentPlayer.playerId;
				}

				if (callback != null)
				{
					Base.KGDebug.Callback("KGSessionForCustomUI.ConnectObnenix", "result : " + result.ToString());
					callback(result);
				}
				
			});
		}

		// authType : KGObnenixAuthType
		public static void
		ConnectObnenix(KGObnenixAuthType authType, KGResultCallback callback)
		{
			_ConnectObnenix(authType.ToString().ToLower(), (x) =>
			{
                if (KGSession.isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }
                
                if (callback != null) callback(x);
			});
		}

		/// <summary>
		/// Follows KGSession._Logout in the same order: unityAccount branch, off-device Impl
		/// logout, then the broker request with empty contents.
		/// </summary>
		static private Base.Unity.KGFuture<KGResult>
		_Logout(Action<KGResult> callback)
		{
			using (new Logger())
			{
                if (KGSession.unityAccount != null)
                {
                    var future = new Base.Unity.KGFuture<KGResult>();

                    // Resetting first nulls KGSession.unityAccount, so a repeated Logout skips
                    // this branch while Unauthorize is still pending.
                    KGSession.ResetUnityAccount();

                    KGSession.Unauthorize(new KGResultCallback(delegate(KGResult result) {
                        future.Produce(result);
                        callback(result);
                        }));

                    return future;
                }

			    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			    {

			        var future = new Base.Unity.KGFuture<KGResult>();


			        Midavex.Impl.Unity.KGSessionForCustomUI.Logout(delegate (Midavex.Impl.NZResult result)
			        {
			            KGResult ret = new KGResult(result);
			            callback(ret);
			            // The future is produced after the callback returns, so code waiting on it
			            // runs after the caller's callback.
			            future.Produce(ret);
			        }
			        );

			        return future;
			    }

				return Internal.InterfaceBroker.RequestAsync("Zinny://SessionForCustomUI.logout", () => new Dictionary<string, object>
				{
				}, callback);
			}
		}

		// callback : KGResultCallback (optional)
		public static void
		Logout(KGResultCallback callback)
		{

			// Clears the Facebook token only when KGSession reports logged out after the result.
			_Logout((x) =>
			{
                if (!KGSession.isLoggedIn)
                {
                    KGFacebookProfile.ClearFacebookAccessToken();
                }

				if (callback != null) callback(x);
			});
		}

		/// <summary>
		/// Follows KGSession._Unregister: with a unityAccount, Unauthorize runs first, and its
		/// result is what the caller gets.
		/// </summary>
		static private Base.Unity.KGFuture<KGResult>
		_Unregister(Action<KGResult> callback)
		{
			using (new Logger())
			{
                if (KGSession.unityAccount != null)
                {
                    var future = new Base.Unity.KGFuture<KGResult>();

                    KGSession.Unauthorize(new KGResultCallback(delegate(KGResult result) {
                        // The account's unregister result is ignored, and the field is nulled
                        // right after the call without waiting for it.
                        KGSession.unityAccount.Unregister(delegate(bool ret) {});
                        KGSession.unityAccount = null;
                        callback(result);
                        future.Produce(result);
                        }));

                    return future;
                }

			    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			    {
			        var future = new Base.Unity.KGFuture<KGResult>();


			        Midavex.Impl.Unity.KGSessionForCustomUI.Unregister(delegate (Midavex.Impl.NZResult result)
			        {
			            KGResult ret = new KGResult(result);
                        callback(ret);
                        future.Produce(ret);
			        }
			        );
                    
                    return future;
                }

				return Internal.InterfaceBroker.RequestAsync("Zinny://SessionForCustomUI.unregister", () => new Dictionary<string, object>
				{
				}, callback);
			}
		}

		// callback : KGResultCallback (optional)
		public static void
		Unregister(KGResultCallback callback)
		{

			// Clears the Facebook token only if the session is logged out once unregistering
			// completes.
			_Unregister((x) =>
			{
                if (!KGSession.isLoggedIn)
                {
                    KGFacebookProfile.ClearFacebookAccessToken();
                }
                if (callback != null) callback(x);
			});
		}
	} // KGSessionForCustomUI
} // Midavex.SDK
