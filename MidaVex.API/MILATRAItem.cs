using System.Collections.Generic;
using MidaVex.Core;

namespace MidaVex.API
{
    public sealed class MILATRAItem : MILATRAObject
    {
        private static readonly string keyItemId = "itemId";
        private static readonly string keyItemCode = "itemCode";
        private static readonly string keyQuantity = "quantity";
        private static readonly string keyValidityTime = "validityTime";
        private static readonly string keyExpiryTime = "expiryTime";
        private static readonly string keyState = "state";

        /**
		 * 아이템의 상태
		 * confirm 을 하지 않을 경우 아이템이 지급되지 않음.
		 *
		 * @since 2015. 11. 25.
		 */
        public enum KGItemState
        {
            /** 미확인 */
            Unconfirmed,
            /** 확인 */
            Confirmed,
            /** 해당 product 로 더 이상 구매 불가 상태 (기간 초과, 수량 초과) */
            Expired
        }

        internal MILATRAItem(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        /**
		 * 아이템 고유 번호(receipt id)
		 * MILATRAItem.confirm 에서만 사용
		 * @since 2015. 11. 25.
		 */
        public string ItemId { get => GetValueOrDefault(keyItemId, string.Empty); }

        /**
		 * 아이템 코드(물품 코드)
		 * @since 2015. 11. 25.
		 * @since 2020. 04. 15. @deprecated
		 */
        public string ItemCode { get => GetValueOrDefault(keyItemCode, string.Empty); }

        /**
		 * 구매한 아이템의 개수
		 * @since 2015. 11. 25.
		 */
        public long Quantity { get => GetValueOrDefault(keyQuantity, 0L); }

        /**
		 * 구매한 아이템의 유효기간
		 * @since 2015. 11. 25.
		 */
        public long ValidityTime { get => GetValueOrDefault(keyValidityTime, 0L); }

        /**
		 * 구매한 아이템의 만료시간
		 * UNCONFIRMED 상태일 경우에만 유효함
		 * @since 2015. 11. 25.
		 */
        public long ExpiryTime { get => GetValueOrDefault(keyExpiryTime, 0L); }

        /**
		 * 구매한 아이템의 상태
		 * @see @link MILATRAItem.KGItemState
		 * @since 2015. 11. 25.
		 */
        public KGItemState State { get => GetValueOrDefault(keyState, KGItemState.Expired); }

        public override string ToString() => $"<MILATRAItem(itemId:{ItemId}, itemCode:{ItemCode}, quantity:{Quantity}, validityTime:{ValidityTime}, expiryTime:{ExpiryTime}, state:{State.ToLowerString()})>";
    }
}
