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
	public sealed class KGObnenixTalk
	{
        static Action<NZResult, string> onImageUploadCallback;

		static String imageUploadApiUrl = KGSession.configuration.ServiceUrl("obnenixUploadUrl", "https://up-api1-kage.obnenix.com");
		static String imageUploadPath = "/upload/game-sdk/";
		static String imageCdnUrl = "https://gc.kakaocdn.net/dn/";

        /// <summary>
        /// 유저가 카카오톡의 플러스 친구 여부를 확인한다.
        /// </summary>
        /// <param name="plusFriendId">확인할 플러스 친구의 ID</param>
        /// <param name="callback">결과 콜백</param>
        [ResponseId ("isFriend")]
		public static void CheckPlusFriend (Int32 plusFriendId, Action<NZResult, Boolean> callback) {

			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult((int)NZResult.Code.KGNotLoggedIn), false, callback))
				return;

			KGDebug.Debug ("Impl.Obnenix.KGObnenixTalk.CheckPlusFriend(" + plusFriendId + ")");
			NZSessionRequest request = NZSessionRequest.CheckPlusFriendRequest (plusFriendId);
			NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string,object> content) {
				Boolean isFriend = false;
				if (result.isSuccess) isFriend = (bool)content ["is_friend"];
				callback (result, isFriend);
			});
		}

        /// <summary>
        /// 카카오톡의 플러스 친구 추가 페이지로 이동한다.
        /// </summary>
        /// <param name="plusFriendId">추가할 플러스 친구의 ID</param>
        /// <param name="callback">결과 콜백</param>
        public static void AddPlusFriend (Int32 plusFriendId, Action<NZResult> callback) {
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult((int)NZResult.Code.KGNotLoggedIn), callback))
				return;

			KGDebug.Debug ("Impl.Obnenix.KGObnenixTalk.AddPlusFriend(" + plusFriendId + ")");
            NZSessionRequest request = NZSessionRequest.AddPlusFriendRequest(plusFriendId);
			NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string,object> content) {
				callback (result);
			});
		}

        [MonoPInvokeCallback(typeof(Action<String>))]
        public static void ObnenixLogin_OnImageUpload(String result)
        {
            KGDebug.Verbose("[ObnenixLogin_OnImageUpload] : " + result);
            if (onImageUploadCallback != null)
                onImageUploadCallback(NZResult.Success(""), result);
        }

        /// <summary>
        /// 동의 항목으로 사용하는 사진첨부를 통해 업로드한 이미지의 URL을 반환한다.
        /// </summary>
        /// <param name="image">업로드할 이미지의 로컬 경로</param>
        /// <param name="callback">결과 콜백</param>
        [ResponseId ("imageUrl")]
        public static void UploadGameImage (String image, Action<NZResult, String> callback) {
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult((int)NZResult.Code.KGNotLoggedIn), null, callback))
				return;

			KGDebug.Debug ("Impl.Obnenix.KGObnenixTalk.UploadGameImage(" + image + ")");

			if(!NZSystemInternal.IsUnityEditor())
			{
                onImageUploadCallback = callback;
                KGObnenixJS obnenixJS = NZCore.instance.obnenixJS;
                obnenixJS.SetOnImageUpload(ObnenixLogin_OnImageUpload);
                obnenixJS.ImageUpload(File.ReadAllBytes(image));
                return;
            }

            String uploadApiUrl = imageUploadApiUrl + imageUploadPath;
            byte[] imageData = File.ReadAllBytes(image);

            String boundary = NZWWW.BoundaryForMultipartFormData ();
			Dictionary<String, Object> parameters = new Dictionary<string, object>();
			parameters.Add("Content-Type", "multipart/form-data; boundary=" + boundary);
			Dictionary<String, Object> formData = new Dictionary<string, object>();
			formData.Add ("file_1", imageData);
			formData.Add ("kapi_token", KGObnenixRequest.accessToken);
		
			byte[] bodyData = NZWWW.MultipartFormData (formData, boundary);
			Dictionary<String, Object> data = new Dictionary<string, object> ();
			data.Add ("bodyData", bodyData);

            NZWWW.Request(uploadApiUrl, NZHttpMethod.Post, parameters, data, true, delegate (NZResult result, Dictionary<string, object> contents) {
                KGDebug.Debug("UploadImage Response : " + result);
                String url = "";
                try { 
				String accessKey = Convert.ToString (contents ["access_key"]);
				Dictionary<String, Object> info = (Dictionary<String, Object>)contents ["info"];
				Dictionary<String, Object> data1 = (Dictionary<String, Object>)info ["original"];
				String filename = Convert.ToString (data1 ["filename"]);
				url = imageCdnUrl + accessKey + "/" + filename;
				} catch (Exception e) {
					KGDebug.Exception (e);
					int code = (int)NZResult.Code.KGAPIResponseParseException;
					callback (new NZResult (code), url);
					return;
				}
				callback (result, url);
			});
		}
	}
}
#endif
