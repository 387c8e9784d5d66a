/*
 * Checks the files the configuration tools write, using a temporary copy of the example project.
 * It covers the Android manifest and dependency XML edits, which a build-target switch or the
 * Apply Configuration menu item triggers. It also covers the text templates' XML, the iOS
 * post-process merge into Info.plist and the Xcode project, and the Unity version comparison. Each
 * project test opens its own TempProject, edits the configuration through Config, triggers the
 * tools, and then reads the written files back from the project folder to assert on their text or
 * parsed structure.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MidaVex.Core.Unity;
using MidaVex.Template.Android;
using UnityEditor;
using UnityEditor.iOS.Xcode;
using UnityEngine;
using Xunit;

namespace MidaVex.Setting.Tests
{
    // The rules the jobs rest on: manifest edits, dependency XML, template output, Info.plist merge.
    public class RuleTests
    {
        /// <summary>
        /// Paths are relative to the project folder: Read and the XDocument load join them to
        /// TempProject.Dir, and TempProject's constructor takes the same form to delete files
        /// before opening.
        /// </summary>
        const string Manifest = "Assets/Plugins/Android/AndroidManifest.xml";
        const string Dependencies = "Assets/MidaVex/Editor/MidaVexDependencies.xml";

        [Fact]
        public void MainManifest_ReapplyReplacesSchemeFiltersAndAddsAppGroupsAndPush()
        {
            using var p = new TempProject();
            // The switch runs the build-target-change hook, which applies the example's
            // configuration once before the values below change, so the menu call is a reapply
            // over an already edited manifest.
            p.SwitchTo(BuildTarget.Android);
            p.Config.core.appId = "900002";
            p.Config.appGroup.appGroupInfos.Add(new Configuration.AppGroupInfo { appId = "900003", appSecret = "s3" });
            p.Config.android.usePush = true;

            EditorApplication.ExecuteMenuItem("MidaVex/Apply Configuration");

            var manifest = p.Read(Manifest);
            // 900001 is the example project's app id, which the first apply used, so its scheme
            // filter must have been replaced rather than kept next to the new ones.
            Assert.DoesNotContain("midavex900001", manifest);
            Assert.Contains("android:scheme=\"midavex900002\"", manifest);
            Assert.Contains("android:scheme=\"midavex900003\"", manifest);
            // One main app id and one app group give two matches; a filter surviving from the
            // earlier apply would raise the count.
            Assert.Equal(2, Regex.Matches(manifest, "@string/obnenix_scheme").Count);
            Assert.Contains("com.midavex.push.MILATRAFirebaseMsgService", manifest);
        }

        [Fact]
        public void MainManifest_CopiedFromTheEditorInstallWhenMissing()
        {
            // The target switch is the first use of the configuration after the reload.
            using var p = new TempProject(Manifest);
            // OSXEditor is set only around the switch; the finally restores LinuxEditor even if
            // the switch throws, so later tests run on the usual platform.
            StandInHost.Platform = RuntimePlatform.OSXEditor;
            try { p.SwitchTo(BuildTarget.Android); }
            finally { StandInHost.Platform = RuntimePlatform.LinuxEditor; }

            var manifest = p.Read(Manifest);
            Assert.Contains("com.unity3d.player.UnityPlayerActivity", manifest);
            Assert.Contains("android:scheme=\"midavex900001\"", manifest);
        }

        [Fact]
        public void Dependencies_AddWithRepositoryThenRemoveWhenTheIdpIsOff()
        {
            using var p = new TempProject();
            p.Config.options.useObnenix = true;
            p.Config.nativeSdkDependencies.obnenixRepo = "https://repo.example/obnenix";
            p.SwitchTo(BuildTarget.Android);

            // Single throws if the idp_obnenix package is absent or listed twice, so this also
            // checks that the switch added it exactly once.
            var package = XDocument.Load(Path.Combine(p.Dir, Dependencies)).Descendants("androidPackage")
                .Single(e => e.Attribute("spec").Value.Contains(":idp_obnenix:"));
            Assert.Equal("https://repo.example/obnenix", package.Element("repositories").Element("repository").Value);

            p.Config.options.useObnenix = false;
            EditorApplication.ExecuteMenuItem("MidaVex/Apply Configuration");
            Assert.DoesNotContain("idp_obnenix", p.Read(Dependencies));

            p.Config.options.useObnenix = true;                                // added without a repository, which comes later
            p.Config.nativeSdkDependencies.obnenixRepo = null;
            EditorApplication.ExecuteMenuItem("MidaVex/Apply Configuration");
            // This apply only changes the repository, so it checks that an existing package entry
            // gets its repository filled in instead of being left as it was.
            p.Config.nativeSdkDependencies.obnenixRepo = "https://repo.example/obnenix";
            EditorApplication.ExecuteMenuItem("MidaVex/Apply Configuration");
            Assert.Contains("<repository>https://repo.example/obnenix</repository>", p.Read(Dependencies));
        }

        [Fact]
        public void Templates_WriteEscapedXmlAndTheirBranches()
        {
            // Parsing succeeds only if the template escaped the & and <, and Value gives back the
            // unescaped text, so the comma, ampersand and angle bracket must survive the round
            // trip.
            var configuration = XDocument.Parse(new MidaVex.Template.Windows.AssetConfiguration { appId = "1,2", appSecret = "a&b<c" }.TransformText()).Root;
            Assert.Equal("1,2", configuration.Element("appId").Value);
            Assert.Equal("a&b<c", configuration.Element("appSecret").Value);

            var obnenix = XDocument.Parse(new ResourceObnenix { appKey = "key" }.TransformText());
            // The scheme value is the prefix obnenix followed by the appKey: obnenix + key gives
            // obnenixkey.
            Assert.Equal("obnenixkey", obnenix.Descendants("string").Single(e => e.Attribute("name").Value == "obnenix_scheme").Value);

            Assert.Contains("cleartextTrafficPermitted=\"false\"", new NetworkSecurityConfigTemplate { useAllHttp = false }.TransformText());

            // The collection initializer adds obnenix to the template's own platforms list; with
            // two app group secrets and push on, the output must still parse.
            var manifest = new AndroidManifestTemplate { platforms = { "obnenix" } };
            manifest.obnenix.appGroupSecrets.AddRange(new[] { "s1", "s2" });
            manifest.permissions.usePush = true;
            var text = manifest.TransformText();
            // Parse throws on malformed XML, which is the whole check here; the parsed result is
            // discarded.
            XDocument.Parse(text);
            Assert.Contains("android.permission.POST_NOTIFICATIONS", text);
            Assert.Contains("android:value=\"s1,s2\"", text);
        }

        [Fact]
        public void IOSPostProcess_RepeatedOnTheSameProjectMergesWithoutDuplicates()
        {
            using var p = new TempProject();
            p.Config.options.useFacebook = true;
            p.Config.facebook.appId = "555";

            // Building twice into the same folder runs the post-process over a project it already
            // changed; the expected arrays hold each entry once and in order, so an append without
            // a duplicate check fails them.
            EditorStandIn.Build(BuildTarget.iOS, "Builds/iOS");
            EditorStandIn.Build(BuildTarget.iOS, "Builds/iOS");

            var plist = new PlistDocument();
            plist.ReadFromFile(Path.Combine(p.Dir, "Builds/iOS/Info.plist"));
            string[] Strings(string key) => plist.root[key].AsArray().values.Select(v => v.AsString()).ToArray();
            Assert.Equal(new[] { "arm64", "metal", "gamekit" }, Strings("UIRequiredDeviceCapabilities"));
            Assert.Equal(new[] { "com.melvavio.sdk", "fbapi", "fb-messenger-share-api" }, Strings("LSApplicationQueriesSchemes"));
            Assert.Equal(new[] { "MelvaVioDK", "FacebookLogin" },
                plist.root["CFBundleURLTypes"].AsArray().values.Select(t => t["CFBundleURLName"].AsString()).ToArray());
            var project = p.Read("Builds/iOS/Unity-iPhone.xcodeproj/project.pbxproj");
            Assert.Single(Regex.Matches(project, "name = \"\\[MelvaVioDK\\] Copy Resources Bundles\""));
            Assert.Equal(2, Regex.Matches(project, "-ObjC,").Count); // once in each configuration
        }

        [Fact]
        public void CompareUnityVersion_ComparesTheNumericParts()
        {
            // The Editor version is pinned to 2022.3.0f1, so the result is the sign of current
            // minus argument: the older 2022.2 gives 1, the same string gives 0, and the newer
            // 2023.1 gives -1.
            Assert.Equal("2022.3.0f1", Application.unityVersion);
            Assert.Equal(1, SdkRuntimePlatform.CompareUnityVersion("2022.2"));
            Assert.Equal(0, SdkRuntimePlatform.CompareUnityVersion("2022.3.0f1"));
            Assert.Equal(-1, SdkRuntimePlatform.CompareUnityVersion("2023.1"));
        }
    }
}
