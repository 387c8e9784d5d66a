/*
 * Copies the Facebook settings from the SDK configuration into the iOS project. It writes four
 * config entries, a login URL scheme derived from the app ID, and two query schemes the app may
 * open.
 */
using System.Collections.Generic;

using MidaVex.Core;

namespace MidaVex.Setting.IOS {
    internal sealed class PostprocessFacebook : IPostprocessIOSBuild {
        private static readonly string TAG = "PostprocessFacebook";
            
        public void OnIOSPostProcess() {
            GameLog.Verbose(TAG, "OnIOSPostProcess");

            IOSSupport.AddConfig("FacebookAppID", SettingManager.GetConfiguration().facebook.appId);
            IOSSupport.AddConfig("FacebookDisplayName", SettingManager.GetConfiguration().facebook.appTitle);
            IOSSupport.AddConfig("FacebookClientToken", SettingManager.GetConfiguration().facebook.clientToken);
            IOSSupport.AddConfig("FacebookReadPermissions", SettingManager.GetConfiguration().facebook.permissions);
            // The scheme is the app ID prefixed with "fb", so an app ID of 12345 yields fb12345.
            // It reads the same appId value as the FacebookAppID entry, so the two always agree.
            IOSSupport.AddURLScheme("FacebookLogin", "fb" + SettingManager.GetConfiguration().facebook.appId);
            IOSSupport.AddQueryScheme(new List<dynamic> {
                    "fbapi",
                    "fb-messenger-share-api"
                }
            );
        }
    }
}
