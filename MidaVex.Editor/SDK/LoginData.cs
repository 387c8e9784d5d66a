/*
 * Gives typed views over a login response held as a nested dictionary. Top-level keys hold three
 * sections, player, token and additionalData, plus csEmail, restriction, lockout and redirectUri,
 * and most properties read one field from one section. Token expiry values are compared directly
 * with TimeUtil.CurrentTimeMillis, so IsExpired, CanRefresh and NeedRefresh recompute their state
 * on every read. Restriction and Lockout wrap their sub-dictionaries in fresh objects on each
 * access. Missing sections or fields fall back to empty dictionaries, empty strings or enum
 * defaults rather than null.
 */
using System.Collections.Generic;
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.SDK
{
    internal class LoginData : SdkObject
    {
        private static readonly string keyPlayer = "player";
        private static readonly string keyToken = "token";
        private static readonly string keyAdditionalData = "additionalData";

        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyConnectedIdpSet = "connectedIdpSet";

        private static readonly string keyAccessToken = "accessToken";
        private static readonly string keyAccessTokenExpiryTime = "accessTokenExpiryTime";
        private static readonly string keyRefreshToken = "refreshToken";
        private static readonly string keyRefreshTokenExpiryTime = "refreshTokenExpiryTime";
        private static readonly string keyOnetimeToken = "onetimeToken";

        private static readonly string keyFirstLogin = "firstLogin";
        private static readonly string keyMemberKey = "memberKey";
        private static readonly string keyRestriction = "restriction";

        private static readonly string keyCsEmail = "csEmail";
        private static readonly string keyLockout = "lockout";
        private static readonly string keyRedirectUri = "redirectUri";

        public LoginData(IDictionary<string, object> dictionary)
            : base(dictionary)
        {
        }

        //Player Data
        public Dictionary<string, object> PlayerData
        {
            // A missing player section falls back to a new empty dictionary, so the field
            // accessors below always have a dictionary to read from.
            get { return GetValueOrDefault<Dictionary<string, object>>(keyPlayer, new Dictionary<string, object>()); }
            private set { this[keyPlayer] = value; }
        }

        //Token Data
        public Dictionary<string, object> TokenData
        {
            get { return GetValueOrDefault<Dictionary<string, object>>(keyToken, new Dictionary<string, object>()); }
            set { this[keyToken] = value; }
        }

        //AdditionalData
        public Dictionary<string, object> AdditionalData
        {
            get
            {
                return GetValueOrDefault<Dictionary<string, object>>(keyAdditionalData, new Dictionary<string, object>());
            }
            private set { this[keyAdditionalData] = value; }
        }

        //Player Data
        public string PlayerId
        {
            get { return DictionaryUtil.GetValueOrDefault<string>(PlayerData, keyPlayerId, string.Empty); }
            private set { PlayerData[keyPlayerId] = value; }
        }

        /// <summary>
        /// The getter reads the entry as a list of objects and converts it with
        /// StringUtil.ToStringList, giving an empty list when the key is missing; the setter stores
        /// whatever list it is given.
        /// </summary>
        public List<string> ConnectedIdpSet
        {
            get {
                return StringUtil.ToStringList(DictionaryUtil.GetValueOrDefault<List<object>>(PlayerData, keyConnectedIdpSet, new List<object>()));
            }
            set { PlayerData[keyConnectedIdpSet] = new List<object>(value); }
        }

        //Tokens
        public string AccessToken
        {
            get { return DictionaryUtil.GetValueOrDefault<string>(TokenData, keyAccessToken, string.Empty); }
            private set { TokenData[keyAccessToken] = value; }
        }

        /// <summary>
        /// Held in the same milliseconds that TimeUtil.CurrentTimeMillis returns, because IsExpired
        /// and NeedRefresh compare and subtract the two directly.
        /// </summary>
        public long AccessTokenExpiryTime
        {
            get { return DictionaryUtil.GetValueOrDefault<long>(TokenData, keyAccessTokenExpiryTime); }
            private set { TokenData[keyAccessTokenExpiryTime] = value; }
        }

        public string RefreshToken
        {
            get { return DictionaryUtil.GetValueOrDefault<string>(TokenData, keyRefreshToken, string.Empty); }
            private set { TokenData[keyRefreshToken] = value; }
        }

        public long RefreshTokenExpiryTime
        {
            get { return DictionaryUtil.GetValueOrDefault<long>(TokenData, keyRefreshTokenExpiryTime); }
            private set { TokenData[keyRefreshTokenExpiryTime] = value; }
        }
        public string OnetimeToken
        {
            get { return DictionaryUtil.GetValueOrDefault<string>(TokenData, keyOnetimeToken, string.Empty); }
            private set { TokenData[keyOnetimeToken] = value; }
        }

        //AdditionalData
        public bool IsFirstLogin
        {
            get { return DictionaryUtil.GetValueOrDefault<bool>(AdditionalData, keyFirstLogin); }
            private set { AdditionalData[keyFirstLogin] = value; }
        }

        public string MemberKey
        {
            get { return DictionaryUtil.GetValueOrDefault<string>(AdditionalData, keyMemberKey, string.Empty); }
            private set { AdditionalData[keyMemberKey] = value; }
        }

        public string CsEmail
        {
            get { return GetValueOrDefault<string>(keyCsEmail, string.Empty); }
            private set { this[keyCsEmail] = value; }
        }

        /// <summary>
        /// True only strictly after the expiry instant, so at exactly the expiry millisecond the
        /// token still counts as valid; an expiry that reads as 0 makes this true.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                return TimeUtil.CurrentTimeMillis() > AccessTokenExpiryTime;
            }
        }

        /// <summary>
        /// Uses the opposite boundary from IsExpired: true only strictly before the refresh expiry,
        /// so an expiry that reads as 0 means no refresh is possible.
        /// </summary>
        public bool CanRefresh
        {
            get
            {
                return TimeUtil.CurrentTimeMillis() < RefreshTokenExpiryTime;
            }
        }

        public bool NeedRefresh
        {
            get {
                // TatRefreshIntervalMin is in minutes and is converted here to milliseconds; with
                // 10 the threshold is 600000, so a token with 5 minutes left (300000) needs a
                // refresh. The 60L keeps the product in long arithmetic. An already expired token
                // gives a negative difference and also returns true.
                long expiryTimeMillis = LazySingleton<SdkManager>.Instance.Infodesk.TatRefreshIntervalMin * 60L * 1000L;
                return (AccessTokenExpiryTime - TimeUtil.CurrentTimeMillis()) < expiryTimeMillis;
            }
        }

        /// <summary>
        /// Read-only view over the restriction sub-dictionary; each getter reads its key on every
        /// call.
        /// </summary>
        public class Restriction : SdkObject
        {
            private static readonly string keyKgAppId = "kgAppId";
            private static readonly string keyIdType = "idType";
            private static readonly string keyId = "id";
            private static readonly string keyReason = "reason";
            private static readonly string keyMessage = "message";
            private static readonly string keyRestrictionType = "restrictionType";
            private static readonly string keyRestrictionSection = "restrictionSection";
            private static readonly string keyRegTime = "regTime";
            private static readonly string keyEndTime = "endTime";

            public enum RestrictionScope
            {
                PlayerId,
                KgId
            }

            public enum RestrictionDuration
            {
                Temporary,
                Permanent,
                Timed
            }

            public Restriction(IDictionary<string, object> dictionary) : base(dictionary)
            {
            }

            public string KgAppId => GetValueOrDefault<string>(keyKgAppId, string.Empty);
            /// <summary>
            /// A missing idType reads as PlayerId; turning a stored value into the enum is left to
            /// GetValueOrDefault.
            /// </summary>
            public RestrictionScope Scope => GetValueOrDefault(keyIdType, RestrictionScope.PlayerId);
            public string Id => GetValueOrDefault<string>(keyId, string.Empty);
            public string Reason => GetValueOrDefault<string>(keyReason, string.Empty);
            public string Message => GetValueOrDefault<string>(keyMessage, string.Empty);
            /// <summary>
            /// A missing restrictionType reads as Timed, not as Temporary, the first member of the
            /// enum.
            /// </summary>
            public RestrictionDuration Duration => GetValueOrDefault(keyRestrictionType, RestrictionDuration.Timed);
            public long RegTime => GetValueOrDefault<long>(keyRegTime);
            public long EndTime => GetValueOrDefault<long>(keyEndTime);
        }

        /// <summary>
        /// Read-only view over the lockout sub-dictionary, with a message and a button name that
        /// are empty strings when absent.
        /// </summary>
        public class Lockout : SdkObject
        {
            private static readonly string keyMessage = "message";
            private static readonly string keyButtonName = "buttonName";

            public Lockout(IDictionary<string, object> dictionary) : base(dictionary)
            {
            }

            public string Message => GetValueOrDefault<string>(keyMessage, string.Empty);
            public string ButtonName => GetValueOrDefault<string>(keyButtonName, string.Empty);
        }

        /// <summary>
        /// Builds a new Restriction on every read and wraps an empty dictionary when the key is
        /// missing, so the result is never null and an absent restriction shows up as empty fields
        /// and default enum values.
        /// </summary>
        public Restriction RestrictionData
        {
            get
            {
                var data = GetValueOrDefault<Dictionary<string, object>>(keyRestriction, new Dictionary<string, object>());
                return new Restriction(data);
            }
        }

        /// <summary>
        /// Builds a new Lockout on every read, in the same way as RestrictionData, so an absent
        /// lockout gives empty strings rather than null.
        /// </summary>
        public Lockout LockoutData
        {
            get
            {
                var data = GetValueOrDefault<Dictionary<string, object>>(keyLockout, new Dictionary<string, object>());
                return new Lockout(data);
            }
        }

        public Dictionary<string, object> RedirectUri
        {
            get
            {
                return GetValueOrDefault<Dictionary<string, object>>(keyRedirectUri, new Dictionary<string, object>());
            }
        }

        /// <summary>
        /// Read from the redirectUri section under the key that keyLockout holds; empty when either
        /// the section or that entry is missing.
        /// </summary>
        public string CertificationUrl
        {
            get
            {
                return DictionaryUtil.GetValueOrDefault<string>(RedirectUri, keyLockout, string.Empty);
            }
        }
    }
}
