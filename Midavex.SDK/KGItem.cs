/*
 * Gives a read-only typed view over an item record held as a string-keyed dictionary, where each
 * property looks up one key and passes a fixed default. Only the internal constructor creates
 * instances, and ToString formats every property into one line.
 */
using Midavex.Base;
using System;
using System.Collections.Generic;

namespace Midavex.SDK
{
    [Serializable]
    public sealed class KGItem : KGObject<string, object>
    {
        private static readonly string keyItemId     = "itemId";
        private static readonly string keyItemCode   = "itemCode";
        private static readonly string keyQuantity   = "quantity";
        /// <summary>
        /// The property names differ from some keys: expiryTime reads "expiredTime", and
        /// validityTime reads "validityTime".
        /// </summary>
        private static readonly string keyExpiryTime = "expiredTime";
        private static readonly string keyValidateTime = "validityTime";
        private static readonly string keyState      = "state";

        public string itemId
        {
            get
            {
                return this.GetValueOrDefault(keyItemId, (string)null);
            }
        }

        public string itemCode
        {
            get
            {
                return this.GetValueOrDefault(keyItemCode, (string)null);
            }
        }

        public long quantity
        {
            get
            {
                // 0 is the default for quantity and for both times when the key is missing.
                return this.GetValueOrDefault(keyQuantity, 0L);
            }
        }

        public long validityTime
        {
            get
            {
                return this.GetValueOrDefault(keyValidateTime, 0L);
            }
        }

        public long expiryTime
        {
            get
            {
                return this.GetValueOrDefault(keyExpiryTime, 0L);
            }
        }

        public KGItemState state
        {
            get
            {
                // Expired is the default, so an item with no state entry reads as expired.
                return this.GetValueOrDefault(keyState, KGItemState.Expired);
            }
        }

        internal KGItem(Dictionary<string, object> dic) : base(dic)
        {

        }

        public override string ToString()
        {
            // state goes through ToString, which gives the enum member name.
            return String.Format("<KGItem(itemId:{0}, itemCode:{1}, quantity:{2}, expiryTime:{3}, validityTime:{4}, state:{5})>", itemId, itemCode, quantity, expiryTime, validityTime, state.ToString());
        }
    }
}
