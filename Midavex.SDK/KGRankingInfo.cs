/*
 * Read-only view of one ranking entry, stored as a string-keyed dictionary in KGObject. Its typed
 * getters fall back to defaults when a key is missing, and it can tell whether the entry belongs
 * to the current local player.
 */
namespace Midavex.SDK
{
    using System.Collections.Generic;
    using Midavex.Base;

    public class KGRankingInfo : KGObject<string, object>
    {
        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyRank = "rank";
        private static readonly string keyScore = "score";
        private static readonly string keyRankingProperties = "rankingProperties";

        public bool isLocalPlayer
        {
            // False when no local player is set; otherwise compares this entry's playerId with the
            // current player's.
            get { return KGLocalPlayer.currentPlayer != null ? playerId == KGLocalPlayer.currentPlayer.playerId : false; }
        }

        public string playerId
        {
            get { return this.GetValueOrDefault<string, string>(keyPlayerId, null); }
        }

        public Dictionary<string, object> rankingProperties
        {
            // A missing key yields a new empty dictionary on each call instead of null.
            get { return this.GetValueOrDefault<string, Dictionary<string, object>>(keyRankingProperties, new Dictionary<string, object>()); }
        }

        public int rank
        {
            // A value of -1 for rank or score means the key was missing.
            get { return this.GetValueOrDefault<string, int>(keyRank, -1); }
        }

        public long score
        {
            get { return this.GetValueOrDefault<string, long>(keyScore, -1); }
        }

        internal KGRankingInfo(Dictionary<string, object> dic) : base(dic)
        {
        }

        public override string ToString()
        {
            // rankingProperties appears in the string serialized as JSON.
            return string.Format(
                "<KGRankingInfo(isLocalPlayer:{0}, playerId:{1}, rank:{2}, score:{3}, rankingProperties:{4})>",
                isLocalPlayer.ToString(), playerId, rank, score, KGJson.ObjectToJson(rankingProperties));
        }
    }
}
