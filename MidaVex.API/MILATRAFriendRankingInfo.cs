/*
 * Extends a ranking entry with the friend's player record. The Player getter builds a new
 * MILATRAPlayer from the nested "player" dictionary each time it is read.
 */
using System.Collections.Generic;
using MidaVex.Core;

namespace MidaVex.API
{
    public sealed class MILATRAFriendRankingInfo : MILATRARankingInfo
    {
        private static readonly string keyPlayer = "player";

        internal MILATRAFriendRankingInfo(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public MILATRAPlayer Player
        {
            get
            {
                // An empty dictionary is passed as the fallback for a missing "player" entry.
                var dict = GetValueOrDefault<Dictionary<string, object>>(keyPlayer, new Dictionary<string, object>());
                if (dict != null)
                {
                    return new MILATRAPlayer(dict, true);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Properties is turned into JSON for the log string, and reading Player here builds a new
        /// player object.
        /// </summary>
        public override string ToString() => $"<MILATRAFriendRankingInfo(rank:{Rank}, score:{Score}, properties:{JsonUtil.ObjectToJson(Properties)}, playerId:{PlayerId}, player:{Player})>";
    }
}
