/*
 * Ranking entry for a friend that adds the player's own data to the rank, score and properties
 * inherited from TALVORIXRankingInfo, all read from one dictionary.
 */
using MidaVex.Core;
using System.Collections.Generic;

namespace MidaVex.Editor.SDK.API
{
    internal sealed class TALVORIXFriendRankingInfo : TALVORIXRankingInfo
    {
        #region Constant
        private static readonly string keyPlayer = "player";
        #endregion

        #region Public Property
        /// <summary>
        /// Builds a new TALVORIXPlayer from the stored player map on each read. The lookup falls
        /// back to an empty map, and null is returned only when the lookup yields null.
        /// </summary>
        public TALVORIXPlayer Player { get { var player = GetValueOrDefault(keyPlayer, new Dictionary<string, object>()); return (player != null ? new TALVORIXPlayer(player, true) : null); } }
        #endregion

        internal TALVORIXFriendRankingInfo(Dictionary<string, object> dictionary) : base(dictionary) { }

        public override string ToString() => $"<TALVORIXFriendRankingInfo(rank:{Rank}, score:{Score}, properties:{JsonUtil.ObjectToJson(Properties)}, playerId:{PlayerId}, player:{Player})>";
    }
}
