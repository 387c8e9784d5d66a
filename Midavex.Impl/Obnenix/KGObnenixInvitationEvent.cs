/*
 * Fetches the user's invitation events from the game API in two stages and exposes each one as a
 * read-only object backed by a dictionary. LoadInvitationEvents requests the event list and turns
 * each entry's id, start and end times and enabled flag into a summary dictionary, which it
 * records in the static responseDic by id. LoadDetailInvitationEvents then sends one detail
 * request per summary through LoadInvitationEvent. Each detail callback looks the summary up by
 * id, adds the reward codes, invitation URL and joiner count, and wraps the result. The caller's
 * callback runs once every detail has succeeded, or on the first failure.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Obnenix
{
    /// <summary>
    /// Each property reads its key from the wrapped dictionary and falls back to 0, null or false
    /// when the key is absent, so an object built from an empty dictionary reports all defaults.
    /// </summary>
    public sealed class KGObnenixInvitationEvent : NZObject<string, object>
    {
        /// <summary>
        /// These keys are shared by the properties and by the loaders that fill the dictionaries,
        /// so renaming one on only one side makes that property fall back to its default.
        /// </summary>
        private static readonly string keyEventId = "eventId";
        private static readonly string keyStartTime = "startTime";
        private static readonly string keyFinishTime = "finishTime";
        private static readonly string keyMaxHostRewardCount = "maxHostRewardCount";
        private static readonly string keyHostRewardCode = "hostRewardCode";
        private static readonly string keyJoinRewardCode = "joinRewardCode";
        private static readonly string keyIsEventCardEnabled = "isEventCardEnabled";
        private static readonly string keyInvitationUrl = "invitationUrl";
        private static readonly string keyTotalJoinerCount = "totalJoinerCount";

        /// <summary>
        /// 이벤트 ID
        /// </summary>
        public int eventId { get { return this.GetValueOrDefault<int>(keyEventId, 0); } }
        /// <summary>
        /// 시작 시간
        /// </summary>
        public long startTime { get { return this.GetValueOrDefault<long>(keyStartTime, 0); } }
        /// <summary>
        /// 종료 시간
        /// </summary>
        public long finishTime { get { return this.GetValueOrDefault<long>(keyFinishTime, 0); } }
        /// <summary>
        /// 최대 합격 보상 횟수
        /// </summary>
        public int maxHostRewardCount { get { return this.GetValueOrDefault<int>(keyMaxHostRewardCount, 0); } }
        /// <summary>
        /// 합격 보상 코드
        /// </summary>
        public string hostRewardCode { get { return this.GetValueOrDefault<string>(keyHostRewardCode, null); } }
        /// <summary>
        /// 신청 보상 코드
        /// </summary>
        public string joinRewardCode { get { return this.GetValueOrDefault<string>(keyJoinRewardCode, null); } }

        /// <summary>
        /// 이벤트 사용가능 여부
        /// </summary>
        public bool isEventCardEnabled { get { return this.GetValueOrDefault<bool>(keyIsEventCardEnabled, false); } }
        /// <summary>
        /// 초대장 URL
        /// </summary>
        public string invitationUrl { get { return this.GetValueOrDefault<string>(keyInvitationUrl, null); } }
        /// <summary>
        /// 현재 참가자 수
        /// </summary>
        public int totalJoinerCount { get { return this.GetValueOrDefault<int>(keyTotalJoinerCount, 0); } }


        /// <summary>
        /// Only the loaders in this class construct instances, from dictionaries that already hold
        /// the summary and detail fields.
        /// </summary>
        internal KGObnenixInvitationEvent(Dictionary<string, object> dic) : base(dic)
        {
        }

        public override string ToString()
        {
            return string.Format("<KGObnenixInvitationEvent(eventId:{0}, startTime:{1}, finishTime:{2}, maxHostRewardCount:{3}, hostRewardCode:{4}, joinRewardCode:{5}, isEventCardEnabled:{6}, invitationUrl:{7}, totalJoinerCount:{8})>", 
                eventId, startTime, finishTime, maxHostRewardCount, hostRewardCode, joinRewardCode, isEventCardEnabled, invitationUrl, totalJoinerCount);
        }

        /// <summary>
        /// 상세 프로모션 정보 조회
        /// </summary>
        /// <param name="eventId">이벤트 ID</param>
        /// <param name="callback">상세 프로모션 정보 콜백</param>
        private static void LoadInvitationEvent(string eventId, Action<NZResult, Dictionary<string, object>> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitationEvent.LoadInvitationEvent(" + eventId + ")");

            // The event id is appended as the last path segment, e.g. id "10" requests
            // common/v1/invitation_events/10.
            string requestUrl = KGObnenixHost.GameAPI + @"common/v1/invitation_events/" + eventId;
            KGObnenixRequest.Request(requestUrl, null, NZWWW.NZHttpMethod.Get, delegate (NZResult result, Dictionary<string, object> response)
            {
                /*
                response 예시
                {
                    "invitation_event": {
                        "id": 10,
                        "starts_at": "2016-01-01T00:00:00Z",
                        "ends_at": "2020-01-01T00:00:00Z",
                        "enabled": true,
                        "max_sender_rewards_count": 3,
                        "sender_reward": "RETENTION_REWARD",
                        "receiver_reward": "RETENTION_REWARD",
                        "invitation_sender": {
                            "invitation_url": "https://invite.example/join/...",
                            "total_receivers_count": 0
                        }
                    }
                }
                */
                Dictionary<string, object> detailInvitationEvent = new Dictionary<string, object>();
                // On failure the callback still receives an empty dictionary rather than null, so
                // callers must check the result before reading fields.
                if (result.isSuccess == true)
                {
                    detailInvitationEvent = (Dictionary<string, object>)response["invitation_event"];
                }

                callback(result, detailInvitationEvent);
            });
        }

        /// <summary>
        /// Static and shared by every load, keyed by the event id as a string; LoadInvitationEvents
        /// writes entries and the detail callback reads and extends them. Entries are never removed
        /// here, and a later load overwrites the entry with the same id.
        /// </summary>
        private static Dictionary<string, object> responseDic = new Dictionary<string, object>();

        private static void LoadDetailInvitationEvents( List<Dictionary<string, object>> events, Action<NZResult, List<KGObnenixInvitationEvent>> callback)
        {
            // 순차적으로 각각의 상세 프로모션 정보를 조회할 수 있도록 콜백 등록
            // 마지막 상세 프로모션 조회가 완료되면 최종 콜백을 호출하여 최종 결과가 반환 되도록 한다. 
            List<KGObnenixInvitationEvent> detailEvents = new List<KGObnenixInvitationEvent>();
            // Makes sure that only the first failed detail request reports a null list to the
            // caller; later failures are ignored.
            bool failed = false;
            Action<NZResult, Dictionary<string, object>> detailEventsCallback = delegate(NZResult result, Dictionary<string, object> detailInvitationEvent)
            {
                if (result.isSuccess)
                {
                    // The id is normalised through int to a string so it matches the key written
                    // in LoadInvitationEvents; a detail id of 10 becomes "10".
                    string eventId = Convert.ToInt32(detailInvitationEvent["id"]).ToString(); 
                    Dictionary<string, object> dic = (Dictionary<string, object>) responseDic[eventId];

                    // The detail fields are written into the same dictionary that holds the
                    // summary, so the resulting object exposes both sets of keys.
                    dic[keyMaxHostRewardCount] = Convert.ToInt32(detailInvitationEvent["max_sender_rewards_count"]);
                    dic[keyHostRewardCode] = Convert.ToString(detailInvitationEvent["sender_reward"]);
                    dic[keyJoinRewardCode] = Convert.ToString(detailInvitationEvent["receiver_reward"]);

                    // invitation url --> detailInvitationEvent.invitation_sender.invitation_url
                    Dictionary<string, object> invitationSender = (Dictionary<string, object>) detailInvitationEvent["invitation_sender"];
                    // The URL and joiner count are nested one level down under invitation_sender,
                    // not at the top of the detail.
                    dic[keyInvitationUrl] = Convert.ToString(invitationSender["invitation_url"]);
                    dic[keyTotalJoinerCount] = Convert.ToInt32(invitationSender["total_receivers_count"]);

                    // Once the list already holds as many entries as there are events, a further
                    // success starts a fresh list instead of growing past the expected count.
                    if ( (detailEvents != null) && (detailEvents.Count >= events.Count ))
                    {
                        detailEvents = null;
                        detailEvents = new List<KGObnenixInvitationEvent>(); 
                    }
                    
                    // 현재 상세 프로모션 정보 조회 완료
                    detailEvents.Add(new KGObnenixInvitationEvent(dic));

                    // The final callback fires when the count reaches the number of events. For
                    // example, with two events it fires after the second success and passes that
                    // request's result. Entries are in the order the callbacks ran.
                    if (detailEvents.Count == events.Count)
                    {
                        callback(result, detailEvents);
                    }
                }
                else if (failed == false)
                {
                    failed = true;
                    callback(result, null);
                }
            };
            
            // An empty or null list is reported as a ClientException with a null list. This is
            // also the path taken when the server returns no events.
            if ((events == null) || (events.Count == 0))
            {
                callback(new NZResult(KGResultCode.ClientException), null);
                return;
            }
            
            foreach (Dictionary<string, object> @event in events)
            {
                // The stored id is an int, so it is formatted back to a string for the request
                // URL.
                string eventId = Convert.ToString(@event[keyEventId]);

                LoadInvitationEvent(eventId, detailEventsCallback);
            }
        }

        /// <summary>
        /// 유저의 이벤트 정보 조회
        /// </summary>
        /// <param name="callback">유저의 이벤트 정보 조회 콜백</param>
        [ResponseId("invitationEvents")]
        public static void LoadInvitationEvents(Action<NZResult, List<KGObnenixInvitationEvent>> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitationEvent.LoadInvitationEvents()");

            // Outside the Unity editor the request is not sent, and the caller gets
            // ServiceNotSupported with a null list.
            if (NZSystemInternal.IsUnityEditor() == false)
            {
                callback(new NZResult(NZResultCode.ServiceNotSupported, "Not Supported on Webgl."), null);
                return;
            }

            string requestUrl = KGObnenixHost.GameAPI + "common/v1/invitation_events";
            KGObnenixRequest.Request(requestUrl, null, NZWWW.NZHttpMethod.Get, delegate (NZResult result, Dictionary<string, object> response)
            {
                /*
                response 예시
                    "invitation_events": [
                        {
                          "id": 10,
                          "starts_at": "2016-01-01T00:00:00Z",
                          "ends_at": "2020-01-01T00:00:00Z",
                          "enabled": true
                        },
                        {
                          "id": 9,
                          "starts_at": "2016-01-01T00:00:00Z",
                          "ends_at": "2996-01-01T00:00:00Z",
                          "enabled": true
                        }
                    ]
                */
                List<Dictionary<string, object>> eventLists = new List<Dictionary<string, object>>();
                if (result.isSuccess)
                {
                    // Each array element is cast to a dictionary in the loop below, so the entries
                    // are expected to be JSON objects.
                    object[] events = (object[])response["invitation_events"];

                    if((events != null) && (events.Length != 0))
                    {
                        // 각 프로모션 정보에서 필요한 정보를 저장
                        foreach (Dictionary<string, object> productData in events)
                        {
                            Dictionary<string, object> eventData = new Dictionary<string, object>();

                            // The string form is the key into responseDic, while the int form is
                            // what the eventId property reads.
                            string eventId = Convert.ToInt32(productData["id"]).ToString();
                            eventData[keyEventId] = Convert.ToInt32(productData["id"]);

                            // StartTime - "starts_at": "2016-01-01T00:00:00Z"
                            string startTime = Convert.ToString(productData["starts_at"]);
                            // The ISO timestamps are parsed and converted to long values, so
                            // startTime and finishTime hold numbers rather than strings.
                            DateTime sTime = System.DateTime.Parse(startTime);
                            long sTimestamp = KGObnenixUtil.DateTimeToUnixTimestamp(sTime);
                            eventData[keyStartTime] = sTimestamp;

                            // EndTime - "ends_at": "2016-01-01T00:00:00Z"
                            string endTime = Convert.ToString(productData["ends_at"]);
                            DateTime eTime = System.DateTime.Parse(endTime);
                            long fTime = KGObnenixUtil.DateTimeToUnixTimestamp(eTime);
                            eventData[keyFinishTime] = fTime;

                            eventData[keyIsEventCardEnabled] = Convert.ToBoolean(productData["enabled"]);

                            // The same dictionary instance goes into both responseDic and
                            // eventLists, so the detail stage's additions are visible through
                            // either reference.
                            responseDic[eventId] = eventData;
                            eventLists.Add(eventData);
                        }
                    } 

                    // Even when no events were parsed, this call is made, and it then reports the
                    // ClientException described above.
                    LoadDetailInvitationEvents( eventLists, delegate (NZResult detailEventResult, List<KGObnenixInvitationEvent> detailEvents)
                    {
                        callback(detailEventResult, detailEvents);
                    });

                }
                else
                {
                    // A failed list request yields an empty list here, whereas a failure in the
                    // detail stage yields null.
                    callback(result, new List<KGObnenixInvitationEvent>());
                }

            });
        }
    }
}
