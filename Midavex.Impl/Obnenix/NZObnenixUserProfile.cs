/*
 * Wraps a user-profile dictionary in typed read-only properties, each reading one fixed key
 * through GetValueOrDefault with a fallback: -1 for the two numeric ids, 0 for the remaining
 * counts, false for the blocked flag, and null for everything else. A static slot holds the
 * current profile: code inside the assembly sets _userProfile, and others read it through
 * userProfile. The enum KGObnenixTalkMultiChatType, with values Normal and Open, is declared
 * alongside.
 */
using Midavex.Base;
using System.Collections.Generic;

namespace Midavex.Impl.Obnenix
{
    public enum KGObnenixTalkMultiChatType {Normal, Open}

    public sealed class NZObnenixUserProfile: NZObject<string, object>
    {
        private static readonly string keyId = "id";
        private static readonly string keyUuid = "uuid";
        private static readonly string keyServiceUserId = "serviceUserId";
        private static readonly string keyNickname = "nickname";
        private static readonly string keyProfileImagePath = "profileImagePath";
        private static readonly string keyThumbnailImagePath = "thumbnailImagePath";
        private static readonly string keyRemainingInviteCount = "remainingInviteCount";
        private static readonly string keyRemainingGroupMsgCount = "remainingGroupMsgCount";
        private static readonly string keyProperties = "properties";
        private static readonly string keyMsgBlocked = "msgBlocked";

        /// <summary>
        /// Settable only within the assembly; the public userProfile getter returns it as is and
        /// yields null until something assigns it.
        /// </summary>
        internal static NZObnenixUserProfile _userProfile { get; set; }

        public static NZObnenixUserProfile userProfile
        {
            get
            {
                return _userProfile;
            }
        }

        public long id
        {
            get
            {
                // A missing id reads as -1 rather than 0, and the same fallback applies to
                // serviceUserId.
                return this.GetValueOrDefault<string, long>(keyId, -1L);
            }
        }

        public string uuid
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyUuid, null);
            }
        }

        public long serviceUserId
        {
            get
            {
                return this.GetValueOrDefault<string, long>(keyServiceUserId, -1L);
            }
        }

        public string nickname
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyNickname, null);
            }
        }

        public string profileImagePath
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyProfileImagePath, null);
            }
        }

        public string thumbnailImagePath
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyThumbnailImagePath, null);
            }
        }

        public int remainingInviteCount
        {
            get
            {
                // A missing count reads as 0, the same as a stored zero, so callers cannot tell an
                // absent field from no remaining invites; remainingGroupMsgCount behaves the same
                // way.
                return this.GetValueOrDefault<string, int>(keyRemainingInviteCount, 0);
            }
        }

        public int remainingGroupMsgCount
        {
            get
            {
                return this.GetValueOrDefault<string, int>(keyRemainingGroupMsgCount, 0);
            }
        }

        public Dictionary<string, string> properties
        {
            get
            {
                return this.GetValueOrDefault<string, Dictionary<string, string>>(keyProperties, null);
            }
        }

        public bool isMsgBlocked
        {
            get
            {
                // A missing flag reads as false, so an absent field is treated as not blocked.
                return this.GetValueOrDefault<string, bool>(keyMsgBlocked, false);
            }
        }

        internal NZObnenixUserProfile(Dictionary<string, object> dic) : base(dic)
        {
        }

    }
}
