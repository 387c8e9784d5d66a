/*
 * Wraps an identity-provider profile dictionary with name and image-URL accessors and builds one
 * from a decoded Graph API reply.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;


namespace Midavex.Impl
{
    sealed public class KGFacebookProfile : KGIdpProfile
    {
        private static readonly string keyName = "name";
        private static readonly string keyProfileImageUrl = "profileImageUrl";

        internal KGFacebookProfile()
        {

        }

        internal KGFacebookProfile(Dictionary<string, object> dic) : base(dic)
        {
        }

        /// <summary>
        /// Both properties read and write the base dictionary under fixed keys, passing an empty
        /// string as the fallback when reading.
        /// </summary>
        public string name { get { return this.GetValueOrDefault(keyName, ""); } set { this[keyName] = value; } }
        public string profileImageUrl { get { return this.GetValueOrDefault(keyProfileImageUrl, ""); } set { this[keyProfileImageUrl] = value; } }

        public static KGFacebookProfile CreateFromRawData(Dictionary<string, object> content)
        {
            if(null == content)
                throw new System.ArgumentNullException("content -> null");

            // The reply must hold id, name and picture.data.url; a missing key throws
            // KeyNotFoundException, and a value of the wrong type throws InvalidCastException.
            KGFacebookProfile profile = KGIdpProfile.CreateFacebookAccount_((string)content["id"], null);
            Dictionary<string, object> picture = (Dictionary<string, object>)content["picture"];
            Dictionary<string, object> data = (Dictionary<string, object>)picture["data"];
            string profileImageUrl = (string)data["url"];
            profile.profileImageUrl = profileImageUrl;
            profile.name = (string)content["name"];

            return profile;
        }
    }
}
