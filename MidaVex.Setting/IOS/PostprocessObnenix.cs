/*
 * Registers the Obnenix login URL scheme in the iOS project, built from the core app secret, plus
 * three fixed query schemes. SDK developers also get extra test and payment schemes with fixed
 * values.
 */
using System.Collections.Generic;

using MidaVex.Core;

using UnityEditor;

namespace MidaVex.Setting.IOS {
    internal sealed class PostprocessObnenix : IPostprocessIOSBuild {
        private static readonly string TAG = "PostprocessObnenix";
            
        public void OnIOSPostProcess() {
            GameLog.Verbose(TAG, "OnIOSPostProcess");

            // Multi-app login appends the bundle ID, which makes the scheme differ per app even
            // when the secret is shared: secret abc and bundle my.game give obnenixabc-my.game,
            // while the single-app branch gives obnenixabc.
            if (SettingManager.GetConfiguration().iOS.useObnenixMultiAppLogin) {
                var bundleId = PlayerSettings.applicationIdentifier;
                IOSSupport.AddURLScheme("ObnenixAppLogin", "obnenix" + SettingManager.GetConfiguration().core.appSecret + "-" + bundleId);
            }
            else {
                IOSSupport.AddURLScheme("ObnenixLogin", "obnenix" + SettingManager.GetConfiguration().core.appSecret);
            }

            IOSSupport.AddQueryScheme(new List<dynamic> {
                    "kakaokompassauth",
                    "kakaolink",
                    "kakaotalk"
                }
            );

            // Added only when SettingManager.IsSdkDeveloper is set; these schemes take nothing
            // from the configuration.
            if (SettingManager.IsSdkDeveloper) {
                IOSSupport.AddURLScheme("ObnenixLogin_Test02", "obnenixYOUR_TEST02_APP_KEY");
                IOSSupport.AddURLScheme("ObnenixLogin_Test03", "obnenixYOUR_TEST03_APP_KEY");
                IOSSupport.AddURLScheme("ObnenixLogin_Test04", "obnenixYOUR_TEST04_APP_KEY");
                IOSSupport.AddURLScheme("ObnenixLogin_Test05", "obnenixYOUR_TEST05_APP_KEY");

                IOSSupport.AddURLScheme("ObnenixPayment_Test", "obnenixYOUR_PAYMENT_TEST_APP_KEY");
            }
        }
    }
}
