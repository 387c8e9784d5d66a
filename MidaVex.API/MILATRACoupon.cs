using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity.InterfaceBroker;
using System;
using System.Collections.Generic;
using Object = System.Object;

#pragma warning disable CS1591

namespace MidaVex.API
{
    /**
	 * 프로모션 코드
	 * @since 2014. 02. 18.
	 */
    public sealed class MILATRACoupon
    {
        /**
		 * 프로모션 코드 입력
		 * @param callback 호출 결과
		 * @see MILATRAError
		 * @since 2014. 02. 18.
		 */
        public static void Show(MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync(
                "Tube://Coupon.show", 
                () =>
                {
                    return new Dictionary<string, object>()
                    {
                    };
                },
                apiResult =>
                {
                    MILATRAResult result = new MILATRAResult(apiResult);
                    // A null callback is allowed, and in that case the result is dropped.
                    callback?.Invoke(result);
                });
        }
    }
}
