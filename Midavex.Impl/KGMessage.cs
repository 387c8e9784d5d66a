/*
 * Wraps a server message dictionary with typed read-only accessors, plus static calls that page
 * through a message box, count unread messages, and mark or delete messages. MarkAsReadMessages
 * and DeleteMessages change the state of the passed objects locally once the server reports
 * success, so callers holding those objects see the new state without reloading. Every call checks
 * authorization first and reports parse exceptions as 4001 (ClientException).
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Internal;

namespace Midavex.Impl {
	public sealed class KGMessage : NZObject<string, object> {

		/// <summary>
		/// Public page-key constants. LoadMessages sends the given pageKey unchanged and returns
		/// the server's nextPageKey, or 0 when the response has none.
		/// </summary>
		public static readonly long PageKeyInit = long.MaxValue;
		public static readonly long PageKeyEnd = -1;
		private static readonly string keyMessage = "message";
		/// <summary>
		/// Field names in the message dictionary; readTime and expiryTime read confirmedTime and
		/// expiredTime.
		/// </summary>
		private static readonly string keyMailId = "messageId";
		private static readonly string keyMailboxId = "messageBoxId";
		private static readonly string keyMessageState = "state";
		private static readonly string keySenderId = "senderId";
		private static readonly string keyTitle = "title";
		private static readonly string keyBody = "body";
		private static readonly string keyItems = "items";
		private static readonly string keyConfirmedTime = "confirmedTime";
		private static readonly string keyExpiryTime = "expiredTime";
		private static readonly string keyResourceMap = "resourceMap";

		public static readonly string SenderIdCoupon = "coupon";
		public static readonly string SenderIdPromotion = "promotion";
		public static readonly string SenderIdAdmin = "admin";
		public static readonly string SenderIdNotice = "notice";
		public static readonly string SenderIdAchievement = "achievement";
		public static readonly string SenderIdTournament = "tournament";

		/// <summary>
		/// The values are powers of two so that states combine; for example, Unread | Read is 3,
		/// and such a combination goes to LoadMessagesRequest as the states argument.
		/// </summary>
		[Flags]
		public enum KGMessageState {
			Unread = 1,
			Read = 2,
			Expired = 4,
			Deleted = 8
		}

		public string messageId {
			get {
				return this.GetValueOrDefault (keyMailId, (string)null);
			}
		}

		public string messageBoxId {
			get {
				return this.GetValueOrDefault (keyMailboxId, (string)null);
			}
		}

		public KGMessageState state {
			get {
				// A message without a state entry reads as Expired.
				return this.GetValueOrDefault (keyMessageState, KGMessageState.Expired);
			}

			internal set {
				// Stores the enum name, for example "Read", rather than the number 2.
				this [keyMessageState] = value.ToString ();
			}
		}

		public string senderId {
			get {
				return this.GetValueOrDefault (keySenderId, (string)null);
			}
		}

		public string title {
			get {
				return this.GetValueOrDefault (keyTitle, (string)null);
			}
		}

		public string body {
			get {
				return this.GetValueOrDefault (keyBody, (string)null);
			}
		}

		public List<KGItem> items {
			get {
				// A new KGItem list is built on every access, so edits to the returned list are
				// not kept. Returns null when the message has no items.
				List<Dictionary<string, object>> itemDics = this.GetValueOrDefault (keyItems, (List<Dictionary<string, object>>)null);

				if (itemDics != null) {
					List<KGItem> result = new List<KGItem> ();

					foreach(Dictionary<string, object> dic in itemDics) {
						result.Add (new KGItem(dic));
					}

					return result;
				} else {
					return null;
				}
			}
		}

		public long readTime {
			get {
				// 0 when the message has no confirmedTime.
				return this.GetValueOrDefault(keyConfirmedTime, 0L);
			}
		}

		public long expiryTime {
			get {
				return this.GetValueOrDefault(keyExpiryTime, 0L);
			}
		}

		public Dictionary<string, object> resourceMap {
			get {
				return this.GetValueOrDefault(keyResourceMap, (Dictionary<string, object>)null);
			}
		}

		public KGMessage (Dictionary<string, object> dic) : base(dic) {
		}

		[ResponseId("messages", "nextPageKey", "maxCount", "totalCount")]
		public static void LoadMessages (string messageBoxId, KGMessageState states, long pageKey, int count, Base.Action<NZResult, List<KGMessage>, long, int, int> callback)
		{
			// On a failed guard the callback gets a null list and zeros for nextPageKey, maxCount
			// and totalCount.
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), (List<KGMessage>)null, 0, 0, 0, callback))
				return;

			// count must be at least 1; messageBoxId, states and pageKey go to the request
			// unchecked.
			if (NZCore.instance.AssertCallback(count > 0, new NZResult (4000, "count less than 1"), (List<KGMessage>)null, 0, 0, 0, callback))
				return;

			KGDebug.Debug ("Impl.KGMessage.LoadMessages(" + messageBoxId + ", " + states + ", " + pageKey + ", " + count + ")");
			NZSessionRequest req = NZSessionRequest.LoadMessagesRequest (messageBoxId, states, pageKey, count);
			NZCore.instance.SendRequest (req, (result, content) => {
				List<KGMessage> resultList = null;
				long resultNextPageKey = 0;
				int resultMaxCount = 0;
				int resultTotalCount = 0;

				try {
					if (result.isSuccess) {
						// On success the list is non-null even when no messages come back; it
						// stays null when the request fails.
						resultList = new List<KGMessage>();

						// Each element is cast to a dictionary; any other shape throws and is
						// reported as 4001.
						if (content.ContainsKey ("messages") && ((object[])content ["messages"]).Length > 0) {
							object[] messages = (object[])content ["messages"];

							if (messages != null) {
								foreach (Dictionary<string, object> item in messages) {
									resultList.Add (new KGMessage (item));
								}
							}
						}

						// Any missing paging field is left at 0.
						if (content.ContainsKey ("nextPageKey"))
							resultNextPageKey = Convert.ToInt64 (content ["nextPageKey"]);

						if (content.ContainsKey ("maxCount"))
							resultMaxCount = Convert.ToInt32(content ["maxCount"]);

						if (content.ContainsKey ("totalCount"))
							resultTotalCount = Convert.ToInt32(content ["totalCount"]);

						KGDebug.Debug ("KGMessage::LoadMessages result : " + result);
					} else {
						KGDebug.Error ("KGMessage::LoadMessages result : " + result);
					}
				} catch (Exception e) {
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				callback (result, resultList, resultNextPageKey, resultMaxCount, resultTotalCount);
			});
		}

		[ResponseId("count")]
		public static void LoadUnreadMessageCount (string messageBoxId, Action<NZResult, int> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), 0, callback))
				return;

			KGDebug.Debug ("Impl.KGMessage.LoadUnreadMessageCount(" + messageBoxId + ")");
			NZSessionRequest req = NZSessionRequest.LoadUnreadMessageCountsRequest (messageBoxId);
			NZCore.instance.SendRequest (req, (result, content) => {
				int resultCount = 0;

				try {
					if (result.isSuccess) {
						// A missing count field reports 0 unread.
						if (content.ContainsKey ("count"))
							resultCount = Convert.ToInt32 (content ["count"]);

						KGDebug.Debug ("KGMessage::LoadUnreadMessageCount result : " + result);
					} else {
						KGDebug.Error ("KGMessage::LoadUnreadMessageCount result : " + result);
					}
				} catch (Exception e) {
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				callback (result, resultCount);
			});
		}

		public static void MarkAsReadMessages (List<KGMessage> messages, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(messages != null, new NZResult (4000, "messages is invalid"), callback))
				return;

			// An empty list is rejected with 4000 before any request is sent.
			if (NZCore.instance.AssertCallback(messages.Count > 0, new NZResult (4000, "messages count is 0"), callback))
				return;

			KGDebug.Debug ("Impl.KGMessage.MarkAsReadMessages()");
			NZSessionRequest req = NZSessionRequest.MarkAsReadMessagesRequest (messages);
			NZCore.instance.SendRequest (req, (result, content) => {
				try {
					if (result.isSuccess) {
						foreach (KGMessage message in messages) {
							// Only messages whose state is exactly Unread change; combined flags
							// and other states stay as they were.
							if (message.state == KGMessageState.Unread)
								message.state = KGMessageState.Read;
						}

						KGDebug.Debug ("KGMessage::MarkAsReadMessages result : " + result);
					} else {
						KGDebug.Error ("KGMessage::MarkAsReadMessages result : " + result);
					}
				} catch (Exception e) {
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				callback (result);
			});
		}

		public static void DeleteMessages (List<KGMessage> messages, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(messages != null, new NZResult (4000, "messages is invalid"), callback))
				return;

			if (NZCore.instance.AssertCallback(messages.Count > 0, new NZResult (4000, "messages count is 0"), callback))
				return;

			KGDebug.Debug ("Impl.KGMessage.DeleteMessages()");
			NZSessionRequest req = NZSessionRequest.DeleteMessagesRequest (messages);
			NZCore.instance.SendRequest (req, (result, content) => {
				try {
					// This unbraced if covers only the loop. On success every passed message
					// becomes Deleted, whatever its earlier state.
					if (result.isSuccess)
					foreach (KGMessage message in messages) {
						message.state = KGMessageState.Deleted;
					}

					if (result.isSuccess) {
						KGDebug.Debug ("KGMessage::DeleteMessages result : " + result.ToString ());
					} else {
						KGDebug.Error ("KGMessage::DeleteMessages result : " + result.ToString ());
					}
				} catch (Exception e) {
					KGDebug.Exception (e);
					result = new NZResult (4001, e.ToString ());
				}

				callback (result);
			});
		}
	}
}
