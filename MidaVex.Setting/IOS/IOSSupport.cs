/*
 * Keeps one Xcode project and one Info.plist in static fields for the current post-build pass.
 * Every edit method works on the objects InitializeForPostBuild loaded, and nothing reaches disk
 * until Apply. Any project or plist method called before InitializeForPostBuild meets null fields.
 * Capability requests are only recorded as flags, and Apply turns them into entitlements after the
 * project file has been written. ModifyDependencies works apart from that state: it rewrites the
 * iosPods entries through DependenciesMod and then reimports the dependencies file.
 */
using System.Collections.Generic;
using System.IO;
using MidaVex.Core;
using MidaVex.Core.Unity;
using UnityEditor;
using UnityEditor.iOS.Xcode;

namespace MidaVex.Setting.IOS
{
    /// <summary>
    /// iOS dependencies (EDM iosPods) and the edits of a built Xcode project: InitializeForPostBuild loads the project
    /// and its Info.plist, the Add/Set/Merge/Remove calls change them in memory, Apply writes them (and the
    /// capabilities, into the entitlements file and the project).
    /// </summary>
    internal static class IOSSupport
    {
        private static readonly string TAG = nameof(IOSSupport);

        public static readonly string keyNSUserTrackingUsageDescription = "NSUserTrackingUsageDescription";
        /// <summary>
        /// Entitlements file path handed to ProjectCapabilityManager in Apply.
        /// </summary>
        private static readonly string entitlementsFileName = "Unity-iPhone/MelvaVioDK.entitlements";
        private static readonly string resourcesBundleScriptName = "[MelvaVioDK] Copy Resources Bundles";
        /// <summary>
        /// For each .bundle inside a built framework, the script copies the directory into the
        /// app's resources folder. When the glob matches nothing, the -d test fails, and the final
        /// "exit 0" keeps that from failing the build phase.
        /// </summary>
        private static readonly string resourcesBundleScript =
            "for bundle in \"${BUILT_PRODUCTS_DIR}\"/*.framework/*.bundle; do\n" +
            "  [ -d \"$bundle\" ] && cp -R \"$bundle\" \"${TARGET_BUILD_DIR}/${UNLOCALIZED_RESOURCES_FOLDER_PATH}/\"\n" +
            "done\n" +
            "exit 0\n";

        /// <summary>
        /// Set by InitializeForPostBuild and reused by Apply, so the edits are written back to the
        /// same files that were read.
        /// </summary>
        private static string projectPath;
        private static string plistPath;
        private static PBXProject project;
        private static PlistDocument plist;
        /// <summary>
        /// The GUIDs of the exported project's main app target and UnityFramework target, cached so
        /// the per-target setters need no lookup.
        /// </summary>
        private static string mainTargetGuid;
        private static string frameworkTargetGuid;
        /// <summary>
        /// Capability requests, reset on each InitializeForPostBuild and consumed only by Apply.
        /// </summary>
        private static bool addPush, addKeychainSharing, addSigninWithApple;

        /// <summary>Whether the build path holds an Xcode project with its Info.plist.</summary>
        public static bool IsIOSSupport(string buildPath)
        {
            // Both the .pbxproj file and the Info.plist at the build root must exist; otherwise an
            // error is logged.
            if (File.Exists(PBXProject.GetPBXProjectPath(buildPath)) && File.Exists(Path.Combine(buildPath, "Info.plist")))
                return true;

            GameLog.Error(TAG, $"IsIOSSupport - no Xcode project in {buildPath}");
            return false;
        }

        public static void InitializeForPostBuild(string buildPath)
        {
            GameLog.Verbose(TAG, $"InitializeForPostBuild({buildPath})");

            projectPath = PBXProject.GetPBXProjectPath(buildPath);
            project = new PBXProject();
            project.ReadFromFile(projectPath);
            mainTargetGuid = project.GetUnityMainTargetGuid();
            frameworkTargetGuid = project.GetUnityFrameworkTargetGuid();

            plistPath = Path.Combine(buildPath, "Info.plist");
            plist = new PlistDocument();
            plist.ReadFromFile(plistPath);

            // Clears flags left by an earlier build in the same editor session, so capabilities
            // are not added again unasked.
            addPush = addKeychainSharing = addSigninWithApple = false;
        }

        /// <summary>Adds (once) a build phase to the main target that copies the SDK frameworks' resource bundles into the app.</summary>
        public static void InsertScriptForResourcesBundle()
        {
            // The phase is looked up by name, shell and exact script text, and added only when
            // absent, so repeated post-builds on an appended build folder do not stack copies.
            if (project.GetShellScriptBuildPhaseForTarget(mainTargetGuid, resourcesBundleScriptName, "/bin/sh", resourcesBundleScript) == null)
                project.AddShellScriptBuildPhase(mainTargetGuid, resourcesBundleScriptName, "/bin/sh", resourcesBundleScript);
        }

        public static void AddLinkerFlagToMainTarget(string flag)
        {
            // AddBuildProperty appends to the list value of OTHER_LDFLAGS instead of replacing it,
            // so flags from other steps remain.
            project.AddBuildProperty(mainTargetGuid, "OTHER_LDFLAGS", flag);
        }

        public static void AddBuildPropertyToMainTarget(string name, string value)
        {
            project.AddBuildProperty(mainTargetGuid, name, value);
        }

        /// <summary>
        /// SetBuildProperty replaces the value, unlike AddBuildProperty above, which appends to it.
        /// </summary>
        public static void SetBuildPropertyToMainTarget(string name, string value)
        {
            project.SetBuildProperty(mainTargetGuid, name, value);
        }

        public static void SetBuildPropertyToUnityFramework(string name, string value)
        {
            project.SetBuildProperty(frameworkTargetGuid, name, value);
        }

        public static void SetBuildPropertyOnAllTargets(string name, string value)
        {
            // Sets the value at project level and on both targets in one call.
            project.SetBuildProperty(new[] { project.ProjectGuid(), mainTargetGuid, frameworkTargetGuid }, name, value);
        }

        /// <summary>Adds the scheme to LSApplicationQueriesSchemes (once).</summary>
        public static void AddQueryScheme(string scheme)
        {
            // Reuses the existing array. When the key is absent or holds a non-array, a new array
            // is created under that key.
            var schemes = plist.root["LSApplicationQueriesSchemes"] as PlistElementArray ?? plist.root.CreateArray("LSApplicationQueriesSchemes");
            if (!Contains(schemes, scheme))
                schemes.AddString(scheme);
        }

        public static void AddQueryScheme(List<object> schemes)
        {
            // Each item is added by its ToString text.
            foreach (var scheme in schemes)
                AddQueryScheme(scheme.ToString());
        }

        /// <summary>Adds a URL type named name with the scheme to CFBundleURLTypes, or adds the scheme to the type of that name.</summary>
        public static void AddURLScheme(string name, string scheme)
        {
            var urlTypes = plist.root["CFBundleURLTypes"] as PlistElementArray ?? plist.root.CreateArray("CFBundleURLTypes");
            PlistElementDict urlType = null;
            // The loop runs over every entry, so if several types share the name, the last one
            // found is used.
            foreach (var item in urlTypes.values)
            {
                if (item is PlistElementDict dict && dict["CFBundleURLName"] is PlistElementString urlName && urlName.value == name)
                    urlType = dict;
            }
            if (urlType == null)
            {
                urlType = urlTypes.AddDict();
                urlType.SetString("CFBundleURLName", name);
            }
            // A matched type without CFBundleURLSchemes gets an empty array first; a scheme
            // already listed is not added twice.
            var urlSchemes = urlType["CFBundleURLSchemes"] as PlistElementArray ?? urlType.CreateArray("CFBundleURLSchemes");
            if (!Contains(urlSchemes, scheme))
                urlSchemes.AddString(scheme);
        }

        /// <summary>Sets an Info.plist key: bool, number, string, list of strings or dictionary (nested).</summary>
        public static void AddConfig(string key, object value)
        {
            // Replaces any existing value under the key, whatever its type.
            plist.root[key] = ToElement(value);
        }

        /// <summary>Adds the values missing from the Info.plist array (made when absent).</summary>
        public static void MergeConfig(string key, List<object> values)
        {
            var array = plist.root[key] as PlistElementArray ?? plist.root.CreateArray(key);
            foreach (var value in values)
            {
                // Membership is checked by the value's ToString text against the array's string
                // elements only.
                if (!Contains(array, value.ToString()))
                    array.values.Add(ToElement(value));
            }
        }

        public static void RemoveRootConfig(string key)
        {
            // Removing a key that is not there changes nothing.
            plist.root.values.Remove(key);
        }

        /// <summary>
        /// Only records the request; the entitlement is written by Apply.
        /// </summary>
        public static void AddPushNotificationCapability()
        {
            addPush = true;
        }

        public static void AddKeychainSharingCapability()
        {
            addKeychainSharing = true;
        }

        public static void AddSigninWithAppleCapability()
        {
            addSigninWithApple = true;
        }

        /// <summary>Writes the Info.plist and the project, then the capabilities asked for.</summary>
        public static void Apply()
        {
            GameLog.Verbose(TAG, "Apply");

            // The project must be on disk before the capability manager below, because that
            // manager reads the project from projectPath and writes it back in WriteToFile. In the
            // other order, its write would drop the edits made in memory.
            plist.WriteToFile(plistPath);
            project.WriteToFile(projectPath);

            if (addPush || addKeychainSharing || addSigninWithApple)
            {
                var capabilities = new ProjectCapabilityManager(projectPath, entitlementsFileName, null, mainTargetGuid);
                if (addPush)
                    capabilities.AddPushNotifications(EditorUserBuildSettings.development);
                if (addKeychainSharing)
                    capabilities.AddKeychainSharing(new[] { "$(AppIdentifierPrefix)" + PlayerSettings.applicationIdentifier });
                if (addSigninWithApple)
                    capabilities.AddSignInWithApple();
                // Writes the entitlements file and saves the project again with the capability
                // entries.
                capabilities.WriteToFile();
            }
        }

        /// <summary>The iOS pods of the enabled IdPs and of the SDK in the dependencies XML, at the given version.</summary>
        public static void ModifyDependencies(Configuration configuration, string version)
        {
            GameLog.Verbose(TAG, "ModifyDependencies");

            // Common prefix of the SDK's subspecs, each written as a separate iosPod entry.
            string pod = "MelvaVioDK";

            // Each optional IdP pod is added when its option is on and removed when it is off, so
            // switching an IdP off also drops its pod from the file.
            if (configuration.options.useObnenix)
                DependenciesMod.AddIosPod(pod + "/IDPObnenix", version);
            else
                DependenciesMod.RemoveIosPod(pod + "/IDPObnenix");

            if (configuration.options.useGoogle)
                DependenciesMod.AddIosPod(pod + "/IDPGoogle", version);
            else
                DependenciesMod.RemoveIosPod(pod + "/IDPGoogle");

            if (configuration.options.useFacebook)
                DependenciesMod.AddIosPod(pod + "/IDPFacebook", version);
            else
                DependenciesMod.RemoveIosPod(pod + "/IDPFacebook");

            if (configuration.options.useSigninWithApple)
                DependenciesMod.AddIosPod(pod + "/IDPSigninWithApple", version);
            else
                DependenciesMod.RemoveIosPod(pod + "/IDPSigninWithApple");

            if (configuration.options.useTwitter)
                DependenciesMod.AddIosPod(pod + "/IDPTwitter", version);
            else
                DependenciesMod.RemoveIosPod(pod + "/IDPTwitter");

            // The pods below are always added; only Core is flagged to go to every target.
            DependenciesMod.AddIosPod(pod + "/Core", version, true);
            DependenciesMod.AddIosPod(pod + "/Firebase", version);
            DependenciesMod.AddIosPod(pod + "/Security", version);
            DependenciesMod.AddIosPod(pod + "/Payment", version);

            // Every change above is saved once more and reimported here.
            DependenciesMod.SaveAndImportDependenciesXML();
        }

        private static bool Contains(PlistElementArray array, string value)
        {
            // Only string elements can match; booleans, numbers and dictionaries in the array are
            // never equal to the value.
            foreach (var item in array.values)
            {
                if (item is PlistElementString s && s.value == value)
                    return true;
            }
            return false;
        }

        private static PlistElement ToElement(object value)
        {
            // Order matters: string must be tested before IEnumerable, because a string is
            // enumerable and would otherwise become an array of characters; the dictionary case
            // must likewise precede the list case.
            switch (value)
            {
                case bool b:
                    return new PlistElementBoolean(b);
                // Only int becomes an integer element. Other numbers such as long or double fall
                // to the default case, so 3.5 is written as the string "3.5".
                case int i:
                    return new PlistElementInteger(i);
                case string s:
                    return new PlistElementString(s);
                // Only maps typed as IDictionary<string, object> become plist dictionaries; other
                // maps fall to the IEnumerable case and are written as arrays.
                case IDictionary<string, object> dictionary:
                    var dict = new PlistElementDict();
                    foreach (var pair in dictionary)
                        dict[pair.Key] = ToElement(pair.Value);
                    return dict;
                case System.Collections.IEnumerable list:
                    var array = new PlistElementArray();
                    foreach (var item in list)
                        array.values.Add(ToElement(item));
                    return array;
                default:
                    // null is written as an empty string instead of being left out.
                    return new PlistElementString(value == null ? string.Empty : value.ToString());
            }
        }
    }
}
