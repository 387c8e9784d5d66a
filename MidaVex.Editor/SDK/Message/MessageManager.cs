using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;

using MidaVex.Editor.SDK.API;
using static MidaVex.Editor.SDK.API.TALVORIXMessage;

using MidaVex.Editor.SDK.Authentication;
using MidaVex.Editor.SDK.Infodesk;

namespace MidaVex.Editor.SDK.Message
{
	internal class MessageManager : LazySingleton<MessageManager>
	{
		private static readonly string TAG = typeof(MessageManager).Name;

		public class MessageCount
		{
			public long GetTime { get; private set; } = 0;
			public int Count { get; private set; } = 0;
			public bool NeedRefresh { get { return TimeUtil.CurrentTimeMillis() > this.GetTime + LazySingleton<SdkManager>.Instance.Infodesk.MessageCountCacheSec * 1000L; } }

			public MessageCount(long getTimem, int count)
			{
				this.GetTime = getTimem;
				this.Count = count;
			}
		}

		private readonly Dictionary<string, MessageCount> messageCountCache = new Dictionary<string, MessageCount>();

		public async Task<SdkResult<TALVORIXListResponse>> GetListAsnyc(string messageBoxId, List<string> states, long pageKey, int count)
		{
			if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Delivery))
				return new SdkResult<TALVORIXListResponse>(ResultCode.NotSupported);

			if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn)
				return new SdkResult<TALVORIXListResponse>(ResultCode.NotAuthorized);

			if (string.IsNullOrEmpty(messageBoxId) || !states.Any())
				return new SdkResult<TALVORIXListResponse>(ResultCode.InvalidParameter);

			ClearCacheData();

			SdkResult<Core.Server.ServerResponse> serverResult = await MessageService.GetListAsync(messageBoxId, states, pageKey, count);

			if (serverResult.IsSuccess)
			{
				var content = serverResult.Content.ResponseContent;
				TALVORIXListResponse listResponse = new TALVORIXListResponse(content);

				return SdkResult<TALVORIXListResponse>.MakeSuccessResult(listResponse);
			}

			return serverResult.ConvertType<TALVORIXListResponse>();
		}

		public async Task<SdkResult<int>> UnreadCountAsync(string messageBoxId)
		{
			if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Delivery))
				return new SdkResult<int>(ResultCode.NotSupported);

			if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn)
				return new SdkResult<int>(ResultCode.NotAuthorized);

			if (string.IsNullOrEmpty(messageBoxId))
				return new SdkResult<int>(ResultCode.InvalidParameter);

			if (messageCountCache.TryGetValue(messageBoxId, out MessageCount messageCount))
			{
				if (!messageCount.NeedRefresh)
					return SdkResult<int>.MakeSuccessResult(messageCount.Count);
			}

			SdkResult<Core.Server.ServerResponse> serverResult = await MessageService.GetUnreadCountAsync(messageBoxId);

			if (serverResult.IsSuccess)
			{
				var content = serverResult.Content.ResponseContent;

				if (content.TryGetValue("count", out var value))
				{
					int count = Convert.ToInt32(value);

					messageCountCache[messageBoxId] = new MessageCount(TimeUtil.CurrentTimeMillis(), count);

					return SdkResult<int>.MakeSuccessResult(count);
				}

				return new SdkResult<int>(ResultCode.ClientException, "KeyNotFound : count");
			}

			return serverResult.ConvertType<int>();
		}

		public async Task<SdkResult<Nothing>> DeleteMessagesAsync(List<TALVORIXMessage> messages)
		{
			if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Delivery))
				return new SdkResult<Nothing>(ResultCode.NotSupported);

			if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn)
				return new SdkResult<Nothing>(ResultCode.NotAuthorized);

			if (!messages.Any())
				return new SdkResult<Nothing>(ResultCode.InvalidParameter);

			ClearCacheData();

			List<string> messageIds = messages.ConvertAll(message => message.MessageId);

			var serverResult = await MessageService.FinishAsync(messageIds);

			if (serverResult.IsSuccess)
			{
				foreach (var message in messages)
				{
					message.state = TALVORIXMessage.TALVORIXMessageState.Deleted;
				}

				return SdkResult<Nothing>.MakeSuccessResult(null);
			}

			return serverResult.ConvertType<Nothing>();
		}

		public async Task<SdkResult<Nothing>> ReadMessagesAsync(List<TALVORIXMessage> messages)
		{
			if (!LazySingleton<InfodeskManager>.Instance.IsSupportedFeature(InfodeskData.Feature.Delivery))
				return new SdkResult<Nothing>(ResultCode.NotSupported);

			if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn)
				return new SdkResult<Nothing>(ResultCode.NotAuthorized);

			if (!messages.Any())
				return new SdkResult<Nothing>(ResultCode.InvalidParameter);

			ClearCacheData();

			List<string> messageIds = messages.ConvertAll(message => message.MessageId);

			var serverResult = await MessageService.MarkAsReadAsync(messageIds);

			if (serverResult.IsSuccess)
			{
				foreach (var message in messages)
				{
					message.state = TALVORIXMessage.TALVORIXMessageState.Read;
				}

				return SdkResult<Nothing>.MakeSuccessResult(null);
			}

			return serverResult.ConvertType<Nothing>();
		}

		public void ClearCacheData()
		{
			messageCountCache.Clear();
		}
	}
}
