/*
 * Holds the Obnenix answers as typed objects: the OAuth token, the user/me answer with its nested
 * partner and properties objects, and the talk profile. Create and ToDictionary convert by writing
 * to JSON and reading it back, so dictionary keys are the JsonProperty names.
 */
using System.Collections.Generic;
using MidaVex.Core;
using Newtonsoft.Json;

namespace MidaVex.Editor.SDK.IDP.Obnenix
{
    /// <summary>The Obnenix OAuth token.</summary>
    internal class ObnenixTokenInfo
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Stays 0 when the answer has no refresh_token_expires_in.
        /// </summary>
        [JsonProperty("refresh_token_expires_in")]
        public long RefreshTokenExpiresIn { get; set; }

        public static ObnenixTokenInfo Create(Dictionary<string, object> dictionary) =>
            JsonUtil.JsonToObject<ObnenixTokenInfo>(JsonUtil.ObjectToJson(dictionary));

        public static Dictionary<string, object> ToDictionary(ObnenixTokenInfo info) =>
            JsonUtil.JsonToObject<Dictionary<string, object>>(JsonUtil.ObjectToJson(info));
    }

    /// <summary>The Obnenix user (user/me).</summary>
    internal class ObnenixUserMeInfo
    {
        internal class PartnerInfo
        {
            [JsonProperty("uuid")]
            public string Uuid { get; set; }

            /// <summary>
            /// A missing uuid stays null and a missing remaining_invite_count stays 0.
            /// </summary>
            [JsonProperty("remaining_invite_count")]
            public int RemainingInviteCount { get; set; }
        }

        internal class UserProperties
        {
            [JsonProperty("msg_blocked")]
            public string MsgBlocked { get; set; }
        }

        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Defaults to an empty PartnerInfo, so it is not null when the answer has no for_partner
        /// key; Properties has no default and stays null in that case.
        /// </summary>
        [JsonProperty("for_partner")]
        public PartnerInfo ForPartner { get; set; } = new PartnerInfo();

        [JsonProperty("properties")]
        public UserProperties Properties { get; set; }

        public static ObnenixUserMeInfo Create(Dictionary<string, object> dictionary) =>
            JsonUtil.JsonToObject<ObnenixUserMeInfo>(JsonUtil.ObjectToJson(dictionary));

        public static Dictionary<string, object> ToDictionary(ObnenixUserMeInfo info) =>
            JsonUtil.JsonToObject<Dictionary<string, object>>(JsonUtil.ObjectToJson(info));
    }

    /// <summary>The Obnenix talk profile.</summary>
    internal class ObnenixTalkProfile
    {
        [JsonProperty("nickName")]
        public string NickName { get; set; }

        [JsonProperty("profileImageURL")]
        public string ProfileImageURL { get; set; }

        [JsonProperty("thumbnailURL")]
        public string ThumbnailURL { get; set; }
    }
}
