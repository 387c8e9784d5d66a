/*
 * Static entry points that check or add a plus friend, upload a texture as a game image, and test
 * whether the talk app is installed. Every call branches on the platform. Outside Android and
 * iPhone it goes through the Impl alias, or returns false for the install check. On mobile it
 * sends an InterfaceBroker request whose reply fields go into captured locals, which the final
 * result callback passes on.
 */
namespace Midavex.SDK.Obnenix
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Midavex.SDK;
	using Midavex.SDK.Internal;
	using Impl = Midavex.Impl.Obnenix.KGObnenixTalk;

	/// <summary>
	/// ObnenixTalk API입니다.
	/// </summary>
	public sealed class KGObnenixTalk
	{
		/// <summary>
		/// Passes the result code and whether the user is a friend.
		/// </summary>
		private static void _CheckPlusFriend(int plusFriendId, Action<KGResult, bool> callback)
		{
			// Default passed on if the mobile reply is never parsed.
			var isFriend = false;
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				// Fallback for Editor/WebGL
				Impl.CheckPlusFriend(
					plusFriendId,
					(result, isEnable) => { callback?.Invoke(new KGResult(result), isEnable); });
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixTalk.checkPlusFriend"
					, () => new Dictionary<string, object>
					{
						["plusFriendId"] = plusFriendId
					}
					, content =>
					{
						// Unboxes the reply value, so it has to arrive as a boxed bool.
						isFriend = (bool) content["isFriend"];
					}
					, result => { callback?.Invoke(result, isFriend); });
			}
		}

		/// <summary>
		/// 카카오톡 플러스친구를 친구인지 확인합니다.
		//  플러스친구 연동을 한 게임/앱에서만 사용할 수 있습니다.
		/// </summary>
		/// <param name="plusFriendId">카카오 개발자 사이트에 등록된 플러스 친구 ID</param>
		/// <param name="callback"></param>
		public static void CheckPlusFriend(int plusFriendId, KGResultWithIsFriendValueCallback callback)
		{
			// The wrapper makes a null public callback a no-op.
			_CheckPlusFriend(plusFriendId, (x, y) =>
			{
				if (callback != null) callback(x, y);
			});
		}

		private static void _AddPlusFriend(int plusFriendId, Action<KGResult> callback)
		{
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				// Fallback for Editor/WebGL
				Impl.AddPlusFriend(
					plusFriendId,
					(result) => { callback?.Invoke(new KGResult(result)); });
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixTalk.addPlusFriend"
					, () => new Dictionary<string, object>
					{
						["plusFriendId"] = plusFriendId
					}
					, result => { callback?.Invoke(result); });
			}
		}

		/// <summary>
		/// 카카오톡 플러스친구를 추가합니다.
		/// </summary>
		/// <param name="plusFriendId">카카오 개발자 사이트에 등록된 플러스 친구 ID</param>
		/// <param name="callback">콜백</param>
		public static void AddPlusFriend(int plusFriendId, KGResultCallback callback)
		{
			_AddPlusFriend(plusFriendId, (x) =>
			{
				if (callback != null) callback(x);
			});
		}

		/// <summary>
		/// Saves the texture to a file, sends its path, and disposes the file later so the path
		/// still exists while the upload reads it.
		/// </summary>
		private static void _UploadGameImage(Texture2D image, Action<KGResult, string> callback)
		{
			// Empty until the mobile reply supplies imageUrl; this is what the caller gets if no
			// content is parsed.
			var imageUrl = "";
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			{
				// Here the texture is saved before the call, and disposal is scheduled through the
				// core async manager with a 10f argument that matches the 10-second log message.
				var saved = Base.Unity.KGTextureUtil.SaveTexture(image);
				Midavex.Impl.Internal.NZCore.instance.asyncManager.RunAsync(() =>
				{
					Base.KGDebug.Verbose("texture will be disposed in 10 secs..." + saved.path);
					saved.Dispose();
				}, 10f);
				
				// Fallback for Editor/WebGL
				Impl.UploadGameImage(
					saved.path,
					(result, uploaded) => { callback?.Invoke(new KGResult(result), uploaded); });
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixTalk.uploadGameImage"
					, () =>
					{
						var dic = new Dictionary<string, object>();
						if (image != null)
						{
							// Saving happens only when an image is given; with a null image the
							// request carries no image key.
							var saved = Base.Unity.KGTextureUtil.SaveTexture(image);
							Base.Unity.KGAsyncManager.instance.RunAsync(() =>
							{
								Base.KGDebug.Verbose("texture will be disposed in 10 secs..." + saved.path);
								// Blocks the background job for 10000 ms, which is 10 seconds,
								// before the saved file is disposed.
								System.Threading.Thread.Sleep(10000);
								saved.Dispose();
							});
							dic["image"] = saved.path;
						}
						return dic;
					}
					, content => { imageUrl = (string)content["imageUrl"]; }
					, result => { callback?.Invoke(result, imageUrl); });
			}
		}

		/// <summary>
		/// 텍스쳐 이미지를 카카오톡 서버에 업로드합니다.
		/// </summary>
		/// <param name="image">업로드할 이미지. 함수 결과가 리턴되기전에 자동으로 삭제됩니다.</param>
		/// <param name="callback">콜백</param>
		public static void UploadGameImage(Texture2D image, KGResultWithImageUrlPathCallback callback)
		{
			_UploadGameImage(image, (x, y) =>
			{
				if (callback != null) callback(x, y);
			});
		}

		/// <summary>
		/// 카카오톡 설치여부를 체크해 설치되어있으면 true 리턴, 아니면 false를 리턴합니다.
		/// </summary>
		public static bool isObnenixTalkInstalled
		{
			get
			{
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
				{
					return false;
				}
				else
				{
					// A synchronous query through InterfaceBroker, unlike the callback-based calls
					// above.
					return InterfaceBroker.RequestGet<bool>("Zinny://ObnenixTalk.isObnenixTalkInstalled");
				}
			}
		}

	}
}
