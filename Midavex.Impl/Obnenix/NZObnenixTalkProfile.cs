/*
 * Exposes a talk profile, held as a string-keyed dictionary, through typed read-only properties,
 * each reading one fixed key via GetValueOrDefault with null as the fallback. Because the
 * constructor is internal, only code in this assembly can wrap an already parsed dictionary this
 * way.
 */
using Midavex.Base;
using System.Collections.Generic;

namespace Midavex.Impl.Obnenix
{
    public sealed class NZObnenixTalkProfile : NZObject<string, object>
    {
        /// <summary>
        /// These strings are the exact field names expected in the wrapped dictionary; changing one
        /// makes its property return null for existing data.
        /// </summary>
        private static readonly string keyNickname = "nickname";
        private static readonly string keyProfileImageUrl = "profileImageUrl";
        private static readonly string keyThumbnailUrl = "thumbnailUrl";
        private static readonly string keyCountryISO = "countryISO";

        public string nickname
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyNickname, null);
            }
        }

        public string profileImageUrl
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyProfileImageUrl, null);
            }
        }

        public string thumbnailUrl
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyThumbnailUrl, null);
            }
        }

        public string countryISO
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyCountryISO, null);
            }
        }


        internal NZObnenixTalkProfile(Dictionary<string, object> dic) : base(dic)
        {

        }

    }
}
