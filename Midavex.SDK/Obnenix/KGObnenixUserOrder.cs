/*
 * Exposes an order record, held as a string-keyed dictionary, as twenty typed read-only
 * properties. Each property looks up its entry under a fixed key string from the static fields
 * below, passing 0, 0L or null to GetValueOrDefault as the fallback. Every read calls
 * GetValueOrDefault again, because nothing is stored in fields. Only code in this assembly can
 * build an instance, from a Dictionary handed to the KGObject base, and ToString prints all twenty
 * values in declaration order.
 */
using Midavex.Base;
using System.Collections.Generic;

namespace Midavex.SDK.Obnenix
{
    public sealed class KGObnenixUserOrder : Midavex.Base.KGObject<string, object>
    {
        /// <summary>
        /// These are the dictionary keys the properties read. Each one must match the key's
        /// spelling in the incoming data exactly, or its property gets only the fallback value.
        /// </summary>
        private static readonly string keyTradeNo = "tradeNo";
        private static readonly string keyAccountId = "accountId";
        private static readonly string keyDeviceType = "deviceType";
        private static readonly string keyDeveloperPayload = "developerPayload";
        private static readonly string keyServiceUserId = "serviceUserId";
        private static readonly string keyDate = "date";
        private static readonly string keyOrderId = "orderId";
        private static readonly string keyOrderStatus = "orderStatus";
        private static readonly string keyOrderAmount = "orderAmount";
        private static readonly string keyCancelTime = "cancelTime";
        private static readonly string keyCapriAppId = "capriAppId";
        private static readonly string keyApprovalTime = "approvalTime";
        private static readonly string keyItemCode = "itemCode";
        private static readonly string keyItemName = "itemName";
        private static readonly string keyItemId = "itemId";
        private static readonly string keyGcenterAppId = "gcenterAppId";
        private static readonly string keyUserId = "userId";
        private static readonly string keyClientId = "clientId";
        private static readonly string keyPayId = "payId";
        private static readonly string keyOrderToken = "orderToken";

        /// <summary>
        /// Numeric fields fall back to 0 or 0L, so a missing entry reads the same as a real zero.
        /// String fields fall back to null instead.
        /// </summary>
        public long tradeNo => this.GetValueOrDefault(KGObnenixUserOrder.keyTradeNo, 0L);

        public string accountId => this.GetValueOrDefault(KGObnenixUserOrder.keyAccountId, (string)null);

        public string deviceType => this.GetValueOrDefault(KGObnenixUserOrder.keyDeviceType, (string)null);

        public string developerPayload => this.GetValueOrDefault(KGObnenixUserOrder.keyDeveloperPayload, (string)null);

        public string serviceUserId => this.GetValueOrDefault(KGObnenixUserOrder.keyServiceUserId, (string)null);

        public string date => this.GetValueOrDefault(KGObnenixUserOrder.keyDate, (string)null);

        public long orderId => this.GetValueOrDefault(KGObnenixUserOrder.keyOrderId, 0L);

        public int orderStatus => this.GetValueOrDefault(KGObnenixUserOrder.keyOrderStatus, 0);

        public int orderAmount => this.GetValueOrDefault(KGObnenixUserOrder.keyOrderAmount, 0);

        public string cancelTime => this.GetValueOrDefault(KGObnenixUserOrder.keyCancelTime, (string)null);

        public int capriAppId => this.GetValueOrDefault(KGObnenixUserOrder.keyCapriAppId, 0);

        public string approvalTime => this.GetValueOrDefault(KGObnenixUserOrder.keyApprovalTime, (string)null);

        public string itemCode => this.GetValueOrDefault(KGObnenixUserOrder.keyItemCode, (string)null);

        public string itemName => this.GetValueOrDefault(KGObnenixUserOrder.keyItemName, (string)null);

        public long itemId => this.GetValueOrDefault(KGObnenixUserOrder.keyItemId, 0L);

        public string gcenterAppId => this.GetValueOrDefault(KGObnenixUserOrder.keyGcenterAppId, (string)null);

        public long userId => this.GetValueOrDefault(KGObnenixUserOrder.keyUserId, 0L);

        public string clientId => this.GetValueOrDefault(KGObnenixUserOrder.keyClientId, (string)null);

        public long payId => this.GetValueOrDefault(KGObnenixUserOrder.keyPayId, 0L);

        public string orderToken => this.GetValueOrDefault(KGObnenixUserOrder.keyOrderToken, (string)null);

        /// <summary>
        /// The cast to IDictionary selects the base constructor overload that takes the interface.
        /// Being internal, the constructor keeps creation inside this assembly.
        /// </summary>
        internal KGObnenixUserOrder(Dictionary<string, object> dic)
            : base((IDictionary<string, object>)dic)
        {
        }

        public override string ToString()
        {
            // Placeholders 0 to 19 follow the properties in declaration order, one argument each.
            // A placeholder with no matching argument makes string.Format throw FormatException,
            // while an extra argument is silently ignored. The (object) casts box the long and int
            // values into the params array. Null strings print as empty text, for example
            // "accountId:, ".
            return string.Format("<KGObnenixUserOrder(tradeNo:{0}, accountId:{1}, deviceType:{2}, developerPayload:{3}, serviceUserId:{4}, date:{5}, orderId:{6}, orderStatus:{7}, orderAmount:{8}, cancelTime:{9}, capriAppId:{10}, approvalTime:{11}, itemCode:{12}, itemName:{13}, itemId:{14}, gcenterAppId:{15}, userId:{16}, clientId:{17}, payId:{18}, orderToken:{19})>", (object)this.tradeNo, (object)this.accountId, (object)this.deviceType, (object)this.developerPayload, (object)this.serviceUserId, (object)this.date, (object)this.orderId, (object)this.orderStatus, (object)this.orderAmount, (object)this.cancelTime, (object)this.capriAppId, (object)this.approvalTime, (object)this.itemCode, (object)this.itemName, (object)this.itemId, (object)this.gcenterAppId, (object)this.userId, (object)this.clientId, (object)this.payId, (object)this.orderToken);
        }
    }
}
