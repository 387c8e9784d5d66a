/*
 * Wraps a talk profile dictionary and exposes nickname, profile image URL, thumbnail URL and
 * country code as read-only strings, each passing null as the fallback value.
 */
using System.Collections.Generic;

namespace Midavex.Impl.Unity
{
    public sealed class NZObnenixTalkProfile : NZObject<string, object>
    {
        private static readonly string keyNickname = "nickname";
        private static readonly string keyProfileImageUrl = "profileImageUrl";
        private static readonly string keyThumbnailUrl = "thumbnailUrl";
        private static readonly string keyCountryISO = "countryISO";

        public string nickname
        {
            get { return this.GetValueOrDefault(keyNickname, (string)null); }
        }

        public string profileImageUrl
        {
            get { return this.GetValueOrDefault(keyProfileImageUrl, (string)null); }
        }

        public string thumbnailUrl
        {
            get { return this.GetValueOrDefault(keyThumbnailUrl, (string)null); }
        }

        public string countryISO
        {
            get { return this.GetValueOrDefault(keyCountryISO, (string)null); }
        }

        /// <summary>
        /// Unlike NZObnenixUserProfile, this constructor is public, so code outside the assembly
        /// can build a talk profile from its own dictionary.
        /// </summary>
        public NZObnenixTalkProfile(Dictionary<string, object> dic)
        : base(dic)
        {
        }
    }
}
