/*
 * Builds and sends message box requests: fetching a page of messages, marking messages as read,
 * finishing messages and counting unread ones. Each method first assembles a body from the app id
 * and the logged-in player's id, both read from SdkManager at call time, then adds its own
 * parameters. It sends the body through ServerManager with the Client protocol and returns the raw
 * ServerResponse result for callers to interpret. Each endpoint is a static ServerApiInfo that
 * pairs a delivery v3 path with a v5 path, all using POST.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.SDK.Message
{
    using static ServerConstants;

    internal static class MessageService
    {
        /// <summary>
        /// Each ServerApiInfo is built once when the type loads and is shared by all calls. It
        /// holds two paths for the same operation plus the HTTP method.
        /// </summary>
        private static readonly ServerApiInfo getListUris = new ServerApiInfo(
            "delivery://v3/message/getMessages",
            "v5/message/getList",
            HttpMethod.Post);
        
        private static readonly ServerApiInfo markAsReadUris = new ServerApiInfo(
            "delivery://v3/message/markAsRead",
            "v5/message/markAsRead",
            HttpMethod.Post);

        private static readonly ServerApiInfo finishUris = new ServerApiInfo(
            "delivery://v3/message/deleteMessages",
            "v5/message/finish",
            HttpMethod.Post);
        
        private static readonly ServerApiInfo getUnreadCountUris = new ServerApiInfo(
            "delivery://v3/message/getUnreadMessageCount",
            "v5/message/getUnreadCount",
            HttpMethod.Post);
        
        /// <summary>
        /// Requests one page from messageBoxId. count limits the page, pageKey marks where it
        /// starts, and states goes into the body as the same list object the caller passed.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> GetListAsync(string messageBoxId, List<string> states, long pageKey, int count)
        {
            var body = new Dictionary<string, object>()
            {
                [keyKgAppId] = LazySingleton<SdkManager>.Instance.Configuration.AppId,
                [keyPlayerId] = LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId,
                [keyReceiverId] = LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId,
                [keyMessageBoxId] = messageBoxId,
                [keyCount] = count,
                [keyNextPageKey] = pageKey,
                [keyStates] = states,
            };
            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(getListUris)
                .AddBody(body)
                .Build();
            // Awaits and returns whatever SdkResult ServerManager produces, failures included;
            // nothing is parsed here.
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest, ServerManager.ProtocolType.Client);
        }

        /// <summary>
        /// Marks the given message ids as read; the list goes into the body as passed.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> MarkAsReadAsync(List<string> messageIds)
        {
            var body = new Dictionary<string, object>()
            {
                [keyKgAppId] = LazySingleton<SdkManager>.Instance.Configuration.AppId,
                [keyPlayerId] = LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId,
                [keyReceiverId] = LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId,
                [keyMessageIds] = messageIds,
            };
            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(markAsReadUris)
                .AddBody(body)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest, ServerManager.ProtocolType.Client);
        }

        /// <summary>
        /// Asks for the unread count of one message box. The count stays inside the returned
        /// ServerResponse for the caller to read.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> GetUnreadCountAsync(string messageBoxId)
        {
            var body = new Dictionary<string, object>()
            {
                [keyKgAppId] = LazySingleton<SdkManager>.Instance.Configuration.AppId,
                [keyPlayerId] = LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId,
                [keyReceiverId] = LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId,
                [keyMessageBoxId] = messageBoxId,
            };
            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(getUnreadCountUris)
                .AddBody(body)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest, ServerManager.ProtocolType.Client);
        }

        /// <summary>
        /// Sends the message ids to the finish endpoint, whose delivery path is deleteMessages. The
        /// body is built exactly as in MarkAsReadAsync; only the endpoint differs.
        /// </summary>
        public static async Task<SdkResult<ServerResponse>> FinishAsync(List<string> messageIds)
        {
            var body = new Dictionary<string, object>()
            {
                [keyKgAppId] = LazySingleton<SdkManager>.Instance.Configuration.AppId,
                [keyPlayerId] = LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId,
                [keyReceiverId] = LazySingleton<SdkManager>.Instance.Player.LoginData.PlayerId,
                [keyMessageIds] = messageIds,
            };
            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(finishUris)
                .AddBody(body)
                .Build();
            return await LazySingleton<ServerManager>.Instance.SendRequestAsync(serverRequest, ServerManager.ProtocolType.Client);
        }
    }
}
