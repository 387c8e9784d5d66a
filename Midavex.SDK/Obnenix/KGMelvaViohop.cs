using Midavex.Base;
using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Midavex.SDK.Obnenix {
public sealed class KGMelvaViohop {

// @cond
	private static void _StartPayment(string itemCode, string developerPayload, System.Action<KGResult, KGObnenixOrder> callback) {
	    if (Application.platform != RuntimePlatform.Android) {
	        callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."), null);
	    }
	    else {
	        Dictionary<string, object> obnenixOrderDic = new Dictionary<string, object>();
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://MelvaViohop.startPayment",
	            req : () => {
	                return new Dictionary<string, object> {
	                    { "itemCode", itemCode },
	                    { "developerPayload", developerPayload },
	                };
	            },
	            res : (content) => {
	                obnenixOrderDic = content;
	            },
	            next : (result) =>  {
	                callback?.Invoke(result, new KGObnenixOrder(obnenixOrderDic));
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko"> 주문 시작. </para>
    /// <para lang="en">Start order.</para>
    /// </summary>
    /// <param name="itemCode">
    /// <para lang="ko"> 작성한 아이템에 대한 코드. 관리의 용의성을 위하여 개발사에서 직접 부여. </para>
    /// <para lang="en">General code for item written. For easy management, it is issued directly by the developer.</para>
    /// </param>
    /// <param name="developerPayload">
    /// <para lang="ko"> 아이템을 구분할 수 있는 정보. 개발사에서 상품을 구매한 사용자를 식별하기 위해 부여. </para>
    /// <para lang="en">Information that can distinguish items. Granted by the developer to IDentify the user who made the purchase.</para>
    /// </param>
    public static void StartPayment(string itemCode, string developerPayload, KGResultWithOrderCallback callback) {
        _StartPayment(itemCode, developerPayload, (a, b) => {
            callback.Invoke(a, b);
        });
    }

// @cond
	private static void _ShowPaymentListView(System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android) {
	        callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://MelvaViohop.showPaymentListView",
	            req : () => {
	                return new Dictionary<string, object> {
	                };
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko"> 보유 카카오 코인을 사용하는 구매다이얼로그 노출. </para>
    /// <para lang="en">Display purchase dialog using own Obnenix coins.</para>
    /// </summary>
    public static void ShowPaymentListView(KGResultCallback callback) {
        _ShowPaymentListView((a) => {
            callback.Invoke(a);
        });
    }

// @cond
	private static void _LoadIncompleteOrders(System.Action<KGResult, List<KGObnenixOrder>> callback) {
	    if (Application.platform != RuntimePlatform.Android) {
	        callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."), null);
	    }
	    else {
	        List<KGObnenixOrder> obnenixOrders = new List<KGObnenixOrder>();
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://MelvaViohop.loadIncompleteOrders",
	            req : () => {
	                return new Dictionary<string, object> {
	                };
	            },
	            res : (content) => {
	                if(((object[])content["userOrderList"]).Length > 0 )
	                {
	                    foreach(var userOrder in (Dictionary<string, object>[])content["userOrderList"]) {
	                        obnenixOrders.Add(new KGObnenixOrder(userOrder));
	                    }
	                }
	            },
	            next : (result) =>  {
	                callback?.Invoke(result, obnenixOrders);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko"> 미완료 주문내역 조회. </para>
    /// <para lang="en">Search incomplete orders.</para>
    /// </summary>
    public static void LoadIncompleteOrders(KGResultWithOrderListCallback callback) {
        _LoadIncompleteOrders((a, b) => {
            callback.Invoke(a, b);
        });
    }

// @cond
	private static void _CompleteOrder(string orderId, string orderToken, System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android) {
	        callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://MelvaViohop.completeOrder",
	            req : () => {
	                return new Dictionary<string, object> {
	                    { "orderId", orderId },
	                    { "orderToken", orderToken },
	                };
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko"> 미완료 주문을 마무리 하는 Api. </para>
    /// <para lang="en">Api to close the incomplete orders.</para>
    /// </summary>
    /// <param name="orderId">
    /// <para lang="ko"> 주문시 조회된 주문 ID. </para>
    /// <para lang="en">Order ID searched at the time of order.</para>
    /// </param>
    /// <param name="orderToken">
    /// <para lang="ko"> 주문시 조히된 주문 토큰. </para>
    /// <para lang="en">Order token, heated at the time of order.</para>
    /// </param>
    public static void CompleteOrder(string orderId, string orderToken, KGResultCallback callback) {
        _CompleteOrder(orderId, orderToken, (a) => {
            callback.Invoke(a);
        });
    }

// @cond
	private static void _LoadCoinBalance(System.Action<KGResult, KGObnenixCoinBalance> callback) {
	    if (Application.platform != RuntimePlatform.Android) {
	        callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."), null);
	    }
	    else {
	        Dictionary<string, object> obnenixCoinBalanceDic = new Dictionary<string, object>();;
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://MelvaViohop.loadCoinBalance",
	            req : () => {
	                return new Dictionary<string, object> {
	                };
	            },
	            res : (content) => {
	                if(content.ContainsKey("coinBalance")){
	                    obnenixCoinBalanceDic = (Dictionary<string, object>)content["coinBalance"];
	                }
	            },
	            next : (result) =>  {
	                callback?.Invoke(result, new KGObnenixCoinBalance(obnenixCoinBalanceDic));
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko"> AOS에서 사용된 보유 카카오코인 정보 조회. (IOS 호환목적으로 사용됨) </para>
    /// <para lang="en">Search for own Obnenix coin information used by AOS. (Used for IOS compatibility purposes)</para>
    /// </summary>
    public static void LoadCoinBalance(KGResultWithCoinBalanceCallback callback) {
        _LoadCoinBalance((a, b) => {
            callback.Invoke(a, b);
        });
    }

// @cond
	private static void _SetPhase(string phase, System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android) {
	        callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://MelvaViohop.setPhase",
	            req : () => {
	                return new Dictionary<string, object> {
	                    { "phase", phase },
	                };
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond
	/// <summary>
    /// <para lang="ko"> 게임의 스테이트를 카카오어드민에 전달. (IOS 호환목적으로 사용됨) </para>
    /// <para lang="en">Deliver the game state to Obnenix Admin. (Used for IOS compatibility)</para>
    /// </summary>
    public static void SetPhase(string phase, KGResultCallback callback) {
        _SetPhase(phase, (a) => {
            callback.Invoke(a);
        });
    }
}
}  // namespace Midavex.SDK.Obnenix
