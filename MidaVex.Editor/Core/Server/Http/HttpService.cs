/*
 * Sends an HttpRequest through a new HttpClient on each call, with a 20-second timeout. Header
 * entries are checked by value. An entry equal to the URL-encoded or JSON constant picks how Body
 * is encoded, and every other entry becomes a request header. POST and PUT carry the encoded body,
 * GET folds it into the query string, and other methods send none. RequestAsync wraps the outcome
 * in an SdkResult, while RequestWithoutResponseAsync only logs failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MidaVex.Core;

namespace MidaVex.Editor.Core.Server.Http
{
    internal static class HttpService
    {
        private static readonly string TAG = typeof(HttpService).Name;

        /// <summary>
        /// The SdkResult code is the HTTP status of any response received, including errors such as
        /// 404, so callers must check it. Only exceptions map to ResultCode values.
        /// </summary>
        public static async Task<SdkResult<HttpResult>> RequestAsync(HttpRequest request)
        {
            // This and the header setup run outside the try, so a relative or malformed Uri throws
            // to the caller.
            var requestMessage = new HttpRequestMessage
            {
                Method = request.Method, RequestUri = new Uri(request.Uri)
            };

            HttpContent httpContent = null;

            if (request.Header != null)
            {
                foreach (var header in request.Header)
                {
                    // Convert.ToString turns a null value into an empty string, so null values
                    // fall through to the plain-header branch. If several entries select an
                    // encoding, the last one wins.
                    var headerValueString = Convert.ToString(header.Value);
                    if (headerValueString.Equals(ServerConstants.valueApplicationUrlEncoded))
                    {
                        if (request.Body != null)
                            httpContent = new FormUrlEncodedContent(request.Body.ToDictionary(m => m.Key,
                                m => Convert.ToString(m.Value)));
                    }
                    else if (headerValueString.Equals(ServerConstants.valueApplicationJson))
                    {
                        if (request.Body != null)
                            httpContent = new StringContent(JsonUtil.ObjectToJson(request.Body), Encoding.UTF8,
                                "application/json");
                    }
                    else
                    {
                        // HttpRequestHeaders.Add rejects content headers such as Content-Type, and
                        // that exception also escapes to the caller.
                        requestMessage.Headers.Add(header.Key, Convert.ToString(header.Value));
                    }
                }
            }

            // DELETE and other methods drop any encoded body.
            if (request.Method.Equals(HttpMethod.Post) || request.Method.Equals(HttpMethod.Put))
            {
                if (httpContent != null)
                    requestMessage.Content = httpContent;
            }
            else if (request.Method.Equals(HttpMethod.Get))
            {
                if (httpContent != null)
                {
                    // The encoded body is read back and parsed as a JSON object.
                    // StringUtil.AddParametersToUrl then appends its entries to the original Uri,
                    // so Body {page:1} on a GET adds a page parameter.
                    var contentString = await httpContent.ReadAsStringAsync();
                    var newUriString =
                        StringUtil.AddParametersToUrl(request.Uri, JsonUtil.JsonToObject<Dictionary<string, object>>(contentString));
                    requestMessage.RequestUri = new Uri(newUriString);
                }
            }

            using var httpClient = new HttpClient();

            // Exceeding this makes SendAsync throw TaskCanceledException, which is handled below
            // as a timeout.
            httpClient.Timeout = TimeSpan.FromSeconds(20);

            try
            {
                var httpResponseMessage = await httpClient.SendAsync(requestMessage);

                // Converts the enum to its number, so HttpStatusCode.NotFound becomes 404.
                var statusCode = Convert.ToInt32(httpResponseMessage.StatusCode);
                // Empty when the response has no Content-Type header.
                var contentType = httpResponseMessage.Content.Headers.ContentType?.ToString() ?? string.Empty;
                var content = await httpResponseMessage.Content.ReadAsStringAsync();
                var httpResult = new HttpResult(statusCode, contentType, content);

                return new SdkResult<HttpResult>(statusCode, string.Empty, httpResult);
            }
            catch (TaskCanceledException e)
            {
                // This catch must come before the general one, because TaskCanceledException
                // derives from Exception.
                GameLog.Exception(e);
                return new SdkResult<HttpResult>(ResultCode.ServerTimeout, "Request timed out.");
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                // The message carries the full exception text, including the stack trace.
                return new SdkResult<HttpResult>(ResultCode.ServerException, $"An error occurred: {e}");
            }
        }

        /// <summary>
        /// Builds the message exactly as RequestAsync does, then discards the response. Callers get
        /// no status and cannot tell success from failure.
        /// </summary>
        public static async Task RequestWithoutResponseAsync(HttpRequest request)
        {
            var requestMessage = new HttpRequestMessage
            {
                Method = request.Method, RequestUri = new Uri(request.Uri)
            };

            HttpContent httpContent = null;

            if (request.Header != null)
            {
                foreach (var header in request.Header)
                {
                    var headerValueString = Convert.ToString(header.Value);
                    if (headerValueString.Equals(ServerConstants.valueApplicationUrlEncoded))
                    {
                        if (request.Body != null)
                            httpContent = new FormUrlEncodedContent(request.Body.ToDictionary(m => m.Key,
                                m => Convert.ToString(m.Value)));
                    }
                    else if (headerValueString.Equals(ServerConstants.valueApplicationJson))
                    {
                        if (request.Body != null)
                            httpContent = new StringContent(JsonUtil.ObjectToJson(request.Body), Encoding.UTF8,
                                "application/json");
                    }
                    else
                    {
                        requestMessage.Headers.Add(header.Key, Convert.ToString(header.Value));
                    }
                }
            }

            if (request.Method.Equals(HttpMethod.Post) || request.Method.Equals(HttpMethod.Put))
            {
                if (httpContent != null)
                    requestMessage.Content = httpContent;
            }
            else if (request.Method.Equals(HttpMethod.Get))
            {
                if (httpContent != null)
                {
                    var contentString = await httpContent.ReadAsStringAsync();
                    var newUriString =
                        StringUtil.AddParametersToUrl(request.Uri, JsonUtil.JsonToObject<Dictionary<string, object>>(contentString));
                    requestMessage.RequestUri = new Uri(newUriString);
                }
            }

            using var httpClient = new HttpClient();

            httpClient.Timeout = TimeSpan.FromSeconds(20);

            try
            {
                // Error statuses such as 500 are neither checked nor logged.
                await httpClient.SendAsync(requestMessage);
            }
            catch (TaskCanceledException e)
            {
                GameLog.Exception(e);
            }
            catch (Exception e)
            {
                // Failures end here after logging; nothing is rethrown.
                GameLog.Exception(e);
            }
        }
    }
}
