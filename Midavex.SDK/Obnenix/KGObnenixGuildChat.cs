namespace Midavex.SDK.Obnenix
{
	using System;
	using System.Collections.Generic;
	using Midavex.SDK;
	using Midavex.SDK.Internal;
	using Impl = Midavex.Impl.Obnenix.KGObnenixGuildChat;

	/// <summary>
	/// 카카오 길드 채팅 API 입니다.
	/// </summary>
	public sealed class KGObnenixGuildChat
	{
		private static void _OpenObnenixTalkGuildChat(int worldId, int guildId, Action<KGResult> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(Base.KGResultCode.NotSupported, "Not Supported on Editor / Webgl."));
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixGuildChat.openObnenixTalkGuildChat"
					, () => new Dictionary<string, object>
					{
						["worldId"] = worldId,
						["guildId"] = guildId
					}
					, result => { callback?.Invoke(result); });
			}
		}

		/// <summary>
		/// 길드 채팅창을 엽니다.
		/// </summary>
		/// <param name="worldId">월드 ID</param>
		/// <param name="guildId">길드 ID</param>
		/// <param name="callback">콜백</param>
		public static void OpenObnenixTalkGuildChat(int worldId, int guildId, KGResultCallback callback)
		{
			_OpenObnenixTalkGuildChat(worldId, guildId, (x) =>
			{
				callback(x);
			});
		}

		private static void _SendGuildChatMessage(int worldId, int guildId, int templateId, string extra, Action<KGResult> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				// Fallback for Editor/WebGL
				Impl.SendGuildChatMessage(
					worldId,
					guildId,
					templateId,
					extra,
					(result) => { callback?.Invoke(new KGResult(result)); });
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixGuildChat.sendGuildChatMessage"
					, () => new Dictionary<string, object>
					{
						["worldId"] = worldId,
						["guildId"] = guildId,
						["templateId"] = templateId,
						["extra"] = extra
					}
					, result => { callback?.Invoke(result); });
			}
		}

		/// <summary>
		/// 템플릿 메시지로 길드원 메시지를 전송합니다.
		/// 서버 SDK를 사용하여 주기적으로 메시지를 보내는것을 권장합니다.
		/// </summary>
		/// <param name="worldId">월드 ID</param>
		/// <param name="guildId">길드 ID</param>
		/// <param name="templateId">등록한 템플릿 ID</param>
		/// <param name="extra">SDK내부에서 사용하므로 null만 전송하세요.</param>
		/// <param name="callback"></param>
		public static void SendGuildChatMessage(int worldId, int guildId, int templateId, string extra, KGResultCallback callback)
		{
			_SendGuildChatMessage(worldId, guildId, templateId, extra, (x) =>
			{
				if (callback != null) callback(x);
			});
		}

		private static void _SendNewGuildChatMessage(int worldId, int guildId, int templateId, string extra, Action<KGResult> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				// Fallback for Editor/WebGL
				Impl.SendNewGuildChatMessage(
					worldId,
					guildId,
					templateId,
					extra,
					(result) => { callback?.Invoke(new KGResult(result)); });
			}
			else
			{
				InterfaceBroker.RequestAsync("Zinny://ObnenixGuildChat.sendNewGuildChatMessage"
					, () => new Dictionary<string, object>
					{
						["worldId"] = worldId,
						["guildId"] = guildId,
						["templateId"] = templateId,
						["extra"] = extra
					}
					, result => { callback?.Invoke(result); });
			}
		}

		/// <summary>
		/// 템플릿 메시지로 길드원 메시지를 전송합니다. (신버전)
		/// 서버 SDK를 사용하여 주기적으로 메시지를 보내는것을 권장합니다.
		/// </summary>
		/// <param name="worldId">월드 ID</param>
		/// <param name="guildId">길드 ID</param>
		/// <param name="templateId">등록한 템플릿 ID</param>
		/// <param name="extra">SDK내부에서 사용하므로 null만 전송하세요.</param>
		/// <param name="callback"></param>
		public static void SendNewGuildChatMessage(int worldId, int guildId, int templateId, string extra, KGResultCallback callback)
		{
			_SendNewGuildChatMessage(worldId, guildId, templateId, extra, (x) =>
			{
				if (callback != null) callback(x);
			});
		}

	}
}
