/*
 * Runs a login or account-connect flow that passes through an external browser.
 * LoginObnenixByExternalBrowser opens the login page in the browser, then shows a dialog where the
 * user pastes the auth info from that page as JSON holding an access and a refresh token. The
 * access token is used to fetch the user's profile, or to sign up when that request fails. The
 * resulting id and tokens become currentIdpProfile, which is passed to KGSession.Connect or
 * KGSession.Login. Cancel, unparsable input and a failed sign-up are also reported to the caller
 * as NZResult values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl.Internal;
using Midavex.Impl.Obnenix;


namespace Midavex.Impl.Unity
{
	/// <summary>
	/// Dialog component that returns the pasted text on confirm or null on cancel, destroying its
	/// own GameObject after either call.
	/// </summary>
	public class KGIdpAccessTokenInputUI : MonoBehaviour
	{
		public Action<bool, string> callback;
		public void OnConfirm() {
			string accessToken = transform.Find("Layer").Find("AccessTokenInputField").GetComponent<InputField>().text;
			callback(true, accessToken);
			GameObject.Destroy(this.gameObject);
		}

		public void OnCancel() {
			callback(false, null);
			GameObject.Destroy(this.gameObject);
		}
	}

	public class KGObnenixLoginUI
	{
		/// <summary>
		/// 로그인 이후의 현재 로그인정보를 저장한다.
		/// </summary>
		public static KGIdpProfile currentIdpProfile { set; get; }

		public static void ShowIdpAccessTokenInputUI(string message, string confirmTitle, string cancelTitle, Action<bool, string> callback) {
			// Built on the main thread like the message boxes, from the KGIdpAccessTokenInputUI
			// prefab, with a fixed "Access Token..." placeholder in the input field.
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				GameObject prefab = Resources.Load<GameObject>("KGIdpAccessTokenInputUI");
				GameObject go = (GameObject)GameObject.Instantiate (prefab);

				var messageBoxUI = go.transform.gameObject.AddComponent<KGIdpAccessTokenInputUI>();

				messageBoxUI.transform.Find("Layer").Find("ConfirmButton").GetComponent<Button>().onClick.AddListener(messageBoxUI.OnConfirm);
				messageBoxUI.transform.Find("Layer").Find("CancelButton").GetComponent<Button>().onClick.AddListener(messageBoxUI.OnCancel);
				messageBoxUI.transform.Find("Layer").Find("Contents").GetComponent<Text>().text = message;
				messageBoxUI.transform.Find("Layer").Find("AccessTokenInputField").Find("Placeholder").GetComponent<Text>().text = "Access Token...";
				messageBoxUI.transform.Find("Layer").Find("ConfirmButton").Find("Text").GetComponent<Text>().text = confirmTitle;
				messageBoxUI.transform.Find("Layer").Find("CancelButton").Find("Text").GetComponent<Text>().text = cancelTitle;

				messageBoxUI.callback = (confirm, accessToken) => {if(callback != null) callback.Invoke(confirm, accessToken);};
			});
		}
		/// <summary>
		/// 카카오톡 Javascript SDK를 이용하여 사용자 로그인 Webview를 실행한다.
		/// 여기서는 KGSession.configuration에서 읽어들인 javascript appkey를 이용한다.
		/// </summary>
		/// <param name="callback">로그인의 결과를 받을 콜백.(NZResult)</param>
		public static void LoginObnenixByExternalBrowser(bool isConnectProcess, Action<NZResult> callback) {
			string javascriptAppKey = KGSession.configuration.obnenixJavascriptKey;
			// The browser opens immediately on the calling thread while the paste dialog is only
			// queued; the page address comes from the configuration key obnenixLoginPageUrl with a
			// built-in default, and the JavaScript key is appended as the appKey query parameter.
			Application.OpenURL(KGSession.configuration.ServiceUrl("obnenixLoginPageUrl", "https://login-mockup.example/UnityEditorLogin/ObnenixLogin.html") + "?appKey=" + javascriptAppKey);
			ShowIdpAccessTokenInputUI("Input Obnenix AuthInfo from WebBrowser", "OK", "Cancel", (atConfirm, authInfo) => {
				if(atConfirm) {

					Debug.Log("AuthInfo received");

					string accessToken;
					string refreshToken;
					// The pasted text must be a JSON object of strings containing both
					// access_token and refresh_token; bad JSON or a missing key ends in the catch
					// and is reported as ClientException with no network call.
					try {
						Dictionary<string, string> authInfoMap = KGJson.JsonToObject<Dictionary<string, string>>(authInfo);

						accessToken = authInfoMap["access_token"];
						refreshToken = authInfoMap["refresh_token"];
					} catch (Exception) {
						callback(new NZResult(NZResult.NZResultCode.ClientException));
						return;
					}

					KGDebug.Debug("accessToken, refreshToken received");

					// If the profile request fails, the same access token goes to
					// RequestObnenixSignup instead, and both branches then build the profile and
					// log in or connect the same way.
					KGObnenixRequest.RequestMyProfile(accessToken, (result, myProfile) => {
						if(result.isSuccess) {
							KGDebug.Debug(KGJson.ObjectToJson(myProfile));
							// The id is turned into its decimal string, e.g. a numeric 12345
							// becomes "12345"; a value Convert.ToInt64 cannot read throws here
							// instead of reaching the callback.
							string idpUserId = Convert.ToInt64(myProfile["id"]).ToString();
							// Only this branch stores the fetched profile on NZCore; the sign-up
							// branch leaves it unchanged.
							NZCore.instance.idpProfile = myProfile;

							currentIdpProfile = KGIdpProfile.CreateObnenixAccount(idpUserId, accessToken, refreshToken);
							// isConnectProcess chooses KGSession.Connect over KGSession.Login, and
							// either result is forwarded unchanged.
							if(isConnectProcess) {
								KGSession.Connect(currentIdpProfile, (connectResult) => {
									callback(connectResult);
								});
							} else {
								KGSession.Login(currentIdpProfile, (loginResult) => {
									callback(loginResult);
								});
							}
						} else {
							NZObnenixRequest.RequestObnenixSignup(accessToken, (signUpResult, obnenixProfile) => {
								if(signUpResult.isSuccess) {	//RequestObnenixSignup success
									KGDebug.Debug(KGJson.ObjectToJson(obnenixProfile));
									string idpUserId = Convert.ToInt64(obnenixProfile["id"]).ToString();

									currentIdpProfile = KGIdpProfile.CreateObnenixAccount(idpUserId, accessToken, refreshToken);
									if(isConnectProcess) {
										KGSession.Connect(currentIdpProfile, (connectResult) => {
											callback(connectResult);
										});
									} else {
										KGSession.Login(currentIdpProfile, (loginResult) => {
											callback(loginResult);
										});
									}
								} else {	//RequestObnenixSignup failed
									// A failed sign-up result is passed to the caller as is, and
									// currentIdpProfile is not updated.
									callback(signUpResult);
								}
							});
						}
					});

				} else {
					// Cancelling the paste dialog reports UserCanceled without any token parsing
					// or request.
					callback(new NZResult(NZResult.NZResultCode.UserCanceled));
				}
			});
		}
	}

}
