/*
 * Callback signatures pairing a KGResult with either an order token or a user order list.
 */
namespace Midavex.SDK.Obnenix
{
    public delegate void KGResultWithOrderTokenCallback(KGResult result, string orderToken);
    public delegate void KGResultWithUserOrderListCallback(KGResult result, System.Collections.Generic.List<KGObnenixUserOrder> userOrderList);
}
