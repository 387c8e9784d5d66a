/*
 * Holds the editor configuration and the UseSession switch, and sends each request on one of two
 * transports, turning an HTTP answer into a ServerResponse inside an SdkResult. Both send methods
 * use OnSession to choose the transport, and WithJsonBody before an HTTP send. Initialize and
 * UpdateConfiguration only store the configuration; UseSession starts true and is left unchanged
 * by both.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core.Server.Http;
using MidaVex.Editor.Core.Server.WebSocket;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.Core.Server
{
    /// <summary>
    /// Sends platform requests. Https and HTTP always go over HTTP; every other protocol goes over the session socket when
    /// the session is in use and the API has a tube URI, else over HTTP when it has an open-API path, else is not supported.
    /// </summary>
    internal class ServerManager : LazySingleton<ServerManager>
    {
        private static readonly string TAG = typeof(ServerManager).Name;

        /// <summary>
        /// Only HTTP and Https change routing; every other member, the default Client included,
        /// takes the session route when it is available.
        /// </summary>
        public enum ProtocolType
        {
            Client, WEB, WS, HTTP, Https, WebSocket, Guard, TubeApiForAgreement
        }

        public bool UseSession { get; set; } = true;

        public EditorConfiguration Configuration { get; private set; }

        public void Initialize(EditorConfiguration configuration)
        {
            Configuration = configuration;
        }

        public void UpdateConfiguration(EditorConfiguration configuration)
        {
            Configuration = configuration;
        }

        public async Task<SdkResult<ServerResponse>> SendRequestAsync(ServerRequest request, ProtocolType protocolType = ProtocolType.Client)
        {
            GameLog.Verbose(TAG, $"SendRequestAsync - {protocolType} {request}");
            if (OnSession(request, protocolType))
                return await WebSocketManager.Instance.SendAsync(request);
            if (request.ApiInfo.OpenApiUri == ServerConstants.NotUsed)
                return new SdkResult<ServerResponse>(ResultCode.NotSupported, $"No open API for {request.ApiInfo.TubeUri}");

            // WithJsonBody copies the request, so the added Content-Type never appears in the
            // caller's own header dictionary.
            var httpResult = await HttpManager.RequestOnHttpAsync(new HttpRequest(WithJsonBody(request)));
            // A null content means the HTTP call gave no answer, so its code and message are
            // passed on with no ServerResponse.
            if (httpResult.Content == null)
                return new SdkResult<ServerResponse>(httpResult.Code, httpResult.Message);

            var answer = JsonUtil.JsonToObject<Dictionary<string, object>>(httpResult.Content.Content);
            // The status or code field of the answer wins over the HTTP code, which is used only
            // when the answer has neither. For example, HTTP 200 with {"status": 406} gives a
            // result with code 406, so IsSuccess is false.
            var response = new ServerResponse(httpResult.Code, answer);
            return new SdkResult<ServerResponse>(response.Code, response.Message, response);
        }

        public void SendRequestWithoutResponse(ServerRequest request, ProtocolType protocolType)
        {
            GameLog.Verbose(TAG, $"SendRequestWithoutResponse - {protocolType} {request}");
            // When neither route applies, the request is dropped with no error. The HTTP task is
            // started but not awaited.
            if (OnSession(request, protocolType))
                WebSocketManager.Instance.Send(request);
            else if (request.ApiInfo.OpenApiUri != ServerConstants.NotUsed)
                HttpService.RequestWithoutResponseAsync(new HttpRequest(WithJsonBody(request)));
        }

        private bool OnSession(ServerRequest request, ProtocolType protocolType)
        {
            return protocolType != ProtocolType.Https && protocolType != ProtocolType.HTTP
                && UseSession && request.ApiInfo.TubeUri != ServerConstants.NotUsed;
        }

        // HttpService sends a body only with a header whose value names its content type.
        private static ServerRequest WithJsonBody(ServerRequest request)
        {
            return new ServerRequest.Builder()
                .SetServerApiInfo(request.ApiInfo)
                .AddHeader(request.Header)
                .AddHeader("Content-Type", ServerConstants.valueApplicationJson)
                .AddBody(request.Body)
                .Build();
        }
    }
}
