/*
 * Describes one outgoing HTTP call as a URI, a method, a header map and a body map, which
 * HttpService turns into a message. It is built either from a ServerRequest, joining its API path
 * onto the OpenApiUrl of the HttpManager singleton, or from explicit parts.
 */
using System.Collections.Generic;
using System.Net.Http;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.Core.Server.Http
{
    internal class HttpRequest
    {
        public string Uri { get; private set; }
        public HttpMethod Method { get; private set; }
        public Dictionary<string, object> Header { get; private set; }
        public Dictionary<string, object> Body { get; private set; }

        public HttpRequest(ServerRequest serverRequest)
        {
            // A path with this prefix is appended as is. Any other path gets "/service/" inserted,
            // so "user/info" becomes OpenApiUrl + "/service/user/info".
            if (serverRequest.ApiInfo.OpenApiUri.StartsWith(":10443/service"))
                Uri = LazySingleton<HttpManager>.Instance.OpenApiUrl + serverRequest.ApiInfo.OpenApiUri;
            else
                Uri = LazySingleton<HttpManager>.Instance.OpenApiUrl + "/service/" + serverRequest.ApiInfo.OpenApiUri;

            Method = serverRequest.ApiInfo.Method;
            Header = serverRequest.Header;
            Body = serverRequest.Body;
        }

        public HttpRequest(string uri, HttpMethod method,
            Dictionary<string, object> header = null, Dictionary<string, object> body = null)
        {
            Uri = uri;
            Method = method;
            Header = header;
            Body = body;
        }
    }
}
