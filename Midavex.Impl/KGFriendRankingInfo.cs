using System.Collections.Generic;
using Midavex.Base;

namespace Midavex.Impl
{
    /// <summary>
    /// 리더보드 친구랭킹 순위표를 조회시 반환되는 친구랭킹 정보를 담은 객체
    ///
    /// 일반 리더보드 순위표 데이터와 KGPlayer 를 포함하고 있음
    /// </summary>
    public sealed class KGFriendRankingInfo : KGRankingInfo
    {
        static readonly string keyPlayer = "player";

        /// <summary>
        /// 랭킹 플레이어
        /// </summary>
        public KGPlayer player {
            get;
            private set;
        }

        internal KGFriendRankingInfo(Dictionary<string, object> dic) : base(dic)
        {
            if (dic.ContainsKey(keyPlayer)) {
                Dictionary<string, object> playerDic = this.GetValueOrDefault(keyPlayer, (Dictionary<string, object>)null);
                if(playerDic != null)
                    player = new KGPlayer(playerDic);
            }
        }
        
        /// <summary>
        /// debug를 위한 오버라이드된 문자열
        /// </summary>
        public override string ToString()
        {
            return $"<KGRankingInfo(isLocalPlayer:{isLocalPlayer.ToString()}, playerId:{playerId}, rank:{rank}, score:{score}, " +
                   $"rankingProperties:{KGJson.ObjectToJson(rankingProperties)}, player:{player?.ToString()})>";
        }
    }
}
