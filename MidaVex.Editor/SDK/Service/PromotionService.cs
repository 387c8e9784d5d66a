using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.SDK.Service
{
	internal static class PromotionService
	{
		private static readonly ServerApiInfo recordReceiverListUris = new ServerApiInfo(
			"promotion://v4/invitation/record/receiver/list",
			"v5/promotion/invitation/record/receiver/list",
#pragma warning disable CS0618 // 형식 또는 멤버는 사용되지 않습니다.
			HttpMethod.Post);
#pragma warning restore CS0618 // 형식 또는 멤버는 사용되지 않습니다.

		[Obsolete]
		public static async Task<SdkResult<ServerResponse>> RecordReceiverListAsync(int eventId)
		{
			Dictionary<string, object> body = new Dictionary<string, object>()
			{
				{ ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
				{ ServerConstants.keyUserId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId },
				{ ServerConstants.keyInvitationEventId, eventId },
				{ ServerConstants.keyOnlyRegistered, false },
			};

			var serverRequest = new ServerRequest.Builder()
				.SetServerApiInfo(recordReceiverListUris)
				.AddBody(body)
				.Build();

			return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest);
		}

		private static readonly ServerApiInfo recordReceiverCountUris = new ServerApiInfo(
			"promotion://v4/invitation/record/receiver/count",
			"v5/promotion/invitation/record/receiver/count",
#pragma warning disable CS0618 // 형식 또는 멤버는 사용되지 않습니다.
			HttpMethod.Post);
#pragma warning restore CS0618 // 형식 또는 멤버는 사용되지 않습니다.

		[Obsolete]
		public static async Task<SdkResult<ServerResponse>> RecordReceiverCountAsync(int eventId)
		{
			Dictionary<string, object> body = new Dictionary<string, object>()
			{
				{ ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
				{ ServerConstants.keyUserId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId },
				{ ServerConstants.keyInvitationEventId, eventId },
			};

			var serverRequest = new ServerRequest.Builder()
				.SetServerApiInfo(recordReceiverCountUris)
				.AddBody(body)
				.Build();

			return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest);
		}
	}
}
