/*
 * Wraps a friend entry dictionary as a read-only profile, adding a nickname and a thumbnail URL to
 * the fields inherited from MILATRAObnenixProfile; missing keys read as empty strings.
 */
using System.Collections.Generic;
using MidaVex.Core;

namespace MidaVex.API
{
    public class MILATRAObnenixFriendProfile : MILATRAObnenixProfile
    {
        private static readonly string keyNickname = "nickname";
        private static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";
        /**
         * 사용자가 기입한 닉네임 입니다.
         */
        public string Nickname
        {
            get { return GetValueOrDefault(keyNickname, string.Empty); }
        }
        /**
         * 프로필 사진의 썸네일 이미지 URL 입니다.
         */
        public string ThumbnailImageUrl
        {
            get { return GetValueOrDefault(keyThumbnailImageUrl, string.Empty); }
        }

        /// <summary>
        /// The constructor is internal, so instances come only from SDK code that passes in the
        /// response dictionary.
        /// </summary>
        internal MILATRAObnenixFriendProfile(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        /// <summary>
        /// Lists the inherited fields along with the two added here, with the IdP code passed
        /// through StringUtil.ToLowerString.
        /// </summary>
        public override string ToString() => $"<MILATRAObnenixFriendProfile(" +
                                             $"idpCode:{StringUtil.ToLowerString(IdpCode)}, " +
                                             $"idpUserId:{IdpUserId}, " +
                                             $"uuid:{Uuid}, " +
                                             $"nickname:{Nickname}, " +
                                             $"thumbnailImageUrl:{ThumbnailImageUrl}, " +
                                             $"isAppRegistered:{IsAppRegistered}, " +
                                             $"isAllowedMessage:{IsAllowedMessage}, " +
                                             $"remainingInviteCount:{RemainingInviteCount}, " +
                                             $"isUnregistered:{IsUnregistered})>";
    }
}
