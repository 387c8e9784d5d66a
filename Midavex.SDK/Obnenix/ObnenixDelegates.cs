namespace Midavex.SDK.Obnenix
{
    /// <summary>
    /// (obnenix) result 및 KGIngameStatus 객체를 담아 전달하는 delegate의 원형
    /// </summary>
    public delegate void KGResultWithIngameStatusCallback(KGResult result, KGIngameStatus ingameStatus);
    /// <summary>
    /// (obnenix) result 및 integer value를 담아 전달하는 delegate의 원형
    /// </summary>
    public delegate void KGResultWithIntegerCallback(KGResult result, int status);
    /// <summary>
    /// (obnenix) result 및 isEnableNewBadge boolean 값을 담아 전달하는 delegate의 원형
    /// </summary>
    public delegate void KGResultWithIsEnableNewBadgeCallback(KGResult result, bool isEnableNewBadge);
    /// <summary>
    /// (obnenix) result 및 isFriend boolean 값을 담아 전달하는 delegate의 원형
    /// </summary>
    public delegate void KGResultWithIsFriendValueCallback(KGResult result, bool isFriend);
    /// <summary>
    /// (obnenix) result 및 isObnenixStoryUser boolean 값을 담아 전달하는 delegate의 원형
    /// </summary>
    public delegate void KGResultWithIsObnenixStoryUserValueCallback(KGResult result, bool isObnenixStoryUser);
    /// <summary>
    /// (obnenix) result 및 isAllowed boolean 값을 담아 전달하는 delegate의 원형
    /// </summary>
    public delegate void KGResultWithMessageAllowedValueCallback(KGResult result, bool isAllowed);
    /// <summary>
    /// (obnenix) result 및 KGObnenixOrder 객체를 담아 전달하기 위한 delegate 원형
    /// </summary>
    public delegate void KGResultWithOrderCallback(KGResult result, KGObnenixOrder order);
    /// <summary>
    /// (obnenix) result 및 KGObnenixOrder 객체의 리스트 (필요시)를 담아 전달하기 위한 delegate의 원형
    /// </summary>
    public delegate void KGResultWithOrderListCallback(KGResult result, System.Collections.Generic.List<KGObnenixOrder> orderList);
}
