namespace Midavex.SDK.Obnenix
{
	using System;
	using System.Collections.Generic;
	using Midavex.SDK;
	using Midavex.SDK.Internal;

	/// <summary>
	/// 카카오톡 게임을 하던 유저를 인게임으로 데려오기 위한 기능입니다.
	/// </summary>
	public sealed class KGObnenixInReachGameService
	{
		private static void _RequestIngameStatus(Action<KGResult, KGIngameStatus> callback)
		{
			KGIngameStatus ingameStatus = null;
			InterfaceBroker.RequestAsync("Zinny://ObnenixInReachGameService.requestIngameStatus"
				, () => new Dictionary<string, object>
				{
				}
				, content =>
				{
					var _ingameStatus = (Dictionary<string, object>) content["inGameStatus"];

					if (_ingameStatus == null || _ingameStatus.Count == 0)
						ingameStatus = null;
					else
						ingameStatus = new KGIngameStatus(_ingameStatus);
				}
				, result => { callback?.Invoke(result, ingameStatus); });
		}

		/// <summary>
		/// 인게임 웹뷰를 열 유저/인게임에서 사용될 정보들을 요청합니다.
		/// </summary>
		/// <param name="callback"></param>
		public static void RequestIngameStatus(KGResultWithIngameStatusCallback callback)
		{
			_RequestIngameStatus((x, y) =>
			{
				if (callback != null) callback(x, y);
			});
		}

		private static void _ShowIngameWebView(Action<KGResult, int> callback)
		{
			int integerResult = default(int);
			InterfaceBroker.RequestAsync("Zinny://ObnenixInReachGameService.showIngameWebView"
				, () => new Dictionary<string, object>
				{
				}
				, content =>
				{
					integerResult = (Int32)Convert.ToInt32(content["result"]);
				}
				, result => { callback?.Invoke(result, integerResult); });
		}

		/// <summary>
		/// 인게임 웹뷰를 엽니다.
		/// </summary>
		/// <param name="callback"></param>
		public static void ShowIngameWebView(KGResultWithIntegerCallback callback)
		{
			_ShowIngameWebView((x, y) =>
			{
				if (callback != null) callback(x, y);
			});
		}

		private static void _IsEnableNewBadge(Action<KGResult, bool> callback)
		{
			Boolean isEnableNewBadge = false;
			InterfaceBroker.RequestAsync("Zinny://ObnenixInReachGameService.isEnableNewBadge"
				, () => new Dictionary<string, object>
				{
				}
				, content =>
				{
					isEnableNewBadge = (Boolean)Convert.ToBoolean(content["result"]);
				}
				, result => { callback?.Invoke(result, isEnableNewBadge); });
		}

		/// <summary>
		/// 게임 내 웰컴킷 대상 여부를 확인합니다.
		/// 카카오 서버에서 내려주는 정보가 아닌 게임서버에서 개발자가 등록한 웰컴킷 정보를 토대로 서버에서 판단합니다.
		/// 대상자는 jwt, 혹은 invitationAppUri에 지정됩니다.
		/// 대상 여부는 SDK에 jwt나 invitationAppUri 전달 시 초기화 단계에 체크됩니다.
		/// </summary>
		/// <param name="callback"></param>
		public static void IsEnableNewBadge(KGResultWithIsEnableNewBadgeCallback callback)
		{
			_IsEnableNewBadge((x, y) =>
			{
				if (callback != null) callback(x, y);
			});
		}

	}
}
