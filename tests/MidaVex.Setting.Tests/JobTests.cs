/*
 * Runs each editor tool of the setting package once against a TempProject, through EditorStandIn's
 * editor events, menu items and builds, and checks the files each tool writes. Configuration is
 * changed on p.Config before the step that reads it. The Android tests depend on the order of
 * apply and build, because a change made after a step reaches only the steps that run later.
 * DialogAnswers queues replies for editor dialogs, and an empty queue afterwards shows a dialog
 * consumed its reply.
 */
using System.IO;
using MidaVex.Core.Unity;
using MidaVex.Setting.Windows;
using UnityEditor;
using UnityEditor.iOS.Xcode;
using Xunit;

namespace MidaVex.Setting.Tests
{
    // One test a job, through the Editor stand-in as the Editor runs the tools.
    public class JobTests
    {
        /// <summary>
        /// Root of the Android library folder the apply writes into; the paths below are relative
        /// to it.
        /// </summary>
        const string Lib = "Assets/Plugins/Android/MelvaVioDK.androidlib/";
        /// <summary>
        /// Dependencies file rewritten by the apply and by the version changes; it holds both the
        /// Android packages and the iOS pods.
        /// </summary>
        const string Dependencies = "Assets/MidaVex/Editor/MidaVexDependencies.xml";

        [Fact]
        public void LoadTimeSetup_CreatesTheAssetKeepsTheVersionRemovesOldFoldersAndApplies()
        {
            using var p = new TempProject("Assets/MidaVex/Resources/Configuration.asset");
            // A version-named folder (0.9.0) must be removed by the setup, while a folder with
            // another name (Keep) must stay.
            Directory.CreateDirectory(Path.Combine(p.Dir, "Assets/MidaVex/Resources/0.9.0"));
            Directory.CreateDirectory(Path.Combine(p.Dir, "Assets/MidaVex/Resources/Keep"));
            // One true answer is queued for a dialog that the setup's apply shows.
            EditorStandIn.DialogAnswers.Enqueue(true);

            EditorApplication.isPlaying = true;
            EditorApplication.isPlaying = false; // back in edit mode: the setup runs

            Assert.True(p.Exists("Assets/MidaVex/Resources/Configuration.asset"));
            // The setup records the current SDK version under VersionKey in EditorPrefs.
            Assert.Equal(SdkVersion.Version, EditorPrefs.GetString(SettingManager.VersionKey));
            Assert.False(p.Exists("Assets/MidaVex/Resources/0.9.0"));
            Assert.True(p.Exists("Assets/MidaVex/Resources/Keep"));
            Assert.Empty(EditorStandIn.DialogAnswers); // the apply's Crashlytics dialog was shown
        }

        [Fact]
        public void ConfigureSdkMenu_SelectsTheConfiguration()
        {
            using var p = new TempProject();

            // ExecuteMenuItem returns true only when the menu path exists and ran.
            Assert.True(EditorApplication.ExecuteMenuItem("MidaVex/Configure SDK"));

            Assert.Same(p.Config, Selection.activeObject);
            Assert.Equal("Assets/MidaVex/Resources/Configuration.asset", AssetDatabase.GetAssetPath(Selection.activeObject));
        }

        [Fact]
        public void ApplyConfiguration_Android_WritesTheAndroidlibManifestDependenciesAndTemplates()
        {
            using var p = new TempProject();
            p.Config.options.useGoogle = true;
            p.Config.options.useFacebook = true;
            // From this id, the generated Google auth file holds the string value 1234.
            p.Config.google.webappClientId = "1234-web.apps.googleusercontent.com";

            // Switching the target to Android runs the apply for Android.
            p.SwitchTo(BuildTarget.Android);

            // The enabled IdPs are listed as google,facebook; Twitter stays off, so neither its
            // file nor its package appears.
            Assert.Contains("android:value=\"google,facebook\"", p.Read(Lib + "AndroidManifest.xml"));
            Assert.Equal("android.library=true\n", p.Read(Lib + "project.properties"));
            Assert.Contains(">1234</string>", p.Read(Lib + "res/values/melvavio_google_auth.xml"));
            Assert.True(p.Exists(Lib + "res/values/melvavio_facebook_auth.xml"));
            Assert.False(p.Exists(Lib + "res/values/melvavio_twitter_auth.xml"));
            Assert.Contains("cleartextTrafficPermitted=\"true\"", p.Read(Lib + "res/xml/network_security_config.xml"));
            Assert.Contains("<appId>900001</appId>", p.Read(Lib + "assets/midavex_sdk_configuration.xml"));
            // App id 900001 also forms the URL scheme midavex900001, here and in the iOS plist.
            Assert.Contains("android:scheme=\"midavex900001\"", p.Read("Assets/Plugins/Android/AndroidManifest.xml"));
            var dependencies = p.Read(Dependencies);
            Assert.Contains("com.midavex.publishing:idp_google:" + SdkVersion.AndroidSdkVersion, dependencies);
            Assert.DoesNotContain("idp_twitter", dependencies);
            Assert.Contains("id 'com.google.firebase.crashlytics'", p.Read("Assets/Plugins/Android/baseProjectTemplate.gradle"));
            Assert.Contains("apply plugin: 'com.google.firebase.firebase-perf'", p.Read("Assets/Plugins/Android/launcherTemplate.gradle"));
            // The androidlib folder must be imported as an Android-only plugin.
            var importer = (PluginImporter)AssetImporter.GetAtPath("Assets/Plugins/Android/MelvaVioDK.androidlib");
            Assert.True(importer.GetCompatibleWithPlatform(BuildTarget.Android));
            Assert.False(importer.GetCompatibleWithAnyPlatform());
        }

        [Fact]
        public void ApplyConfigurationMenu_IOS_UpdatesTheIosPods()
        {
            using var p = new TempProject();
            // Target only selects iOS; the apply runs from the menu item below.
            p.Target(BuildTarget.iOS);
            p.Config.options.useTwitter = true;

            Assert.True(EditorApplication.ExecuteMenuItem("MidaVex/Apply Configuration"));

            var dependencies = p.Read(Dependencies);
            // Each enabled IdP adds its pod and Core goes to all targets; Google is off, so there
            // is no IDPGoogle pod.
            Assert.Contains("<iosPod name=\"MelvaVioDK/IDPTwitter\" version=\"1.0.0\" />", dependencies);
            Assert.Contains("<iosPod name=\"MelvaVioDK/Core\" version=\"1.0.0\" addToAllTargets=\"true\" />", dependencies);
            Assert.DoesNotContain("IDPGoogle", dependencies);
        }

        [Fact]
        public void IOSPostProcess_EditsInfoPlistProjectAndEntitlements()
        {
            using var p = new TempProject();
            p.Config.options.useSigninWithApple = true;
            p.Config.signinWithApple.clientId = "com.example.service";

            // The build runs the iOS post-process on Builds/iOS, which is then read back with the
            // Xcode plist and project APIs.
            EditorStandIn.Build(BuildTarget.iOS, "Builds/iOS");

            var plist = new PlistDocument();
            plist.ReadFromFile(Path.Combine(p.Dir, "Builds/iOS/Info.plist"));
            Assert.Equal("midavex900001", plist.root["CFBundleURLTypes"].AsArray().values[0]["CFBundleURLSchemes"].AsArray().values[0].AsString());
            Assert.Equal("900001", plist.root["MidaVexConfiguration"]["AppId"].AsString());
            Assert.Equal("com.example.service", plist.root["APPLE_SERVICE_CLIENT_ID"].AsString());
            // UIApplicationExitsOnSuspend must be absent after the post-process.
            Assert.Null(plist.root["UIApplicationExitsOnSuspend"]);
            var project = new PBXProject();
            project.ReadFromFile(PBXProject.GetPBXProjectPath(Path.Combine(p.Dir, "Builds/iOS")));
            Assert.Contains("-ObjC", project.GetBuildPropertyForAnyConfig(project.GetUnityMainTargetGuid(), "OTHER_LDFLAGS"));
            Assert.Equal("NO", project.GetBuildPropertyForAnyConfig(project.GetUnityFrameworkTargetGuid(), "ALWAYS_EMBED_SWIFT_STANDARD_LIBRARIES"));
            Assert.Equal("NO", project.GetBuildPropertyForAnyConfig(project.ProjectGuid(), "ENABLE_BITCODE"));
            Assert.Contains("com.apple.developer.applesignin", p.Read("Builds/iOS/Unity-iPhone/MelvaVioDK.entitlements"));
        }

        [Fact]
        public void WindowsPostProcess_CopiesMidaVexWinAndWritesTheConfiguration()
        {
            using var p = new TempProject();

            // The Windows files go into a MidaVexWin folder beside Game.exe.
            EditorStandIn.Build(BuildTarget.StandaloneWindows64, "Builds/Windows/Game.exe");

            Assert.True(p.Exists("Builds/Windows/MidaVexWin/README.txt"));
            // The configuration written there carries the app secret.
            Assert.Contains("<appSecret>example-app-secret</appSecret>", p.Read("Builds/Windows/MidaVexWin/midavex_sdk_windows_configuration.xml"));
        }

        [Fact]
        public void AndroidGradleStep_SetsHardwareAccelerationAndRewritesTheAndroidlib()
        {
            using var p = new TempProject();
            p.SwitchTo(BuildTarget.Android);
            p.Config.options.useTwitter = true; // after the apply: only the Gradle step writes its file
            p.Config.twitter.consumerKey = "twitter-key";

            EditorStandIn.Build(BuildTarget.Android, "Builds/Android");

            // The Gradle step also turns on hardware acceleration in the unityLibrary manifest.
            Assert.Contains("android:hardwareAccelerated=\"true\"", p.Read("Builds/Android/unityLibrary/src/main/AndroidManifest.xml"));
            Assert.Contains("twitter-key", p.Read("Builds/Android/unityLibrary/MelvaVioDK.androidlib/res/values/melvavio_twitter_auth.xml"));
            // The Assets copy stays without the Twitter file, since the apply ran before Twitter
            // was turned on.
            Assert.False(p.Exists(Lib + "res/values/melvavio_twitter_auth.xml"));
        }

        [Fact]
        public void ChangeSdkVersionsForBuild_UseTheGivenVersions()
        {
            using var p = new TempProject();
            File.WriteAllText(Path.Combine(p.Dir, "Assets/MidaVex/Resources/SDK_Developer.txt"), "");

            // Each version change is made while its own platform is the build target.
            p.Target(BuildTarget.Android);
            SettingManager.ChangeAndroidSdkVersionForBuild("2.1.0");
            Assert.Contains("com.midavex.publishing:gamesdk:2.1.0", p.Read(Dependencies));

            p.Target(BuildTarget.iOS);
            SettingManager.ChangeIOSSdkVersionForBuild("2.2.0");
            Assert.Contains("<iosPod name=\"MelvaVioDK/Core\" version=\"2.2.0\"", p.Read(Dependencies));

            p.Target(BuildTarget.StandaloneWindows64);
            SettingManager.ChangeWindowsSdkVersionForBuild("2.3.0.1");
            Assert.Equal("MelvaVioDK_Windows_2.3.0.1_Publishing.zip", WindowsSupport.NativeWindowsSdkZipName);
        }
    }
}
