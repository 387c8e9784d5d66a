/*
 * Wraps the nested with-game dictionary that KGIngameStatus rebuilds in its constructor. It
 * exposes a badge flag, a last-modified number and a home URL as typed properties with fallback
 * defaults.
 */
namespace Midavex.SDK.Obnenix
{
    using System.Collections.Generic;
    using Midavex.Base;
    
    public sealed class KGWithGame : KGObject<string, object>
    {
        public bool showNewBadge => this.GetValueOrDefault(keyShowNewBadge, (bool)false);
        /// <summary>
        /// Falls back to 0 and this class does not fix its unit.
        /// </summary>
        public long lastModifiedAt => this.GetValueOrDefault(keyLastModifiedAt, (long)0);
        public string homeUrl => this.GetValueOrDefault(keyHomeUrl, (string)null);
        internal KGWithGame(Dictionary<string, object> dic) : base(dic)
        {
        }

        public override string ToString()
        {
            return $"<KGWithGame(showNewBadge:{this.showNewBadge}, lastModifiedAt:{this.lastModifiedAt}, homeUrl:{this.homeUrl}>";
        }

        static readonly string keyShowNewBadge = "showNewBadge";
        static readonly string keyLastModifiedAt = "lastModifiedAt";
        static readonly string keyHomeUrl = "homeUrl";
    }
}
