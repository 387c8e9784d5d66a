/*
 * Represents a signed-in identity-provider account as a key-value SdkObject. The provider code,
 * user id and access token live under fixed keys, and each factory method adds its own
 * provider-specific entries. The nested Builder sets the three core fields through the private
 * setters, and each Create method builds an account that way, then writes its extra entries
 * straight through the indexer. Extra payloads are stored as dictionaries, so IdpAuthManager can
 * persist the account as-is and the Obnenix handler can read the token entry back by casting it.
 */
using System.Collections.Generic;
using MidaVex.Core;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.Core;
using System.Linq;
using MidaVex.Editor.SDK.IDP.Guest;
using MidaVex.Editor.SDK.IDP.Obnenix;
using MidaVex.Editor.SDK.IDP.Facebook;

namespace MidaVex.Editor.SDK.IDP
{
    internal class IdpAccount : SdkObject
    {
        /// <summary>
        /// Storage keys for the core fields; being private, they are only written through the
        /// property setters below.
        /// </summary>
        private static readonly string keyIdpCode = "idpCode";
        private static readonly string keyUserId = "userId";
        private static readonly string keyAccessToken = "accessToken";

        /// <summary>
        /// Public keys for the provider-specific entries, read by handlers such as the Obnenix one
        /// to rebuild token info from a stored account.
        /// </summary>
        public static readonly string keyExpiryTime = "expiryTime";
        public static readonly string keyObnenixTokenInfo = "obnenixTokenInfo";
        public static readonly string keyObnenixUserMeInfo = "obnenixUserMeInfo";
        public static readonly string keyFacebookMeInfo = "facebookMeInfo";

        public IdpAccount() : base() { }
        public IdpAccount(IDictionary<string, object> dictionary) : base(dictionary) { }

        public class Builder
        {
            private IdpAccount _account;

            public Builder()
            {
                _account = new IdpAccount();
            }
            /// <summary>
            /// Wraps an existing account rather than a new one, so every Set call changes that same
            /// instance and Build returns it.
            /// </summary>
            public Builder(IdpAccount account)
            {
                _account = account;
            }

            public Builder SetIdpCode(TALVORIXIdpCode idpCode)
            {
                _account.IdpCodeEnum = idpCode;
                return this;
            }

            public Builder SetUserId(string userId)
            {
                _account.UserId = userId;
                return this;
            }

            public Builder SetAccessToken(string accessToken)
            {
                _account.AccessToken = accessToken;
                return this;
            }

            /// <summary>
            /// Returns the wrapped instance itself, so calling Build twice on one Builder yields
            /// the same object.
            /// </summary>
            public IdpAccount Build()
            {
                return _account;
            }
        }

        /// <summary>
        /// Stored as the code's lower-case string; when the key is absent the getter falls back to
        /// Guest, so a blank account reads as a guest account.
        /// </summary>
        public TALVORIXIdpCode IdpCodeEnum
        {
            get
            {
                return GetValueOrDefault(keyIdpCode, TALVORIXIdpCode.Guest);
            }
            private set => this[keyIdpCode] = value.ToLowerString();
        }
        /// <summary>
        /// Lower-case form of the code; IdpAuthManager uses this string as the key to pick the
        /// handler.
        /// </summary>
        public string IdpCodeName => IdpCodeEnum.ToLowerString();
        /// <summary>
        /// Maps each code to the fixed name sent to the server; any code not listed here yields an
        /// empty string.
        /// </summary>
        public string IdpCodeServerName
        {
            get
            {
                switch (IdpCodeEnum)
                {
                    case TALVORIXIdpCode.Guest:
                        return "zd3";
                    case TALVORIXIdpCode.Obnenix:
                        return "kakaocapri";
                    case TALVORIXIdpCode.Facebook:
                        return "facebook";
                    case TALVORIXIdpCode.Google:
                        return "google";
                    case TALVORIXIdpCode.SigninWithApple:
                        return "siwa";
                    case TALVORIXIdpCode.Twitter:
                        return "twitter";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Both getters return an empty string, not null, when the key has never been set.
        /// </summary>
        public string UserId
        {
            get
            {
                return GetValueOrDefault(keyUserId, string.Empty);
            }
            private set => this[keyUserId] = value;
        }
        public string AccessToken
        {
            get
            {
                return GetValueOrDefault(keyAccessToken, string.Empty);
            }
            private set => this[keyAccessToken] = value;
        }

        /// <summary>
        /// The Builder has no setter for expiry, so the expiry value is written through the indexer
        /// after Build.
        /// </summary>
        public static IdpAccount CreateGuestAccount(string userId, string accessToken, long expiryTime)
        {
            var account = new Builder()
                .SetIdpCode(TALVORIXIdpCode.Guest)
                .SetUserId(userId)
                .SetAccessToken(accessToken)
                .Build();

            account[keyExpiryTime] = expiryTime;
            return account;
        }

        /// <summary>
        /// Token info and profile are turned into dictionaries before storing, so the account stays
        /// a plain dictionary; the Obnenix handler's auto-login, logout and unregister later cast
        /// the token entry back to Dictionary&lt;string, object&gt;.
        /// </summary>
        public static IdpAccount CreateObnenixAccount(string userId, string accessToken, ObnenixTokenInfo tokenInfo, ObnenixUserMeInfo userMeInfo)
        {
            var account = new Builder()
                .SetIdpCode(TALVORIXIdpCode.Obnenix)
                .SetUserId(userId)
                .SetAccessToken(accessToken)
                .Build();

            account[keyObnenixTokenInfo] = ObnenixTokenInfo.ToDictionary(tokenInfo);
            account[keyObnenixUserMeInfo] = ObnenixUserMeInfo.ToDictionary(userMeInfo);

            return account;
        }       

        /// <summary>
        /// Only the profile is stored, under keyFacebookMeInfo; unlike the Obnenix account, no
        /// token info entry is added.
        /// </summary>
        public static IdpAccount CreateFacebookAccount(string userId, string accessToken, FacebookUserInfo meInfo)
        {
            var account = new Builder()
                .SetIdpCode(TALVORIXIdpCode.Facebook)
                .SetUserId(userId)
                .SetAccessToken(accessToken)
                .Build();
            
            account[keyFacebookMeInfo] = FacebookUserInfo.ToDictionary(meInfo);

            return account;
        }
    }
}
