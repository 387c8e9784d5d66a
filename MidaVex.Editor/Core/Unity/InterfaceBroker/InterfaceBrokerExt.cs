/*
 * Builds the Tube scheme names and the JSON answer frames that InterfaceBrokerManager returns to
 * the runtime.
 */
using System.Collections.Generic;
using MidaVex.Core;

namespace MidaVex.Editor.Core.Unity.InterfaceBroker
{
    internal static class InterfaceBrokerExt
    {
        /// <summary>"System", "DeviceId" → "Tube://System.deviceId" (only the first letter of the method is lowered).</summary>
        public static string ToTubeScheme(this string className, string method)
        {
            // method must not be empty, because an empty string makes method[0] throw
            // IndexOutOfRangeException.
            return $"Tube://{className}.{char.ToLowerInvariant(method[0])}{method.Substring(1)}";
        }

        /// <summary>The answer to a request: <c>[scheme, {"txNo": n}, {"code", "message", "content": {...}}]</c>.</summary>
        public static string ToTubeProtocol<T>(this SdkResult<T> result, InterfaceRequest request)
        {
            return BuildResponse(request, result.Code, result.Message, ContentOf(result.Content));
        }

        internal static string BuildResponse(InterfaceRequest request, int code, string message, IDictionary<string, object> content)
        {
            // A null message or content becomes empty, so the runtime always receives all three
            // fields.
            return JsonUtil.ObjectToJson(new List<object>
            {
                request.Scheme,
                new Dictionary<string, object> { { "txNo", request.TxNo } },
                new Dictionary<string, object>
                {
                    { "code", code }, { "message", message ?? string.Empty }, { "content", content ?? new Dictionary<string, object>() }
                }
            });
        }

        /// <summary>
        /// Turns any handler result into the content object. Null and Nothing become {}, a
        /// dictionary or an SdkObject's dictionary is used as it is, and any other value goes under
        /// result, so content 5 becomes {"result": 5}.
        /// </summary>
        private static IDictionary<string, object> ContentOf(object content)
        {
            switch (content)
            {
                case null:
                case Nothing _:
                    return new Dictionary<string, object>();
                case IDictionary<string, object> dictionary:
                    return dictionary;
                case SdkObject sdkObject:
                    return sdkObject.InternalDictionary;
                default:
                    return new Dictionary<string, object> { { InterfaceBrokerManager.KeyResult, content } };
            }
        }
    }
}
