/*
 * Wraps one ranking entry's dictionary and exposes its fields as typed, read-only properties.
 */
using System.Collections.Generic;

namespace MidaVex.API
{
    /// <summary>
    /// Every property reads the stored dictionary on each access through GetValueOrDefault, with
    /// its own fallback: -1 for Rank and Score, an empty string for PlayerId, and for Properties a
    /// fresh empty dictionary built anew on every read.
    /// </summary>
    public class MILATRARankingInfo : MILATRAObject
    {
        /// <summary>
        /// 성적 순서
        /// </summary>
		public int Rank { get { return GetValueOrDefault<int>(keyRank, -1); } }        

        /// <summary>
        /// 점수
        /// </summary>
		public long Score { get { return GetValueOrDefault<long>(keyScore, -1); } }

        /// <summary>
        /// 사용 정의 속성 정보
        /// </summary>
        public Dictionary<string, object> Properties { get { return GetValueOrDefault<Dictionary<string, object>>(keyProperties, new Dictionary<string, object>()); } }

        /// <summary>
        /// 플레이어의 MILATRA PlayerId
        /// </summary>
        public string PlayerId { get { return GetValueOrDefault<string>(keyPlayerId, string.Empty); } }

        static private readonly string keyRank = "rank";
        static private readonly string keyScore = "score";
        static private readonly string keyProperties = "properties";
        static private readonly string keyPlayerId = "playerId";

        internal MILATRARankingInfo(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        /// <summary>
        /// Properties is serialized to JSON, so nested values appear in the text.
        /// </summary>
        public override string ToString() => string.Format ("<MILATRARankingInfo(rank:{0}, score:{1}, properties:{2}, playerId:{3})>",
            Rank, Score, MidaVex.Core.JsonUtil.ObjectToJson(Properties), PlayerId);        
    }
}
