/*
 * Wraps a key-value dictionary from the broker as a read-only service record with four typed
 * properties, each read through the base class's GetValueOrDefault with an empty string or zero as
 * the fallback argument.
 */
using System.Collections.Generic;

namespace MidaVex.API
{
    public sealed class MILATRAService : MILATRAObject
    {
        /// <summary>
        /// Dictionary keys read by the properties below; they match the parameter names that the
        /// add-on requests send, such as subId, keyId and code.
        /// </summary>
        static readonly string keySubId = "subId";
        static readonly string keyCount = "count";
        static readonly string keyKeyId = "keyId";
        static readonly string keyCode = "code";

        public string SubId
        {
            get
            {
                return GetValueOrDefault(keySubId, string.Empty);
            }
        }

        public int Count
        {
            get
            {
                return GetValueOrDefault(keyCount, 0);
            }
        }

        public string KeyId
        {
            get
            {
                return GetValueOrDefault(keyKeyId, string.Empty);
            }
        }

        public string Code
        {
            get
            {
                return GetValueOrDefault(keyCode, string.Empty);
            }
        }

        internal MILATRAService(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public override string ToString() => $"<MILATRAService(subId:{SubId}, count:{Count}, keyId:{KeyId}, code:{Code})>";
    }
}
