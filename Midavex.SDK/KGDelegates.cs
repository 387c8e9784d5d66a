/*
 * The callback delegates and enums of the public SDK. Enums read from the native side or the desktop
 * implementation are matched by name; those sent to it go by their lower-cased name where the caller says so.
 */
using System.Collections.Generic;
using Midavex.Base;

namespace Midavex.SDK
{
    public delegate void KGResultCallback(KGResult result);
    public delegate void KGResultWithIsAuthorized(KGResult result, bool isAuthorized);
    public delegate void KGResultCallbackWithPermissionGranted(KGResult result, bool granted);
    public delegate void KGResultWithIsUpdateRequired(KGResult result, bool isUpdateRequired);
    public delegate void KGResultWithPlayersCallback(KGResult result, List<KGPlayer> players);
    public delegate void KGResultWithPlayerMapCallback(KGResult result, Dictionary<string, KGPlayer> players);
    public delegate void KGResultWithDeepLinkUrlCallback(KGResult result, string deepLinkUrl);
    public delegate void KGResultWithMessagesCallback(KGResult result, List<KGMessage> messages, long nextPageKey, int maxCount, int totalCount);
    public delegate void KGResultWithMessageCountCallback(KGResult result, int count);
    public delegate void KGResultWitIsRewardCallback(KGResult result, bool isReward);
    public delegate void KGResultWitNewBadgeCallback(KGResult result, bool isNewBadge);
    public delegate void KGResultWitJoinerCallback(KGResult result, KGJoinerCount joinerCount);
    public delegate void KGResultWithFriendRankingDataCallback(KGResult result, List<KGFriendRankingInfo> rankings);
    public delegate void KGResultWithMyRankingDataCallback(KGResult result, KGRankingInfo ranking, int totalPlayerCount);
    public delegate void KGResultWithRankingDataCallback(KGResult result, List<KGRankingInfo> rankings, int totalPlayerCount);

    /// <summary>The IdPs; KGSessionForCustomUI sends the lower-cased name (guest, obnenix, google, facebook).</summary>
    public enum KGIdpCode { Guest, Obnenix, Google, Facebook, AppleGameCenter, Oculus }

    /// <summary>How an Obnenix login is made; sent lower-cased as "authType".</summary>
    public enum KGObnenixAuthType { Talk, Story, Account }

    public enum KGOSType { Unknown, Android, iOS }

    [System.Flags]
    public enum KGMessageState { Unread = 1, Read = 2, Expired = 4, Deleted = 8 }

    public enum KGItemState { Unconfirmed, Confirmed, Expired }

    public enum KGPushOption { Ad, Night }

    public enum KGPromotionType { Starting, Ending, Hidden }

    public enum KGPromotionApplyType { None = 0, Click = 1, Show = 2 }

    public enum KGThemeColor { WHITE, BLACK, GRAY, CUSTOM }

    public enum KGSNSShareEvent { ScreenShot }

    /// <summary>The joiner counts of an SNS invitation, as the native side answers them.</summary>
    public sealed class KGJoinerCount : KGObject<string, object>
    {
        internal KGJoinerCount(Dictionary<string, object> dic) : base(dic)
        {
        }
    }
}
