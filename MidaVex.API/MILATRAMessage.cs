using System;
using System.Collections.Generic;
using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity.InterfaceBroker;

namespace MidaVex.API
{
	/**
	 * @brief 메시지박스 메시지 정보를 정의하는 클래스<br>
	 * 메시지는 운영툴 등으로 발송되어 메시지박스에 보관된 메시지를 의미하며 Content와 아이템으로 구성됩니다.
	 */

	public sealed class MILATRAMessage : MILATRAObject
	{
		//////////////////////////////////////////////////////////////////
		// member
		//////////////////////////////////////////////////////////////////
		private static readonly String keyMessageId = "messageId";
		private static readonly string keyMessageBoxId = "messageBoxId";
		private static readonly string keySenderId = "senderId";
		private static readonly string keyState = "state";
		private static readonly string keyTitle = "title";
		private static readonly string keyBody = "body";
		private static readonly string keyResourceMap = "resourceMap";
		private static readonly string keyItems = "items";
		private static readonly string keyRegTime = "regTime";
		private static readonly string keyReadTime = "readTime";
		private static readonly string keyExpiryTime = "expiryTime";

		public static long PageKeyInit { get { return Int64.MaxValue; } }
		public static long PageKeyEnd { get { return -1; } }

		/**
		 * @brief 수신된 메시지의 아이디
		 */
		public string MessageId { get { return GetValueOrDefault<string>(keyMessageId, String.Empty); } }

		/** 메시지 박스 ID */
		public string MessageBoxId { get { return GetValueOrDefault<string>(keyMessageBoxId, String.Empty); } }

		/**
		 * @brief 수신된 메시지를 보낸 사람의 Player ID(Sys01)
		 */
		public string SenderId { get { return GetValueOrDefault<string>(keySenderId, String.Empty); } }

		/** <!--message.state:메시지 상태-->메시지 상태 */
		public MILATRAMessageState State { get { return GetValueOrDefault<MILATRAMessageState>(keyState, MILATRAMessageState.Expired); } }

		/**
		 * @brief 수신된 메시지의 제목
		 */
		public string Title { get { return GetValueOrDefault<string>(keyTitle, String.Empty); } }

		/**
		 * @brief 수신된 메시지의 본문
		 */
		public string Body { get { return GetValueOrDefault<string>(keyBody, String.Empty); } }

		/** 수신된 메시지의 들어있는 파일 URL과 경로 정보<br>
		 * key : 파일 URL<br>
		 * value : 파일 경로<br>
		 */
		public Dictionary<string, object> ResourceMap { get { return GetValueOrDefault<Dictionary<string, object>>(keyResourceMap, new Dictionary<string, object>()); } }

		/** 수신된 메시지의 포함된 아이템 리스트 */
		public List<MILATRAItem> Items
		{
			get
			{
				var itemObjects = GetValueOrDefault<List<object>>(keyItems, new List<object>());
				var itemDictionaries = new List<MILATRAItem>();
				if (itemObjects != null)
				{
					foreach (var itemObject in itemObjects)
					{
						itemDictionaries.Add(new MILATRAItem((Dictionary<string, object>)itemObject));
					}
				}
				return itemDictionaries;
			}
		}

		/** 메시지가 수신된 시각(epoch milliseconds 단위) */
		public long RegTime { get { return GetValueOrDefault<long>(keyRegTime, 0L); } }

		/**
		 * @brief 메시지를 읽은 시각(epoch milliseconds 단위)
		 */
		public long ReadTime { get { return GetValueOrDefault<long>(keyReadTime, 0L); } }

		/**
		 * @brief 메시지의 만료 시각(epoch milliseconds 단위)
		 */
		public long ExpiryTime { get { return GetValueOrDefault<long>(keyExpiryTime, 0L); } }

		internal MILATRAMessage(Dictionary<string, object> dictionary) : base(dictionary) { }

		//////////////////////////////////////////////////////////////////
		// public
		//////////////////////////////////////////////////////////////////
		public override string ToString()
		{
			return String.Format("<MILATRAMessage(" +
				"messageId:{0}" +
				", messageBoxId:{1}" +
				", senderId:{2}" +
				", state:{3}" +
				", title:{4}" +
				", body:{5}" +
				", resourceMap:{6}" +
				", items:{7}" +
				", regTime:{8}" +
				", readTime:{9}" +
				", expiryTime:{10}" +
				")>",
				MessageId, MessageBoxId, SenderId, State.ToLowerString(), Title, Body, JsonUtil.ObjectToJson(ResourceMap),
				JsonUtil.ObjectToJson(Items), RegTime, ReadTime, ExpiryTime);
		}

		//////////////////////////////////////////////////////////////////
		// static public
		//////////////////////////////////////////////////////////////////
		/** Pagination */
		public sealed class MILATRAListResponse : MILATRAObject
		{
			private static readonly string keyMessages = "messages";
			private static readonly string keyNextPageKey = "nextPageKey";
			private static readonly string keyMaxCount = "maxCount";
			private static readonly string keyTotalCount = "totalCount";

			public List<MILATRAMessage> Messages
			{
				get
				{

					var messageDictionaries = new List<MILATRAMessage>();
					var messageObjects = GetValueOrDefault<List<object>>(keyMessages, new List<object>());
					if (messageObjects != null)
					{
						foreach (var messageObject in messageObjects)
						{
							messageDictionaries.Add(new MILATRAMessage((Dictionary<string, object>)messageObject));
						}
					}

					return messageDictionaries;
				}
			}

			/** 다음 페이지에서 사용할 pageKey가 없으면 -1L */
			public long NextPageKey { get { return GetValueOrDefault<long>(keyNextPageKey, 0L); } }

			/** 메시지 박스에 있는 최대로 가질 수 있는 메시지 개수<br>
			 * 이 값이 -1이면 무제한을 의미함<br>
			 * 기본값은 10(개)<br> */
			public int MaxCount { get { return GetValueOrDefault<int>(keyMaxCount, 0); } }

			/** 현재 메시지 박스에 있는 메시지 수 */
			public int TotalCount { get { return GetValueOrDefault<int>(keyTotalCount, 0); } }

			internal MILATRAListResponse(Dictionary<string, object> dictionary) : base(dictionary) { }
		}

		/**
		 * @brief 메시지 목록을 조회합니다.
		 * @param messageBoxId 메시지 박스 ID. Obnenix SDK 초기화를 진행한 경우에는 null을 사용할 수 있습니다.
		 * @param states 조회할 메시지 상태 목록
		 * @param pageKey 페이지 시작점. 설정한 pageKey보다 더 최근 메시지부터 조회합니다. 첫페이지를 조회하는 경우 MILATRAMessage.PageKeyInit을 사용합니다.
		 * @param count 조회할 메시지 개수
		 * @param callback 결과 콜백
		 */
		public static void List(string messageBoxId, MILATRAMessageState states, long pageKey, int count, MILATRAResultCallback<MILATRAListResponse> callback)
		{
			BrokerManager.RequestAsync("Tube://Message.list",
				() =>
				{
					var stateList = new List<String>();
					if (((int)states & (int)MILATRAMessageState.Read) > 0)
						stateList.Add(MILATRAMessageState.Read.ToLowerString());
					if (((int)states & (int)MILATRAMessageState.Unread) > 0)
						stateList.Add(MILATRAMessageState.Unread.ToLowerString());
					if (((int)states & (int)MILATRAMessageState.Deleted) > 0)
						stateList.Add(MILATRAMessageState.Deleted.ToLowerString());
					if (((int)states & (int)MILATRAMessageState.Expired) > 0)
						stateList.Add(MILATRAMessageState.Expired.ToLowerString());

					var data = new Dictionary<string, object> {
						{ "messageBoxId", messageBoxId },
						{ "states", stateList },
						{ "pageKey", pageKey },
						{ "count", count },
					};

					return data;
				},
				(apiResult) =>
				{
					var result = new MILATRAResult<MILATRAListResponse>(apiResult);
					if (result.IsSuccess)
					{
						result.Content = new MILATRAListResponse((Dictionary<string, object>)apiResult.ResultValue);
					}
					if (callback != null)
					{
						callback(result);
					}
				});
		}

		/**
		 * @brief 조회되지 않은 메시지의 수를 조회합니다.
		 * @param messageBoxId 메시지 박스 ID. Obnenix SDK 초기화를 진행한 경우에는 null을 사용할 수 있습니다.
		 * @param callback 결과 콜백
		 */
		public static void UnreadCount(string messageBoxId, MILATRAResultCallback<int> callback)
		{
			BrokerManager.RequestAsync("Tube://Message.unreadCount",
				() =>
				{
					var data = new Dictionary<string, object> {
						{ "messageBoxId", messageBoxId },
					};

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
		 * @brief 메시지를 읽음으로 표시합니다.
		 * @param messages 메시지 리스트
		 * @param callback 결과 콜백
		 */
		public static void ReadMessages(List<MILATRAMessage> messages, MILATRAResultCallback callback)
		{
			BrokerManager.RequestAsync("Tube://Message.readMessages",
				() =>
				{
					var messageList = new List<Dictionary<string, object>>();

					foreach (var message in messages)
					{
						messageList.Add((Dictionary<string, object>)message.InternalDictionary);
					}

					var data = new Dictionary<string, object> {
						{ "messages", messageList },
					};

					return data;
				},
				(apiResult) =>
				{
					var result = new MILATRAResult(apiResult);
					if (callback != null)
					{
						callback(result);
					}
				});
		}

		/**
		 * @brief 메시지를 삭제합니다.
		 * @param messages 메시지 리스트
		 * @param callback 결과 콜백
		 */
		public static void DeleteMessages(List<MILATRAMessage> messages, MILATRAResultCallback callback)
		{
			BrokerManager.RequestAsync("Tube://Message.deleteMessages",
				() =>
				{
					var messageList = new List<Dictionary<string, object>>();

					foreach (var message in messages)
					{
						messageList.Add((Dictionary<string, object>)message.InternalDictionary);
					}

					var data = new Dictionary<string, object> {
						{ "messages", messageList },
					};

					return data;
				},
				(apiResult) =>
				{
					var result = new MILATRAResult(apiResult);
					if (callback != null)
					{
						callback(result);
					}
				});
		}

		/**
		 * @brief 마지막으로 사용자가 메시지박스를 확인한 이후에 추가된 메시지가 있는지를 플랫폼에 알려줍니다.<br>
		 * - 사용자가 게임 내의 메시지박스에 진입하여 메시지 개수를 새로 불러오는 시점에 MILATRAMessage.UnreadCount를 호출하여주세요.<br>
		 * - MILATRAMessage.UnreadCount 결과가 0일 때 MILATRAMessage.UpdateAction을 호출하여주세요.<br>
		 * - 에러가 발생하더라도 게임 진행에 영향이 없도록 호출하는 곳에서 예외 처리를 하는 것을 권장합니다. (MILATRAResult.isSuccess를 확인하여 게임 진행에 영향이 없도록 조치)<br>
		 */
		public static void UpdateAction()
		{
			BrokerManager.RequestSync("Tube://Message.updateAction",
				() =>
				{
					var data = new Dictionary<string, object> { };
					return data;
				});
		}
	}
}
