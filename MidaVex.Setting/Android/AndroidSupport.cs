/*
 * Builds and patches the Android build inputs of a Unity project from a Configuration object. It
 * writes the MelvaVioDK.androidlib folder (manifest, project.properties, per-login auth resources,
 * network security config and SDK configuration asset), updates the native dependency list, and
 * rewrites the Gradle templates under Assets/Plugins/Android. Every writer either renders a
 * template object's TransformText output or rebuilds a file line by line, then calls
 * AssetDatabase.ImportAsset so the editor registers the new content. The Gradle patchers keep
 * their lines between Start and End marker comments and regenerate the content between them on
 * later runs, so calling them repeatedly leaves one section. The class holds no state beyond its
 * path constants, which are project-relative and so resolve against the process working directory.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using MidaVex.Template.Android;
using MidaVex.Core;
using MidaVex.Core.Unity;

namespace MidaVex.Setting.Android
{
    /// <summary>
    /// Android androidlib/의존성/Gradle 템플릿/AndroidManifest 지원
    /// </summary>
    internal static class AndroidSupport
    {
        /// <summary>
        /// Tag passed to each GameLog.Verbose call in this class.
        /// </summary>
        private static readonly string TAG = "AndroidSupport";

        /// <summary>
        /// Files inside the MelvaVioDK.androidlib folder; GenerateAndroidLib creates the res and
        /// assets subfolders before writing files under them.
        /// </summary>
        public static readonly string androidlibManifestFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/AndroidManifest.xml";
        public static readonly string androidlibProjectPropertiesPath = "Assets/Plugins/Android/MelvaVioDK.androidlib/project.properties";
        public static readonly string androidlibObnenixAuthFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/res/values/melvavio_sdk_obnenix_auth.xml";
        public static readonly string androidlibGoogleAuthFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/res/values/melvavio_google_auth.xml";
        public static readonly string androidlibFacebookAuthFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/res/values/melvavio_facebook_auth.xml";
        public static readonly string androidlibSIWAAuthFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/res/values/melvavio_siwa_auth.xml";
        public static readonly string androidlibGamaniaAuthFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/res/values/melvavio_gamania_auth.xml";
        public static readonly string androidlibTwitterAuthFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/res/values/melvavio_twitter_auth.xml";
        public static readonly string androidlibGoogleServicesXmlFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/res/values/google-services.xml";
        public static readonly string androidlibNetworkSecurityConfigFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/res/xml/network_security_config.xml";
        public static readonly string androidlibConfigurationFilePath = "Assets/Plugins/Android/MelvaVioDK.androidlib/assets/midavex_sdk_configuration.xml";
        public static readonly string androidlibPath = "Assets/Plugins/Android/MelvaVioDK.androidlib";

        /// <summary>
        /// Main manifest path; ManifestAbsolutePath turns it into an absolute path.
        /// </summary>
        public static readonly string androidManifestPath = "Assets/Plugins/Android/AndroidManifest.xml";

        /// <summary>
        /// Gradle template paths; the two Modify methods below read and rewrite the base project
        /// and launcher templates in place, and File.ReadAllLines throws if the file does not
        /// exist.
        /// </summary>
        public static readonly string baseProjectTemplateGradlePath = "Assets/Plugins/Android/baseProjectTemplate.gradle";
        public static readonly string launcherTemplateGradlePath = "Assets/Plugins/Android/launcherTemplate.gradle";
        public static readonly string mainTemplateGradlePath = "Assets/Plugins/Android/mainTemplate.gradle";
        public static readonly string gradleTemplatePropertiesPath = "Assets/Plugins/Android/gradleTemplate.properties";
        public static readonly string settingTemplateGradlePath = "Assets/Plugins/Android/settingsTemplate.gradle";

        public static string ManifestAbsolutePath
        {
            // Application.dataPath already ends in the Assets folder, so the leading "Assets/" is
            // stripped before combining; for a dataPath of /proj/Assets the result is
            // /proj/Assets/Plugins/Android/AndroidManifest.xml.
            get { return Path.Combine(Application.dataPath, androidManifestPath.Replace("Assets/", string.Empty)); }
        }

        /// <summary>
        /// Ensures the main manifest exists and, unless auto-generation is disabled, updates its
        /// content.
        /// </summary>
        public static void UpdateMainAndroidManifest(bool disableAutoGenerate)
        {
            GameLog.Verbose(TAG, $"UpdateMainAndroidManifest - disableAutoGenerate : {disableAutoGenerate})");
            // Creation runs unconditionally and before the update, so the update step always has a
            // file to work on.
            MainAndroidManifestMod.CreateAndroidManifest();

            if (!disableAutoGenerate)
            {
                MainAndroidManifestMod.UpdateAndroidManifest();
            }
        }

        public static void GenerateAndroidLib(Configuration configuration)
        {
            GameLog.Verbose(TAG, "GenerateAndroidLib");

            // Creates and imports the androidlib folder only on first use; later calls write into
            // the existing folder.
            if (!Directory.Exists(androidlibPath))
            {
                Directory.CreateDirectory(androidlibPath);
                AssetDatabase.ImportAsset(androidlibPath);
            }

            //1. MelvaVioDK.androidlib/AndroidManifest.xml
            var template01 = new AndroidManifestTemplate();
            // The manifest template's platform list is built by reflection over the options
            // object, so a new public bool field whose name starts with "use" is picked up without
            // changes here.
            Configuration.AvailableOptions options = configuration.options;
            // Keeps public instance bool fields named "use..." that are true, lowercases the name
            // and removes "use"; useGoogle true gives "google", useSigninWithApple gives
            // "signinwithapple". Replace removes every "use" occurrence, not only the prefix, and
            // StartsWith is case-sensitive.
            template01.platforms =
                options.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name.StartsWith("use"))
                .Where(m => m.FieldType == typeof(bool) && (bool)m.GetValue(options))
                .Select(m => m.Name.ToLower().Replace("use", ""))
                .ToList();

            // These values come from SettingManager rather than the configuration argument, so the
            // two sources must describe the same settings for the manifest to match the other
            // files.
            template01.obnenix.isSdkDeveloper = SettingManager.IsSdkDeveloper;

            template01.obnenix.appGroupSecrets =
                SettingManager.GetConfiguration().appGroup.appGroupInfos.Select(infos => infos.appSecret).ToList();

            template01.permissions.usePush =
                SettingManager.GetConfiguration().android.usePush;
            // The manifest is written before the res folders are created because it sits directly
            // in the androidlib folder, which exists by now.
            File.WriteAllText(androidlibManifestFilePath, template01.TransformText());
            AssetDatabase.ImportAsset(androidlibManifestFilePath);

            //2. MelvaVioDK.androidlib/project.properties
            var template02 = new ProjectPropertiesTemplate();
            File.WriteAllText(androidlibProjectPropertiesPath, template02.TransformText());
            AssetDatabase.ImportAsset(androidlibProjectPropertiesPath);

            //3. MelvaVioDK.androidlib/res/values/melvavio_sdk_obnenix_auth.xml
            Directory.CreateDirectory(Path.Combine(androidlibPath, "res/"));
            // Directory.CreateDirectory does nothing for an existing folder, so these calls are
            // repeatable; they must precede any write under res/values or res/xml.
            Directory.CreateDirectory(Path.Combine(androidlibPath, "res/values/"));
            Directory.CreateDirectory(Path.Combine(androidlibPath, "res/xml/"));

            // Each auth resource is written only when its option is on; when an option is off,
            // this method does not touch a file written by an earlier call.
            if (configuration.options.useObnenix)
            {
                var obnenixTemplate = new ResourceObnenix();
                obnenixTemplate.appKey = StringUtil.SafeString(configuration.core.appSecret);
                File.WriteAllText(androidlibObnenixAuthFilePath, obnenixTemplate.TransformText());
                AssetDatabase.ImportAsset(androidlibObnenixAuthFilePath);
            }

            if (configuration.options.useGoogle)
            {
                // appId is the text before the first '-' of the web client id; for
                // "1234-abcd.example" it is "1234", and an id without '-' is used whole.
                var googleTemplate = new ResourceGoogle()
                {
                    appId = StringUtil.SafeString(configuration.google.webappClientId.Split('-')[0]),
                    webappClientId = StringUtil.SafeString(configuration.google.webappClientId),
                    permissions = configuration.google.permissions
                };
                File.WriteAllText(androidlibGoogleAuthFilePath, googleTemplate.TransformText());
                AssetDatabase.ImportAsset(androidlibGoogleAuthFilePath);
            }

            if (configuration.options.useFacebook)
            {
                var facebookTemplate = new ResourceFacebook()
                {
                    appId = StringUtil.SafeString(configuration.facebook.appId),
                    clientToken = StringUtil.SafeString(configuration.facebook.clientToken),
                    permissions = configuration.facebook.permissions
                };
                File.WriteAllText(androidlibFacebookAuthFilePath, facebookTemplate.TransformText());
                AssetDatabase.ImportAsset(androidlibFacebookAuthFilePath);
            }

            if (configuration.options.useSigninWithApple)
            {
                var siwaTemplate = new ResourceSigninWithApple()
                {
                    clientId = StringUtil.SafeString(configuration.signinWithApple.clientId),
                };
                File.WriteAllText(androidlibSIWAAuthFilePath, siwaTemplate.TransformText());
                AssetDatabase.ImportAsset(androidlibSIWAAuthFilePath);
            }

            if (configuration.options.useTwitter)
            {
                var twitterTemplate = new ResourceTwitter()
                {
                    consumerKey = StringUtil.SafeString(configuration.twitter.consumerKey),
                    consumerSecret = StringUtil.SafeString(configuration.twitter.consumerSecret)
                };
                File.WriteAllText(androidlibTwitterAuthFilePath, twitterTemplate.TransformText());
                AssetDatabase.ImportAsset(androidlibTwitterAuthFilePath);
            }

            // network_security_config.xml 생성
            var networkSecurityConfigTemplate = new NetworkSecurityConfigTemplate() { useAllHttp = true };
            // Written on every call regardless of the enabled options.
            File.WriteAllText(androidlibNetworkSecurityConfigFilePath, networkSecurityConfigTemplate.TransformText());
            AssetDatabase.ImportAsset(androidlibNetworkSecurityConfigFilePath);

            // midavex_sdk_configuration.xml 생성
            var assetConfiguration = new AssetConfiguration();
            // The assets folder must exist before the configuration file is written below.
            Directory.CreateDirectory(Path.Combine(androidlibPath, "assets/"));
            assetConfiguration.appGroupId = StringUtil.SafeString(configuration.appGroup.appGroupId);
            var tmpAppIdList = new List<string>();
            // With app group entries, their ids are joined with commas (ids "a" and "b" give
            // "a,b"); with none, the single core appId is used. Group ids are not passed through
            // SafeString, unlike the fallback.
            if (configuration.appGroup.appGroupInfos.Count > 0)
                tmpAppIdList.AddRange(configuration.appGroup.appGroupInfos.Select(appGroupInfo => appGroupInfo.appId));
            else
                tmpAppIdList.Add(StringUtil.SafeString(configuration.core.appId));
            assetConfiguration.appId = string.Join(",", tmpAppIdList.ToArray());
            var tmpAppSecretlList = new List<string>();
            // Secrets follow the same rule as ids, so the n-th secret lines up with the n-th app
            // id in the comma lists.
            if (configuration.appGroup.appGroupInfos.Count > 0)
                tmpAppSecretlList.AddRange(configuration.appGroup.appGroupInfos.Select(appGroupInfo => appGroupInfo.appSecret));
            else
                tmpAppSecretlList.Add(StringUtil.SafeString(configuration.core.appSecret));
            assetConfiguration.appSecret = string.Join(",", tmpAppSecretlList.ToArray());
            // appVersion is copied as is, while the string fields around it go through SafeString
            // or ToLowerString.
            assetConfiguration.appVersion = configuration.core.appVersion;
            assetConfiguration.market = StringUtil.SafeString(configuration.core.market);
            assetConfiguration.logLevel = StringUtil.ToLowerString(configuration.core.logLevel);
            assetConfiguration.serverType = StringUtil.ToLowerString(configuration.core.serverType);
            File.WriteAllText(androidlibConfigurationFilePath,
                assetConfiguration.TransformText());
            AssetDatabase.ImportAsset(androidlibConfigurationFilePath);
        }

        /// <summary>
        /// Syncs the native package list with the enabled options: each optional login package is
        /// added when enabled and removed when not, then the fixed packages are added and the list
        /// saved.
        /// </summary>
        public static void ModifyDependencies(Configuration configuration, string version)
        {
            GameLog.Verbose(TAG, $"ModifyDependencies");

            // Package keys are built as prefix + ":name:", for example
            // "com.midavex.publishing:idp_facebook:", with version passed separately.
            string pkg = "com.midavex.publishing";

            // Only obnenix, gamesdk and firebase pass a repository argument; every other package
            // gets null.
            if (configuration.options.useObnenix)
                DependenciesMod.AddAndroidPackage(pkg + ":idp_obnenix:", version, configuration.nativeSdkDependencies.obnenixRepo);
            else
                DependenciesMod.RemoveAndroidPackage(pkg + ":idp_obnenix:");

            // idp_googlegame needs both the Google option and usePGS; with Google off both Google
            // packages are removed.
            if (configuration.options.useGoogle)
            {
                if (configuration.google.usePGS)
                    DependenciesMod.AddAndroidPackage(pkg + ":idp_googlegame:", version, null);
                else
                    DependenciesMod.RemoveAndroidPackage(pkg + ":idp_googlegame:");

                DependenciesMod.AddAndroidPackage(pkg + ":idp_google:", version, null);
            }
            else
            {
                DependenciesMod.RemoveAndroidPackage(pkg + ":idp_google:");
                DependenciesMod.RemoveAndroidPackage(pkg + ":idp_googlegame:");
            }

            if (configuration.options.useFacebook)
                DependenciesMod.AddAndroidPackage(pkg + ":idp_facebook:", version, null);
            else
                DependenciesMod.RemoveAndroidPackage(pkg + ":idp_facebook:");

            if (configuration.options.useSigninWithApple)
                DependenciesMod.AddAndroidPackage(pkg + ":idp_siwa:", version, null);
            else
                DependenciesMod.RemoveAndroidPackage(pkg + ":idp_siwa:");

            if (configuration.options.useTwitter)
                DependenciesMod.AddAndroidPackage(pkg + ":idp_twitter:", version, null);
            else
                DependenciesMod.RemoveAndroidPackage(pkg + ":idp_twitter:");

            // These packages are added on every call, whatever the options.
            DependenciesMod.AddAndroidPackage(pkg + ":gamesdk:", version, configuration.nativeSdkDependencies.sdkRepo);
            DependenciesMod.AddAndroidPackage(pkg + ":idp_device:", version, null);

            DependenciesMod.AddAndroidPackage(pkg + ":firebase:", version, configuration.nativeSdkDependencies.firebaseRepo);
            DependenciesMod.AddAndroidPackage(pkg + ":midavex_addon:", version, null);

            DependenciesMod.AddAndroidPackage(pkg + ":security:", version, null);
            DependenciesMod.AddAndroidPackage(pkg + ":payment:", version, null);

            // Must run after all add and remove calls so the saved file contains every change made
            // above.
            DependenciesMod.SaveAndImportDependenciesXML();
        }

        /// <summary>
        /// baseProjectTemplate.gradle을 수정
        /// </summary>
        internal static void ModifyBaseProjectTemplate()
        {
            GameLog.Verbose(TAG, $"ModifyBaseProjectTemplate");

            // The file is rebuilt into a new buffer instead of edited in place, which lets lines
            // of an old generated section be dropped while everything else is copied in order.
            var lines = new List<string>(File.ReadAllLines(baseProjectTemplateGradlePath));
            var buffer = new List<string>();

            // 2022.2 이후 버전
            if (SdkRuntimePlatform.CompareUnityVersion("2022.2") >= 0)
            {
                // checkStart turns on at the anchor and never turns off; sectionStarted is true
                // while skipping old section lines; sectionAdded records that a marker was found
                // so no second section is inserted.
                bool checkStart = false;
                bool sectionStarted = false;
                bool sectionAdded = false;
                foreach (string line in lines)
                {
                    // No falls through, so the anchor line itself is also tested and copied by the
                    // branches below.
                    if (line.Contains("plugins {"))
                    {
                        checkStart = true;
                    }

                    // An existing section is kept by re-emitting its Start marker with fresh
                    // plugin lines; the old lines are skipped until the End marker, which must
                    // follow or every later line is dropped.
                    if (checkStart && line.Contains("// [Start of MelvaVioDK Auto-Generated Section]"))
                    {
                        sectionStarted = true;
                        sectionAdded = true;
                        buffer.Add(line);

                        buffer.Add("    // Make sure that you have the Google services Gradle plugin dependency");
                        buffer.Add("    id 'com.google.gms.google-services' version \"4.4.0\" apply false");
                        buffer.Add("    // Add the dependency for the Performance Monitoring Gradle plugin'");
                        buffer.Add("    id 'com.google.firebase.firebase-perf' version \"1.4.2\" apply false");
                        buffer.Add("    // Add the dependency for the Crashlytics Gradle plugin");
                        buffer.Add("    id 'com.google.firebase.crashlytics' version \"2.9.9\" apply false");
                    }
                    else if (sectionStarted && line.Contains("// [End of MelvaVioDK Auto-Generated Section]"))
                    {
                        // The End marker is copied and normal copying resumes with the next line.
                        sectionStarted = false;
                        buffer.Add(line);
                    }
                    else if (checkStart && line.Contains("**BUILD_SCRIPT_DEPS**") && !sectionAdded)
                    {
                        // First run: the whole marked section is inserted directly before the
                        // placeholder line, which is then kept so the build system can still
                        // expand it.
                        buffer.Add("    // [Start of MelvaVioDK Auto-Generated Section]");
                        buffer.Add("    // Make sure that you have the Google services Gradle plugin dependency");
                        buffer.Add("    id 'com.google.gms.google-services' version \"4.4.0\" apply false");
                        buffer.Add("    // Add the dependency for the Performance Monitoring Gradle plugin'");
                        buffer.Add("    id 'com.google.firebase.firebase-perf' version \"1.4.2\" apply false");
                        buffer.Add("    // Add the dependency for the Crashlytics Gradle plugin");
                        buffer.Add("    id 'com.google.firebase.crashlytics' version \"2.9.9\" apply false");
                        buffer.Add("    // [End of MelvaVioDK Auto-Generated Section]");
                        buffer.Add(line);
                    }
                    else if (!sectionStarted)
                    {
                        // Copies every line outside an old section; with no anchor or placeholder
                        // the file is written back unchanged.
                        buffer.Add(line);
                    }
                }
            }
            // 2022.2 이전 버전은 buildscript {} 에 추가로 수정
            else
            {
                // Same algorithm as above, but anchored on the first "dependencies {" line and
                // emitting classpath entries with deeper indentation; Contains matches the markers
                // whatever their indentation.
                bool checkStart = false;
                bool sectionStarted = false;
                bool sectionAdded = false;
                foreach (string line in lines)
                {
                    if (line.Contains("dependencies {"))
                    {
                        checkStart = true;
                    }

                    if (checkStart && line.Contains("// [Start of MelvaVioDK Auto-Generated Section]"))
                    {
                        sectionStarted = true;
                        sectionAdded = true;
                        buffer.Add(line);

                        buffer.Add("            classpath 'com.google.gms:google-services:4.4.0'");
                        buffer.Add("            classpath 'com.google.firebase:perf-plugin:1.2.0'");
                        buffer.Add("            classpath 'com.google.firebase:firebase-crashlytics-gradle:2.9.9'");
                    }
                    else if (sectionStarted && line.Contains("// [End of MelvaVioDK Auto-Generated Section]"))
                    {
                        sectionStarted = false;
                        buffer.Add(line);
                    }
                    else if (checkStart && line.Contains("**BUILD_SCRIPT_DEPS**") && !sectionAdded)
                    {
                        buffer.Add("            // [Start of MelvaVioDK Auto-Generated Section]");
                        buffer.Add("            classpath 'com.google.gms:google-services:4.4.0'");
                        buffer.Add("            classpath 'com.google.firebase:perf-plugin:1.2.0'");
                        buffer.Add("            classpath 'com.google.firebase:firebase-crashlytics-gradle:2.9.9'");
                        buffer.Add("            // [End of MelvaVioDK Auto-Generated Section]");
                        buffer.Add(line);
                    }
                    else if (!sectionStarted)
                    {
                        buffer.Add(line);
                    }
                }
            }

            // Overwrites the template with the rebuilt lines and re-imports it.
            File.WriteAllLines(baseProjectTemplateGradlePath, buffer);
            AssetDatabase.ImportAsset(baseProjectTemplateGradlePath);
        }

        /// <summary>
        /// launcherTemplate.gradle을 수정
        /// </summary>
        internal static void ModifyLauncherTemplate()
        {
            GameLog.Verbose(TAG, $"ModifyLauncherTemplate");

            // Same rebuild-into-buffer approach as ModifyBaseProjectTemplate, anchored on the
            // application plugin line.
            var lines = new List<string>(File.ReadAllLines(launcherTemplateGradlePath));
            var buffer = new List<string>();

            // lookingForGmsApply turns on at the anchor and stays on; the other two flags work as
            // in ModifyBaseProjectTemplate.
            bool lookingForGmsApply = false;
            bool sectionStarted = false;
            bool sectionAdded = false;
            foreach (string line in lines)
            {
                // The anchor line is copied and handled here alone, so it is never treated as a
                // place to insert.
                if (line.Contains("apply plugin: 'com.android.application'"))
                {
                    lookingForGmsApply = true;
                    buffer.Add(line);
                }
                else if (lookingForGmsApply &&
                    line.Contains("// [Start of MelvaVioDK Auto-Generated Section]"))
                {
                    // An existing section directly after the anchor is regenerated: the marker is
                    // kept, fresh apply lines follow, and old lines are skipped until the End
                    // marker.
                    sectionStarted = true;
                    sectionAdded = true;
                    buffer.Add(line);
                    buffer.Add("apply plugin: 'com.google.firebase.firebase-perf'");
                    buffer.Add("apply plugin: 'com.google.firebase.crashlytics'");
                }
                else if (sectionStarted &&
                    line.Contains("// [End of MelvaVioDK Auto-Generated Section]"))
                {
                    sectionStarted = false;
                    buffer.Add(line);
                }
                else if (lookingForGmsApply && !sectionAdded)
                {
                    // Any other line reached after the anchor before a section is seen gets a new
                    // section inserted before it, so an existing section is recognized only when
                    // its Start marker is the first line after the anchor. If the anchor is the
                    // last line, nothing is inserted.
                    buffer.Add("// [Start of MelvaVioDK Auto-Generated Section]");
                    buffer.Add("apply plugin: 'com.google.firebase.firebase-perf'");
                    buffer.Add("apply plugin: 'com.google.firebase.crashlytics'");
                    buffer.Add("// [End of MelvaVioDK Auto-Generated Section]");
                    buffer.Add(line);
                    sectionAdded = true;
                }
                else if (!sectionStarted)
                {
                    // Lines outside an old section are copied unchanged.
                    buffer.Add(line);
                }
            }

            // Writes the rebuilt launcher template back and re-imports it.
            File.WriteAllLines(launcherTemplateGradlePath, buffer);
            AssetDatabase.ImportAsset(launcherTemplateGradlePath);
        }
    }
}
