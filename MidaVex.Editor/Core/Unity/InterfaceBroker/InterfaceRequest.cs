/*
 * Turns a JSON array from the runtime into a scheme, a header, parameters and a transaction number
 * read from the header, so callers can use each part without checking its shape again.
 */
using System;
using System.Collections.Generic;
using MidaVex.Core;

namespace MidaVex.Editor.Core.Unity.InterfaceBroker
{
    /// <summary>A request from the runtime: <c>[scheme, {"txNo": n, ...}, {parameters}]</c>.</summary>
    internal sealed class InterfaceRequest
    {
        public string Scheme { get; private set; }
        public int TxNo { get; private set; }
        public Dictionary<string, object> Header { get; private set; }
        public Dictionary<string, object> Parameters { get; private set; }

        public static InterfaceRequest Parse(string json)
        {
            var items = JsonUtil.JsonToObject<List<object>>(json);
            // Only the scheme is required: a missing or non-object header or parameters element
            // becomes an empty dictionary, so after Parse Header and Parameters are not null.
            if (items == null || items.Count < 1 || !(items[0] is string scheme))
                throw new ArgumentException($"not a request: {json}");

            var header = items.Count > 1 ? items[1] as Dictionary<string, object> : null;
            var request = new InterfaceRequest
            {
                Scheme = scheme,
                Header = header ?? new Dictionary<string, object>(),
                Parameters = (items.Count > 2 ? items[2] as Dictionary<string, object> : null) ?? new Dictionary<string, object>()
            };
            // TxNo is 0 without a txNo key; for example ["open", {"txNo": 7}] gives Scheme "open",
            // TxNo 7 and empty Parameters. A txNo that Convert.ToInt32 can't read throws.
            request.TxNo = request.Header.TryGetValue("txNo", out var txNo) ? Convert.ToInt32(txNo) : 0;
            return request;
        }

        public override string ToString() => $"<InterfaceRequest(scheme:{Scheme}, txNo:{TxNo})>";
    }
}
