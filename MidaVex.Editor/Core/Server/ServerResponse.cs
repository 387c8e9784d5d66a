/*
 * Brings the answers from both the HTTP route and the socket route into one shape for SdkResult
 * callers.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Editor.Core.Server
{
    /// <summary>
    /// A platform answer, <c>{"status"|"code": n, "desc"|"message": s, "content": {...}}</c>; ResponseContent is its
    /// content (the whole answer when it has none), never null.
    /// </summary>
    internal class ServerResponse
    {
        public int Code { get; private set; }
        public string Message { get; private set; }
        public Dictionary<string, object> ResponseContent { get; private set; }

        public ServerResponse(int defaultCode, Dictionary<string, object> answer)
        {
            answer ??= new Dictionary<string, object>();
            // status is tried before code, and defaultCode applies only when both are absent.
            // Convert.ToInt32 takes numbers or numeric strings, so {"code": "412"} yields 412; a
            // null value gives 0, and non-numeric text throws.
            Code = answer.TryGetValue("status", out var status) ? Convert.ToInt32(status)
                : answer.TryGetValue("code", out var code) ? Convert.ToInt32(code) : defaultCode;
            Message = Convert.ToString(answer.TryGetValue("desc", out var desc) ? desc
                : answer.TryGetValue("message", out var message) ? message : string.Empty);
            // A content field that is not a JSON object leaves the whole answer as the content.
            ResponseContent = answer.TryGetValue("content", out var content) && content is Dictionary<string, object> dictionary
                ? dictionary : answer;
        }

        public override string ToString() => $"<ServerResponse(code:{Code}, message:{Message}, content:{ResponseContent.Count} keys)>";
    }
}
