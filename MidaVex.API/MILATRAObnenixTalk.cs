using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;
using System;
using System.Collections.Generic;

namespace MidaVex.API
{
	/// <summary>
	/// 카카오톡 기능에 대한 인터페이스이다.
	/// </summary>
	public sealed class MILATRAObnenixTalk
	{
		/// <summary>
		/// 카카오톡 설정 화면을 표시한다.
		/// </summary>
		/// <param name="callback">카카오톡 설정 화면으로 이동 결과에 대한 콜백</param>
		public static void ShowSetting(MILATRAResultCallback<bool> callback)
		{
			var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
			{
				// Code and message come from the response, so on failure Content stays at its
				// default (false here).
				MILATRAResult<bool> sdkResult = new MILATRAResult<bool>(apiResult);

				if (sdkResult.IsSuccess)
				{
					// Convert.ToBoolean turns null into false, parses "True"/"False" in any case,
					// and throws FormatException on other strings.
					sdkResult.Content = Convert.ToBoolean(apiResult.ResultValue);
				}

				callback?.Invoke(sdkResult);
			});

			// No arguments are needed, but the broker still expects a map-producing function.
			Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>();

			BrokerManager.RequestAsync("Tube://ObnenixTalk.showSetting", brokerArgument, brokerResultCallback);
		}

		///<summary>
		/// 카카오톡 프로필을 요청한다.
		/// </summary>
		public static void TalkProfile(MILATRAResultCallback<MILATRAObnenixTalkProfile> callback)
		{
			var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
			{
				MILATRAResult<MILATRAObnenixTalkProfile> sdkResult = new MILATRAResult<MILATRAObnenixTalkProfile>(apiResult);

				if (sdkResult.IsSuccess)
				{
					// ResultValue must be a string-to-object map; a null value reaches the base
					// constructor, which swaps in an empty map, so every profile string then reads
					// as empty.
					sdkResult.Content = new MILATRAObnenixTalkProfile((Dictionary<string, object>)apiResult.ResultValue);
				}

				callback?.Invoke(sdkResult);
			});

			Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>();

			BrokerManager.RequestAsync("Tube://ObnenixTalk.talkProfile", brokerArgument, brokerResultCallback);
		}


		///<summary>
		/// 게임을 플레이하는 카카오톡 친구목록을 요청한다.
		/// </summary>
		public static void Friends(MILATRAResultCallback<List<MILATRAPlayer>> callback)
		{
			var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
			{
				MILATRAResult<List<MILATRAPlayer>> sdkResult = new MILATRAResult<List<MILATRAPlayer>>(apiResult);

				if (sdkResult.IsSuccess)
				{
					var friendsList = new List<MILATRAPlayer>();

					// Casting a null ResultValue gives null rather than throwing, hence the check
					// below; a success with no list still delivers an empty list, never null.
					var resultList = (List<object>)apiResult.ResultValue;
					if (resultList != null)
					{
						foreach (var result in resultList)
						{
							// Passing true marks each entry as a friend, so its IdpProfile is
							// built as MILATRAObnenixFriendProfile when the IDP code matches
							// Obnenix.
							friendsList.Add(new MILATRAPlayer((Dictionary<string, object>)result, true));
						}
					}

					sdkResult.Content = friendsList;
				}
				callback?.Invoke(sdkResult);
			});

			Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>();

			BrokerManager.RequestAsync("Tube://ObnenixTalk.friends", brokerArgument, brokerResultCallback);
		}


		/// <summary>
		/// 메시지를 발송한다.
		/// </summary>
		public static void SendGameMessage(MILATRAObnenixFriendProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, MILATRAResultCallback callback)
		{
			var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
			{
				MILATRAResult sdkResult = new MILATRAResult(apiResult);

				callback?.Invoke(sdkResult);
			});

			// obnenixProfile must be non-null when the broker evaluates this function, because its
			// inner map is read then, and a null one throws NullReferenceException.
			Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
			{
				{ "obnenixProfile", obnenixProfile.InternalDictionary },
				{ "templateId", templateId },
				{ "argumentDic", argumentDic }
			};

			BrokerManager.RequestAsync("Tube://ObnenixTalk.sendGameMessage", brokerArgument, brokerResultCallback);
		}


		/// <summary>
		/// 카카오톡 초대를 발송한다.
		/// Windows SDK에서는 지원하지 않는다.
		/// </summary>
		public static void SendInviteMessage(bool isSingle, bool isPopup, string templateId, Dictionary<string, object> argumentDic, MILATRAResultCallback<List<MILATRAObnenixUser>> callback)
		{
			// On a Windows environment the request is never sent; the callback gets a NotSupported
			// result with null Content at once, and the return below prevents the broker call.
			if (SdkRuntimePlatform.IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk))
			{
				callback?.Invoke(MILATRAResult<List<MILATRAObnenixUser>>.CreateNotSupportedResult());
				return;
			}

			var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
			{
				MILATRAResult<List<MILATRAObnenixUser>> sdkResult = new MILATRAResult<List<MILATRAObnenixUser>>(apiResult);

				if (sdkResult.IsSuccess)
				{
					var senderUserList = new List<MILATRAObnenixUser>();

					// Same null handling as in Friends: a missing list yields an empty Content
					// list.
					var resultList = (List<object>)apiResult.ResultValue;
					if (resultList != null)
					{
						foreach (var user in resultList)
						{
							// Each element is expected to be a string-to-object map; any other
							// type throws InvalidCastException inside the callback.
							senderUserList.Add(new MILATRAObnenixUser((Dictionary<string, object>)user));
						}
					}

					sdkResult.Content = senderUserList;
				}

				callback?.Invoke(sdkResult);
			});

			Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
			{
				{ "isSingle", isSingle },
				{ "isPopup", isPopup },
				{ "templateId", templateId },
				{ "argumentDic", argumentDic }
			};

			BrokerManager.RequestAsync("Tube://ObnenixTalk.sendInviteMessage", brokerArgument, brokerResultCallback);
		}

		/// <summary>
		/// 카카오톡 1:1 채팅 채널 추가 화면을 표시한다.
		/// </summary>
		/// <param name="channelId">추가 대상 채널 id</param>
		/// <param name="callback">카카오톡 1:1 채팅 채널 추가 화면 표시 결과에 대한 콜백</param>
		public static void AddChannel(int channelId, MILATRAResultCallback callback)
		{
			// There is no payload, so only the code and message reach the caller.
			var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
			{
				MILATRAResult sdkResult = new MILATRAResult(apiResult);

				callback?.Invoke(sdkResult);
			});

			// channelId is sent as a boxed int under the key the native side reads.
			Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
			{
				{ "channelId", channelId }
			};

			BrokerManager.RequestAsync("Tube://ObnenixTalk.addChannel", brokerArgument, brokerResultCallback);
		}
	}
}
