/*
 * Enables the Sign in with Apple capability in the iOS project and stores the configured service
 * client ID as the APPLE_SERVICE_CLIENT_ID config entry.
 */
using MidaVex.Core;

namespace MidaVex.Setting.IOS {
    internal sealed class PostprocessSigninWithApple : IPostprocessIOSBuild {
        private static readonly string TAG = "PostprocessSigninWithApple";

        public void OnIOSPostProcess() {
            GameLog.Verbose(TAG, "OnIOSPostProcess");
            
            IOSSupport.AddSigninWithAppleCapability();
            IOSSupport.AddConfig("APPLE_SERVICE_CLIENT_ID", SettingManager.GetConfiguration().signinWithApple.clientId);
        }
    }
}
