namespace MidaVex.Editor.SDK.API
{
    using MidaVex.Core;
    using System.Collections.Generic;

    /// <summary>
    /// Class for the item
    /// </summary>
    internal sealed class TALVORIXItem : Core.SdkObject
    {
        /// <summary>
        /// Denotes the state of the item.
        /// </summary>
        public enum KGItemState
        {
            /// <summary>
            /// Unconfirmed items(Before the <see cref="KGGame.ConfirmItemPurchase(string, int)"/>).
            /// </summary>
            Unconfirmed,

            /// <summary>
            /// Confirmed items(After the <see cref="KGGame.ConfirmItemPurchase(string, int)"/>).
            /// </summary>
            Confirmed,

            /// <summary>
            /// Deleted items.
            /// </summary>
            Expired
        }

        private static readonly string keyItemId = "itemId";
        private static readonly string keyItemCode = "itemCode";
        private static readonly string keyQuantity = "quantity";
        private static readonly string keyValidityTime = "validityTime";
        private static readonly string keyExpiryTime = "expiryTime";
        private static readonly string keyState = "state";

        /// <summary>
        /// Transaction Id of the purchased item.
        /// </summary>
        public string ItemId
        {
            get
            {
                return GetValueOrDefault<string>(keyItemId, string.Empty);
            }
        }

        /// <summary>
        /// Item code of the purchased item.
        /// </summary>
        public string ItemCode
        {
            get
            {
                return GetValueOrDefault<string>(keyItemCode, string.Empty);
            }
        }

        /// <summary>
        /// Quantity of the purchased item.
        /// </summary>
        public long Quantity
        {
            get
            {
                return GetValueOrDefault<long>(keyQuantity, 0);
            }
        }

        /// <summary>
        /// Validity time of the purchased item.
        /// </summary>
        public long ValidityTime
        {
            get
            {
                return GetValueOrDefault<long>(keyValidityTime, 0);
            }
        }

        /// <summary>
        /// Expiration time of item purchased item.
        /// </summary>
        public long ExpiryTime
        {
            get
            {
                return GetValueOrDefault<long>(keyExpiryTime, 0);
            }
        }

        /// <summary>
        /// Status of the purchased item.
        /// </summary>
        public KGItemState State
        {
            get
            {
                return GetValueOrDefault<KGItemState>(keyState, KGItemState.Expired);
            }
        }

        /// <summary>
        /// Initialization with dictionaries that are target types.
        /// </summary>
        /// <param name="dictionary">Dictionary used to convert <see cref="TALVORIXItem"/>.</param>
        internal TALVORIXItem(Dictionary<string, object> dictionary) : base(dictionary)
        {		
        }

        /// <summary>	
        /// Gets a string of serialized <see cref="TALVORIXItem"/> class.
        /// </summary>	
        /// <returns>String of <see cref="TALVORIXItem"/> class.</returns>
        public override string ToString()
        {
            return string.Format("<TALVORIXItem(itemId:{0}, itemCode:{1}, quantity:{2}, validityTime:{3}, expiryTime:{4}, state:{5})>"
                , ItemId, ItemCode, Quantity, ValidityTime, ExpiryTime, State.ToLowerString());
        }
    }
}
