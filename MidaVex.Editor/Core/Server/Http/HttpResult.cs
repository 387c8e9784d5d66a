/*
 * An immutable record of a received response: the numeric status code, the content type text and
 * the body text, as produced by HttpService.RequestAsync.
 */
namespace MidaVex.Editor.Core.Server.Http
{
    internal class HttpResult
    {
        public int StatusCode { get; private set; }
        public string ContentType { get; private set; }
        public string Content { get; private set; }

        public HttpResult(int statusCode, string contentType, string content)
        {
            StatusCode = statusCode;
            ContentType = contentType;
            Content = content;
        }

        /// <summary>
        /// Includes the whole body, so long responses yield long strings.
        /// </summary>
        public override string ToString() => string.Format("<HttpResult(statusCode:{0}, contentType:{1}, content:{2})>",
            StatusCode, ContentType, Content);
    }
}
