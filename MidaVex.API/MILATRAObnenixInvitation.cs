/*
 * Queries invitation event statistics through asynchronous broker requests keyed by eventId.
 * Joiners turns each returned row into a MILATRAPlayer, and ReceiversCount wraps the response
 * dictionary in the nested response type. Both set the result content only on success, then invoke
 * the callback if one was given.
 */
using System.Collections.Generic;
using MidaVex.Core.Unity.InterfaceBroker;

namespace MidaVex.API
{
    public sealed class MILATRAObnenixInvitation
    {
        /// <summary>
        /// A read-only view over the receivers-count response; both counts read as 0 when their key
        /// is missing.
        /// </summary>
        public sealed class MILATRAReceiversCountResponse : MILATRAObject
        {
            private static readonly string keyTotalReceiversCount = "totalReceiversCount";
            private static readonly string keyJoinersCount = "joinersCount";

            public int TotalReceiversCount
            {
                get { return GetValueOrDefault(keyTotalReceiversCount, 0); }
            }
            public int JoinersCount
            {
                get { return GetValueOrDefault(keyJoinersCount, 0); }
            }

            internal MILATRAReceiversCountResponse(Dictionary<string, object> dictionary) : base(dictionary)
            {
            }
        }
        public static void Joiners(int eventId, MILATRAResultCallback<List<MILATRAPlayer>> callback)
        {
            BrokerManager.RequestAsync("Tube://ObnenixInvitation.joiners", () => new Dictionary<string, object>
            {
                { "eventId", eventId }
            }, (apiResult) =>
            {
                var result = new MILATRAResult<List<MILATRAPlayer>>(apiResult);
                if (result.IsSuccess == true)
                {
                    // On success the list is never null: rows of null give an empty list. Each row
                    // must be a string-keyed dictionary, or the cast throws inside the callback.
                    var list = new List<MILATRAPlayer>();
                    var rows = (List<object>)apiResult.ResultValue;
                    if (rows != null)
                    {
                        foreach (var row in rows)
                        {
                            var dic = (Dictionary<string, object>)row;
                            list.Add(new MILATRAPlayer(dic, false));
                        }
                    }
                    result.Content = list;
                }
                callback?.Invoke(result);
            });
        }
        public static void ReceiversCount(int eventId, MILATRAResultCallback<MILATRAReceiversCountResponse> callback)
        {
            BrokerManager.RequestAsync("Tube://ObnenixInvitation.receiversCount", () => new Dictionary<string, object>
            {
                { "eventId", eventId }
            }, (apiResult) =>
            {
                var result = new MILATRAResult<MILATRAReceiversCountResponse>(apiResult);
                if (result.IsSuccess == true)
                {
                    // The result value is cast directly, so a null value passes null to the
                    // wrapper's base constructor, and any non-dictionary value throws
                    // InvalidCastException.
                    result.Content = new MILATRAReceiversCountResponse((Dictionary<string, object>)apiResult.ResultValue);
                }
                callback?.Invoke(result);
            });
        }
    }
}
