/*
 * Wraps the current user's profile dictionary with read-only getters for ids, nickname, image
 * paths, remaining invite and group message counts, a string property map and a message-block
 * flag. Its constructor is internal, so outside the assembly a profile comes from the static
 * userProfile property, which parses the PlayerPrefs entry afresh on each get.
 */
using UnityEngine;
using System.Collections.Generic;
using Midavex.Base;

namespace Midavex.Impl.Unity
{
    public sealed class NZObnenixUserProfile : NZObject<string, object>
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

        public long id
        {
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

        public string nickname
        {
            get { return this.GetValueOrDefault(keyNickname, (string)null); }
        }

        public string profileImagePath
        {
            get { return this.GetValueOrDefault(keyProfileImagePath, (string)null); }
        }

        public string thumbnailImagePath
        {
            get { return this.GetValueOrDefault(keyThumbnailImagePath, (string)null); }
        }

        public int remainingInviteCount
        {
            // The counts pass 0 as the fallback value while the ids pass -1.
            get { return this.GetValueOrDefault(keyRemainingInviteCount, 0); }
        }

        public int remainingGroupMsgCount
        {
            get { return this.GetValueOrDefault(keyRemainingGroupMsgCount, 0); }
        }

        public Dictionary<string, string> properties
        {
            // properties passes null as the fallback value, so a caller must check for null before
            // reading the map.
            get { return this.GetValueOrDefault(keyProperties, (Dictionary<string, string>)null); }
        }

        public bool isMsgBlocked
        {
            // isMsgBlocked reads the key msgBlocked with false as the fallback value.
            get { return this.GetValueOrDefault(keyMsgBlocked, (bool)false); }
        }

        internal NZObnenixUserProfile(Dictionary<string, object> dic)
        : base(dic)
        {
        }

        public static NZObnenixUserProfile userProfile
        {
            get
            {
                // Uses the same key and "_" default as NZMidaVexAPI.userProfile; each get builds a
                // new object, so a change in PlayerPrefs shows on the next read.
                var jsonString = PlayerPrefs.GetString("NZ_ObnenixMockup_me", "_");
                var dic = KGJson.JsonToObject<Dictionary<string, object>>(jsonString);
                return new NZObnenixUserProfile(dic);
            }
        }

    }
}
