/*
 * Sends a templated talk message from the logged-in player to a receiver over the WebSocket
 * protocol and returns the server response. The body combines the app id and sender player id
 * taken from SdkManager with the caller's receiver and template arguments.
 */
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Server.Http;
using MidaVex.Editor.Core.Util;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using static MidaVex.Editor.Core.Server.ServerConstants;

namespace MidaVex.Editor.SDK.Service
{
    internal static class InhouseGWService
    {
        /// <summary>
        /// The endpoint is given both as a session URI and as an HTTP URI.
        /// </summary>
        private static readonly ServerApiInfo sendTalkMessageUris = new ServerApiInfo("inhousegw://v3/talk/message/send", "v3/talk/message/send", HttpMethod.Post);

        public static async Task<SdkResult<ServerResponse>> SendTalkMessageAsync(string receiverIdType, string receiverId, string templateId,
            Dictionary<string, dynamic> templateArgs)
        {
            // Needs a logged-in Player for the sender id; the template version is fixed at 4.0 for
            // every message.
            var body = new Dictionary<string, dynamic>()
            {
                {keyAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId},
                {keySenderPlayerId, LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId},
                {keyReceiverIdType, receiverIdType},
                {keyReceiverId, receiverId },
                {keyTemplateVer, "4.0"},
                {keyTemplateId, templateId},
                {keyTemplateArgs, templateArgs}
            };

            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(sendTalkMessageUris)
                .AddBody(body)
                .Build();

            return await ServerManager.Instance.SendRequestAsync(serverRequest, ServerManager.ProtocolType.WebSocket);
        }
    }
}
