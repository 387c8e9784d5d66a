/*
 * Shows a coupon entry dialog and redeems the code the user types. ShowCouponUI builds the dialog
 * from the "KGCouponUI" prefab on the main thread and passes each button press to its callback
 * along with the dialog, so the caller decides when to close it. ShowCouponPopup builds on that:
 * an empty code brings up a one-button notice, and a filled code goes to UseCoupon. Only success
 * or cancel reach the caller and close the dialog, while failed redemptions show a message chosen
 * from the result code and leave the dialog open for another try.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl.Internal;


namespace Midavex.Impl.Unity
{
	/// <summary>
	/// Midavex KGCoupon API 의 Unity 구현부
	/// </summary>
	public sealed class KGCoupon
	{

		/// <summary>
		/// 쿠폰 등록을 위한 다이얼로그를 호출한다
		/// </summary>
		/// <param name="callback">결과를 받을 콜백</param>
		public static void ShowCouponUI(Action<KGCouponUI, bool, string> callback)
		{
			// Unlike the message boxes, KGCouponUI does not destroy itself on a click; the
			// callback receives the component, and the dialog stays up until its Close is called.
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				GameObject prefab = Resources.Load<GameObject>("KGCouponUI");
				GameObject go = (GameObject)GameObject.Instantiate (prefab);

				var couponUI = go.transform.gameObject.AddComponent<KGCouponUI>();

				couponUI.transform.Find("Layer").Find("CancelButton").GetComponent<Button>().onClick.AddListener(couponUI.OnCancel);
				couponUI.transform.Find("Layer").Find("ConfirmButton").GetComponent<Button>().onClick.AddListener(couponUI.OnConfirm);

				couponUI.callback = (ui, confirm, code) => {if(callback != null) callback.Invoke(ui, confirm, code);};
			});
		}

		public static void ShowCouponPopup(Action<NZResult> callback)
		{
			ShowCouponUI((ui, confirm, code) => {
				if(confirm) {
					// A null or empty code is not sent; the notice's callback does nothing, the
					// caller's callback is not invoked, and the dialog stays open.
					if(string.IsNullOrEmpty(code)) {
						KGCommonUI.ShowMessageBoxWithOneButton("Please enter your coupon code.", "Confirm", 12, ()=>{
						});
					} else {
						Midavex.Impl.KGCoupon.UseCoupon(code, (result) => {
							// On success the result is forwarded first and the dialog is destroyed
							// afterwards.
							if(result.isSuccess) {
								callback(result);
								ui.Close();
							} else {
								string message = "";
								// Maps known result codes to user-facing text and falls back to a
								// generic retry message for any other code; for example, code 460
								// shows the already-used message and code 500 shows "Please try
								// again later."
								if(result.code == 403)
									message = "This code is invalid. Please check it again.";
								else if(result.code == 460)
									message = "This code has already been used.";
								else if(result.code == 461)
									message = "Maximum redeem limit has been exceeded. This code cannot be used anymore.";
								else if(result.code == 462)
									message = "This expiration date of code has been passed.";
								else if(result.code == 463)
									message = "Usage limit per account has been exceeded.";
								else if(result.code == 464)
									message = "Tried coupon code cannot be redeemed with your account type. Please check it again.";
								else if(result.code == 465)
									message = "A coupon is being processed. Please try again later.";
								else if(result.code == 469)
									message = "Incorrect coupon code entered. Please try again later.";
								else if(result.code == 503)
									message = "Coupon information cannot be located. Please try it again later.";
								else
									message = "Please try again later.";

								KGCommonUI.ShowMessageBoxWithOneButton(message, "Confirm", 12, ()=>{
								});
							}
						});
					}
				} else {
					// Cancel reports a UserCanceled result and then destroys the dialog.
					callback(new NZResult(NZResult.NZResultCode.UserCanceled));
					ui.Close();
				}
			});
		}

		private class CouponUI : MonoBehaviour
		{
			private string code { set; get; }

			public Action<bool> callback { set; get; }

			public CouponUI()
			{
				code = "";
			}
			void Close()
			{
				GameObject.Destroy(this.gameObject);
			}

			void OnGUI()
			{
				int width = Screen.width - 20;
				if(Screen.width >= Screen.height)
					width = Math.Max((int)(Screen.width * 0.4), 400);
				int height = 80;

				int startY = Screen.height / 2 - height / 2;

				GUI.Box(new Rect(Screen.width / 2 - width / 2, startY, width, height), "");
				GUILayout.BeginArea (new Rect(Screen.width / 2 - width / 2 + 10, startY, width - 20, height ));

				GUILayout.Label("Coupon Code");
				code = GUILayout.TextField(code);

				GUILayout.BeginHorizontal();

				if(GUILayout.Button("OK")) {
					if(!string.IsNullOrEmpty(code)) {
						string couponCode = code;
						code = "";
						Midavex.Impl.KGCoupon.UseCoupon(couponCode, (result) => {
							if(result.isSuccess) {
								callback(true);
								Close();
							}
						});
					}
				}

				if(GUILayout.Button("Cancel")) {
					callback(false);
					Close();
				}


				GUILayout.EndHorizontal();
				GUILayout.EndArea();

			}
		}

		public class KGCouponUI : MonoBehaviour
		{
			public Action<KGCouponUI, bool, string> callback;
			public void OnConfirm() {
				// The text is read when confirm is pressed, from the prefab's Layer/InputField
				// child; an empty field gives an empty string, which ShowCouponPopup rejects.
				string code = transform.Find("Layer").Find("InputField").GetComponent<InputField>().text;
				Debug.Log("Coupon Code : " + code);
				callback(this, true, code);
			}

			public void OnCancel() {
				// Cancel passes a null code, which ShowCouponPopup never reads because confirm is
				// false.
				callback(this, false, null);
			}

			/// <summary>
			/// Destroys the whole dialog object; callers invoke it when they are done, since the
			/// button handlers leave the dialog in place.
			/// </summary>
			public void Close() {
				GameObject.Destroy(this.gameObject);
			}
		}
	}

}
