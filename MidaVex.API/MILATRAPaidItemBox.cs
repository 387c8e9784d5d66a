using System;
using System.Collections.Generic;
using MidaVex.Core.Unity.InterfaceBroker;

namespace MidaVex.API
{
	/**
	 * @brief 유료아이템 반송보관함 관련 클래스
	 */
	public sealed class MILATRAPaidItemBox
	{
		/**
		 * @brief 조회되지 않은 유료 아이템의 개수를 조회합니다.
		 */
		public static void UnreadCount(MILATRAResultCallback<int> callback)
		{
			BrokerManager.RequestAsync("Tube://PaidItemBox.unreadCount",
				() =>
				{
					var data = new Dictionary<string, object> { };
					return data;
				},
				(apiResult) =>
				{
					var result = new MILATRAResult<int>(apiResult);
					if (result.IsSuccess)
					{
						result.Content = Convert.ToInt32(apiResult.ResultValue);
					}
					if (callback != null)
					{
						callback(result);
					}
				});
		}

		/**
		 * @brief 마지막으로 사용자가 유료아이템 반송보관함을 확인한 이후에 반송된 유료아이템이 있는지를 플랫폼에 알려줍니다.<br>
		 * - 사용자가 게임 내의 유료아이템 반송보관함에 진입하여 유료아이템 개수를 새로 불러오는 시점에 MILATRAPaidItemBox.UnreadCount를 호출하여주세요.<br>
		 * - MILATRAPaidItemBox.UnreadCount 결과가 0일 때 MILATRAPaidItemBox.UpdateAction을 호출하여주세요.<br>
		 * - 에러가 발생하더라도 게임 진행에 영향이 없도록 호출하는 곳에서 예외 처리를 하는 것을 권장합니다. (MILATRAResult.isSuccess를 확인하여 게임 진행에 영향이 없도록 조치)<br>
		 */
		public static void UpdateAction()
		{
			BrokerManager.RequestSync("Tube://PaidItemBox.updateAction",
				() =>
				{
					var data = new Dictionary<string, object> { };
					return data;
				});
		}
	}
}
