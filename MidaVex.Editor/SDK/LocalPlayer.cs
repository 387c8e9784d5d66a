/*
 * Pairs a player's LoginData with an IdpAccount, storing both as entries of the underlying
 * SdkObject under fixed keys; each getter falls back to GetValueOrDefault's default when its key
 * is absent.
 */
using MidaVex.Editor.Core;
using MidaVex.Editor.SDK.IDP;

namespace MidaVex.Editor.SDK
{
    internal class LocalPlayer : SdkObject
    {
        private static readonly string keyLoginData = "loginData";
        private static readonly string keyIdpAccount = "idpAccount";

        public LoginData LoginData
        {
            get { return GetValueOrDefault<LoginData>(keyLoginData); }
            set { this[keyLoginData] = value; }
        }

        public IdpAccount IdpAccount
        {
            get { return GetValueOrDefault<IdpAccount>(keyIdpAccount); }
            set { this[keyIdpAccount] = value; }
        }

        public LocalPlayer(LoginData loginData, IdpAccount idpAccount)
        {
            this.LoginData = loginData;
            this.IdpAccount = idpAccount;
        }
    }
}
