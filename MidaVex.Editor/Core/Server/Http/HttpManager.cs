/*
 * Stores the open API base URL from the editor configuration at Initialize and hands HTTP requests
 * straight to HttpService. RequestOnHttpAsync is static, so it needs no instance and no Initialize
 * call.
 */
using System.Threading.Tasks;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.Core.Server.Http
{
    /// <summary>The open API's base address, and plain HTTP requests.</summary>
    internal class HttpManager : LazySingleton<HttpManager>
    {
        public string OpenApiUrl { get; private set; }

        public void Initialize(EditorConfiguration configuration)
        {
            OpenApiUrl = configuration.ServerInformation.OpenApiUrl;
        }

        public static Task<SdkResult<HttpResult>> RequestOnHttpAsync(HttpRequest request)
        {
            return HttpService.RequestAsync(request);
        }
    }
}
