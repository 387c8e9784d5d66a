/*
 * Routes identity-provider operations to one handler per provider and keeps the current account in
 * local preferences. Initialize builds the handler table keyed by lower-case provider code,
 * keeping only handlers whose own Initialize succeeds, and registers this manager for core events.
 * It must run before any other call: until then the table is null, so every routed call fails with
 * a ClientException result. Login, auto-login, logout and unregister look up the handler by code
 * and pass the call through, turning exceptions into ClientException results. Login and Connect
 * events store the player's account, Logout deletes it, and AutoLoginAsync also stores the
 * refreshed account on success.
 */
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.IDP.Guest;
using MidaVex.Editor.SDK.IDP.Obnenix;
using MidaVex.Editor.SDK.IDP.Facebook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SdkResult = MidaVex.Editor.Core.SdkResult<MidaVex.Editor.Core.Nothing>;

namespace MidaVex.Editor.SDK.IDP
{
    internal class IdpAuthManager : LazySingleton<IdpAuthManager>, SdkManager.ICoreEventHandler
    {
        private static readonly string TAG = typeof(IdpAuthManager).Name;
        /// <summary>
        /// Preference group and key for the single stored account; the plain and encrypted forms
        /// use the same key, so only one form exists at a time.
        /// </summary>
        private static readonly string prefName = "IdpAuth";
        private static readonly string keyIdpAccount = "idpAccount";
        /// <summary>
        /// Static lock shared by every instance; only Initialize takes it.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Maps a lower-case provider code, such as the string from
        /// TALVORIXIdpCode.Obnenix.ToLowerString(), to its handler; a provider whose handler failed
        /// to initialize has no entry.
        /// </summary>
        private Dictionary<string, IIdpAuthHandler> authHandlers;

        /// <summary>
        /// Login and Connect both overwrite the stored account with the player's current one in
        /// plain form; Logout deletes it; any other event is ignored.
        /// </summary>
        public void OnCoreEventAsync(object sender, SdkManager.CoreEventArgs e)
        {
            GameLog.Verbose(TAG,
                $"OnCoreEventAsync - Event: {e.Event}");
            
            switch (e.Event)
            {
                case SdkManager.CoreEvent.Login:
                    SaveIdpAccount(e.Player.IdpAccount);
                    break;
                case SdkManager.CoreEvent.Logout:
                    RemoveIdpAccount();
                    break;
                case SdkManager.CoreEvent.Connect:
                    SaveIdpAccount(e.Player.IdpAccount);
                    break;
            }
        }
        
        public void Initialize()
        {
            lock(_lock)
            {
                authHandlers = new Dictionary<string, IIdpAuthHandler>();

                // Each handler is added only if its Initialize returns success, so a provider that
                // failed here later gets a NotInitialized result from the routed methods.
                var guestHandler = new GuestAuthHandler();
                var guestResult = guestHandler.Initialize();
                if (guestResult.IsSuccess)
                    authHandlers.Add(TALVORIXIdpCode.Guest.ToLowerString(), guestHandler);

                var obnenixHandler = new ObnenixAuthHandler();
                var obnenixResult = obnenixHandler.Initialize();
                if (obnenixResult.IsSuccess)
                    authHandlers.Add(TALVORIXIdpCode.Obnenix.ToLowerString(), obnenixHandler);

                var facebookHandler = new FacebookAuthHandler();
                var facebookResult = facebookHandler.Initialize();
                if (facebookResult.IsSuccess)
                    authHandlers.Add(TALVORIXIdpCode.Facebook.ToLowerString(), facebookHandler);

                LazySingleton<SdkManager>.Instance.RegisterCoreEventHandler(this);
            }
        }

        /// <summary>
        /// idpCode must be the lower-case code string; a code with no entry returns NotInitialized.
        /// The handler's result comes back unchanged, and unlike AutoLoginAsync this method does
        /// not call SaveIdpAccount.
        /// </summary>
        public async Task<SdkResult<IdpAccount>> LoginAsync(string idpCode)
        {
            try
            {
                if (!authHandlers.ContainsKey(idpCode))
                {
                    return new SdkResult<IdpAccount>(ResultCode.NotInitialized,
                        $"{idpCode} is not defined in IdpAuthManager", null);
                }

                var handler = authHandlers[idpCode];

                var result = await handler.ManualLoginAsync();

                return result;
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult<IdpAccount>(ResultCode.ClientException, e.ToString(), null);
            }
        }

        /// <summary>
        /// Picks the handler from the account's own code, so an account from LoadIdpAccount can be
        /// passed straight in. On success, the account the handler returns replaces the stored one,
        /// so the next auto-login starts from its refreshed data.
        /// </summary>
        public async Task<SdkResult<IdpAccount>> AutoLoginAsync(IdpAccount account)
        {
            try
            {
                var idpCode = account.IdpCodeName;
                if (!authHandlers.ContainsKey(idpCode))
                    return new SdkResult<IdpAccount>(ResultCode.NotInitialized, 
                        $"{idpCode} is not defined in IdpAuthManager", null);

                var handler = authHandlers[idpCode];

                var result = await handler.AutoLoginAsync(account);
                if(result.IsSuccess)
                    SaveIdpAccount(result.Content);

                return result;
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult<IdpAccount>(ResultCode.ClientException, e.ToString(), null);
            }
        }

        /// <summary>
        /// Only routes the call; the stored account is not removed here but by RemoveIdpAccount on
        /// the Logout core event.
        /// </summary>
        public async Task<SdkResult> LogoutAsync(IdpAccount account)
        {
            try
            {
                var idpCode = account.IdpCodeName;
                if (!authHandlers.ContainsKey(idpCode))
                {
                    return new SdkResult(ResultCode.NotInitialized,
                        $"{idpCode} is not defined in IdpAuthManager", null);
                }

                var handler = authHandlers[idpCode];

                var result = await handler.LogoutAsync(account);

                return result;
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult(ResultCode.ClientException, e.ToString(), null);
            }
        }

        /// <summary>
        /// Same routing as LogoutAsync; the handler's result is passed through unchanged.
        /// </summary>
        public async Task<SdkResult> UnregisterAsync(IdpAccount account)
        {
            try
            {
                var idpCode = account.IdpCodeName;
                if (!authHandlers.ContainsKey(idpCode))
                {
                    return new SdkResult(ResultCode.NotInitialized,
                        $"{idpCode} is not defined in IdpAuthManager", null);
                }

                var handler = authHandlers[idpCode];

                var result = await handler.UnregisterAsync(account);

                return result;
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return new SdkResult(ResultCode.ClientException, e.ToString(), null);
            }
        }

        /// <summary>
        /// With encrypt set, the account is serialized to JSON, encrypted with a key and IV
        /// computed from the device id, and stored as a Base64 string; otherwise the internal
        /// dictionary itself is stored. Calls in this class use the default, so the stored form is
        /// plain unless a caller passes true, and LoadIdpAccount must be called with the same flag
        /// to read it back.
        /// </summary>
        public void SaveIdpAccount(IdpAccount idpAccount, bool encrypt = false)
        {
            if (encrypt)
            {
                var idpAccountString = idpAccount.ToJson(false);
                AES256Util.TryGetKeyAndIV(LazySingleton<LocaleManager>.Instance.DeviceId, out var key, out var iv);

                var encryptedIdpAccount = AES256Util.EncryptStringToBytes(idpAccountString, key, iv);

                PreferenceUtil.SetString(prefName, keyIdpAccount, Convert.ToBase64String(encryptedIdpAccount));
            }
            else
            {
                var dictionary = idpAccount.InternalDictionary;
                PreferenceUtil.SetDictionary(prefName, keyIdpAccount, dictionary as Dictionary<string, object>);
            }
        }

        /// <summary>
        /// Returns null when nothing is stored; otherwise rebuilds the account from the form that
        /// the flag selects.
        /// </summary>
        public IdpAccount LoadIdpAccount(bool decrypt = false)
        {
            if (decrypt)
            {
                // The key and IV come from the current device id, matching the ones SaveIdpAccount
                // used on the same device.
                AES256Util.TryGetKeyAndIV(LazySingleton<LocaleManager>.Instance.DeviceId, out var key, out var iv);

                var encryptedIdpAccountString = PreferenceUtil.GetString(prefName, keyIdpAccount, string.Empty);
                if(string.IsNullOrEmpty(encryptedIdpAccountString))
                {
                    // 암호화된 데이터가 존재하지 않음.
                    return null;
                }

                var idpAccountString = AES256Util.DecryptStringFromBytes(Convert.FromBase64String(encryptedIdpAccountString), key, iv);

                return SdkObject.ToObject<IdpAccount>(idpAccountString);
            }
            else
            {
                // With the empty default, a missing entry reaches the check below as an empty
                // dictionary and yields null.
                var dictionary = PreferenceUtil.GetDictionary(prefName, keyIdpAccount, new Dictionary<string, object>());
                
                if (!dictionary.Any())
                {
                    // 일반 데이터가 존재하지 않음.
                    return null;
                }

                var idpAccount = new IdpAccount(dictionary);

                return idpAccount;
            }
        }

        /// <summary>
        /// Deletes whichever form is stored, since both share one key; a later LoadIdpAccount then
        /// finds nothing and returns null.
        /// </summary>
        public void RemoveIdpAccount()
        {
            PreferenceUtil.DeleteKey(prefName, keyIdpAccount);
        }
    }
}
