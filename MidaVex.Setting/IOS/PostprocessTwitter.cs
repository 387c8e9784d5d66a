/*
 * Writes the Twitter consumer key and secret as iOS config entries, and registers the twitterauth
 * query scheme plus two login URL schemes.
 */
using MidaVex.Core;

namespace MidaVex.Setting.IOS {
    internal sealed class PostprocessTwitter : IPostprocessIOSBuild {
        private static readonly string TAG = "PostprocessTwitter";
            
        public void OnIOSPostProcess() {
            GameLog.Verbose(TAG, "OnIOSPostProcess");

            IOSSupport.AddQueryScheme("twitterauth");

            IOSSupport.AddConfig("TwitterConsumerKey", SettingManager.GetConfiguration().twitter.consumerKey);
            IOSSupport.AddConfig("TwitterConsumerSecret", SettingManager.GetConfiguration().twitter.consumerSecret);

            // The first scheme is used as configured; the second is derived, so consumer key K1
            // gives twitterkit-K1.
            IOSSupport.AddURLScheme("TwitterLogin", SettingManager.GetConfiguration().twitter.urlScheme);
            IOSSupport.AddURLScheme("TwitterAppLogin", "twitterkit-" + SettingManager.GetConfiguration().twitter.consumerKey);
        }
    }
}
