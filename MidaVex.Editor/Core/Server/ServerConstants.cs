/*
 * Names the strings the editor SDK puts into platform requests: a marker for an absent API path,
 * fixed field and header values, and the keys of request fields. All are static readonly fields
 * rather than constants, so code that uses them reads them at run time instead of keeping a copy
 * of the text.
 */
namespace MidaVex.Editor.Core.Server
{
    /// <summary>Wire names of the platform's requests.</summary>
    internal static class ServerConstants
    {
        /// <summary>Marks an API that has no tube URI or no open-API path.</summary>
        public static readonly string NotUsed = "NotUsed";

        /// <summary>
        /// ServerManager sets this as the Content-Type header of every request it sends over HTTP.
        /// </summary>
        public static readonly string valueApplicationJson = "application/json";
        public static readonly string valueApplicationUrlEncoded = "application/x-www-form-urlencoded";
        public static readonly string valuePlatform = "editor";
        /// <summary>
        /// Its text is the same as keyAccessToken below, but it is grouped with the values, not the
        /// keys; changing one leaves the other as it is.
        /// </summary>
        public static readonly string valueIdpTokenType = "accessToken";

        /// <summary>
        /// Keys are sorted by constant name in ordinal order, so a new key has one place to go.
        /// Each text is the constant name without its key prefix and with a lowercase first letter.
        /// The header and body dictionaries compare keys with case, so "appId" and "AppId" would be
        /// two different fields.
        /// </summary>
        public static readonly string keyAccessToken = "accessToken";
        public static readonly string keyAction = "action";
        public static readonly string keyAdditionalData = "additionalData";
        public static readonly string keyAgreement = "agreement";
        public static readonly string keyAppGroupId = "appGroupId";
        public static readonly string keyAppId = "appId";
        public static readonly string keyAppSecret = "appSecret";
        public static readonly string keyAppVer = "appVer";
        public static readonly string keyAuthKey = "authKey";
        public static readonly string keyClientTime = "clientTime";
        public static readonly string keyCount = "count";
        public static readonly string keyCountry = "country";
        public static readonly string keyDelta = "delta";
        public static readonly string keyDeviceId = "deviceId";
        public static readonly string keyDeviceModel = "deviceModel";
        public static readonly string keyFacebookBusinessToken = "facebookBusinessToken";
        public static readonly string keyFromRank = "fromRank";
        public static readonly string keyHeartbeatIntervals = "heartbeatIntervals";
        public static readonly string keyIdpCode = "idpCode";
        public static readonly string keyIdpId = "idpId";
        public static readonly string keyIdpIds = "idpIds";
        public static readonly string keyIdpToken = "idpToken";
        public static readonly string keyIdpTokenType = "idpTokenType";
        public static readonly string keyInvitationEventId = "invitationEventId";
        public static readonly string keyKgAppId = "kgAppId";
        public static readonly string keyLanguage = "language";
        public static readonly string keyLeaderboardId = "leaderboardId";
        public static readonly string keyLoginType = "loginType";
        public static readonly string keyMarket = "market";
        public static readonly string keyMessage = "message";
        public static readonly string keyMessageBoxId = "messageBoxId";
        public static readonly string keyMessageIds = "messageIds";
        public static readonly string keyNetwork = "network";
        public static readonly string keyNextPageKey = "nextPageKey";
        public static readonly string keyOnetimeToken = "onetimeToken";
        public static readonly string keyOnlyRegistered = "onlyRegistered";
        public static readonly string keyOs = "os";
        public static readonly string keyOsVer = "osVer";
        public static readonly string keyPlatform = "platform";
        public static readonly string keyPlayerId = "playerId";
        public static readonly string keyPlayerIds = "playerIds";
        public static readonly string keyPlayers = "players";
        public static readonly string keyProperty = "property";
        public static readonly string keyReceiverId = "receiverId";
        public static readonly string keyReceiverIdType = "receiverIdType";
        public static readonly string keyRefreshToken = "refreshToken";
        public static readonly string keyRequiredScopes = "requiredScopes";
        public static readonly string keyScore = "score";
        public static readonly string keySdkVer = "sdkVer";
        public static readonly string keySeasonSeq = "seasonSeq";
        public static readonly string keySenderPlayerId = "senderPlayerId";
        /// <summary>
        /// This is the one key whose text does not follow its constant name: the field is seq, so
        /// renaming the constant must leave the string alone.
        /// </summary>
        public static readonly string keySequence = "seq";
        public static readonly string keyStates = "states";
        public static readonly string keySubkey = "subkey";
        public static readonly string keyTelecom = "telecom";
        public static readonly string keyTemplateArgs = "templateArgs";
        public static readonly string keyTemplateId = "templateId";
        public static readonly string keyTemplateVer = "templateVer";
        public static readonly string keyToRank = "toRank";
        public static readonly string keyToken = "token";
        public static readonly string keyUserId = "userId";
        public static readonly string keyUuid = "uuid";
        public static readonly string keyWhiteKey = "whiteKey";
    }
}
