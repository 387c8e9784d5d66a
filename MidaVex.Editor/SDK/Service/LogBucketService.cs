using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.SDK.Service
{
	internal static class LogBucketService
	{
		private static readonly ServerApiInfo writeActionLogUris = new ServerApiInfo(
			"log://v3/app/writeActionLog",
			"v3/log/writeActionLog",
			HttpMethod.Post);

		private static readonly ServerApiInfo writeNetworkLogUris = new ServerApiInfo(
			"log://v3/app/writeNetworkLog",
			"v3/log/writeNetworkLog",
			HttpMethod.Post);

		private static readonly ServerApiInfo writeRoundLogUris = new ServerApiInfo(
			"log://v3/app/writeRoundLog",
			"v3/log/writeRoundLog",
			HttpMethod.Post);

		private static readonly ServerApiInfo writeItemLogUris = new ServerApiInfo(
			"log://v3/app/writeItemLog",
			"v3/log/writeItemLog",
			HttpMethod.Post);

		private static readonly ServerApiInfo writeResourceLogUris = new ServerApiInfo(
			"log://v3/app/writeResourceLog",
			"v3/log/writeResourceLog",
			HttpMethod.Post);

		public static async Task<SdkResult<ServerResponse>> WriteActionLogAsync(Dictionary<string, object> logBody)
		{
			Dictionary<string, object> body = new Dictionary<string, object>()
			{
				{ ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
				{ ServerConstants.keyPlayerId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId },
			};

			Dictionary<string, object> mergedBody = DictionaryUtil.Merge(body, logBody);

			var serverRequest = new ServerRequest.Builder()
				.SetServerApiInfo(writeActionLogUris)
				.AddBody(mergedBody)
				.Build();

			return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest);
		}

		public static async Task<SdkResult<ServerResponse>> WriteNetworkLogAsync(Dictionary<string, object> logBody)
		{
			Dictionary<string, object> body = new Dictionary<string, object>()
			{
				{ ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
				{ ServerConstants.keyPlayerId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId },
			};

			var mergedBody = body
				.Concat(logBody)
				.GroupBy(pair => pair.Key)
				.ToDictionary(group => group.Key, group => group.Last().Value);

			var serverRequest = new ServerRequest.Builder()
				.SetServerApiInfo(writeNetworkLogUris)
				.AddBody(mergedBody)
				.Build();

			return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest);
		}

		public static async Task<SdkResult<ServerResponse>> WriteRoundLogAsync(Dictionary<string, object> logBody)
		{
			Dictionary<string, object> body = new Dictionary<string, object>()
			{
				{ ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
				{ ServerConstants.keyPlayerId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId },
			};

			Dictionary<string, object> mergedBody = DictionaryUtil.Merge(body, logBody);

			var serverRequest = new ServerRequest.Builder()
				.SetServerApiInfo(writeRoundLogUris)
				.AddBody(mergedBody)
				.Build();

			return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest);
		}

		public static async Task<SdkResult<ServerResponse>> WriteItemLogAsync(Dictionary<string, object> logBody)
		{
			Dictionary<string, object> body = new Dictionary<string, object>()
			{
				{ ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
				{ ServerConstants.keyPlayerId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId },
			};

			Dictionary<string, object> mergedBody = DictionaryUtil.Merge(body, logBody);

			var serverRequest = new ServerRequest.Builder()
				.SetServerApiInfo(writeItemLogUris)
				.AddBody(mergedBody)
				.Build();

			return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest);
		}

		public static async Task<SdkResult<ServerResponse>> WriteResourceLogAsync(Dictionary<string, object> logBody)
		{
			Dictionary<string, object> body = new Dictionary<string, object>()
			{
				{ ServerConstants.keyKgAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId },
				{ ServerConstants.keyPlayerId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId },
			};

			Dictionary<string, object> mergedBody = DictionaryUtil.Merge(body, logBody);

			var serverRequest = new ServerRequest.Builder()
				.SetServerApiInfo(writeResourceLogUris)
				.AddBody(mergedBody)
				.Build();

			return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest);
		}
	}
}
