/*
 * Holds a ranking list and a season number under fixed keys. The constructor stores an empty list
 * at once, so friendRankingInfos is set from creation, and seasonSeq's getter passes 0 as the
 * fallback value.
 */
using System.Collections.Generic;

namespace Midavex.Impl.Unity
{
    public class NZObnenixFriendRankingResponse : NZObject<string, object>
    {
        private static readonly string keyFriendRankingInfos = "friendRankingInfos";
        private static readonly string keySeasonSeq = "seasonSeq";

        public List<NZObnenixFriendRankingInfo> friendRankingInfos
        {
            get { return this.GetValueOrDefault(keyFriendRankingInfos, new List<NZObnenixFriendRankingInfo>()); }
            set { this[keyFriendRankingInfos] = value; }
        }

        public int seasonSeq
        {
            get { return this.GetValueOrDefault(keySeasonSeq, 0); }
            set { this[keySeasonSeq] = value; }
        }

        public NZObnenixFriendRankingResponse()
        {
            this.friendRankingInfos = new List<NZObnenixFriendRankingInfo>();
        }
    }
}
