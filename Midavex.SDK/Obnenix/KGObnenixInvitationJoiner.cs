using Midavex.Base;
using Midavex.Impl.Obnenix;
using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;

namespace Midavex.SDK.Obnenix
{
    /// <summary>
    /// 카카오 초대하기/도와주기 이벤트의 도움받은 사람 정보 모델
    /// </summary>
    public class KGObnenixInvitationJoiner : KGObject<string, object>
    {
        private static readonly string keyPlayer = "player";
        private static readonly string keyJoinTime = "joinTime";
        private static readonly string keyHostRewardCode = "hostRewardCode";
        private static readonly string keyHostRewardState = "hostRewardState";
        private static readonly string keyJoinRewardCode = "joinRewardCode";
        private static readonly string keyJoinRewardState = "joinRewardState";

        /// <summary>
        /// 이벤트에 참가한 플레이어 정보
        /// </summary>
        /// <value>The player.</value>
        public KGPlayer player { get { var dic = this.GetValueOrDefault (keyPlayer, new Dictionary<string, object> ()); if (dic == null) return null; else return new KGPlayer(dic); }}
        /// <summary>
        /// 이벤트 참가 시간
        /// </summary>
        /// <value>The join time.</value>
        public long joinTime { get { return this.GetValueOrDefault(keyJoinTime, 0L); } }

        /// <summary>
        /// 도와주기 보상 코드
        /// </summary>
        /// <value>The host reward code.</value>
        public string hostRewardCode { get { return this.GetValueOrDefault(keyHostRewardCode, (string)null); } }

        /// <summary>
        /// 도와주기 보상 지급 상태
        /// </summary>
        /// <value>The state of the host reward.</value>
        public KGObnenixInvitationRewardState hostRewardState { get { return this.GetValueOrDefault(keyHostRewardState, KGObnenixInvitationRewardState.NotRewarded); } }

        /// <summary>
        /// 도움받기 보상 코드
        /// </summary>
        /// <value>The join reward code.</value>
        public string joinRewardCode { get { return this.GetValueOrDefault(keyJoinRewardCode, (string)null); } }

        /// <summary>
        /// 도움받기 보상 지급 상태
        /// </summary>
        /// <value>The state of the join reward.</value>
        public KGObnenixInvitationRewardState joinRewardState { get { return this.GetValueOrDefault(keyJoinRewardState, KGObnenixInvitationRewardState.NotRewarded); } }

        public override string ToString()
        {
            return string.Format("<KGObnenixInvitationJoiner(player:{0}, joinTime:{1}, hostRewardCode:{2}, hostRewardState:{3}, joinRewardCode:{4}, joinRewardState:{5})>",
                player.ToString(),
                joinTime,
                hostRewardCode,
                hostRewardState.ToString(),
                joinRewardCode,
                joinRewardState.ToString()
                );
        }
        
        private static void _LoadInvitationJoiners(int eventId, Action<KGResult, List<KGObnenixInvitationJoiner>> callback)
        {
            List<KGObnenixInvitationJoiner> joiners = null;
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.Obnenix.KGObnenixInvitationJoiner.LoadInvitationJoiners(eventId, (result, list) =>
                {
                    joiners = new List<KGObnenixInvitationJoiner>();
                    if (list.Count > 0)
                    {
                        foreach (var item in list)
                        {
                            joiners.Add(new KGObnenixInvitationJoiner(item.AsDictionary()));
                        }
                    }
                
                    callback?.Invoke(new KGResult(result), joiners);
                });
            }
            else
            {
                InterfaceBroker.RequestAsync("Zinny://ObnenixInvitationJoiner.loadInvitationJoiners",
                () => {
                    var param = new Dictionary<string, object>();
                    param.Add("eventId", eventId);
					return param;
                },
                content => {
                    joiners = new List<KGObnenixInvitationJoiner>();
                    if (((object[])content["invitationJoiners"]).Length != 0) {
                        foreach (Dictionary<string, object> val0 in (Dictionary<string, object>[])content["invitationJoiners"])
                        {
                            joiners.Add(new KGObnenixInvitationJoiner(val0));
                        }
                    }
                    
                },
                result => {
                    callback?.Invoke(result, joiners);
                }
                );
            }
        }
        /// <summary>
        /// 도움받기 요청에 대한 정보 목록을 조회한다.
        /// </summary>
        /// <param name="eventId">초대/도와주기 이벤트의 ID</param>
        /// <param name="callback">도움받기 요청에 대한 정보 목록 조회에 대한 처리 결과를 인자값으로 하는 콜백 Action 객체. 필수</param>
        public static void LoadInvitationJoiners(int eventId, KGResultCallbackWithInvitationJoiners callback)
        {
            _LoadInvitationJoiners(eventId, (x, y) => { callback(x, y); });
        }

		internal KGObnenixInvitationJoiner(Dictionary<string, object> dic) :base(dic) 
		{
		}
	}
}
