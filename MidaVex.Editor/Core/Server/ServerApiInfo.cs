using System.Net.Http;

namespace MidaVex.Editor.Core.Server
{
    /// <summary>One platform API: its URI on the session socket (tube), its open-API path over HTTP, and the HTTP method.</summary>
    internal class ServerApiInfo
    {
        public string TubeUri { get; }
        public string OpenApiUri { get; set; }
        public HttpMethod Method { get; }

        public ServerApiInfo(string tubeUri, string openApiUri, HttpMethod method)
        {
            TubeUri = tubeUri;
            OpenApiUri = openApiUri;
            Method = method;
        }

        public override string ToString() => $"<ServerApiInfo(tube:{TubeUri}, openApi:{Method} {OpenApiUri})>";
    }
}
