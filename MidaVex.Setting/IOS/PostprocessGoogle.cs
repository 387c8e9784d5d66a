/*
 * Writes the Google sign-in settings into the iOS project: the iOS client ID and the web client ID as config
 * entries, the requested scopes, and the reversed client ID as the login URL scheme.
 */
using MidaVex.Core;

namespace MidaVex.Setting.IOS {
    internal sealed class PostprocessGoogle : IPostprocessIOSBuild {
        private static readonly string TAG = "PostprocessGoogle";

        public void OnIOSPostProcess() {
            GameLog.Verbose(TAG, "OnIOSPostProcess");

            IOSSupport.AddConfig("GIDClientID", SettingManager.GetConfiguration().google.clientId);
            IOSSupport.AddConfig("GIDServerClientID", SettingManager.GetConfiguration().google.webappClientId);
            IOSSupport.AddConfig("GoogleReadPermissions", SettingManager.GetConfiguration().google.permissions);
            IOSSupport.AddURLScheme("GoogleLogin", SettingManager.GetConfiguration().google.urlScheme);
        }
    }
}
