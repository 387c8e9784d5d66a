/*
 * Holds one friend's entry in a ranking: the wrapped friend info, rank, score and a local-player
 * flag, stored under fixed keys, with setters for building entries in code. The dictionary
 * constructor also turns the nested friendInfo dictionary into an NZObnenixFriendInfo.
 */
using System.Collections.Generic;

namespace Midavex.Impl.Unity
{
    public class NZObnenixFriendRankingInfo : NZObject<string, object>
    {
        private static readonly string keyFriendInfo = "friendInfo";
        private static readonly string keyRanking = "rank";
        private static readonly string keyScore = "score";
        private static readonly string keyIsLocalPlayer = "isLocalPlayer";

        private NZObnenixFriendInfo _friendInfo;

        public NZObnenixFriendInfo friendInfo
        {
            get { return this.GetValueOrDefault(keyFriendInfo, (NZObnenixFriendInfo)null); }
            set { this[keyFriendInfo] = value; }
        }

        public int ranking
        {
            get { return this.GetValueOrDefault(keyRanking, -1); }
            set { this[keyRanking] = value; }
        }

        public long score
        {
            get { return this.GetValueOrDefault(keyScore, (long)-1); }
            set { this[keyScore] = value; }
        }

        public bool isLocalPlayer
        {
            get { return this.GetValueOrDefault(keyIsLocalPlayer, false); }
            set { this[keyIsLocalPlayer] = value; }
        }

        internal NZObnenixFriendRankingInfo()
        {}

        internal NZObnenixFriendRankingInfo(Dictionary<string, object> dic)
        : base(dic)
        {
            this.BuildSubitems(dic);
        }

        private void BuildSubitems(Dictionary<string, object> dic)
        {
            // dic must hold friendInfo as a Dictionary<string, object>: a missing key throws
            // KeyNotFoundException and any other type throws InvalidCastException. The wrapped
            // object replaces the raw dictionary under the same key, which is the key the
            // friendInfo getter reads.
            this[keyFriendInfo] = _friendInfo = new NZObnenixFriendInfo((Dictionary<string, object>)dic[keyFriendInfo]);
        }
    }
}
