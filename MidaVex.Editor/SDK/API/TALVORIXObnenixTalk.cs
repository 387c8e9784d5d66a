/*
 * Connects ObnenixTalk operations to the interface broker. Initialize registers four asynchronous
 * delegates, and each one awaits a public wrapper method and passes a tube-protocol response to
 * the broker's callback. Each wrapper runs the matching call on the
 * LazySingleton<ObnenixTalkManager> instance through Task.Run and returns its SdkResult. For the
 * first three handlers, a success puts its content in a dictionary under
 * InterfaceBrokerManager.KeyResult. A failure is converted to a dictionary-typed result so that it
 * goes through the same ToTubeProtocol path.
 */
namespace MidaVex.Editor.SDK.API
{
    using Core;
    using Core.Unity.InterfaceBroker;
    using Core.Util;
    using MidaVex.Core;
    using MidaVex.Editor.SDK.ObnenixTalk;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    internal static class TALVORIXObnenixTalk
    {
        /// <summary>
        /// EditorBlindSDK Class Tag.
        /// </summary>
        public static readonly string TAG = typeof(TALVORIXObnenixTalk).Name;

        /// <summary>
        /// Scheme names take the class name after its first eight characters, so
        /// "TALVORIXObnenixTalk" gives "ObnenixTalk", which is combined with each operation name.
        /// </summary>
        private static void Initialize()
        {
            // ShowSettingAsync    
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(nameof(TALVORIXObnenixTalk).Substring(8).ToTubeScheme("ShowSetting"), async (interfaceRequest, callback) =>
            {
                var showSettingResult = await ShowSettingAsync();
                // On success, the bool setting value goes under KeyResult.
                if (showSettingResult.IsSuccess)
                {
                    Dictionary<string, object> content = new Dictionary<string, object>
                    {
                        [InterfaceBrokerManager.KeyResult] = showSettingResult.Content
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    callback(result?.ToTubeProtocol(interfaceRequest));
                }
                else
                {
                    // ConvertType gives the failed result the dictionary type that ToTubeProtocol
                    // is called on in the success branch, so both outcomes reach the callback the
                    // same way.
                    var errorResult = showSettingResult.ConvertType<Dictionary<string, object>>();
                    callback(errorResult?.ToTubeProtocol(interfaceRequest));
                }
            });
            // TalkProfileAsync
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(nameof(TALVORIXObnenixTalk).Substring(8).ToTubeScheme("TalkProfile"), async (interfaceRequest, callback) =>
            {
                var talkProfileResult = await TalkProfileAsync();
                if (talkProfileResult.IsSuccess)
                {
                    // The profile's backing dictionary is sent instead of the object itself, so
                    // the payload holds only key-value data.
                    Dictionary<string, object> content = new Dictionary<string, object>
                    {
                        [InterfaceBrokerManager.KeyResult] = talkProfileResult.Content.InternalDictionary
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    callback(result?.ToTubeProtocol(interfaceRequest));
                }
                else
                {
                    var errorResult = talkProfileResult.ConvertType<Dictionary<string, object>>();
                    callback(errorResult?.ToTubeProtocol(interfaceRequest));
                }
            });
            // Friends
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(nameof(TALVORIXObnenixTalk).Substring(8).ToTubeScheme("Friends"), async (interfaceRequest, callback) =>
            {
                var friendsResult = await FriendsAsync();
                if(friendsResult.IsSuccess)
                {
                    // Each friend is flattened to its backing dictionary. An empty friend list
                    // still produces a success whose KeyResult is an empty list.
                    List<Dictionary<string, object>> friendDicList = new List<Dictionary<string, object>>();
                    foreach(var friend in friendsResult.Content)
                    {
                        // The cast requires InternalDictionary to be a Dictionary<string, object>
                        // at run time. Any other runtime type throws InvalidCastException.
                        friendDicList.Add((Dictionary<string, object>)friend.InternalDictionary);
                    }
                    
                    Dictionary<string, object> content = new Dictionary<string, object>
                    {
                        [InterfaceBrokerManager.KeyResult] = friendDicList
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(content);
                    callback(result?.ToTubeProtocol(interfaceRequest));
                }
                else
                {
                    var errorResult = friendsResult.ConvertType<Dictionary<string, object>>();
                    callback(errorResult?.ToTubeProtocol(interfaceRequest));
                }
            });
            // SendGameMessageAsync
            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(nameof(TALVORIXObnenixTalk).Substring(8).ToTubeScheme("SendGameMessage"), async (interfaceRequest, callback) =>
            {
                // Each missing parameter falls back to a default: an empty profile dictionary, an
                // empty template id or an empty argument dictionary. The manager call therefore
                // runs even when the request leaves them out.
                var parameters = interfaceRequest.Parameters;
                var obnenixProfileDic = parameters.GetValueOrDefault("obnenixProfile", new Dictionary<string, object>());
                // The friend profile wraps the received dictionary directly, so its properties
                // return whatever keys the caller supplied, or their defaults.
                var obnenixProfile = new TALVORIXObnenixFriendProfile(obnenixProfileDic);
                var templateId = parameters.GetValueOrDefault("templateId", string.Empty);
                var argumentDic = parameters.GetValueOrDefault("argumentDic", new Dictionary<string, object>());

                // Unlike the other handlers, this one forwards the result as it is, success or
                // failure, with no KeyResult wrapping and no type conversion.
                var result = await SendGameMessageAsnyc(obnenixProfile, templateId, argumentDic);
                callback(result?.ToTubeProtocol(interfaceRequest));
            });
        }

        /// <summary>
        /// Show the ObnenixTalk setting.
        /// </summary>
        /// <returns>Result of execution. If success, success result and the setting value are returned.</returns>
        public static async Task<SdkResult<bool>> ShowSettingAsync()
        {
            // Task.Run moves the manager call onto a thread-pool thread. Awaiting it returns the
            // manager's SdkResult to the broker handler or any other caller.
            return await Task.Run(async () =>
                await LazySingleton<ObnenixTalkManager>.Instance.ShowSettingAsync()
            );
        }

        /// <summary>
        /// Execute <see cref="TALVORIXObnenixTalkProfile"/>.
        /// </summary>
        /// <returns>Result of execution. If success, success result and <see cref="TALVORIXObnenixTalkProfile"/> are returned.</returns>
        public static async Task<SdkResult<TALVORIXObnenixTalkProfile>> TalkProfileAsync()
        {
            // The profile comes back exactly as the manager produced it. The TalkProfile handler
            // reads it through InternalDictionary.
            return await Task.Run(async () =>
                await LazySingleton<ObnenixTalkManager>.Instance.LoadTalkProfileAsync()
            );
        }

        /// <summary>
        /// Load the ObnenixTalk friends.
        /// </summary>
        /// <returns>Result of execution. If success, success result and the list of <see cref="TALVORIXPlayer"/> are returned.</returns>
        public static async Task<SdkResult<List<TALVORIXPlayer>>> FriendsAsync()
        {
            // The friend list comes back exactly as the manager produced it. The Friends handler
            // walks it and flattens each entry.
            return await Task.Run(async () =>
                await LazySingleton<ObnenixTalkManager>.Instance.LoadFriendsAsync()
            );
        }

        /// <summary>
        /// Send a game message to a Obnenix friend.
        /// </summary>
        /// <returns>Return the <see cref="SdkResult{T}"/> of send game message API(API only confirms that the request has been made to the target, not if the message has been sent successfully)</returns>
        public static async Task<SdkResult<Nothing>> SendGameMessageAsnyc(TALVORIXObnenixFriendProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic)
        {
            // The profile, template id and arguments are passed straight to the manager. This
            // wrapper does no checks of its own.
            return await Task.Run(async () =>
                await LazySingleton<ObnenixTalkManager>.Instance.SendGameMessageAsync(obnenixProfile, templateId, argumentDic)
            );
        }
    }
}
