/*
 * Desktop and Editor web views for the customer center, notices, community, events and arbitrary
 * URLs, drawn as a plain IMGUI panel. Each Show method queues on the main thread the creation of a
 * GameObject carrying WebViewUI. It reports Success only when the user presses Close, and the deep
 * link it passes is then always empty. The keyed notice, page code, article and gacha odds
 * overloads all delegate to ShowNoticeView, so their arguments do not change what is shown. Only
 * ShowInAppWebView gives the panel text to display.
 */
using System;
using UnityEngine;
using Midavex.Base;
using Midavex.Base.Unity;

namespace Midavex.Impl.Unity {

	public class KGSupport {
		#region ShowCSView
		/// <summary>
		/// 고객센터
		/// </summary>
		/// <param name="callback">결과를 받을 콜백(NZResult)</param>
		[ResponseId("deepLinkUrl")]
		public static void ShowCSView(Action<NZResult, string> callback) {
			// Each call creates a separate panel, so two calls stack two panels, each with its own
			// callback.
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				GameObject go = new GameObject("MidaVex_WebView_Mockup");
				var webViewUI = go.AddComponent<WebViewUI>();
				webViewUI.callback = (string deepLinkUrl)=>{
					callback.Invoke(NZResult.Success(""), deepLinkUrl);
				};
			});
		}
		#endregion

		#region ShowNoticeView
		/// <summary>
		/// 공지사항
		/// </summary>
		/// <param name="callback">결과를 받을 콜백(NZResult)</param>
		[ResponseId("deepLinkUrl")]
		public static void ShowNoticeView(Action<NZResult, string> callback) {
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				GameObject go = new GameObject("MidaVex_WebView_Mockup");
				var webViewUI = go.AddComponent<WebViewUI>();
				webViewUI.callback = (string deepLinkUrl)=>{
					callback.Invoke(NZResult.Success(""), deepLinkUrl);
				};
			});
		}

		/// <summary>
		/// 공지사항: one notice by its key. The mockup shows the same web view.
		/// </summary>
		[ResponseId("deepLinkUrl")]
		public static void ShowNoticeView(string noticeKey, Action<NZResult, string> callback) {
			// noticeKey is not used.
			ShowNoticeView(callback);
		}
		#endregion

		#region ShowCommunityView
		/// <summary>
		/// Community (main page, a page code or an article) and gacha odds pages: the same web view mockup.
		/// </summary>
		[ResponseId("deepLinkUrl")]
		public static void ShowCommunityView(Action<NZResult, string> callback) {
			ShowNoticeView(callback);
		}

		[ResponseId("deepLinkUrl")]
		public static void ShowCommunityView(string pageCode, Action<NZResult, string> callback) {
			ShowNoticeView(callback);
		}

		[ResponseId("deepLinkUrl")]
		public static void ShowCommunityView(long articleId, Action<NZResult, string> callback) {
			ShowNoticeView(callback);
		}

		[ResponseId("deepLinkUrl")]
		public static void ShowGachaOddsView(Action<NZResult, string> callback) {
			ShowNoticeView(callback);
		}
		#endregion

		#region ShowEventView
		/// <summary>
		/// 이벤트
		/// </summary>
		/// <param name="callback">결과를 받을 콜백(NZResult)</param>
		[ResponseId("deepLinkUrl")]
		public static void ShowEventView(Action<NZResult, string> callback) {
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				GameObject go = new GameObject("MidaVex_WebView_Mockup");
				var webViewUI = go.AddComponent<WebViewUI>();
				webViewUI.callback = (string deepLinkUrl)=>{
					callback.Invoke(NZResult.Success(""), deepLinkUrl);
				};
			});
		}
		#endregion

		#region ShowInAppWebView
		/// <summary>
		/// 특정 URL 연결을 열어준다. 
		/// </summary>
		/// <param name="url">실행할 url</param>
		/// <param name="callback">결과를 받을 콜백(NZResult)</param>
		[ResponseId("deepLinkUrl")]
		public static void ShowInAppWebView(string url, Action<NZResult, string> callback) {
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				GameObject go = new GameObject("MidaVex_WebView_Mockup");
				var webViewUI = go.AddComponent<WebViewUI>();
				// The URL is shown as label text, not loaded.
				webViewUI.url = url;
				webViewUI.callback = (string deepLinkUrl)=>{
					callback.Invoke(NZResult.Success(""), deepLinkUrl);
				};
			});
		}
		#endregion


		/// <summary>
		/// Draws a centred box every OnGUI pass until Close destroys its GameObject.
		/// </summary>
		private class WebViewUI : MonoBehaviour {
			public Action<string> callback;
			public string url;

			void OnGUI() {
				// In portrait the panel takes the full width minus 20. In landscape it takes the
				// larger of 40% of the width and 400. For 1920x1080 the width is max(768, 400) =
				// 768, so left = 960 - 384 = 576, height = 1040 and startY = 540 - 520 = 20.
				int width = Screen.width - 20;
				if(Screen.width >= Screen.height)
					width = Math.Max((int)(Screen.width * 0.4), 400);
				int height = Screen.height - 40;

				int left = Screen.width / 2 - width / 2;
				int startY = Screen.height / 2 - height / 2;

				GUI.Box(new Rect(left, startY, width, height), "");
				GUILayout.BeginArea (new Rect(left + 10, startY , width - 20, height - 10));
				
				// With url null, as in every view except the in-app one, a placeholder is shown.
				GUILayout.Label(url ?? "Webview Contents goes here");
				GUILayout.FlexibleSpace();

				if(GUILayout.Button("Close") == true) {
					// Destroy is deferred to the end of the frame, so the callback below still
					// runs. It always receives an empty deep link.
					GameObject.Destroy(gameObject);
					callback.Invoke("");
				}

				GUILayout.EndArea ();
			}
		}
	}

	/// <summary>
	/// 어셈블리 정보 참조 태그
	/// </summary>
	public class AssemblyTag {
		
	}

}
