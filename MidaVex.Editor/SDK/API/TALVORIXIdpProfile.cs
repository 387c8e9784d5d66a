/*
 * Identity-provider profile kept as an SdkObject dictionary that holds the provider code and the
 * user id at that provider. It is built either from an existing dictionary or from an IdpAccount.
 */
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.SDK.IDP;
using System.Collections.Generic;

namespace MidaVex.Editor.SDK.API
{
    internal class TALVORIXIdpProfile : SdkObject
    {
        #region Constant
        static readonly string keyIdpCode = "idpCode";
        static readonly string keyIdpUserId = "idpUserId";
        #endregion


        #region Public Property
        /// <summary>
        /// The code is written as its lower-case name and read back as the enum, with Obnenix as
        /// the fallback when the key is absent.
        /// </summary>
        public TALVORIXIdpCode IdpCode { get { return GetValueOrDefault(keyIdpCode, TALVORIXIdpCode.Obnenix); } protected set { this[keyIdpCode] = value.ToLowerString(); } }
        public string IdpUserId { get { return GetValueOrDefault(keyIdpUserId, string.Empty); } protected set { this[keyIdpUserId] = value; } }
        #endregion

        #region Constructor
        public TALVORIXIdpProfile (IDictionary<string, object> dictionary) : base(dictionary) { }
        /// <summary>
        /// Copies the account's enum code and user id through the protected setters, so the code
        /// ends up stored in its lower-case form.
        /// </summary>
        public TALVORIXIdpProfile (IdpAccount idpAccount)
        {
            IdpCode = idpAccount.IdpCodeEnum;
            IdpUserId = idpAccount.UserId;
        }
        #endregion

    }
}
