/*
 * Wraps one friend entry's dictionary, exposing ids, profile nickname and thumbnail,
 * app-registration and message flags, talk OS and player id through read-only getters keyed by
 * fixed strings.
 */
using System.Collections.Generic;

namespace Midavex.Impl.Unity
{
    public sealed class NZObnenixFriendInfo : NZObject<string, object>
    {
        private static readonly string keyId = "id";
        private static readonly string keyUuid = "uuid";
        private static readonly string keyServiceUserId = "serviceUserId";
        private static readonly string keyNickname = "profileNickname";
        private static readonly string keyThumbnailImagePath = "profileThumbnailImage";
        private static readonly string keyAppRegistered = "appRegistered";
        private static readonly string keyAllowMsg = "allowMsg";
        private static readonly string keyTalkOs = "talkOs";
        private static readonly string keyPlayerId = "playerId";

        public long id
        {
            // Ids pass -1 as the fallback value, the string getters pass null and the two flags
            // pass false.
            get { return this.GetValueOrDefault(keyId, (long)-1); }
        }

        public string uuid
        {
            get { return this.GetValueOrDefault(keyUuid, (string)null); }
        }

        public long serviceUserId
        {
            get { return this.GetValueOrDefault(keyServiceUserId, (long)-1); }
        }

        /// <summary>
        /// Reads the key profileNickname, unlike NZObnenixTalkProfile and NZObnenixUserProfile,
        /// whose nickname key is plain nickname.
        /// </summary>
        public string profileNickname
        {
            get { return this.GetValueOrDefault(keyNickname, (string)null); }
        }

        public string profileThumbnailImage
        {
            get { return this.GetValueOrDefault(keyThumbnailImagePath, (string)null); }
        }

        /// <summary>
        /// isAppRegistered and isAllowMsg read the keys appRegistered and allowMsg; the is prefix
        /// belongs only to the property names, not to the stored keys.
        /// </summary>
        public bool isAppRegistered
        {
            get { return this.GetValueOrDefault(keyAppRegistered, (bool)false); }
        }

        public bool isAllowMsg
        {
            get { return this.GetValueOrDefault(keyAllowMsg, (bool)false); }
        }

        public string talkOs
        {
            get { return this.GetValueOrDefault(keyTalkOs, (string)null); }
        }

        public string playerId
        {
            get { return this.GetValueOrDefault(keyPlayerId, (string)null); }
        }

        public NZObnenixFriendInfo(Dictionary<string, object> dic)
        : base(dic)
        {
        }
    }
}
