namespace Midavex.SDK.Obnenix
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Midavex.SDK;
	using Midavex.SDK.Internal;

	/// <summary>
	/// 카카오톡 프로필 홈 API 입니다.
	/// </summary>
	public sealed class KGObnenixTalkProfileHome
	{
		private static void _PostFeed(string feedId, string title, string description, string imageUrl, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, Action<KGResult, string> callback)
		{
			string _feedId = "";
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(Base.KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), (string) null);
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixTalkProfileHome.postFeed"
					, () => new Dictionary<string, object>
					{
						["feedId"] = feedId,
						["title"] = title,
						["description"] = description,
						["imageUrl"] = imageUrl,
						["execParams"] = execParams,
						["webUrl"] = webUrl,
						["extras"] = extras
					}
					, content =>
					{
						_feedId = Convert.ToString(content["feedId"]);
					}
				, result => { callback?.Invoke(result, _feedId); });
			}
		}

		/// <summary>
		/// 등록한 피드 아이디로 피드를 포스팅합니다.
		/// 입력한 파라미터에 따라 카카오톡 프로필 홈 피드에 게시됩니다.
		/// </summary>
		/// <param name="feedId">피드 생성시 카카오 개발자 사이트에 미리 등록해 놓은 템플릿 아이디</param>
		/// <param name="title">필수정보 타이틀. 앱출석/베스트 피드 포스팅시 추가되는 텍스트.</param>
		/// <param name="description">필수정보 상세 텍스트. 앱출석/베스트 피드 포스팅시 추가되는 텍스트.</param>
		/// <param name="imageUrl">필수정보 uploadFeedImage로 받은 리턴값</param>
		/// <param name="execParams">다른 앱으로 이동할 수 있는 실행 파라미터.</param>
		/// <param name="webUrl">다른 웹사이트로 이동할 수 있는 정보.</param>
		/// <param name="extras">key-value 포맷으로 디바이스에서 수집하는 정보 이외에 추가 정보가 필요할 때 사용.</param>
		/// <param name="callback">콜백</param>
		public static void PostFeed(string feedId, string title, string description, string imageUrl, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, KGResultWithFeedIdCallback callback)
		{
			_PostFeed(feedId, title, description, imageUrl, execParams, webUrl, extras, (x, y) =>
			{
				callback(x, y);
			});
		}

		private static void _UploadFeedImage(KGObnenixTalkFeedImageType imageType, Texture2D image, Action<KGResult, string> callback)
		{
			string imageUrl = "";
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(Base.KGResultCode.NotSupported, "Not Supported On Editor/Webgl."), (string)null);
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixTalkProfileHome.uploadFeedImage"
					, () => {
						var dic = new Dictionary<string, object>();
						dic["imageType"] = imageType.ToString();
						if (image != null)
						{
							var saved = Base.Unity.KGTextureUtil.SaveTexture(image);
							Base.Unity.KGAsyncManager.instance.RunAsync(() =>
							{
								Base.KGDebug.Verbose("texture will be disposed in 10 secs..." + saved.path);
								System.Threading.Thread.Sleep(10000);
								saved.Dispose();
							});
							dic["image"] = saved.path;
						}
						return dic;
					}
				, content =>
				{
					imageUrl = Convert.ToString(content["imageUrl"]);
				}
				, result =>
				{
					callback?.Invoke(result, imageUrl);
				});
			}
		}

		/// <summary>
		/// 카카오 서버에 이미지를 업로드 합니다.
		/// 업로드된 이미지의 path는 postFeed API의 이미지 필수 정보의 path에 들어가게 됩니다.
		///
		/// </summary>
		/// <param name="imageType">피드의 타입별 이미지 특징을 이해하고 업로드해야 합니다.</param>
		/// <param name="image">Texture</param>
		/// <param name="callback">콜백</param>
		public static void UploadFeedImage(KGObnenixTalkFeedImageType imageType, Texture2D image, KGResultWithFeedImageUrlPathCallback callback)
		{
			_UploadFeedImage(imageType, image, (x, y) =>
			{
				callback(x, y);
			});
		}
		
		private static void _PostBadge(string badgeId, string title, string subTitle, Dictionary<string, string> badgeImages, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, Action<KGResult> callback)
		{
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(Base.KGResultCode.NotSupported, "Not Supported On Editor/Webgl."));
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixTalkProfileHome.postBadge"
					, () => new Dictionary<string, object>
					{
						["badgeId"] = badgeId,
						["title"] = title,
						["subTitle"] = subTitle,
						["badgeImages"] = badgeImages,
						["execParams"] = execParams,
						["webUrl"] = webUrl,
						["extras"] = extras
					}
					, result => { callback?.Invoke(result); });
			}
		}

		/// <summary>
		/// 등록한 배지 템플릿 아이디로 배지를 포스팅합니다.
		/// memberId를 받았을 경우에만 배지를 포스팅할 수 있습니다.
		/// </summary>
		/// <param name="badgeId">배지 생성시 카카오 개발자 사이트에 미리 등록해 놓은 템플릿 아이디</param>
		/// <param name="title">타이틀. 배지에 보일 텍스트</param>
		/// <param name="subTitle">부타이틀. 배지에 보일 텍스트</param>
		/// <param name="badgeImages">각 용량별(원본/LDPI/HDPI/XHDPI/XXHDPI/XXXHDPI) 이미지 경로 uploadFeedImage로 받은 리턴값</param>
		/// <param name="execParams">다른 앱으로 이동할 수 있는 실행 파라미터.</param>
		/// <param name="webUrl">다른 웹사이트로 이동할 수 있는 정보.</param>
		/// <param name="extras">key-value 포맷으로 디바이스에서 수집하는 정보 이외에 추가 정보가 필요할 때 사용.</param>
		/// <param name="callback">콜백</param>
		public static void PostBadge(string badgeId, string title, string subTitle, Dictionary<string, string> badgeImages, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, KGResultCallback callback)
		{
			_PostBadge(badgeId, title, subTitle, badgeImages, execParams, webUrl, extras, (x) =>
			{
				callback(x);
			});
		}
		
		private static void _UpdateBadge(string badgeId, string title, string subTitle, Dictionary<string, string> badgeImages, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, Action<KGResult> callback)
		{
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(Base.KGResultCode.NotSupported, "Not Supported On Editor/Webgl."));
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixTalkProfileHome.updateBadge"
					, () => new Dictionary<string, object>
					{
						["badgeId"] = badgeId,
						["title"] = title,
						["subTitle"] = subTitle,
						["badgeImages"] = badgeImages,
						["execParams"] = execParams,
						["webUrl"] = webUrl,
						["extras"] = extras
					}
					, result => { callback?.Invoke(result); });
			}
		}

		/// <summary>
		/// 등록한 배지 템플릿 아이디로 배지를 업데이트합니다.
		/// 업데이트된 배지는 다시 포스팅하지 않아도 이미 포스팅된 배지가 자동으로 바뀌게됩니다.
		/// memberId를 받았을 경우에만 배지를 업데이트 할 수 있습니다.
		/// </summary>
		/// <param name="badgeId">배지 생성시 카카오 개발자 사이트에 미리 등록해 놓은 템플릿 아이디</param>
		/// <param name="title">타이틀. 배지에 보일 텍스트</param>
		/// <param name="subTitle">부타이틀. 배지에 보일 텍스트</param>
		/// <param name="badgeImages">각 용량별(원본/LDPI/HDPI/XHDPI/XXHDPI/XXXHDPI) 이미지 경로 uploadFeedImage로 받은 리턴값</param>
		/// <param name="execParams">다른 앱으로 이동할 수 있는 실행 파라미터.</param>
		/// <param name="webUrl">다른 웹사이트로 이동할 수 있는 정보.</param>
		/// <param name="extras">key-value 포맷으로 디바이스에서 수집하는 정보 이외에 추가 정보가 필요할 때 사용.</param>
		/// <param name="callback">콜백</param>
		public static void UpdateBadge(string badgeId, string title, string subTitle, Dictionary<string, string> badgeImages, Dictionary<string, string> execParams, string webUrl, Dictionary<string, string> extras, KGResultCallback callback)
		{
			_UpdateBadge(badgeId, title, subTitle, badgeImages, execParams, webUrl, extras, (x) =>
			{
				callback(x);
			});
		}
	}
}
