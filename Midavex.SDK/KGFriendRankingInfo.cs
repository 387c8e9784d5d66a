/*
 * A friend ranking entry built from a response dictionary. In addition to the fields parsed by
 * KGRankingInfo, it carries the friend's player data under the player key.
 */
using System.Collections.Generic;
using UnityEngine;
using Midavex.Base;

namespace Midavex.SDK
{
    public sealed class KGFriendRankingInfo : KGRankingInfo
    {
        private static readonly string keyPlayer = "player";

        public KGPlayer player { get; private set; }

        internal KGFriendRankingInfo(Dictionary<string, object> dic) : base(dic)
        {
            var playerDic = this.GetValueOrDefault<string, Dictionary<string, object>>(keyPlayer, null);
            // When the lookup yields null, an empty KGPlayer is created instead, so player is
            // never null when ToString calls player.ToString().
            if (playerDic != null)
            {
                player = new KGPlayer(playerDic);
            }
            else
            {
                player = new KGPlayer();
            }
        }

        public override string ToString()
        {
            var s = string.Format("<KGFriendRankingInfo(isLocalPlayer:{0}, playerId:{1}, rank:{2}, score:{3}, rankingProperties:{4}, player:{5})>",
                isLocalPlayer.ToString(), playerId, rank, score, KGJson.ObjectToJson(rankingProperties), player.ToString());

            return s;
        }
    }
}
