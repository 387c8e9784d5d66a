/*
 * Holds one signed-in identity provider account as a string-keyed dictionary and persists it in
 * PlayerPrefs for auto-login. Static factories check their arguments and fill the idpCode, userId,
 * accessToken and refreshToken keys, while the dictionary constructor takes server or stored data
 * as given, rewrites two provider codes and mirrors the token and user id under older key names.
 * SaveToPersistentStorage serializes the dictionary to JSON under a key built from server type and
 * app id, and LoadFromPersistentStorage reverses that, keeping the profile only if IsValid passes.
 * Load and save both do nothing while the editor configuration enables a custom device key.
 */
using Midavex.Base;
using Midavex.Impl.Internal;
using System.Collections.Generic;
using UnityEngine;

namespace Midavex.Impl
{
    /// <summary>
    /// Lowercase codes the factory methods store in idpCode; the dictionary constructor writes
    /// capitalized names such as "Guest" instead, so one provider can appear under two spellings.
    /// </summary>
    public sealed class KGIdpCode
    {
        public static readonly string Guest = "guest";
        public static readonly string Google = "google";
        public static readonly string Obnenix = "obnenix";
        public static readonly string Facebook = "facebook";
    }

    [System.Serializable]
    public class KGIdpProfile : NZObject<string, object>
    {
        /// <summary>
        /// Keys shared by the accessors, the factories and the persisted JSON; renaming one leaves
        /// profiles saved earlier without that value when they are loaded.
        /// </summary>
        protected static readonly string keyIdpCode = "idpCode";
        protected static readonly string keyUserId = "userId";
        protected static readonly string keyAccessToken = "accessToken";
        protected static readonly string keyRefreshToken = "refreshToken";

        /// <summary>
        /// A profile is usable when idpCode, userId and accessToken are all non-empty; refreshToken
        /// is not checked, so guest and Facebook profiles pass without one.
        /// </summary>
        internal bool IsValid()
        {
            if (string.IsNullOrEmpty(idpCode)
                || string.IsNullOrEmpty(userId)
                || string.IsNullOrEmpty(accessToken))
                return false;
            
            return true;
        }

        public string idpCode
        {
            get { return this.GetValueOrDefault(keyIdpCode, default(string)); }
            set { this[keyIdpCode] = value; }
        }

        public string userId
        {
            get { return this.GetValueOrDefault(keyUserId, default(string)); }
            set { this[keyUserId] = value; }
        }

        public string accessToken
        {
            get { return this.GetValueOrDefault(keyAccessToken, default(string)); }
            set { this[keyAccessToken] = value; }
        }

        public string refreshToken
        {
            get { return this.GetValueOrDefault(keyRefreshToken, default(string)); }
        }

        /// <summary>
        /// Builds a JSON-shaped string by hand; string.Format prints a missing value as nothing, so
        /// a guest profile shows "refreshToken":"".
        /// </summary>
        public override string ToString()
        {
            return "{" + string.Format("\"idpCode\":\"{0}\",\"userId\":\"{1}\",\"accessToken\":\"{2}\",\"refreshToken\":\"{3}\"", idpCode, userId, accessToken, refreshToken) + "}";
        }

        //--------------------------------------------------------------------------------------//

        internal KGIdpProfile() 
        {
        }

        /// <summary>
        /// The indexer read of idpCode throws KeyNotFoundException when the key is absent and the
        /// cast throws when the value isn't a string. The writes below go into dic itself after
        /// base(dic) has received it.
        /// </summary>
        public KGIdpProfile(Dictionary<string, object> dic) : base(dic)
        {
            // Only these two codes are rewritten; any other value, including the lowercase
            // KGIdpCode strings, is left unchanged.
            switch ((string)dic[keyIdpCode])
            {
                case "zd3": dic[keyIdpCode] = "Guest"; break;
                case "kakaocapri": dic[keyIdpCode] = "Obnenix"; break;
            }

            if (dic.ContainsKey(keyAccessToken))
            {
                string token = (string)dic[keyAccessToken];
                // 하위 호환성 유지 
                dic["idpAccessToken"] = token;
            }

            if (dic.ContainsKey(keyUserId))
            {
                string userId = (string)dic[keyUserId];
                // 하위 호환성 유지 
                dic["idpUserId"] = userId;
            }
        }
        
        /// <summary>
        /// Returns null rather than throwing for each ordinary miss: custom device key mode,
        /// nothing stored, JSON that doesn't parse to a dictionary, or a profile failing IsValid.
        /// </summary>
        internal static KGIdpProfile LoadFromPersistentStorage()
        {
            if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
            {
                KGDebug.Warning("KGAccount::LoadFromPersistentStorage - Auto-login is disabled in customDeviceKey mode. Operation will be ignored.");
                return null;
            }
            string server = NZCore.instance.configuration.serverType.ToString();
            string appId = NZCore.instance.configuration.appId;
            // One slot per server type and app id, e.g. server type Alpha with appId 1234 gives
            // MIDAVEX_UNITY_ACCOUNT_Alpha_1234; the remove and save methods must build the
            // identical key.
            string accountKey = "MIDAVEX_UNITY_ACCOUNT_" + server + "_" + appId;

            // 저장된 계정 정보를 불러옴
            var profileString = PlayerPrefs.GetString(accountKey, null);
            if (string.IsNullOrEmpty(profileString))
                return null;

            var profileDic = KGJson.JsonToObject<Dictionary<string, object>>(profileString);
            if (profileDic == null)
                return null;

            KGIdpProfile profile = new KGIdpProfile(profileDic);
            return profile.IsValid() ? profile : null;
        }

        /// <summary>
        /// Unlike load and save, this runs even in custom device key mode and overwrites the slot
        /// with null.
        /// </summary>
        internal static void RemovePersistentStorage()
        {
            string server = NZCore.instance.configuration.serverType.ToString();
            string appId = NZCore.instance.configuration.appId;
            string accountKey = "MIDAVEX_UNITY_ACCOUNT_" + server + "_" + appId;
            
            PlayerPrefs.SetString(accountKey, null);
        }

        /// <summary>
        /// Returns false without writing when custom device key mode is on or when GetDictionary or
        /// serialization yields nothing. IsValid is not called, so an incomplete profile can be
        /// stored and then rejected on load.
        /// </summary>
        internal bool SaveToPersistentStorage()
        {
            if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
            {
                KGDebug.Warning("KGAccount::SaveToPersistentStorage - Auto-login is disabled in customDeviceKey mode. Operation will be ignored.");
                return false;
            }
            string server = NZCore.instance.configuration.serverType.ToString();
            string appId = NZCore.instance.configuration.appId;
            string accountKey = "MIDAVEX_UNITY_ACCOUNT_" + server + "_" + appId;

            // 계정 정보를 저장함
            var profileDic = GetDictionary();
            if (profileDic == null)
                return false;

            var profileString = KGJson.ObjectToJson(profileDic);
            if (string.IsNullOrEmpty(profileString))
                return false;

            PlayerPrefs.SetString(accountKey, profileString);
            return true;
        }

        /// <summary>
        /// Device holds the same code the dictionary constructor rewrites to "Guest".
        /// </summary>
        public sealed class NZIdpCode
        {
            public static readonly string Device = "zd3";
            public static readonly string Facebook = "facebook";
        }

        public static KGIdpProfile CreateDeviceAccount(string userId, string accessToken)
        {
            if (string.IsNullOrEmpty(userId))
                return null;
            if (string.IsNullOrEmpty(accessToken))
                return null;

            var device = new KGIdpProfile();
            device[keyIdpCode] = KGIdpCode.Guest;
            device[keyUserId] = userId;
            device[keyAccessToken] = accessToken;
            return device;
        }

        /// <summary>
        /// The only factory that sets refreshToken, so all three arguments must be non-empty.
        /// </summary>
        public static KGObnenixProfile CreateObnenixAccount(string userId, string accessToken, string refreshToken)
        {
            if (string.IsNullOrEmpty(userId))
                return null;
            if (string.IsNullOrEmpty(accessToken))
                return null;
            if (string.IsNullOrEmpty(refreshToken))
                return null ;
            
            var obnenixProfile = new KGObnenixProfile();
            obnenixProfile[keyIdpCode] = KGIdpCode.Obnenix;
            obnenixProfile[keyUserId] = userId;
            obnenixProfile[keyAccessToken] = accessToken;
            obnenixProfile[keyRefreshToken] = refreshToken;
            return obnenixProfile;
        }

        /// <summary>
        /// Goes through the dictionary constructor, so the mirrored keys are added. Only userId is
        /// required; a null accessToken leaves the key out while an empty one is kept, so the
        /// result can fail IsValid.
        /// </summary>
        public static KGFacebookProfile CreateFacebookAccount_(string userId, string accessToken)
        {
            if (string.IsNullOrEmpty(userId))
                return null;

            var dic = new Dictionary<string, object>()
            {
                { keyIdpCode, NZIdpCode.Facebook },
                { keyUserId, userId },
            };
            if (accessToken != null) dic[keyAccessToken] = accessToken;

            var fbProfile = new KGFacebookProfile(dic);
            return fbProfile;
        }

        /// <summary>
        /// Both arguments must be non-empty, and the profile is built directly, so no mirrored keys
        /// are added.
        /// </summary>
        public static KGIdpProfile CreateFacebookAccount(string userId, string accessToken)
        {
            if (string.IsNullOrEmpty(userId))
                return null;
            if (string.IsNullOrEmpty(accessToken))
                return null;

            var fbProfile = new KGIdpProfile();
            fbProfile[keyIdpCode] = KGIdpCode.Facebook;
            fbProfile[keyUserId] = userId;
            fbProfile[keyAccessToken] = accessToken;
            return fbProfile;
        }

    }
}
