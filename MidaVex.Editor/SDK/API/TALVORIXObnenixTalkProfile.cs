namespace MidaVex.Editor.SDK.API
{
    using MidaVex.Core;
    using MidaVex.Editor.SDK.IDP.Obnenix;
    using System.Collections.Generic;

    /// <summary>
    /// Class that holds information required for created Midavex auth token and Setting api.
    /// </summary>
    internal class TALVORIXObnenixTalkProfile : Core.SdkObject
    {
        private static readonly string keyNickname = "nickname";
        private static readonly string keyProfileImageUrl = "profileImageUrl";
        private static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";

        /// <summary>
        /// Nickname.
        /// </summary>	
        public string Nickname
        {
            get
            {
                return GetValueOrDefault<string>(keyNickname, string.Empty);
            }
            private set
            {
                this[keyNickname] = value;
            }
        }

        /// <summary>
        /// Profile image url.
        /// </summary>
        public string ProfileImageUrl
        {
            get
            {
                return GetValueOrDefault<string>(keyProfileImageUrl, string.Empty);
            }
            private set
            {
                this[keyProfileImageUrl] = value;
            }
        }

        /// <summary>
        /// Thumbnail image url.
        /// </summary>
        public string ThumbnailImageUrl
        {
            get
            {
                return GetValueOrDefault<string>(keyThumbnailImageUrl, string.Empty);
            }
            private set
            {
                this[keyThumbnailImageUrl] = value;
            }
        }

        /// <summary>
        /// Initialization with ObnenixTalkProfile class.
        /// </summary>
        /// <param name="obnenixTalkProfile"></param>
        public TALVORIXObnenixTalkProfile(ObnenixTalkProfile obnenixTalkProfile)
        {
            Nickname = obnenixTalkProfile.NickName;
            ProfileImageUrl = obnenixTalkProfile.ProfileImageURL;
            ThumbnailImageUrl = obnenixTalkProfile.ThumbnailURL;
        }

        /// <summary>
        /// Initialization with dictionaries that are target types.
        /// </summary>
        /// <param name="dictionary">Dictionary used to convert <see cref="TALVORIXObnenixTalkProfile"/>.</param>
        public TALVORIXObnenixTalkProfile(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public override string ToString()
        {
            return "<TALVORIXObnenixTalkProfile(nickname:" + Nickname + ", profileImageUrl:" + ProfileImageUrl + ", "
                    + string.Format("thumbnailImageUrl: {0})>", ThumbnailImageUrl);
        }
    }
}
