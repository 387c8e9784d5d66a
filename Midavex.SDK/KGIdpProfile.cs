/*
 * Holds one identity provider's profile as a string-keyed map and builds the matching subclass
 * from a dictionary. CreateProfile reads the idpCode entry and picks a Guest, Facebook, Google,
 * Obnenix or Apple Game Center profile. The constructor then copies the incoming userId and
 * accessToken entries under the idp-prefixed keys that the properties read. A separate static path
 * asks the native layer, through InterfaceBroker, to refresh the local profile and hands back the
 * result.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using UnityEngine;

namespace Midavex.SDK
{
    /// <summary>
    /// 통합 인증 정보.
    ///
    /// 통합 인증이 사용하는 각 IDP 들의 고유 Profile.
    /// Guest Profile, Obnenix Profile 등이 있습니다.
    /// </summary>
    [Serializable]
    public class KGIdpProfile : KGObject<string, object>
    {
        /// <summary>
        /// Keys under which the profile stores the IdP token and user ID; the constructor fills
        /// them from the incoming "accessToken" and "userId" entries.
        /// </summary>
        static readonly string keyAccessToken = "idpAccessToken";
        static readonly string keyUserId = "idpUserId";

        /// <summary>
        /// Read by idpCode, by idpCodeEnum and by CreateProfile to choose the subclass.
        /// </summary>
        static readonly string keyIdpCode = "idpCode";
        static readonly string keyClientId = "clientId";
        static readonly string keySdkVer = "sdkVer"; 
        static readonly string keyOculusAppId = "oculusAppId";
        static readonly string keyOculusAppSecret = "oculusAppSecret";
        static readonly string keyNonce = "nonce"; 

        /// <summary>
        /// IdP Access Token
        /// </summary>
        public string idpAccessToken
        {
            get
            {
                return this.GetValueOrDefault(keyAccessToken, (string)null);
            }
        }

        /// <summary>
        /// IdP User ID
        /// </summary>
        public string idpUserId
        {
            get
            {
                return this.GetValueOrDefault(keyUserId, (string)null);
            }
        }

        /// <summary>
        /// Reads the same entry as idpCode, but typed as KGIdpCode and with Guest as the fallback
        /// instead of null.
        /// </summary>
        private KGIdpCode idpCodeEnum
        {
            get
            {
                return this.GetValueOrDefault(keyIdpCode, KGIdpCode.Guest);
            }
        }

        /// <summary>
        /// IDP Code로, 문자열 형태.
        /// KGGuestProfile, KGObnenixProfile을 사용하지 않고, KGIdpProfile만을 사용하는 경우 (로컬 프로필 사용 등의 케이스)
        /// KGGuestProfile.idpCode, KGObnenixProfile.idpCode와 동일하게 사용하기 위해서 제공합니다.
        /// </summary>
        public string idpCode
        {
            get
            {
                return this.GetValueOrDefault(keyIdpCode, (string)null);
            }
        }

        /// <summary>
        /// Compares the idpCode entry with each KGIdpCodeString constant, ignoring letter case, so
        /// a value that differs from a constant only in case still matches. A dictionary with no
        /// idpCode key makes the indexer throw KeyNotFoundException, and a non-string value fails
        /// the cast. A null or unmatched code reaches the last branch and throws
        /// InvalidOperationException, with the code in the message.
        /// </summary>
        public static KGIdpProfile CreateProfile(Dictionary<string, object> dic)
        {
            var idpCode = (string)dic[keyIdpCode];

            if (string.Equals(idpCode, KGIdpCodeString.Guest, StringComparison.OrdinalIgnoreCase))
            {
                return new KGGuestProfile(dic);
            }
            else if (string.Equals(idpCode, KGIdpCodeString.Facebook, StringComparison.OrdinalIgnoreCase))
            {
                return new KGFacebookProfile(dic);
            }
            else if (string.Equals(idpCode, KGIdpCodeString.Google, StringComparison.OrdinalIgnoreCase))
            {
                return new KGGoogleProfile(dic);
            }
            else if (string.Equals(idpCode, KGIdpCodeString.Obnenix, StringComparison.OrdinalIgnoreCase))
            {
                return new KGObnenixProfile(dic);
            }
            else if (string.Equals(idpCode, KGIdpCodeString.AppleGameCenter, StringComparison.OrdinalIgnoreCase))
            {
                return new KGAppleGameCenterProfile(dic);
            }
            else
            {
                throw new InvalidOperationException("unknown idp code : " + idpCode);
            }
        }

        internal KGIdpProfile() { }

        /// <summary>
        /// Copies the native-side names userId and accessToken to idpUserId and idpAccessToken so
        /// the public getters find them. When either entry is absent it is left unset, and the
        /// matching getter falls back to null.
        /// </summary>
        internal KGIdpProfile(Dictionary<string, object> dic) : base(dic)
        {
            if (dic.ContainsKey("userId"))
                this[keyUserId] = dic["userId"];
            if (dic.ContainsKey("accessToken"))
                this[keyAccessToken] = dic["accessToken"];
        }

        /// <summary>
        /// Prints a fixed mask in place of the access token, so the token itself does not appear in
        /// logged output.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
            "<KGIdpProfile(idpCode:{0}, idpUserId:{1}, idpAccessToken:{2})>",
            this.idpCode,
            this.idpUserId,
            "****");
        }

        /// <summary>
        /// Sends the refresh request with an empty parameter map and forwards the result to
        /// callback, skipping the call when callback is null.
        /// </summary>
        private static void _RefreshLocalIdpProfile(System.Action<KGResult> callback)
        {
            Midavex.SDK.Internal.InterfaceBroker.RequestAsync(
                "Zinny://IdpProfile.refreshLocalIdpProfile",
                () => new System.Collections.Generic.Dictionary<string, object> {
                    },
                (KGResult result) => {
                    if (callback != null)
                        callback(result);
                }
            );
        }

        /// <summary>
        /// Builds the same request with a null callback and returns whatever Acquire gives back for
        /// it.
        /// </summary>
        private static KGResult _RefreshLocalIdpProfile()
        {
            return Midavex.SDK.Internal.InterfaceBroker.Request(
                "Zinny://IdpProfile.refreshLocalIdpProfile",
                () => new System.Collections.Generic.Dictionary<string, object> {
                    },
                null
            ).Acquire();
        }


        /// <summary>
        /// Wraps the caller's KGResultCallback in an Action for the private path. A null callback
        /// is allowed, and the result is then dropped.
        /// </summary>
        public static void RefreshLocalIdpProfile(KGResultCallback callback)
        {
            _RefreshLocalIdpProfile((KGResult x) => {
                if (callback != null) callback(x);
            });
        }
    }
}
