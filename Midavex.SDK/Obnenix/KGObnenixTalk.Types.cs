using UnityEngine;

using Midavex.Base;
using Midavex.Impl;
using Midavex.SDK.Internal;

namespace Midavex.SDK.Obnenix
{
    public delegate void KGResultWithImageUrlPathCallback(KGResult result, string imageUrl);

    public delegate void KGResultWithFeedIdCallback(KGResult result, string feedId);

    /// <summary>
    /// 카카오톡 그룹채팅 모집 타입
    /// </summary>
    public enum KGObnenixTalkGroupChatType
    {
        /// <summary>
        /// 일반모집
        /// </summary>
        Regular,

        /// <summary>
        /// 오픈모집
        /// </summary>
        Open,
    }

    /// <summary>
    /// 카카오톡 소식 이미지 타입
    /// </summary>
    public enum KGObnenixTalkFeedImageType
    {
        /// <summary>
        /// 239 * 140
        /// </summary>
        MAGAZINE1,

        /// <summary>
        /// 239 * 239
        /// </summary>
        MAGAZINE2,

        /// <summary>
        /// 581 * 280
        /// </summary>
        MAGAZINE3,

        /// <summary>
        /// 835 * 424
        /// </summary>
        MAGAZINE4,

        /// <summary>
        /// 160 * 160
        /// </summary>
        BADGE_ICON
    }


    public delegate void KGResultWithFeedImageUrlPathCallback(KGResult result, string imageUrl);
}
