/*
 * Entry points for games that draw their own login UI. Each call picks a flow by IdP code, using
 * the Obnenix or Facebook provider flow where needed and the Unity KGSession screens for the
 * session itself. Login and Logout queue their work on the main thread through KGAsyncManager.
 * Unregister starts on the caller's thread. Connect checks state synchronously and only queues the
 * flow itself. Logout runs the provider-side logout before the session logout, and Unregister runs
 * it after.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl.Internal;
using Midavex.Impl.Obnenix;

namespace Midavex.Impl.Unity
{
	public class KGSessionForCustomUI
	{
		/// <summary>
		/// 로그인을 실행한다.
		/// </summary>
		/// <param name="idpCode">로그인을 실행할 IdP의 코드값.</param>
		/// <param name="callback">로그인 종료후 결과값을 받는 콜백.(NZResult)</param>
		public static void Login(string idpCode, Action<NZResult> callback) {
			// Obnenix goes straight to the external-browser login with false, meaning login;
			// Connect passes true. Any other code, Guest included, opens the IdP choice screen,
			// and idpCode is not passed on.
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				if(idpCode == KGIdpCode.Obnenix) {
					KGObnenixLoginUI.LoginObnenixByExternalBrowser(false, callback);
				} else {
					KGSession.Login(callback);
				}
			});
		}

		/// <summary>
		/// 로그아웃을 실행한다.
		/// </summary>
		/// <param name="callback">로그아웃 종료후 결과값을 받는 콜백.(NZResult)</param>
		public static void Logout(Action<NZResult> callback) {
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				if(NZCore.instance.account != null) {
					if(NZCore.instance.account.idpCode == KGIdpCode.Obnenix) {
						// Obnenix logout comes first, and the session logout runs only if it
						// succeeds. If it fails, the caller gets the Obnenix result and the
						// session stays logged in.
						KGObnenixRequest.RequestLogout((obnenixLogoutResult)=>{
							if(obnenixLogoutResult.isSuccess) {
								// This is the Unity KGSession.Logout, which shows the confirmation
								// screen. Cancel gives UserCanceled, which is not a success, so it
								// ends up in the else branch below and reaches the caller
								// unchanged.
								KGSession.Logout((logoutResult)=>{
									if(logoutResult.isSuccess) {
										callback(logoutResult);
									} else {
										//네트워크 오류
										if(logoutResult.code == KGResultCode.NetworkFailure || logoutResult.code == KGResultCode.ServerTimeout || logoutResult.code == KGResultCode.ServerConnectionFailed) {
											string message = "Network error(" + logoutResult.code.ToString() + ") has occurred.\nPlease check your network settings and try again.";
										}
										//기타 오류
										else {
											string message = "Unknown error(" + logoutResult.code.ToString() + ") has occurred.\nPlease try again.";
										}
										callback(logoutResult);
									}
								});
							} else {
								//네트워크 오류
								if(obnenixLogoutResult.code == KGResultCode.NetworkFailure || obnenixLogoutResult.code == KGResultCode.ServerTimeout || obnenixLogoutResult.code == KGResultCode.ServerConnectionFailed) {
									string message = "Network error(" + obnenixLogoutResult.code.ToString() + ") has occurred.\nPlease check your network settings and try again.";
								}
								//기타 오류
								else {
									string message = "Unknown error(" + obnenixLogoutResult.code.ToString() + ") has occurred.\nPlease try again.";
								}
								callback(obnenixLogoutResult);
							}
						});
					} else if(NZCore.instance.account.idpCode == KGIdpCode.Facebook) {
						// The Facebook logout result is not checked. The session logout, and its
						// result, always follows.
						KGFacebookLogin.LogoutFacebook((facebookLogoutResult)=>{
							KGSession.Logout(callback);
						});
					} else {
						KGSession.Logout((logoutResult)=>{
							if(logoutResult.isSuccess) {
								callback(logoutResult);
							} else {
								//네트워크 오류
								if(logoutResult.code == KGResultCode.NetworkFailure || logoutResult.code == KGResultCode.ServerTimeout || logoutResult.code == KGResultCode.ServerConnectionFailed) {
									string message = "Network error(" + logoutResult.code.ToString() + ") has occurred.\nPlease check your network settings and try again.";
								}
								//기타 오류
								else {
									string message = "Unknown error(" + logoutResult.code.ToString() + ") has occurred.\nPlease try again.";
								}
								callback(logoutResult);
							}
						});
					}
				} else {
					// With no account set, nothing is shown or sent.
					callback(new NZResult(NZResult.NZResultCode.NotAuthorized));
				}
			});
		}

		/// <summary>
		/// IdP 로그인을 했지만, 카카오 계정을 사용하지 않는 게스트는 연결해지
		/// </summary>
		/// <param name="callback">연결해지 결과 콜백. (NZResult)</param>
		public static void Unregister(Action<NZResult> callback) {
			// The account is read before the unregister call so that the callback works with the
			// account as it was when Unregister was invoked.
			KGIdpProfile account = NZCore.instance.account;
			// Shows the unregister confirmation screen. Cancel arrives here as UserCanceled and
			// goes through the failure branch.
			KGSession.Unregister((unregisterResult)=>{
				if(unregisterResult.isSuccess) {
					if(account.idpCode == KGIdpCode.Obnenix) {
						// After a successful unregister, an Obnenix account is also logged out
						// with its stored token. The caller then gets the logout's result instead
						// of the unregister's.
						KGObnenixRequest.RequestLogout(account.accessToken, (obnenixLogoutResult)=>{
							callback(obnenixLogoutResult);
						});
					} else if(account.idpCode == KGIdpCode.Facebook) {
						callback(unregisterResult);
					} else {
						callback(unregisterResult);
					}
				} else {
					//네트워크 오류
					if(unregisterResult.code == KGResultCode.NetworkFailure || unregisterResult.code == KGResultCode.ServerTimeout || unregisterResult.code == KGResultCode.ServerConnectionFailed) {
						string message = "Network error(" + unregisterResult.code.ToString() + ") has occurred.\nPlease check your network settings and try again.";
					}
					//기타 오류
					else {
						string message = "Unknown error(" + unregisterResult.code.ToString() + ") has occurred.\nPlease try again.";
					}
					callback(unregisterResult);
				}
			});
		}

		/// <summary>
		/// Linking is for a logged-in account whose IdP is neither Obnenix nor Facebook. Both
		/// checks run before anything is queued, so they answer on the caller's thread.
		/// </summary>
		public static void Connect(string idpCode, Action<NZResult> callback) {
			if(!NZCore.instance.isAuthorized) {
				callback(new NZResult(NZResult.NZResultCode.NotAuthorized));
				return;
			} else if(NZCore.instance.account.idpCode == KGIdpCode.Obnenix || NZCore.instance.account.idpCode == KGIdpCode.Facebook) {
				callback(new NZResult(NZResult.NZResultCode.InvalidState, "Guest, Google can be connected"));
				return;
			}

			KGAsyncManager.instance.QueueOnMainThread(()=>{
				if(idpCode == KGIdpCode.Obnenix) {
					// true asks the browser flow to link the current account, not to log in.
					KGObnenixLoginUI.LoginObnenixByExternalBrowser(true, callback);
				} else if(idpCode == KGIdpCode.Facebook) {
					callback(new NZResult(NZResult.NZResultCode.ClientException, "Implementation Not Yet"));
				} else {
					// Any code other than Obnenix or Facebook gets InvalidState.
					callback(new NZResult(NZResult.NZResultCode.InvalidState, "not supported idpCode"));
				}
			});
		}
	}
}
