/*
 * Exposes an order record held in a string-keyed dictionary as typed, read-only properties. Each
 * property reads one key and passes 0 or null as the fallback.
 */
namespace Midavex.SDK.Obnenix
{
    using System.Collections.Generic;
    using Midavex.Base;
    
    public sealed class KGObnenixOrder : KGObject<string, object>
    {
        /// <summary>
        /// 0 is the fallback passed for the id, so a record without it reads as order 0.
        /// </summary>
        public long orderId => this.GetValueOrDefault(keyOrderId, (long)0);
        public string orderToken => this.GetValueOrDefault(keyOrderToken, (string)null);
        public string itemCode => this.GetValueOrDefault(keyItemCode, (string)null);
        public string developerPayload => this.GetValueOrDefault(keyDeveloperPayload, (string)null);
        public string obnenixUserId => this.GetValueOrDefault(keyObnenixUserId, (string)null);
        /// <summary>
        /// Adds nothing beyond the base constructor: the dictionary is used as given, unlike
        /// KGIngameStatus, which rewrites a nested entry.
        /// </summary>
        internal KGObnenixOrder(Dictionary<string, object> dic) : base(dic)
        {
        }

        public override string ToString()
        {
            return $"<KGObnenixOrder(orderId:{this.orderId}, orderToken:{this.orderToken}, itemCode:{this.itemCode}, developerPayload:{this.developerPayload}, obnenixUserId:{this.obnenixUserId}>";
        }

        /// <summary>
        /// These keys must match the incoming dictionary's field names exactly, or the properties
        /// return their passed defaults.
        /// </summary>
        static readonly string keyOrderId = "orderId";
        static readonly string keyOrderToken = "orderToken";
        static readonly string keyItemCode = "itemCode";
        static readonly string keyDeveloperPayload = "developerPayload";
        static readonly string keyObnenixUserId = "obnenixUserId";
    }
}
