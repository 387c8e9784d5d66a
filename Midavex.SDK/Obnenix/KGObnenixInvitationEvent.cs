using Midavex.Base;
using Midavex.Impl.Obnenix;
using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Midavex.SDK.Obnenix
{
    /// <summary>
    /// 카카오 초대하기/도와주기 이벤트 정보 모델.
    /// </summary>
    public class KGObnenixInvitationEvent : KGObject<string, object>
    {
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
        /// <value>The event identifier.</value>
        public int eventId { get { return this.GetValueOrDefault(keyEventId, 0); } }

        /// <summary>
        /// 이벤트 시작 시간
        /// </summary>
        /// <value>The start time.</value>
        public long startTime { get { return this.GetValueOrDefault(keyStartTime, 0L); } }
        /// <summary>
        /// 이벤트 종료 시간
        /// </summary>
        /// <value>The finish time.</value>
        public long finishTime { get { return this.GetValueOrDefault(keyFinishTime, 0L); } }
        /// <summary>
        /// 이벤트에 대한 최대 호스트 보상 횟수
        /// </summary>
        /// <value>The max host reward count.</value>
        public int maxHostRewardCount { get { return this.GetValueOrDefault(keyMaxHostRewardCount, 0); } }
        /// <summary>
        /// 이벤트에 대한 게시에 연동된 카드형 콘텐츠 사용 여부. AppInfo에 eventCardImageUrl이 있으면 true이고, 아니면 false.
        /// </summary>
        /// <value><c>true</c> if this instance is event card enabled; otherwise, <c>false</c>.</value>
        public bool isEventCardEnabled { get { return this.GetValueOrDefault(keyIsEventCardEnabled, false); } }

        /// <summary>
        /// 도와주기 보상 코드
        /// </summary>
        /// <value>The host reward code.</value>
        public string hostRewardCode { get { return this.GetValueOrDefault(keyHostRewardCode, (string)null); } }

        /// <summary>
        /// 도움받기 보상코드
        /// </summary>
        /// <value>The join reward code.</value>
        public string joinRewardCode { get { return this.GetValueOrDefault(keyJoinRewardCode, (string)null); } }

        /// <summary>
        /// 초대/도와주기 URL
        /// </summary>
        /// <value>The invitationUrl.</value>
        public string invitationUrl { get { return this.GetValueOrDefault(keyInvitationUrl, (string)null); } }
        /// <summary>
        /// 도움받기 총 수
        /// </summary>
        /// <value>The total joiner count.</value>
        public int totalJoinerCount { get { return this.GetValueOrDefault(keyTotalJoinerCount, 0); } }
        
        public override string ToString()
        {
            return string.Format("<KGObnenixInvitationEvent(eventId:{0}, startTime:{1}, finishTime:{2}, maxHostRewardCount:{3}, isEventCardEnabled:{4}, hostRewardCode:{5}, joinRewardCode:{6}, invitationUrl:{7}, totalJoinerCount:{8})>",
                eventId,
                startTime,
                finishTime,
                maxHostRewardCount,
                isEventCardEnabled.ToString(),
                hostRewardCode,
                joinRewardCode,
                invitationUrl,
                totalJoinerCount
                );
        }
        
        private static void _LoadInvitationEvents(Action<KGResult, List<KGObnenixInvitationEvent>> callback)
        {
            List<KGObnenixInvitationEvent> events = null;
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.Obnenix.KGObnenixInvitationEvent.LoadInvitationEvents((result, list) =>
                {
                    events = new List<KGObnenixInvitationEvent>();
                    if (list != null && list.Count > 0)
                    {
                        foreach (var item in list)
                        {
                            events.Add(new KGObnenixInvitationEvent(item.AsDictionary()));
                        }
                    }
                
                    callback?.Invoke(new KGResult(result), events);
                });
            }
            else
            {
                InterfaceBroker.RequestAsync("Zinny://ObnenixInvitationEvent.loadInvitationEvents",
                () => {
                    var param = new Dictionary<string, object>();
                    return param;
                },
                content => {
                    events = new List<KGObnenixInvitationEvent>();
                    if (((object[])content["invitationEvents"]).Length != 0) {
                        foreach (Dictionary<string, object> val0 in (Dictionary<string, object>[])content["invitationEvents"])
                        {
                            events.Add(new KGObnenixInvitationEvent(val0));
                        }
                    }
                    
                },
                result => {
                    callback?.Invoke(result, events);
                }
                );
            }
        }
        /// <summary>
        /// 최근 초대/도와주기 이벤트 메타 정보를 조회한다.
        /// </summary>
        /// <param name="callback">최근 초대/도와주기 이벤트 메타 정보 조회에 대한 처리 결과를 인자값으로 하는 콜백 Action 객체. 필수</param>
        public static void LoadInvitationEvents(KGResultCallbackWithInvitationEvents callback)
        {
            _LoadInvitationEvents((x, y) => { callback(x, y); });
        }

		internal KGObnenixInvitationEvent(Dictionary<string, object> dic) :base(dic)
		{
		}
	}
}
