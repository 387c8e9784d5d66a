/*
 * HTTP for the older implementation. The headers argument holds HTTP headers (values sent with ToString; that is where
 * credentials go). The body is sent as JSON, or form-urlencoded when the Content-Type header says so; with rawBody the
 * bytes of body["bodyData"] are sent as they are. A GET sends no body. The answer is the HTTP status (1001 when the server
 * can't be reached, 2001 on a time-out, 4001 when the request can't be built) and the whole response body, parsed as JSON
 * even for a non-2xx status. Every callback is delivered on the main thread through NZCore.RunOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Midavex.Base;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Common
{
    /// <summary>
    /// Both Request overloads feed the same private Send; the first converts header values to
    /// strings and parses the response text into a dictionary, while the second passes headers and
    /// text through unchanged.
    /// </summary>
    public static class NZWWW
    {
        public enum NZHttpMethod { Get, Post }

        /// <summary>
        /// A single client is shared by every request; any request running longer than 30 seconds
        /// is cancelled, which Send reports as 2001.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static void Request(string url, NZHttpMethod method, Dictionary<string, object> headers, Dictionary<string, object> body,
            bool rawBody, Action<NZResult, Dictionary<string, object>> callback)
        {
            // Headers with a null value are dropped and the rest are converted with ToString; a
            // null headers argument sends no extra headers.
            var headerStrings = headers == null ? null
                : headers.Where(h => h.Value != null).ToDictionary(h => h.Key, h => h.Value.ToString());
            Send(url, method, headerStrings, body, rawBody, (code, text) =>
            {
                // An empty or missing body gives null contents instead of a parse; a non-2xx body
                // is still parsed, and its status goes into NZResult.
                Dictionary<string, object> contents = string.IsNullOrEmpty(text) ? null : KGJson.JsonToObject<Dictionary<string, object>>(text);
                if (callback != null) callback(new NZResult(code), contents);
            });
        }

        public static void Request(string url, NZHttpMethod method, Dictionary<string, string> headers, Dictionary<string, object> body,
            bool rawBody, Action<int, string> callback)
        {
            Send(url, method, headers, body, rawBody, callback);
        }

        /// <summary>Posts the file as the multipart field "file".</summary>
        public static void RequestUpload(string url, string filePath, Dictionary<string, string> headers, Action<int, string> callback)
        {
            string boundary = BoundaryForMultipartFormData();
            byte[] data;
            try
            {
                // The file is read and the body is built before anything is sent, so a missing or
                // unreadable file ends here with 4001 on the main thread and no request is made.
                data = MultipartFormData(new Dictionary<string, object> { { "file", File.ReadAllBytes(filePath) } }, boundary, Path.GetFileName(filePath));
            }
            catch (Exception e)
            {
                KGDebug.Warning("NZWWW::RequestUpload - " + e.Message);
                NZCore.instance.RunOnMainThread(() => { if (callback != null) callback(4001, null); });
                return;
            }
            // The caller's dictionary is copied so that setting Content-Type leaves it unchanged;
            // any Content-Type it already holds is replaced by the multipart one.
            var uploadHeaders = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            uploadHeaders["Content-Type"] = "multipart/form-data; boundary=" + boundary;
            // Passed as a raw body so that Send posts these bytes unchanged instead of serialising
            // them.
            Send(url, NZHttpMethod.Post, uploadHeaders, new Dictionary<string, object> { { "bodyData", data } }, true, callback);
        }

        public static string BoundaryForMultipartFormData()
        {
            // A new GUID in "N" form (32 hex digits, no dashes) follows a fixed prefix, which
            // makes it unlikely that the boundary also appears inside the file bytes.
            return "----NZWWWBoundary" + Guid.NewGuid().ToString("N");
        }

        /// <summary>byte[] values become file parts, anything else a text field.</summary>
        public static byte[] MultipartFormData(Dictionary<string, object> form, string boundary)
        {
            return MultipartFormData(form, boundary, null);
        }

        /// <summary>
        /// Each field opens with --boundary; byte arrays become parts with a filename and the
        /// octet-stream type, and other values are written in their string form. A given fileName
        /// is used for every byte part, otherwise the field name serves as the file name, and a
        /// final --boundary-- closes the body.
        /// </summary>
        static byte[] MultipartFormData(Dictionary<string, object> form, string boundary, string fileName)
        {
            var stream = new MemoryStream();
            Action<string> write = s => { var b = Encoding.UTF8.GetBytes(s); stream.Write(b, 0, b.Length); };
            foreach (var field in form)
            {
                write("--" + boundary + "\r\n");
                if (field.Value is byte[] bytes)
                {
                    write("Content-Disposition: form-data; name=\"" + field.Key + "\"; filename=\"" + (fileName ?? field.Key) + "\"\r\n");
                    write("Content-Type: application/octet-stream\r\n\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                    write("\r\n");
                }
                else
                {
                    write("Content-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
                }
            }
            write("--" + boundary + "--\r\n");
            return stream.ToArray();
        }

        static void Send(string url, NZHttpMethod method, Dictionary<string, string> headers, Dictionary<string, object> body, bool rawBody,
            Action<int, string> callback)
        {
            // Every path, build failures included, answers through this wrapper, so the callback
            // always runs on the main thread and a null callback is ignored.
            Action<int, string> answer = (code, text) => NZCore.instance.RunOnMainThread(() => { if (callback != null) callback(code, text); });
            HttpRequestMessage message;
            try
            {
                message = new HttpRequestMessage(method == NZHttpMethod.Get ? HttpMethod.Get : HttpMethod.Post, url);
                string contentType = null;
                if (headers != null)
                    foreach (var header in headers)
                    {
                        // Content-Type is held back because HttpClient rejects it among request
                        // headers, and it is applied to the content later; all other headers are
                        // added without validation.
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = header.Value;
                        else message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                if (method == NZHttpMethod.Post)
                {
                    byte[] data;
                    // In raw mode body["bodyData"] must be a byte array; a missing key or a null
                    // body sends an empty body.
                    if (rawBody)
                        data = body != null && body.ContainsKey("bodyData") ? (byte[])body["bodyData"] : new byte[0];
                    else if (contentType != null && contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                        data = Encoding.UTF8.GetBytes(body == null ? "" : string.Join("&", body.Select(p =>
                            Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value == null ? "" : p.Value.ToString()))));
                    else
                    {
                        // JSON is the default encoding, and the JSON content type is added only
                        // when the caller gave none.
                        data = Encoding.UTF8.GetBytes(body == null ? "" : KGJson.ObjectToJson(body));
                        contentType = contentType ?? "application/json; charset=utf-8";
                    }
                    message.Content = new ByteArrayContent(data);
                    if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
            }
            catch (Exception e)
            {
                KGDebug.Warning("NZWWW::Request(" + url + ") - " + e.Message);
                answer(4001, null);
                return;
            }

            KGDebug.Verbose("NZWWW::Request(" + method + " " + url + ")");
            client.SendAsync(message).ContinueWith(task =>
            {
                // A time-out shows up either as a cancelled task or as a TaskCanceledException
                // inside the fault, so this check must run before the IsFaulted check, which would
                // otherwise report it as 1001.
                if (task.IsCanceled || (task.Exception != null && task.Exception.InnerException is TaskCanceledException))
                {
                    answer(2001, null);
                    return;
                }
                if (task.IsFaulted)
                {
                    KGDebug.Warning("NZWWW::Request(" + url + ") - " + task.Exception.InnerException.Message);
                    answer(1001, null);
                    return;
                }
                using (var response = task.Result)
                {
                    string text = response.Content.ReadAsStringAsync().Result;
                    KGDebug.Verbose("NZWWW::Response(" + url + ") " + (int)response.StatusCode + " : " + text);
                    // The status is passed on unchanged, so 4xx and 5xx responses reach the caller
                    // together with their body text.
                    answer((int)response.StatusCode, text);
                }
            });
        }
    }
}
