/*
 * Gives typed, read-only access to an in-game status dictionary. Each property reads one key with
 * a fallback default, and the constructor rewraps the nested game entry as a KGWithGame.
 */
namespace Midavex.SDK.Obnenix
{
    using System.Collections.Generic;
    using Midavex.Base;
    
    public sealed class KGIngameStatus : KGObject<string, object>
    {
        public bool enablePlusFriendPage => this.GetValueOrDefault(keyEnablePlusFriendPage, (bool)false);
        public string newAgreementTalkVersion => this.GetValueOrDefault(keyNewAgreementTalkVersion, (string)null);
        public KGWithGame withGame => this.GetValueOrDefault(keyWithGame, (KGWithGame)null);
        /// <summary>
        /// Replaces the raw nested dictionary under with_game with a KGWithGame wrapping it, so the
        /// withGame property's typed read finds a wrapper. The key is written even when the lookup
        /// falls back to null.
        /// </summary>
        internal KGIngameStatus(Dictionary<string, object> dic) : base(dic)
        {
            var withGame = this.GetValueOrDefault(keyWithGame, (Dictionary<string, object>)null);
            var value = new KGWithGame(withGame);
            this[keyWithGame] = value;
        }

        public override string ToString()
        {
            return $"<KGIngameStatus(enablePlusFriendPage:{this.enablePlusFriendPage}, newAgreementTalkVersion:{this.newAgreementTalkVersion}, withGame:{this.withGame}>";
        }

        static readonly string keyEnablePlusFriendPage = "enablePlusFriendPage";
        static readonly string keyNewAgreementTalkVersion = "newAgreementTalkVersion";
        /// <summary>
        /// This key is snake_case, unlike the other two.
        /// </summary>
        static readonly string keyWithGame = "with_game";
    }
}
