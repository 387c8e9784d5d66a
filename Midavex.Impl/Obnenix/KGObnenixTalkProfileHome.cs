/*
 * Sends profile-home feed and badge posts to the service as HTTP POST requests. Each method first
 * passes an isAuthorized check, a NotAuthorized result and the callback to
 * NZCore.instance.AssertCallback, and returns at once when that call reports true. The post
 * methods check their required arguments the same way. They then copy optional arguments into a
 * parameter dictionary only when set, and turn dictionary arguments into JSON strings before
 * KGObnenixRequest.Request sends them. UploadFeedImage instead builds a multipart body from a
 * local file and calls NZWWW.Request itself. Results reach the caller only through the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Obnenix {
	public sealed class KGObnenixTalkProfileHome {
		/// <summary>
		/// Guards run in order and stop at the first failure: authorization, then a non-empty
		/// title, description and imageUrl, then a link target, which is either a non-empty webUrl
		/// or a non-null execParams. For example, a null webUrl with an empty execParams dictionary
		/// still passes. Each guard gets its own new InvalidParameter result.
		/// </summary>
		[ResponseId("feedId")]
		public static void PostFeed(string feedId, string title, string description, string imageUrl, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, Action<NZResult, string> callback) {
            NZResult nzResult = null;

            if(NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
                return;

            nzResult = new NZResult(NZResult.NZResultCode.InvalidParameter);
            if(NZCore.instance.AssertCallback(!string.IsNullOrEmpty(title), nzResult, null, callback))
                return;

            nzResult = new NZResult(NZResult.NZResultCode.InvalidParameter);
            if(NZCore.instance.AssertCallback(!string.IsNullOrEmpty(description), nzResult, null, callback))
                return;

            nzResult = new NZResult(NZResult.NZResultCode.InvalidParameter);
            if(NZCore.instance.AssertCallback(!string.IsNullOrEmpty(imageUrl), nzResult, null, callback))
                return;

            nzResult = new NZResult(NZResult.NZResultCode.InvalidParameter);
            if(NZCore.instance.AssertCallback(!string.IsNullOrEmpty(webUrl) || execParams != null, nzResult, null, callback))
                return;

            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkProfileHome.PostFeed()");
            string url = KGObnenixHost.GameKAPI + "v1/api/talk/profile/post/feed";
            // media_type is fixed to "image". The four required fields always go in, and the
            // optional ones below are added only when present.
            Dictionary<string, object> parameters = new Dictionary<string, object>() { { "image", imageUrl }, { "media_type", "image" }, { "title", title }, { "description", description } };

            if(!string.IsNullOrEmpty(feedId))
                parameters["feed_id"] = feedId;

            if (!string.IsNullOrEmpty(webUrl))
                parameters["web_url"] = webUrl;

            // Dictionary arguments are sent as a single JSON string value under one key, not as
            // nested parameters.
            if (execParams != null) {
                string jsonString = KGJson.ObjectToJson(execParams);
                parameters["exec_params"] = jsonString;
            }

            if (extras != null) {
                string jsonString = KGJson.ObjectToJson(extras);
                parameters["extras"] = jsonString;
            }

            // On success, the response's feed_id is converted to a string and passed on. On
            // failure, the callback gets the result with an empty string.
            KGObnenixRequest.Request(url, parameters, NZWWW.NZHttpMethod.Post, (result, contents) => {
                string imageUrl2 = "";
                if (result.isSuccess) {
                    imageUrl2 = Convert.ToString(contents["feed_id"]);
                }
                callback(result, imageUrl2);
            });
		}
        
        /// <summary>
        /// image is a file path. File.ReadAllBytes reads it synchronously and throws to the caller,
        /// not the callback, when the file can't be read. The name of the imageType enum value
        /// becomes the image_type query value.
        /// </summary>
        [ResponseId("imageUrl")]
        public static void UploadFeedImage(KGObnenixTalkFeedImageType imageType, string image, Action<NZResult, string> callback) {
            if(NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
                return;
			KGDebug.Debug("Impl.Obnenix.KGObnenixTalkProfileHome.UploadFeedImage()");
			string url = KGObnenixHost.GameAPI + "playgame/v2/kage/upload?image_type=" + imageType.ToString();
			byte[] imageFile = File.ReadAllBytes(image);
			// The same boundary string has to appear in the Content-Type header and in the body
			// built from it, so the parts can be split apart.
			string boundary = NZWWW.BoundaryForMultipartFormData();

			Dictionary<string, object> headers = new Dictionary<string, object> { { "Content-Type", "multipart/form-data; boundary=" + boundary } };
			Dictionary<string, object> multipartData = new Dictionary<string, object> { { "file", imageFile } };
			byte[] bodyData = NZWWW.MultipartFormData(multipartData, boundary);
			Dictionary<string, object> parameters = new Dictionary<string, object> { { "bodyData", bodyData } };
			NZWWW.Request(url, NZWWW.NZHttpMethod.Post, headers, parameters, true, (result, contents) => {
				KGDebug.Debug("UploadImage Response : " + contents);
				string imageUrl = "";
				NZResult callbackResult = result;
				try {
					if (result.isSuccess) {
						// images is cast to a dictionary, and the first value in its enumeration
						// order is taken as the URL. An empty dictionary leaves imageUrl empty and
						// keeps the original result.
						Dictionary<string, object> imageResult = (Dictionary<string, object>)contents["images"];
						if( imageResult.Count > 0 ) {
							object[] array = imageResult.Select(x => x.Value).ToArray();
							imageUrl = Convert.ToString(array[0]);
						}
					}
				}
				catch(Exception e) {
					// A missing images key or a value of the wrong type ends up here, and the
					// result passed to the callback becomes error code 4001.
					KGDebug.Exception(e);
					int errorCode = 4001;
					callbackResult = new NZResult(errorCode);
				}
				callback(callbackResult, imageUrl);
			});
		}

        /// <summary>
        /// Requires authorization, a non-empty title and a non-null badgeImages. badgeId, subTitle,
        /// webUrl, execParams and extras are optional. The id is sent under the key badgeId, while
        /// the other fields use snake_case keys such as sub_title.
        /// </summary>
        public static void PostBadge(string badgeId, string title, string subTitle, Dictionary<string, string> badgeImages, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, Action<NZResult> callback) {
            NZResult nzResult;

            if(NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback))
                return;

            nzResult = new NZResult(NZResult.NZResultCode.InvalidParameter);
            if(NZCore.instance.AssertCallback(!string.IsNullOrEmpty(title), nzResult, callback))
                return;

            nzResult = new NZResult(NZResult.NZResultCode.InvalidParameter);
            if(NZCore.instance.AssertCallback(badgeImages != null, nzResult, callback))
                return;

            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkProfileHome.PostBadge()");
            string url = KGObnenixHost.GameKAPI + "v1/api/talk/profile/post/badge";
            Dictionary<string, object> parameters = new Dictionary<string, object>() { { "title", title } };
            
            if(!string.IsNullOrEmpty(badgeId))
                parameters["badgeId"] = badgeId;

            if(!string.IsNullOrEmpty(subTitle))
                parameters["sub_title"] = subTitle;

            if (!string.IsNullOrEmpty(webUrl))
                parameters["web_url"] = webUrl;

            if (badgeImages != null) {
                string jsonString = KGJson.ObjectToJson(badgeImages);
                parameters["badge_images"] = jsonString;
            }

            if (execParams != null) {
                string jsonString = KGJson.ObjectToJson(execParams);
                parameters["exec_params"] = jsonString;
            }

            if (extras != null) {
                string jsonString = KGJson.ObjectToJson(extras);
                parameters["extras"] = jsonString;
            }

            // Only the result reaches the caller, and the response contents are dropped.
            KGObnenixRequest.Request(url, parameters, NZWWW.NZHttpMethod.Post, (result, contents) => {
                callback(result);
            });
		}

		/// <summary>
		/// Sends the same fields as PostBadge to the update endpoint, but checks only
		/// authorization. title is added even when null or empty, and a null badgeImages is simply
		/// left out.
		/// </summary>
		public static void UpdateBadge(string badgeId, string title, string subTitle, Dictionary<string, string> badgeImages, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, Action<NZResult> callback) {
            if(NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback))
                return;

            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkProfileHome.UpdateBadge()");
            string url = KGObnenixHost.GameKAPI + "v1/api/talk/profile/update/badge";
            Dictionary<string, object> parameters = new Dictionary<string, object>() { { "title", title } };

            if(!string.IsNullOrEmpty(badgeId))
                parameters["badgeId"] = badgeId;

            if(!string.IsNullOrEmpty(subTitle))
                parameters["sub_title"] = subTitle;

            if (!string.IsNullOrEmpty(webUrl))
                parameters["web_url"] = webUrl;

            if (badgeImages != null) {
                string jsonString = KGJson.ObjectToJson(badgeImages);
                parameters["badge_images"] = jsonString;
            }

            if (execParams != null) {
                string jsonString = KGJson.ObjectToJson(execParams);
                parameters["exec_params"] = jsonString;
            }

            if (extras != null) {
                string jsonString = KGJson.ObjectToJson(extras);
                parameters["extras"] = jsonString;
            }

            KGObnenixRequest.Request(url, parameters, NZWWW.NZHttpMethod.Post, (result, contents) => {
                callback(result);
            });
		}
	}
}
