/*
 * Fetches a Facebook user's name and picture through KGFacebookRequest and turns the reply into a
 * profile, and keeps a single auto-login callback in a static field.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl   
{
    public sealed class KGFacebook  
    {    
        public static void QueryProfile(string userId, Action<NZResult, KGFacebookProfile> callback)
        {
            // For userId "42" the path is "/v3.1/42?fields=picture,name"; the request helper then
            // appends "&access_token=...", which relies on the "?" already present here.
            KGFacebookRequest.Request("/v3.1/"+userId+"?fields=picture,name", (NZResult result, Dictionary<string, object> content) => {
                // On failure the callback gets a null profile, so callers must test the result
                // before using it.
                if(false == result.isSuccess)
                    callback(result, null);
                else
                {
                    callback(result, KGFacebookProfile.CreateFromRawData(content));
                }
                
            });
        }

        public static void LoadFriendPlayers(Action<NZResult, List<KGFacebookProfile>> callback)
        {
                KGDebug.Verbose("KGFacebook::LoadFriendPlayers");
        }

        private static void OnInitCompleteAutoLogin()
        {
            KGDebug.Debug("OnInitCompleteAutoLogin called");
        }

        static Action<NZResult> loginCallback = null;
        private static void OnHideUnity(bool isUnityShown)
        {
            KGDebug.Debug("OnHideUnity called");
        }

        public static void AutoLoginFacebook(Action<NZResult> callback)
        {
            if (null != loginCallback)
                loginCallback = null;

            // Only the latest callback is kept; a second call replaces the first.
            loginCallback = callback;
        }
    }
}
