/*
 * Wraps a string-keyed dictionary from the server as a read-only item, whose properties read
 * fields by fixed keys and fall back to defaults when a key is missing. Instances are built only
 * inside the assembly, from an existing dictionary.
 */
using Midavex.Impl.Internal;
using System.Collections.Generic;
using KGDebug = Midavex.Base.KGDebug;

namespace Midavex.Impl
{
    public sealed class KGItem : NZObject<string, object>
    {
        private static readonly string keyItemId = "itemId";
        private static readonly string keyItemCode = "itemCode";
        private static readonly string keyQuantity = "quantity";
        private static readonly string keyExpiryTime = "expiredTime";
        private static readonly string keyValidateTime = "validityTime";
        private static readonly string keyState = "state";

        public enum NZItemState
        {
            Registered = 0,
            /// <summary>
            /// Registered, Sent and Unconfirmed share the value 0, so they are aliases, and a state
            /// read back as 0 cannot tell them apart.
            /// </summary>
            Sent = 0,
            Unconfirmed = 0,
            Confirmed = 1,
            Expired = 2,
        }

        public string itemId
        {
            get { return this.GetValueOrDefault(keyItemId, (string)null); }
        }

        public string itemCode
        {
            get { return this.GetValueOrDefault(keyItemCode, (string)null); }
        }

        public int quantity
        {
            get { return this.GetValueOrDefault(keyQuantity, 0); }
        }

        public long validityTime
        {
            get { return this.GetValueOrDefault(keyValidateTime, 0L); }
        }

        public long expiryTime
        {
            get { return this.GetValueOrDefault(keyExpiryTime, 0L); }
        }

        public NZItemState state
        {
            // A missing state key reads as Expired, not as any of the 0-valued states.
            get { return this.GetValueOrDefault(keyState, NZItemState.Expired); }
        }

        internal KGItem(Dictionary<string, object> dic) : base(dic)
        {

        }
    }
}
