using System.Collections.Generic;

using Midavex.Base;

namespace Midavex.SDK.Obnenix
{
    /// <summary>
    /// 카카오 초대 리워드 타입
    /// </summary>
    public enum KGObnenixInvitationRewardState
    {
        NotRewarded,

        Rewarded,

        ExceedRewardCount
    }

    /// <summary>
    /// 초대 이벤트 결과 조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="events"></param>
    public delegate void KGResultCallbackWithInvitationEvents(KGResult result, List<KGObnenixInvitationEvent> events);

    /// <summary>
    /// 초대 보낸 사람  조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="host"></param>
    public delegate void KGResultCallbackWithInvitationHost(KGResult result, KGObnenixInvitationHost host);

    /// <summary>
    /// 리워드를 받기 위해 초대한 친구 조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="joiners"></param>
    public delegate void KGResultCallbackWithInvitationJoiners(KGResult result, List<KGObnenixInvitationJoiner> joiners);

    /// <summary>
    /// 초대 메시지 리워드를 받기 위해 초대한 친구 리스트 조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="hosts"></param>
    public delegate void KGResultCallbackWithInvitationHosts(KGResult result, List<KGObnenixInvitationHost> hosts);
}
