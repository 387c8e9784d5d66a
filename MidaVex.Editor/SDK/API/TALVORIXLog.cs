/*
 * Forwards log entries of five kinds to LogBucketService. Initialize registers one async broker
 * handler, which reads the request's type and body, calls SendAsync and hands the tube-protocol
 * form of the result to the callback. SendAsync picks the matching writer on a thread-pool task.
 */
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Unity.InterfaceBroker;
using MidaVex.Editor.SDK.Service;
using MidaVex.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MidaVex.Editor.SDK.API
{
    internal static class TALVORIXLog
    {
        public enum TALVORIXLogType
        {
            Action = 0,
            Network = 1,
            Round = 2,
            Item = 3,
            Resource = 4
        }

        public static readonly string TAG = typeof(TALVORIXLog).Name;

        private static void Initialize()
        {
            var manager = InterfaceBrokerManager.Instance;
            // TAG is "TALVORIXLog", and Substring(8) drops the eight letters of "TALVORIX",
            // leaving "Log" as the prefix given to ToTubeScheme.
            manager.RegisterAsyncDelegate(
                TAG.Substring(8).ToTubeScheme("Send"),
                async (interfaceRequest, callback) =>
                {
                    var parameters = interfaceRequest.Parameters;
                    // A missing "type" falls back to Action and a missing "body" to an empty
                    // dictionary, so a bare request still reaches the action-log writer.
                    var type = parameters.GetValueOrDefault("type", TALVORIXLogType.Action);
                    var body = parameters.GetValueOrDefault("body", new Dictionary<string, object>());

                    var result = await SendAsync(type, body);
                    callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                });
        }

        public static async Task<SdkResult<Nothing>> SendAsync(TALVORIXLogType type, Dictionary<string, object> body)
        {
            return await Task.Run(async () =>
            {
                // Any value outside the five named members, such as (TALVORIXLogType)7, falls to
                // the discard arm and yields an InvalidParameter result without calling the
                // service.
                SdkResult<ServerResponse> serverResponse = type switch
                {
                    TALVORIXLogType.Action => await LogBucketService.WriteActionLogAsync(body),
                    TALVORIXLogType.Network => await LogBucketService.WriteNetworkLogAsync(body),
                    TALVORIXLogType.Round => await LogBucketService.WriteRoundLogAsync(body),
                    TALVORIXLogType.Item => await LogBucketService.WriteItemLogAsync(body),
                    TALVORIXLogType.Resource => await LogBucketService.WriteResourceLogAsync(body),
                    _ => new SdkResult<ServerResponse>(ResultCode.InvalidParameter, string.Empty)
                };
                return serverResponse.ConvertType<Nothing>();
            });
        }
    }
}
