/*
 * Asks the native layer, through BrokerManager.RequestAsync, to show promotion popups or an ending
 * popup. Both calls send no parameters and return the reply as a string.
 */
using System;
using System.Collections.Generic;

using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;


namespace MidaVex.API
{
    public sealed class MILATRAPromotion
    {
        /// <summary>
        /// On success Content is the reply passed through Convert.ToString, so a null ResultValue
        /// becomes an empty string. On failure Content is not assigned.
        /// </summary>
        public static void PromotionPopups(MILATRAResultCallback<string> callback)
        {
            BrokerManager.RequestAsync("Tube://Promotion.promotionPopups",
            ()=>
            {
                return new Dictionary<string, object>
                {
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult<string>(apiResult);
                if(result.IsSuccess)
                {
                    result.Content = Convert.ToString(apiResult.ResultValue);
                }

                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// Follows the same flow as PromotionPopups on its own route. The callback may be null, in
        /// which case the result is dropped.
        /// </summary>
        public static void EndingPopup(MILATRAResultCallback<string> callback)
        {
            BrokerManager.RequestAsync("Tube://Promotion.endingPopup",
            ()=>
            {
                return new Dictionary<string, object>
                {
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult<string>(apiResult);
                if(result.IsSuccess)
                {
                    result.Content = Convert.ToString(apiResult.ResultValue);
                }

                callback?.Invoke(result);
            });
        }
    }
}
