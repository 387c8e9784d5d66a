/*
 * Wraps one ranking entry from the server in a dictionary-backed SdkObject. Rank, score, extra
 * properties and player ID are read-only getters that fall back to defaults when a key is missing.
 */
using System.Collections.Generic;
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Unity.InterfaceBroker;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Authentication;

namespace MidaVex.Editor.SDK.API
{
    /**
     * <summary>서버로부터 조회한 랭킹 정보.</summary>
     */
    class TALVORIXRankingInfo : SdkObject
    {
        /// <summary>
        /// Rank and Score default to -1 when their key is absent, so -1 means no value and not a
        /// real rank.
        /// </summary>
        static readonly string keyRank = "rank";
        static readonly string keyScore = "score";
        static readonly string keyProperties = "properties";
        static readonly string keyPlayerId = "playerId";

        /// <summary>
        /// The dictionary is used as given with no validation here. Each getter checks its own key
        /// on read.
        /// </summary>
        internal TALVORIXRankingInfo(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        /**
         * <summary>랭킹 정보의 순위.</summary>
         */
        public int Rank => GetValueOrDefault(keyRank, -1);

        /**
         * <summary>랭킹 정보의 점수.</summary>
         */
        public long Score => GetValueOrDefault(keyScore, -1L);

        /**
         * <summary>랭크 정보에 담긴 추가 정보.</summary>
         */
        public Dictionary<string, object> Properties => GetValueOrDefault(keyProperties, new Dictionary<string, object>());

        /**
         * <summary>랭킹 정보의 플레이어 ID.</summary>
         */
        public string PlayerId => GetValueOrDefault(keyPlayerId, string.Empty);

        /// <summary>
        /// Formats every field for logging, with Properties serialized to JSON. An entry with no
        /// keys prints rank:-1, score:-1 and an empty playerId.
        /// </summary>
        public override string ToString() => $"<TALVORIXRankingInfo(rank:{Rank}, score:{Score}, properties:{JsonUtil.ObjectToJson(Properties)}, playerId:{PlayerId})>";
    }
}
