#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID || UNITY_WEBGL

using System;
using System.Collections.Generic;
using System.IO;
using AOT;
using Midavex.Base;
using Midavex.Impl.Common; using static Midavex.Impl.Common.NZWWW;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Obnenix
{
	public sealed class KGObnenixStory
	{
		static Action<NZResult, bool> onIsStoryUserCallback;

		[MonoPInvokeCallback (typeof (Action<int>))]
		public static void ObnenixLogin_OnIsStoryUser (int result)
		{
			if (result == 1) {
				onIsStoryUserCallback (NZResult.Success (""), true);
			} else if (result == 0) {
				onIsStoryUserCallback (NZResult.Success (""), false);
			} else {
				onIsStoryUserCallback (new NZResult (KGObnenixUtil.ConvertErrorCode (result), ""), false);
			}
		}

		/// <summary>
		/// 스토리에 가입한 사용자인지 확인한다.
		/// </summary>
		/// <param name="callback">결과 콜백</param>
		[ResponseId ("isObnenixStoryUser")]
		public static void IsObnenixStoryUser (Action<NZResult, bool> callback)
		{
			onIsStoryUserCallback = callback;

			if (!NZSystemInternal.IsUnityEditor ()) {
				KGObnenixJS obnenixJS = NZCore.instance.obnenixJS;
				obnenixJS.SetOnIsStoryUser (ObnenixLogin_OnIsStoryUser);
				obnenixJS.IsStoryUser ();
				return;
			}
			else
			{
				KGDebug.Debug("Impl.Obnenix.KGObnenixStory.IsObnenixStoryUser()");
				String url = KGObnenixHost.KAPI + "v1/api/story/isstoryuser";
				KGObnenixRequest.Request (url, new Dictionary<string, Object>(), NZHttpMethod.Get, 
					delegate (NZResult result, Dictionary<string, Object> contents) {
						bool isStoryUser = false;
						if(result.isSuccess)
						{
						KGDebug.Debug("isStoryUser Success");
							isStoryUser = (bool)contents["isStoryUser"];
						}
						callback(result, isStoryUser);
				});
			}
		}

		public static void PostStory (String templateId, String content, Action<NZResult> callback)
		{
			KGDebug.Debug ("Impl.Obnenix.KGObnenixStory.PostStory(" + templateId + ", " + content + ", ");

			if (!NZSystemInternal.IsUnityEditor()) {
				callback (new NZResult ((int)NZResult.Code.KGPlatformUnsupport, "Not Supported to Post Story with Template ID"));
				return;
			}

            String url = KGObnenixHost.GameAPI + "playgame/v2/story_feed/template/" + templateId + "/app_post";
            Dictionary<String, Object> parameters = new Dictionary<string, object>();
            parameters.Add("content", content);
			KGObnenixRequest.Request (url, parameters, delegate (NZResult result, Dictionary<string, Object> contents) {
                callback(result);
			});
		}



		static String StoryPermissionStringFromPermission(KGObnenixStoryPermission permission) {
			switch (permission) {
			case KGObnenixStoryPermission.StoryPermissionOnlyMe:
				return "M";
			case KGObnenixStoryPermission.StoryPermissionPublic:
				return "A";
			default:
				return "F";
			}
		}

		static String imageUploadApiUrl = KGObnenixHost.GameKAPI.TrimEnd('/');
		static String imageUploadPath = "/v1/api/story/upload";
		static String imageCdnUrl = "https://gc.kakaocdn.net/dn";

		static Action<NZResult> onStoryPostCallback;

		[MonoPInvokeCallback (typeof (Action<int>))]
		public static void ObnenixLogin_OnStoryPost (int code) {
			Action<NZResult> onStoryPostCallback = KGObnenixStory.onStoryPostCallback;
			if (code == 200)
			{
				onStoryPostCallback(NZResult.Success(""));
			}
			else
			{
				onStoryPostCallback(new NZResult(KGObnenixUtil.ConvertErrorCode(code), "ResultCode: " + code));
			}
		}

		/// <summary>
		/// 이미지 첨부와 글/이벤트 문구를 사용해 자유롭게 꾸민 스토리 게시물을 공유한다.
		/// </summary>
		/// <param name="image">첨부할 이미지의 로컬 경로</param>
		/// <param name="content">게시글 내용</param>
		/// <param name="callback">결과 콜백</param>
		public static void PostCustomStory (String image, String content, Action<NZResult> callback) {
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult((int)NZResult.Code.KGNotLoggedIn), callback))
				return;
			KGDebug.Debug ("Impl.Obnenix.KGObnenixStory.PostCustomStory(" + image + ", " + content + ")");

			if (!NZSystemInternal.IsUnityEditor())
			{
				KGObnenixJS obnenixJS = NZCore.instance.obnenixJS;
				KGObnenixStory.onStoryPostCallback = callback;

				obnenixJS.SetOnStoryPost(ObnenixLogin_OnStoryPost);
				obnenixJS.StoryPost(content, File.ReadAllBytes(image));
				return;
			}

			String uploadApiUrl = imageUploadApiUrl + imageUploadPath;
			byte[] imageData = File.ReadAllBytes (image);

			String boundary = NZWWW.BoundaryForMultipartFormData ();
			Dictionary<String, Object> parameters = new Dictionary<string, object>();
			parameters.Add("Authorization", "Bearer " + KGObnenixRequest.accessToken);
			parameters.Add("Content-Type", "multipart/form-data; boundary=" + boundary);
			Dictionary<String, Object> formData = new Dictionary<string, object>();
			formData.Add ("file", imageData);
			byte[] bodyData = NZWWW.MultipartFormData (formData, boundary);
		
			Dictionary<String, Object> data = new Dictionary<string, object> ();
			data.Add ("bodyData", bodyData);


			NZWWW.Request (uploadApiUrl, NZHttpMethod.Post, parameters, data, true, delegate (NZResult result, Dictionary<string, object> contents) {
				KGDebug.Debug("UploadImage Response : " + result);
				try {
					String url = imageCdnUrl + (String)contents ["url"];
					KGDebug.Debug ("UploadImage Url : " + url);
                    String apiUrl = KGObnenixHost.KAPI + "v1/api/story/post";
					Dictionary<string, object> storyData = new Dictionary<string, object>();
					storyData.Add ("content", content);
					storyData.Add ("image_url", Convert.ToString(contents["url"]));
					storyData.Add ("permission", StoryPermissionStringFromPermission(KGObnenixStoryPermission.StoryPermissionFriend));
					KGObnenixRequest.Request (apiUrl, storyData, NZHttpMethod.Post, delegate (NZResult postResult, Dictionary<string, object> postContents) {
						KGDebug.Debug("PostCustomStory result " + postResult);
						callback (postResult);
                    });
                } catch (Exception e) {
                    KGDebug.Exception(e);
                    callback(new NZResult((int)NZResult.Code.KGAPIResponseParseException));
                }

            });
		}
	}
}

#endif
