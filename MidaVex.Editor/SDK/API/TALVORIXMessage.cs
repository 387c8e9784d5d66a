/*
 * Wraps a message dictionary in typed accessors and bridges message-box operations to
 * MessageManager. TALVORIXListResponse rewrites each listed entry when built and creates fresh
 * TALVORIXMessage wrappers on each Messages read. Initialize registers broker handlers for List,
 * UnreadCount, ReadMessages, DeleteMessages and UpdateAction. Each handler unpacks the request
 * parameters, calls the matching static method and passes the outcome to the callback in
 * tube-protocol form. The static async methods run the MessageManager singleton call on a
 * thread-pool task, and UpdateAction clears that manager's cached data.
 */
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Unity.InterfaceBroker;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Message;
using MidaVex.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static MidaVex.Editor.SDK.API.TALVORIXMessage;

namespace MidaVex.Editor.SDK.API
{
    internal class TALVORIXMessage : SdkObject
    {
        /// <summary>
        /// Substring(8) on this name drops "TALVORIX" and leaves "Message", the prefix the handlers
        /// below pass to ToTubeScheme.
        /// </summary>
        public static readonly string TAG = typeof(TALVORIXMessage).Name;

        /// <summary>
        /// Each member is a distinct bit, so states can be combined; for example, Unread | Expired
        /// is 5.
        /// </summary>
        [Flags]
        public enum TALVORIXMessageState
        {
            Unread = 1,
            Read = 2,
            Expired = 4,
            Deleted = 8
        }

        public static long PageKeyInit => long.MaxValue;
        public static long PageKeyEnd => -1;

        private static readonly string keyMessageId = "messageId";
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

        public TALVORIXMessage(IDictionary<string, object> dictionary) : base(dictionary)
        {
        }
        /// <summary>
        /// When their keys are absent, the string fields read as string.Empty and the time fields
        /// below read as 0L.
        /// </summary>
        public string MessageId => GetValueOrDefault(keyMessageId, string.Empty);
        public string MessageBoxId => GetValueOrDefault(keyMessageBoxId, string.Empty);
        public string SenderId => GetValueOrDefault(keySenderId, string.Empty);
        /// <summary>
        /// Reads fall back to Unread when the key is absent. Writes store the result of
        /// ToLowerString rather than the enum value itself.
        /// </summary>
        public TALVORIXMessageState state
        {
            get => GetValueOrDefault(keyState, TALVORIXMessageState.Unread);
            set => this[keyState] = value.ToLowerString();
        }
        public string Title => GetValueOrDefault(keyTitle, string.Empty);
        public string Body => GetValueOrDefault(keyBody, string.Empty);
        public Dictionary<string, object> ResourceMap => GetValueOrDefault(keyResourceMap, new Dictionary<string, object>());
        /// <summary>
        /// A new list of TALVORIXItem wrappers is built on every read, so changes to the returned
        /// list are not stored back. Each element must be a Dictionary&lt;string, object&gt;, or
        /// the foreach cast throws InvalidCastException.
        /// </summary>
        public List<TALVORIXItem> Items
        {
            get
            {
                var items = GetValueOrDefault<List<object>>(keyItems, new List<object>());
                var result = new List<TALVORIXItem>();
                if (items != null)
                {
                    foreach (Dictionary<string, object> item in items)
                    {
                        result.Add(new TALVORIXItem(item));
                    }
                }
                return result;
            }
        }
        public long RegTime => GetValueOrDefault(keyRegTime, 0L);
        public long ReadTime => GetValueOrDefault(keyReadTime, 0L);
        public long ExpiryTime => GetValueOrDefault(keyExpiryTime, 0L);

        public sealed class TALVORIXListResponse : SdkObject
        {
            private static readonly string keyMessage = "message";
            private static readonly string keyMessages = "messages";
            private static readonly string keyNextPageKey = "nextPageKey";
            private static readonly string keyMaxCount = "maxCount";
            private static readonly string keyTotalCount = "totalCount";

            /// <summary>
            /// Like Items, this wraps each stored entry afresh on every access, and a missing
            /// "messages" key gives an empty list.
            /// </summary>
            public List<TALVORIXMessage> Messages
            {
                get
                {
                    var messages = new List<TALVORIXMessage>();
                    var messageList = GetValueOrDefault<List<object>>(keyMessages, new List<object>());
                    if (messageList != null)
                    {
                        foreach (Dictionary<string, object> message in messageList)
                        {
                            messages.Add(new TALVORIXMessage(message));
                        }
                    }
                    return messages;
                }
            }
            /// <summary>
            /// A missing count or page key reads as zero.
            /// </summary>
            public long NextPageKey { get => GetValueOrDefault(keyNextPageKey, 0L); }
            public int MaxCount { get => GetValueOrDefault(keyMaxCount, 0); }
            public int TotalCount { get => GetValueOrDefault(keyTotalCount, 0); }

            /// <summary>
            /// Each listed entry may hold a nested "message" dictionary. The constructor passes the
            /// entry and that inner dictionary (empty when absent) to Merge, collects the results
            /// and then replaces "messages" in the dictionary it was given.
            /// </summary>
            public TALVORIXListResponse(IDictionary<string, object> dictionary) : base(dictionary)
            {
                var update = new List<Dictionary<string, object>>();
                var messages = GetValueOrDefault<List<object>>(keyMessages, new List<object>());
                foreach (Dictionary<string, object> message in messages)
                {
                    var inner = message.GetValueOrDefault(keyMessage, new Dictionary<string, object>());
                    // Merge's result is cast back to Dictionary<string, object>, so it must be
                    // that type or the cast throws.
                    update.Add((Dictionary<string, object>)message.Merge(inner));
                }
                dictionary[keyMessages] = update;
            }
        }

        /// <summary>
        /// Each async handler answers through its callback rather than a return value. UpdateAction
        /// is registered as sync and returns its response directly.
        /// </summary>
        private static void Initialize()
        {
            var manager = InterfaceBrokerManager.Instance;
            manager.RegisterAsyncDelegate(
                TAG.Substring(8).ToTubeScheme("List"),
                async (interfaceRequest, callback) =>
                {
                    var parameters = interfaceRequest.Parameters;
                    var messageBoxId = parameters.GetValueOrDefault("messageBoxId", string.Empty);
                    // Missing parameters default to an empty box id, an empty state list, page key
                    // 0 and count 0. These are passed on unchanged, so their meaning is decided by
                    // MessageManager.GetListAsnyc.
                    var states = parameters.GetValueOrDefault("states", new List<object>()).ToStringList();
                    var pageKey = parameters.GetValueOrDefault("pageKey", 0L);
                    var count = parameters.GetValueOrDefault("count", 0);

                    var listResult = await ListAsync(messageBoxId, states, pageKey, count);
                    // On success, the raw dictionary of the list response goes under KeyResult. On
                    // failure, ConvertType turns the result into the same dictionary-typed result,
                    // so both branches answer in one shape.
                    if (listResult.IsSuccess)
                    {
                        var content = new Dictionary<string, object>
                        {
                            { InterfaceBrokerManager.KeyResult, listResult.Content.InternalDictionary }
                        };
                        var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                        callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                    }
                    else
                    {
                        var errorResult = listResult.ConvertType<Dictionary<string, object>>();
                        callback.Invoke(errorResult?.ToTubeProtocol(interfaceRequest));
                    }
                });

            manager.RegisterAsyncDelegate(
                TAG.Substring(8).ToTubeScheme("UnreadCount"),
                async (interfaceRequest, callback) =>
                {
                    var parameters = interfaceRequest.Parameters;
                    var messageBoxId = parameters.GetValueOrDefault("messageBoxId", string.Empty);

                    // The unread count is an int, so it is wrapped under KeyResult to give the
                    // callback a dictionary shaped like the List handler's.
                    var countResult = await UnreadCountAsync(messageBoxId);
                    if (countResult.IsSuccess)
                    {
                        var content = new Dictionary<string, object>
                        {
                            { InterfaceBrokerManager.KeyResult, countResult.Content }
                        };
                        var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                        callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                    }
                    else
                    {
                        var errorResult = countResult.ConvertType<Dictionary<string, object>>();
                        callback.Invoke(errorResult?.ToTubeProtocol(interfaceRequest));
                    }
                });

            manager.RegisterAsyncDelegate(
                TAG.Substring(8).ToTubeScheme("ReadMessages"),
                async (interfaceRequest, callback) =>
                {
                    var parameters = interfaceRequest.Parameters;
                    var messages = new List<TALVORIXMessage>();
                    // Each element of "messages" must be a dictionary; any other element type
                    // makes the foreach cast throw before ReadMessagesAsync is called.
                    var messageList = parameters.GetValueOrDefault("messages", new List<object>());
                    foreach (Dictionary<string, object> message in messageList)
                    {
                        messages.Add(new TALVORIXMessage(message));
                    }

                    var result = await ReadMessagesAsync(messages);
                    callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                });

            manager.RegisterAsyncDelegate(
                TAG.Substring(8).ToTubeScheme("DeleteMessages"),
                async (interfaceRequest, callback) =>
                {
                    var parameters = interfaceRequest.Parameters;
                    var messages = new List<TALVORIXMessage>();
                    // This is the same conversion as in ReadMessages; only the target call
                    // differs.
                    var messageList = parameters.GetValueOrDefault("messages", new List<object>());
                    foreach (Dictionary<string, object> message in messageList)
                    {
                        messages.Add(new TALVORIXMessage(message));
                    }

                    var result = await DeleteMessagesAsync(messages);
                    callback.Invoke(result?.ToTubeProtocol(interfaceRequest));
                });

            manager.RegisterSyncDelegate(
                TAG.Substring(8).ToTubeScheme("UpdateAction"),
                (interfaceRequest) =>
                {
                    // Clears MessageManager's cached data and answers success with null content,
                    // because there is nothing to return.
                    UpdateAction();
                    return SdkResult<Dictionary<string, object>>.MakeSuccessResult(null)?.ToTubeProtocol(interfaceRequest);
                });
        }

        /// <summary>
        /// Task.Run moves the MessageManager call onto a thread-pool thread, and awaiting it
        /// returns the manager's result unchanged. The three methods below follow the same pattern.
        /// </summary>
        public static async Task<SdkResult<TALVORIXListResponse>> ListAsync(string messageBoxId, List<string> states, long pageKey, int count)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<MessageManager>.Instance.GetListAsnyc(messageBoxId, states, pageKey, count);
            });
        }

        public static async Task<SdkResult<int>> UnreadCountAsync(string messageBoxId)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<MessageManager>.Instance.UnreadCountAsync(messageBoxId);
            });
        }

        public static async Task<SdkResult<Nothing>> ReadMessagesAsync(List<TALVORIXMessage> messages)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<MessageManager>.Instance.ReadMessagesAsync(messages);
            });
        }

        public static async Task<SdkResult<Nothing>> DeleteMessagesAsync(List<TALVORIXMessage> messages)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<MessageManager>.Instance.DeleteMessagesAsync(messages);
            });
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, unlike the async wrappers above.
        /// </summary>
        public static void UpdateAction()
        {
            LazySingleton<MessageManager>.Instance.ClearCacheData();
        }
    }
}
