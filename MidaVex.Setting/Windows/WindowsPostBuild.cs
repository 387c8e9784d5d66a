/*
 * After a Windows standalone build, copies the MidaVexWin folder from beside the project's Assets
 * folder into the build output folder. It then writes a configuration XML there from
 * SettingManager's Configuration asset. The copy has to come first, so that the folder exists and
 * the generated XML replaces any file of the same name that the copy brought over.
 */
using System.IO;
using System.Linq;
using MidaVex.Core;
using MidaVex.Template.Windows;
using UnityEditor;
using UnityEditor.Callbacks;

namespace MidaVex.Setting.Windows
{
    internal static class WindowsPostBuild
    {
        private static readonly string TAG = "WindowsPostBuild";

        /// <summary>
        /// Callback order 1000 puts this after post-build callbacks with lower order values; builds
        /// for other targets are ignored.
        /// </summary>
        [PostProcessBuild(1000)]
        public static void OnPostprocessBuild(BuildTarget buildTarget, string buildPath)
        {
            if(buildTarget == BuildTarget.StandaloneWindows || buildTarget == BuildTarget.StandaloneWindows64)
            {
                GameLog.Verbose(TAG, "OnPostprocessBuild");

                string fromPath = Path.Combine(UnityEngine.Application.dataPath, "../MidaVexWin");
                // buildPath names the built player file, so its parent directory is the output
                // folder and the SDK folder ends up next to the executable.
                string targetPath = Path.GetFullPath(Path.Combine(buildPath, ".."));
                string copyPath = Path.Combine(targetPath, "MidaVexWin");

                PathUtil.CopyDirectory(fromPath, copyPath, true);

                var configuration = Setting.SettingManager.GetConfiguration();
                CreateConfigurationXml(copyPath, configuration);
            }
        }

        private static void CreateConfigurationXml(string path, MidaVex.Core.Unity.Configuration configuration)
        {
            var assetConfigurationXmlTemplate = new AssetConfiguration();
            assetConfigurationXmlTemplate.appGroupId = configuration.appGroup.appGroupId.SafeString();

            // appGroupInfos가 없다면 core를 이용해서 단일 앱으로 간주합니다.
            var appIds = new System.Collections.Generic.List<string>();
            // With a non-empty group list, the ids keep the list order, e.g. entries with ids "a"
            // and "b" give "a,b". The secrets below are built in the same order, so the i-th id
            // and the i-th secret belong to the same app.
            if (configuration.appGroup.appGroupInfos.Count > 0)
                appIds.AddRange(configuration.appGroup.appGroupInfos.Select(appGroupInfo => appGroupInfo.appId));
            else
                appIds.Add(configuration.core.appId.SafeString());
            assetConfigurationXmlTemplate.appId = string.Join(",", appIds.ToArray());

            var appSecrets = new System.Collections.Generic.List<string>();
            if (configuration.appGroup.appGroupInfos.Count > 0)
	            appSecrets.AddRange(configuration.appGroup.appGroupInfos.Select(appGroupInfo => appGroupInfo.appSecret));
            else
	            appSecrets.Add(configuration.core.appSecret.SafeString());
            assetConfigurationXmlTemplate.appSecret = string.Join(",", appSecrets.ToArray());
            
            assetConfigurationXmlTemplate.appVersion = configuration.core.appVersion;
            assetConfigurationXmlTemplate.market = configuration.core.market.SafeString();
            // Log level and server type enum values are written in lower case.
            assetConfigurationXmlTemplate.logLevel = configuration.core.logLevel.ToLowerString();
            assetConfigurationXmlTemplate.serverType = configuration.core.serverType.ToLowerString();

            // The file name is fixed, and File.WriteAllText overwrites any existing file at that
            // path.
            File.WriteAllText(Path.Combine(path, "midavex_sdk_windows_configuration.xml"), assetConfigurationXmlTemplate.TransformText());
        }
    }
}
