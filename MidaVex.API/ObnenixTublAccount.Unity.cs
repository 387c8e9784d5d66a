/*
 * Wraps a dictionary of account fields as read-only properties, each looked up by a fixed key with
 * a fallback of an empty string or Guest.
 */
namespace MidaVex.API {
    public sealed class MILATRAAccountInfo : MILATRAObject {
        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyIdpCode = "idpCode";
        private static readonly string keyIdpUserId = "idpUserId";
        /// <summary>
        /// The constructor is internal; ResultUtil builds instances through reflection with
        /// non-public binding, passing the response dictionary.
        /// </summary>
        internal MILATRAAccountInfo(System.Collections.Generic.IDictionary<string, object> dictionary) : base(dictionary) { }
        public string PlayerId => GetValueOrDefault<string>(keyPlayerId, string.Empty);
        public MILATRAIdpCode IdpCode => GetValueOrDefault<MILATRAIdpCode>(keyIdpCode, MILATRAIdpCode.Guest);
        public string IdpUserId => GetValueOrDefault<string>(keyIdpUserId, string.Empty);
        public override string ToString() => string.Format("<MILATRAAccountInfo(playerId:{0}, idpCode:{1}, idpUserId:{2})>", PlayerId, IdpCode, IdpUserId);
    }
}
