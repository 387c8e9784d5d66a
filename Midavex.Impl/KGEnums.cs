/*
 * Enums and codes the older implementation names. KGObnenixTalkGroupChatType and KGObnenixTalkFeedImageType are Impl's own
 * copies of the public SDK's (Midavex.SDK.Obnenix), so that Impl never references the SDK. Enums read from the server are matched by name.
 */
namespace Midavex.Impl
{
    public enum KGOSType { Unknown, iOS, Android }

    public enum KGPushOption { Ad, Night }

    public enum KGObnenixTalkGroupChatType { Regular, Open }

    /// <summary>Result codes by the names some callers use; the same numbers as NZResult.NZResultCode.</summary>
    public static class NZResultCode
    {
        public const int CommonUnauthorized = 3002;
        public const int CommonInvalidParameter = 4000;
        public const int ClientException = 4001;
        public const int ServiceNotSupported = 5001;
    }
}

namespace Midavex.Impl.Internal
{
    public enum KGReceiverType { Uuid, PlayerId, ChatId }

    public enum NZLifecycleEvent { Enable, Disable, Update, Quit }
}

namespace Midavex.Impl.Obnenix
{
    public enum KGObnenixTalkFeedImageType { MAGAZINE1, MAGAZINE2, MAGAZINE3, MAGAZINE4, BADGE_ICON }

    public enum KGObnenixInvitationRewardState
    {
        KGObnenixInvitationRewardStateNotRewarded,
        KGObnenixInvitationRewardStateRewarded,
        KGObnenixInvitationRewardStateExceedRewardCount
    }

    public enum KGObnenixStoryPermission { StoryPermissionOnlyMe, StoryPermissionFriend, StoryPermissionPublic }

    public enum KGObnenixProvider { InvitationCenterFriendRecommendation }
}

namespace Midavex.Impl.Obnenix.UI
{
    /// <summary>Font sizes of the message boxes' button titles.</summary>
    public static class KGMessageBoxSize
    {
        public const int SMALL = 12;
    }
}
