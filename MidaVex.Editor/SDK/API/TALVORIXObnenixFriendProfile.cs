namespace MidaVex.Editor.SDK.API
{
    using MidaVex.Core;
    using MidaVex.Editor.SDK.IDP.Obnenix;
    using System.Collections.Generic;

    internal class TALVORIXObnenixFriendProfile : TALVORIXObnenixProfile
    {
        private static readonly string keyNickname = "nickname";
        private static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";

        /// <summary>
        /// Obnenix nickname.(Same as Obnenix session api service "profile.nickname")
        /// For Profile, Nickname and ThumbnailImageUrl will be empty unless the Obnenix access token has "profile" scope.
        /// </summary>
        public string Nickname
        {
            get
            {
                return GetValueOrDefault<string>(keyNickname, string.Empty);
            }
        }

        /// <summary>
        /// Obnenix friend's thumbnail image url.(Same as Obnenix session api service "profile.thumbnail_image")
        /// For Profile, Nickname and ThumbnailImageUrl will be empty unless the Obnenix access token has "profile" scope.
        /// </summary>	
        public string ThumbnailImageUrl
        {
            get
            {
                return GetValueOrDefault<string>(keyThumbnailImageUrl, string.Empty);
            }
        }

        internal TALVORIXObnenixFriendProfile(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public override string ToString()
        {
            return "<TALVORIXObnenixFriendProfile(idpCode:" + IdpCode.ToLowerString() + ", idpUserId:" + IdpUserId + ", uuid:" + Uuid + ", nickname:" + Nickname + ", thumbnailImageUrl:" + ThumbnailImageUrl
                + ", " + string.Format("isAppRegistered:{0}, isAllowedMessage:{1}, ", IsAppRegistered, IsAllowedMessage)
                + string.Format("remainingInviteCount:{0}, isUnregistered:{1})>", RemainingInviteCount, IsUnregistered);
        }
    }
}
