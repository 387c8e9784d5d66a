using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl;
using Midavex.Internal;
using Midavex.SDK.Internal;
using KGJson = Midavex.Base.KGJson;
using System;
using System.Collections.Generic;
using UnityEngine;

using Logger = Midavex.Internal.Logger;
using NZException = Midavex.Impl.NZException;
using NZResult = Midavex.Impl.NZResult;
using NZMessage = Midavex.Impl.KGMessage;

namespace Midavex.SDK
{
    /// <summary>
    /// Properties read fixed keys from the underlying dictionary. A missing key gives null, 0 or
    /// Expired.
    /// </summary>
    public sealed class KGMessage : KGObject<string, object>
    {

        /// <summary>
        /// Page-key sentinels: the largest long and -1. Nothing in this class compares against
        /// them. LoadMessages passes the page key through and reports the next one from the reply.
        /// </summary>
        public static readonly long PageKeyInit = long.MaxValue;
        public static readonly long PageKeyEnd  = -1L;

        /// <summary>
        /// Known senderId strings. senderId returns whatever string the dictionary holds, which
        /// need not be one of these.
        /// </summary>
        public static readonly string SenderIdCoupon      = "coupon";
        public static readonly string SenderIdPromotion   = "promotion";
        public static readonly string SenderIdAdmin       = "admin";
        public static readonly string SenderIdNotice      = "notice";
        public static readonly string SenderIdAchievement = "achievement";
        public static readonly string SenderIdTournament  = "tournament";

        /// <summary>
        /// Mailbox id that can be passed as messageBoxId to the load and count methods.
        /// </summary>
        public static readonly string MessageBoxId_Inbox = "inbox";

        /// <summary>
        /// keyMessage names a nested dictionary that BuildSubitems flattens into the top level. The
        /// other keys are read by the properties below.
        /// </summary>
        private static readonly string keyMessage         = "message";
        private static readonly string keyMessageId       = "messageId";
        private static readonly string keyMessageBoxId    = "messageBoxId";
        private static readonly string keyMessageState    = "state";
        private static readonly string keySenderId        = "senderId";
        private static readonly string keyTitle           = "title";
        private static readonly string keyBody            = "body";
        private static readonly string keyItems           = "items";
        private static readonly string keyReadTime        = "readTime";
        /// <summary>
        /// The stored key is "expiredTime", which differs from the property name expiryTime.
        /// </summary>
        private static readonly string keyExpiryTime      = "expiredTime";
        private static readonly string keyResourceMap     = "resourceMap";

        public string messageId
        {
            get
            {
                return this.GetValueOrDefault(keyMessageId, (string)null);
            }
        }

        public string messageBoxId
        {
            get
            {
                return this.GetValueOrDefault(keyMessageBoxId, (string)null);
            }
        }

        public KGMessageState state
        {
            get
            {
                // A message without a state entry reports Expired. MarkAsReadMessages and
                // DeleteMessages write this key as the enum name string, for example "Read".
                return this.GetValueOrDefault(keyMessageState, KGMessageState.Expired);
            }
        }

        public string senderId
        {
            get
            {
                return this.GetValueOrDefault(keySenderId, (string)null);
            }
        }

        public string title
        {
            get
            {
                return this.GetValueOrDefault(keyTitle, (string)null);
            }
        }

        public string body
        {
            get
            {
                return this.GetValueOrDefault(keyBody, (string)null);
            }
        }

        /// <summary>
        /// Built once in the constructor from the items entry. Later changes to the dictionary do
        /// not rebuild it.
        /// </summary>
        public List<KGItem> items { get; private set; }

        public long readTime
        {
            get
            {
                // Both time properties return 0 when their key is absent.
                return this.GetValueOrDefault(keyReadTime, 0L);
            }
        }

        public long expiryTime
        {
            get
            {
                return this.GetValueOrDefault(keyExpiryTime, 0L);
            }
        }

        public Dictionary<string,object> resourceMap
        {
            get
            {
                return this.GetValueOrDefault(keyResourceMap, (Dictionary<string, object>)null);
            }
        }

        /// <summary>
        /// This is the only constructor, and both load routes use it, so BuildSubitems has run
        /// before any property is read.
        /// </summary>
        internal KGMessage(Dictionary<string, object> dic) : base(dic)
        {
            BuildSubitems();
        }

        private void BuildSubitems()
        {
            // items is read before the nested message is flattened. An "items" key inside
            // "message" overwrites the stored entry but never reaches this list. A missing items
            // key gives an empty list, not null.
            this.items = new List<KGItem>();
            Dictionary<string, object>[] messageItems = this.GetValueOrDefault(keyItems, new Dictionary<string, object>[0]);
            foreach (var item in messageItems)
                this.items.Add(new KGItem(item));

            // Copies every entry of the nested message up one level, replacing top-level entries
            // with the same key. For example, {messageId:"m1", message:{title:"Hi"}} makes title
            // return "Hi". With no nested message the loop does nothing.
            var mailObject = this.GetValueOrDefault(keyMessage, new Dictionary<string, object>());
            foreach (var kv in mailObject)
            {
                this[kv.Key] = kv.Value;
            }
        }

        public override string ToString()
        {
            // items is formatted with List's own ToString, which prints the type name rather than
            // the elements.
            return String.Format("<KGMessage(messageId:{0}, messageBoxId:{1}, senderId:{2}, state:{3}, title:{4}, body:{5}, resourceMap:{6}, items:{7}, readTime:{8}, expiryTime:{9})>", messageId, messageBoxId, senderId, state.ToString(), title, body, KGJson.ObjectToJson(resourceMap), items, readTime, expiryTime);
        }

        /// <summary>
        /// Maps each of the four public flags to the matching Impl flag one bit at a time, so the
        /// numeric values of the two enums need not agree. For example, Read|Expired becomes Impl
        /// Read|Expired. Other bits are dropped, and the result is 0 when none of the four is set.
        /// </summary>
        private static NZMessage.KGMessageState ConvertState(KGMessageState states)
        {
            NZMessage.KGMessageState msgState = 0;
            if ((states & KGMessageState.Read) != 0)    msgState |= NZMessage.KGMessageState.Read;
            if ((states & KGMessageState.Unread) != 0)  msgState |= NZMessage.KGMessageState.Unread;
            if ((states & KGMessageState.Deleted) != 0) msgState |= NZMessage.KGMessageState.Deleted;
            if ((states & KGMessageState.Expired) != 0) msgState |= NZMessage.KGMessageState.Expired;
            return msgState;
        }

        /// <summary>
        /// Results go only to callback; this loader returns no future.
        /// </summary>
        private static void _LoadMessages(
            string mailboxId,
            KGMessageState states,
            long pageKey,
            int count, Midavex.Base.Action<KGResult, List<KGMessage>, long, int, int> callback)
        {
            using (new Logger())
            {
                List<KGMessage> mails = null;

                
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    // Each Impl message is rebuilt through AsDictionary. callback always gets a
                    // non-null list, empty when the Impl list is null or empty, plus the Impl page
                    // key and counts unchanged.
                    NZMessage.LoadMessages(mailboxId, ConvertState(states), pageKey, count, delegate (NZResult result, List<NZMessage> messageList, long key, int max, int total) {
                        mails = new List<KGMessage>();
                        if (messageList != null && messageList.Count != 0)
                        {
                            foreach (var x in messageList)
                            {
                                mails.Add(new KGMessage(x.AsDictionary()));
                            }
                        }

                        if (callback != null)
                            callback(new KGResult(result), mails, key, max, total);
                    });

                    return;
                }
                

                // The content handler writes these locals and the result handler reads them, so
                // callback depends on the handler having run first. If it has not, callback gets a
                // null list and zeros.
                long nextPageKey = 0;
                int maxCount = 0, totalCount = 0;
                InterfaceBroker.RequestAsync("Zinny://Message.loadMessages", () =>
                {
                    // The broker takes states as a list of enum names rather than a bitmask. For
                    // example, Unread|Deleted is sent as ["Unread","Deleted"].
                    List<string> kgMessageStates = new List<string>();
                    if ((states & KGMessageState.Read) != 0)    kgMessageStates.Add(KGMessageState.Read.ToString());
                    if ((states & KGMessageState.Unread) != 0)  kgMessageStates.Add(KGMessageState.Unread.ToString());
                    if ((states & KGMessageState.Deleted) != 0) kgMessageStates.Add(KGMessageState.Deleted.ToString());
                    if ((states & KGMessageState.Expired) != 0) kgMessageStates.Add(KGMessageState.Expired.ToString());

                    Dictionary<string, object> content = new Dictionary<string, object>();
                    content.Add("pageKey", pageKey);
                    content.Add("states", kgMessageStates);
                    content.Add("count", count);
                    content.Add("messageBoxId", mailboxId);

                    return content;
                }, (Dictionary<string, object> content) =>
                {
                    mails = new List<KGMessage>();
                    // The array is cast to object[] only to test its length, then cast to a
                    // dictionary array to build each message. The indexer has no presence check,
                    // so the reply must contain messages, nextPageKey, maxCount and totalCount.
                    if (((object[])content["messages"]).Length != 0)
                    {
                        foreach (Dictionary<string, object> x in (Dictionary<string, object>[])content["messages"])
                        {
                            mails.Add(new KGMessage(x));
                        }
                    }

                    // Convert accepts any boxed numeric type, so a reply holding a double 42 still
                    // yields 42.
                    nextPageKey = Convert.ToInt64(content["nextPageKey"]);
                    maxCount    = Convert.ToInt32(content["maxCount"]);
                    totalCount  = Convert.ToInt32(content["totalCount"]);
                }, (KGResult result) =>
                {
                    if (callback != null)
                        callback(result, mails, nextPageKey, maxCount, totalCount);
                });
            }

        }

        /// <summary>
        /// The argument named nextPageKey is sent as pageKey. callback receives the result,
        /// messages, next page key, maxCount and totalCount in that order, and a null callback is
        /// skipped.
        /// </summary>
        public static void LoadMessages(string messageBoxId, KGMessageState states, long nextPageKey, int count, KGResultWithMessagesCallback callback)
        {
            _LoadMessages(messageBoxId, states, nextPageKey, count, (KGResult x, List<KGMessage> y, long z, int w, int v) => {
                if (callback != null)
                    callback(x, y, z, w, v);
            });
        }

        private static void _LoadUnreadMessageCount(string messageBoxId, Action<KGResult, int> callback)
        {
            using (new Logger())
            {
                // The result handler reads this after the content handler sets it. It stays 0 if
                // the handler never runs.
                int messageCount = 0;
                
                if (UnityEngine.Application.platform != RuntimePlatform.Android && UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    NZMessage.LoadUnreadMessageCount(messageBoxId, delegate (NZResult result, int count) {
                        if (callback != null)
                            callback(new KGResult(result), count);
                    });
                    return;
                }
                
                InterfaceBroker.RequestAsync("Zinny://Message.loadUnreadMessageCount", () =>
                {
                    Dictionary<string, object> content = new Dictionary<string, object>();
                    content.Add("messageBoxId", messageBoxId);

                    return content;
                },
                (Dictionary<string, object> content) =>
                {
                    // This is an unboxing cast, so the reply must hold a boxed int. Unlike the
                    // Convert calls in _LoadMessages, it does not accept a long or a double.
                    messageCount = (int)content["count"];
                },
                (KGResult result) =>
                {
                    if (callback != null)
                        callback(result, messageCount);
                });
            }
        }

        public static void LoadUnreadMessageCount(string messageBoxId, KGResultWithMessageCountCallback callback)
        {
            _LoadUnreadMessageCount(messageBoxId, (KGResult x, int y) => {
                if (callback != null)
                    callback(x, y);
            });
        }

        private static KGFuture<KGResult> _MarkAsReadMessages(List<KGMessage> messages, Action<KGResult> callback)
        {
            using (new Logger())
            {
                // On this route the Impl call does the work, and the state entries of the passed
                // messages are left as they were.
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    KGFuture<KGResult> task = new KGFuture<KGResult>();

                    // Each message is copied into an Impl message through its dictionary. The
                    // Count check only skips the loop for an empty list.
                    List<NZMessage> ms = new List<NZMessage>();
                    if (messages.Count != 0)
                    {
                        foreach (var x in messages)
                            ms.Add(new NZMessage(x.AsDictionary()));
                    }

                    NZMessage.MarkAsReadMessages(ms, delegate (NZResult result) {
                        if (callback != null)
                            callback(new KGResult(result));
                        // A second KGResult is built from the same NZResult, so callback and the
                        // future hold different instances.
                        task.Produce(new KGResult(result));
                    });

                    return task;
                }
                
                return InterfaceBroker.RequestAsync("Zinny://Message.markAsReadMessages", () =>
                {
                    // The payload carries each message's whole dictionary, not only its id.
                    List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();

                    foreach (KGMessage mail in messages)
                    {
                        items.Add(mail.AsDictionary());
                    }

                    Dictionary<string, object> content = new Dictionary<string, object>();
                    content.Add("messages", items);

                    return content;

                }, (KGResult result) =>
                {
                    // Only after success is each message's state entry set to "Read". A failed
                    // call leaves the passed messages unchanged.
                    if (result.code == KGResultCode.Success)
                    {
                        foreach (KGMessage mail in messages)
                        {
                            mail[keyMessageState] = KGMessageState.Read.ToString();
                        }
                    }

                    if (callback != null)
                        callback(result);
                });
                
            }
        }

        /**
         * Mark mails as read.
         */
        public static void MarkAsReadMessages(List<KGMessage> messages, KGResultCallback callback)
        {
            // Discards the future and skips a null callback.
            _MarkAsReadMessages(messages, (KGResult x) => {
                if (callback != null)
                    callback(x);
            });
        }

        private static KGFuture<KGResult> _DeleteMessages(List<KGMessage> messages, Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    KGFuture<KGResult> task = new KGFuture<KGResult>();

                    // Same conversion as in _MarkAsReadMessages. On this route the local state
                    // entries are not changed.
                    List<NZMessage> ms = new List<NZMessage>();
                    if (messages.Count != 0)
                    {
                        foreach (var x in messages)
                            ms.Add(new NZMessage(x.AsDictionary()));
                    }

                    NZMessage.DeleteMessages(ms, delegate (NZResult result) {
                        if (callback != null)
                            callback(new KGResult(result));
                        task.Produce(new KGResult(result));
                    });

                    return task;
                }
                

                return InterfaceBroker.RequestAsync("Zinny://Message.deleteMessages", () =>
                {
                    List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();

                    foreach (KGMessage mail in messages)
                    {
                        items.Add(mail.AsDictionary());
                    }

                    Dictionary<string, object> content = new Dictionary<string, object>();
                    content.Add("messages", items);

                    return content;

                }, (KGResult result) =>
                {
                    // On success each passed message gets state "Deleted". The messages stay in
                    // the caller's list; only their state entry changes.
                    if (result.code == KGResultCode.Success)
                    {
                        foreach (KGMessage mail in messages)
                        {
                            mail[keyMessageState] = KGMessageState.Deleted.ToString();
                        }
                    }

                    if (callback != null)
                        callback(result);
                });
                
            }
        }

        /**
         * Mark mails as deleted.
         */
        public static void DeleteMessages(List<KGMessage> messages, KGResultCallback callback)
        {
            // Discards the future and skips a null callback, as MarkAsReadMessages does.
            _DeleteMessages(messages, (KGResult x) => {
                if (callback != null)
                    callback(x);
            });
        }
    }
}
