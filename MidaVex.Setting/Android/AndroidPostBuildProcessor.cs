/*
 * After Unity generates the Android Gradle project, rewrites the files inside the SDK androidlib
 * folder from the current configuration. The callback first changes the main manifest, then
 * OverWriteAndroidLib builds each file from a template object whose TransformText output replaces
 * the file on disk. The manifest, network security config and asset configuration are written on
 * every build, and each provider's resource file only when its use flag is set in the options. No
 * androidlib file is written when that folder is absent from the generated project.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Template.Android;

using UnityEditor.Android;
using UnityEditor.Build;

namespace MidaVex.Setting.Android {
    internal class AndroidPostBuildProcessor : IPostGenerateGradleAndroidProject, IOrderedCallback {
        private static readonly string TAG = "AndroidPostBuildProcessor";

        /// <summary>
        /// Paths of generated files, relative to the androidlib folder; their folders must exist
        /// before writing, which OverWriteAndroidLib ensures for res/values, res/xml and assets.
        /// </summary>
        public static readonly string androidlibManifestFilePath = "AndroidManifest.xml";
        public static readonly string androidlibObnenixAuthFilePath = "res/values/melvavio_sdk_obnenix_auth.xml";
        public static readonly string androidlibSIWAAuthFilePath = "res/values/melvavio_siwa_auth.xml";
        public static readonly string androidlibGoogleAuthFilePath = "res/values/melvavio_google_auth.xml";
        public static readonly string androidlibFacebookAuthFilePath = "res/values/melvavio_facebook_auth.xml";
        public static readonly string androidlibGamaniaAuthFilePath = "res/values/melvavio_gamania_auth.xml";
        public static readonly string androidlibTwitterAuthFilePath = "res/values/melvavio_twitter_auth.xml";
        public static readonly string androidlibGoogleServicesXmlFilePath = "res/values/google-services.xml";
        public static readonly string androidlibNetworkSecurityConfigFilePath = "res/xml/network_security_config.xml";
        public static readonly string androidlibConfigurationFilePath = "assets/midavex_sdk_configuration.xml";

        public static readonly string androidlibPath = "MelvaVioDK.androidlib";

        // ################################################################################################################

        public int callbackOrder => 998;

        /// <summary>
        /// Unity calls this once per Android build with the path of the generated unityLibrary
        /// module; callbackOrder 998 places it after callbacks with lower order values.
        /// </summary>
        public void OnPostGenerateGradleAndroidProject(string path) {
            GameLog.Verbose(TAG, "OnPostGenerateGradleAndroidProject(" + path + ")");

            MainAndroidManifestMod.SetHardwareAcceleratedForPostBuild(path, true); // enable hardwareAccelerated
            
            // The configuration is read once here and passed down, but OverWriteAndroidLib also
            // reads SettingManager.GetConfiguration() directly for app group secrets and the push
            // flag.
            var configuration = SettingManager.GetConfiguration();
            OverWriteAndroidLib(path, configuration);
        }

        private static void OverWriteAndroidLib(string unityLibraryPath, Configuration configuration) {
            GameLog.Verbose(TAG, "OverWriteAndroidLib");

            var libPath = Path.Combine(unityLibraryPath, androidlibPath);
            // Only an error is logged before returning, so no androidlib file is written.
            if (!Directory.Exists(libPath)) {
                GameLog.Error(TAG, "OverWriteAndroidLib - androidlib not exist");
                return;
            }

            var androidLibManifest = new AndroidManifestTemplate();
            // Collects enabled platforms by reflection: each public instance bool field of options
            // whose name starts with use and whose value is true, lowercased with use removed, so
            // useSigninWithApple set to true becomes signinwithapple. A new use flag added to
            // options therefore joins this list with no change here.
            androidLibManifest.platforms = configuration.options.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name.StartsWith("use")).Where(m => m.FieldType == typeof(bool) && (bool) m.GetValue(configuration.options)).Select(m => m.Name.ToLower().Replace("use", "")).ToList();

            androidLibManifest.obnenix.isSdkDeveloper = SettingManager.IsSdkDeveloper;
            androidLibManifest.obnenix.appGroupSecrets = SettingManager.GetConfiguration().appGroup.appGroupInfos.Select((infos) => infos.appSecret).ToList();

            androidLibManifest.permissions.usePush = SettingManager.GetConfiguration().android.usePush;

            // The manifest is regenerated in full on each build, replacing whatever the androidlib
            // held.
            File.WriteAllText(Path.Combine(libPath, androidlibManifestFilePath), androidLibManifest.TransformText());

            // File.WriteAllText does not create folders, so these must exist first;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.Combine(libPath, "res/"));
            Directory.CreateDirectory(Path.Combine(libPath, "res/values/"));
            Directory.CreateDirectory(Path.Combine(libPath, "res/xml/"));

            if (configuration.options.useObnenix) {
                var androidLibObnenixAuthResource = new ResourceObnenix();
                androidLibObnenixAuthResource.appKey = configuration.core.appSecret.SafeString();

                File.WriteAllText(Path.Combine(libPath, androidlibObnenixAuthFilePath), androidLibObnenixAuthResource.TransformText());
            }

            if (configuration.options.useGoogle) {
                // The app ID is the part of the web client ID before its first hyphen, so
                // 1234-abc.apps.googleusercontent.com gives 1234; an ID without a hyphen is used
                // whole.
                var androidLibGoogleAuthResouce = new ResourceGoogle() {
                    appId = configuration.google.webappClientId.Split('-')[0].SafeString(),
                    webappClientId = configuration.google.webappClientId.SafeString(),
                    permissions = configuration.google.permissions
                };
                File.WriteAllText(Path.Combine(libPath, androidlibGoogleAuthFilePath), androidLibGoogleAuthResouce.TransformText());
            }

            if (configuration.options.useFacebook) {
                var androidLibGoogleAuthResouce = new ResourceFacebook() {
                    appId = configuration.facebook.appId.SafeString(),
                    clientToken = configuration.facebook.clientToken.SafeString(),
                    permissions = configuration.facebook.permissions
                };
                File.WriteAllText(Path.Combine(libPath, androidlibFacebookAuthFilePath), androidLibGoogleAuthResouce.TransformText());
            }

            if (configuration.options.useSigninWithApple) {
                var androidLibSIWAAuthResouce = new ResourceSigninWithApple() {
                    clientId = configuration.signinWithApple.clientId.SafeString()
                };
                File.WriteAllText(Path.Combine(libPath, androidlibSIWAAuthFilePath), androidLibSIWAAuthResouce.TransformText());
            }

            if (configuration.options.useTwitter) {
                var androidLibGoogleAuthResouce = new ResourceTwitter() {
                    consumerKey = configuration.twitter.consumerKey.SafeString(),
                    consumerSecret = configuration.twitter.consumerSecret.SafeString(),
                };
                File.WriteAllText(Path.Combine(libPath, androidlibTwitterAuthFilePath), androidLibGoogleAuthResouce.TransformText());
            }

            // Always written, whatever providers are enabled, with useAllHttp fixed to true.
            var androidLibNetworkSecurityConfigResource = new NetworkSecurityConfigTemplate() {
                useAllHttp = true
            };
            File.WriteAllText(Path.Combine(libPath, androidlibNetworkSecurityConfigFilePath), androidLibNetworkSecurityConfigResource.TransformText());


            var androidLibAssetConfiguration = new AssetConfiguration();
            // The assets folder is not among those created above, and the configuration file is
            // written there.
            Directory.CreateDirectory(Path.Combine(libPath, "assets/"));
            androidLibAssetConfiguration.appGroupId = configuration.appGroup.appGroupId.SafeString();

            var appIds = new System.Collections.Generic.List<string>();
            // With an app group, the app IDs of all its members are listed in group order;
            // otherwise the single core app ID is used.
            if (configuration.appGroup.appGroupInfos.Count > 0)
                appIds.AddRange(configuration.appGroup.appGroupInfos.Select((appGroupInfo) => appGroupInfo.appId));
            else
                appIds.Add(configuration.core.appId.SafeString());

            // For example, two group entries with IDs a1 and a2 give a1,a2, and a lone core ID a1
            // gives a1.
            androidLibAssetConfiguration.appId = string.Join(",", appIds.ToArray()); // array to comma string

            var appSecrets = new System.Collections.Generic.List<string>();
            // Built from the same list in the same order as the app IDs, so the nth secret belongs
            // to the nth app ID.
            if (configuration.appGroup.appGroupInfos.Count > 0)
                appSecrets.AddRange(configuration.appGroup.appGroupInfos.Select((appGroupInfo) => appGroupInfo.appSecret));
            else
                appSecrets.Add(configuration.core.appSecret.SafeString());

            androidLibAssetConfiguration.appSecret = string.Join(",", appSecrets.ToArray()); // array to comma string

            androidLibAssetConfiguration.appVersion = configuration.core.appVersion;
            androidLibAssetConfiguration.market = configuration.core.market.SafeString();
            androidLibAssetConfiguration.logLevel = configuration.core.logLevel.ToLowerString();
            androidLibAssetConfiguration.serverType = configuration.core.serverType.ToLowerString();

            File.WriteAllText(Path.Combine(libPath, androidlibConfigurationFilePath), androidLibAssetConfiguration.TransformText());
        }
    }
}
