using System;
using System.IO;
using System.Linq;
using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Setting.Android;
using MidaVex.Setting.IOS;
using MidaVex.Setting.Windows;
using MidaVex.Setting.UI;
using UnityEditor;
using UnityEditor.Build;
using UnityEngine;
using System.Threading.Tasks;

namespace MidaVex.Setting
{
	[InitializeOnLoad]
	public sealed class SettingManager : IActiveBuildTargetChanged
	{
		private static readonly string TAG = "SettingManager";
		
		private static readonly string s_AssetsFolderName = "Assets";
		private static readonly string s_ResourceFolderName = "MidaVex/Resources";
		private static readonly string s_ConfigurationAssetPath = Path.Combine(s_AssetsFolderName, s_ResourceFolderName, "Configuration.asset");
		private static readonly string s_SdkDeveloperTxtPath = Path.Combine(s_AssetsFolderName, s_ResourceFolderName, "SDK_Developer.txt");
		private static readonly string s_DependenciesGuid = "365a6cdeac4bb4e90a38a21d92f8e33f";
		
		public static string MidaVexDependenciesAbsolutePath => PathUtil.GetAbsolutePathFromGuid(s_DependenciesGuid);
		public static string MidaVexDependenciesRelativePath => PathUtil.GetRelativePathFromGuid(s_DependenciesGuid);

		public static string ShownKey => "MidaVexWelcomeScreen_Shown";
		public static string ShowOnStartKey => "MidaVexWelcomeScreen_ShowOnStart";
		public static string VersionKey => "MelvaVioDK_Version";
		
		// Firebase Crashlytics 버전은 이 버전으로 고정합니다....
		// 추후 버전 오픈 시 여기만 변경하면 됩니다.
		private static readonly string recommendedFirebaseCrashlyticsVersion = "12.10.1";
		public static string RecommendedFirebaseCrashlyticsVersion
		{
			get
			{
				return recommendedFirebaseCrashlyticsVersion;
			}
		}

		public static bool TryGetCrashlyticsVersion(out string version)
        {
			string ManifestFilePrefix = "FirebaseCrashlytics_version-";
			string ManifestFileSuffix = "_manifest";
			version = null;

			string[] crashlyticsTextAssets = AssetDatabase.FindAssets("t:TextAsset");
			foreach(string textAssetPath in crashlyticsTextAssets)
            {
				string filePath = AssetDatabase.GUIDToAssetPath(textAssetPath);
				string fileName = Path.GetFileNameWithoutExtension(filePath);

				if (fileName.StartsWith(ManifestFilePrefix) && fileName.EndsWith(ManifestFileSuffix))
				{
					int startIdx = ManifestFilePrefix.Length;
					int endIdx = fileName.LastIndexOf(ManifestFileSuffix);

					version = fileName.Substring(startIdx, endIdx - startIdx).Trim();
					return true;
				}
			}
			return false;
        }

		public static void ShowCrashlyticsInfo()
        {
			if (TryGetCrashlyticsVersion(out var version))
            {
				if (VersionUtil.Compare(version, recommendedFirebaseCrashlyticsVersion) < 0)
				{
					EditorUtility.DisplayDialog("MidaVex Unity Warning",
					"Crashlytics Version is outdated.\r\n\r\n" +
					"Recommended Version : " + recommendedFirebaseCrashlyticsVersion + "\r\n" +
					"Installed Version : " + version,
					"OK");
				}
			}
			else
			{
				EditorUtility.DisplayDialog("MidaVex Unity Warning",
					"Crashlytics is not installed.\r\n\r\n" +
					"Recommended Version : " + recommendedFirebaseCrashlyticsVersion,
					"OK");
			}
		}

		static SettingManager()
		{
			EditorApplication.delayCall += () =>
			{
                UnityEngine.Debug.Log("EditorManager : InitializeOnLoad");
                Initialize();
			};
			EditorApplication.playModeStateChanged += state =>
			{
				if (state == PlayModeStateChange.EnteredEditMode)
				{
                    UnityEngine.Debug.Log("EditorManager : EnteredEditMode");
                    Initialize();
				}
			};
		}

		public int callbackOrder { get { return 999; } }
		private static void Initialize()
		{
            DisplayWelcomeScreenOnStart();

			// activate game log.
            GameLog.Initialize(isEditor : Application.isEditor, logLevel : GameLog.LogLevel.Verbose,
                        logFunc: (logLevel, log, metadata) =>
                        {
                            if (logLevel == GameLog.LogLevel.Exception)
                            {
                                UnityEngine.Debug.LogError(log);
                                UnityEngine.Debug.Log(metadata);
                                return;
                            }

                            if (logLevel == GameLog.LogLevel.Error)
                            {
                                UnityEngine.Debug.LogError(log);
                                UnityEngine.Debug.Log(metadata);
                                return;
                            }

                            if (logLevel == GameLog.LogLevel.Debug)
                            {
                                UnityEngine.Debug.Log(log);
                                UnityEngine.Debug.Log(metadata);
                                return;
                            }

                            UnityEngine.Debug.Log(log);
                        });

            // load configuration.
			GetConfiguration();

            // Remove old resources (for migration)
            CleanUpOldResources();

            // update configuration
			ApplyConfiguration();

			// refresh asset database
			AssetDatabase.Refresh();
		}

        private static void CleanUpOldResources()
        {
            MidaVexWelcomeScreen.DeleteStyleSheets();
        }

        private static void DisplayWelcomeScreenOnStart()
        {
            // 버전이 변경됐다면 강제로 웰컴창을 표시합니다.
            var isVersionUpdated = IsVersionUpdated();
            if (isVersionUpdated)
            {
	            MILATRAMenu.OpenWelcomeScreen();
            }
            else
            {
	            if (EditorPrefs.GetBool(ShowOnStartKey, true) && !SessionState.GetBool(ShownKey, false))
	            {
		            MILATRAMenu.OpenWelcomeScreen();
	            }
            }
        }

        /// <summary>
        /// 버전이 변경되었는지 확인합니다.
        /// 변경된 경우 버전 정보를 업데이트 합니다.
        /// </summary>
        private static bool IsVersionUpdated()
        {
	        var currentVersion = SdkVersion.Version;
	        var installedVersion = EditorPrefs.GetString(VersionKey, "0.0.0");

	        var compare = VersionUtil.Compare(currentVersion, installedVersion);
	        if (compare != 0)
	        {
		        EditorPrefs.SetString(VersionKey, currentVersion);
		        return true;
	        }

	        return false;
        }
        
		public void OnActiveBuildTargetChanged (BuildTarget previousTarget, BuildTarget newTarget)
		{
			GameLog.Verbose(TAG, $"OnActiveBuildTargetChanged - BuildTarget changed from {previousTarget} to {newTarget}");
			ApplyConfiguration();
		}

		internal static Configuration GetConfiguration()
		{
			if (configuration == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s_ConfigurationAssetPath));
                if (!File.Exists(s_ConfigurationAssetPath))
                {
                    configuration = ScriptableObject.CreateInstance<Configuration>();
                    AssetDatabase.CreateAsset(configuration, s_ConfigurationAssetPath);
                }

                configuration = AssetDatabase.LoadAssetAtPath(s_ConfigurationAssetPath, typeof(Configuration)) as Configuration;
			}

			return configuration;
		}

		private static Configuration configuration;

		public static bool IsSdkDeveloper
		{
			get
			{
				return File.Exists(s_SdkDeveloperTxtPath);
			}
        }

		/// <summary>
        /// Change AndroidSdkVersion For Build.
        /// This function does applies the changed version ONLY during the build, not saved.
        /// </summary>
        /// <param name="androidSdkVersion">Changed Android SDK Version</param>
		public static void ChangeAndroidSdkVersionForBuild(string androidSdkVersion)
        {
			GetConfiguration().nativeSdkDependencies.androidVersion = androidSdkVersion;
			ApplyConfiguration();
		}

		/// <summary>
        /// Change IOSSdkVersion For Build.
        /// This function does applies the changed version ONLY during the build, not saved.
        /// </summary>
        /// <param name="iosSdkVersion">Changed IOS SDK Version</param>
        public static void ChangeIOSSdkVersionForBuild(string iosSdkVersion)
        {
			GetConfiguration().nativeSdkDependencies.iOSVersion = iosSdkVersion;
			ApplyConfiguration();
		}

		/// <summary>
        /// Change WindowsSdkVersion For Build.
        /// This function does applies the changed version ONLY during the build, not saved.
        /// </summary>
        /// <param name="windowsSdkVersion">Changed Windows SDK Version</param>
        public static void ChangeWindowsSdkVersionForBuild(string windowsSdkVersion)
        {
			GetConfiguration().nativeSdkDependencies.windowsVersion = windowsSdkVersion;
			ApplyConfiguration();
		}

		/// <summary>
        /// Download Windows SDK From S3 Server.
        /// After download, the SDK is unzipped and copied to the final location.
        /// </summary>
        public static async Task DownloadWindowsSdkDependenciesAsync()
        {
			await S3DownloadManager.Instance.DownloadWindowsSdk();
            await WindowsSupport.UnZipWindowsSdk();
		}

		/// <summary>
        /// Update the resolver settings file in Unity Project and do EDM Resolve.
        /// </summary>
        public static void ApplyConfiguration()
		{
            GameLog.Verbose(TAG, "ApplyConfiguration");

            UpdateMarketForTargetPlatform();

            if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.Android)
            {
                AndroidSupport.UpdateMainAndroidManifest(configuration.android.disableAutoGenerate);

                AndroidSupport.GenerateAndroidLib(configuration);
                SetPluginCompatibleTargetPlatform(BuildTarget.Android, AndroidSupport.androidlibPath, true);

                if (!File.Exists(MidaVexDependenciesAbsolutePath))
                {
                    GameLog.Error(TAG, "Failed to load MidaVexDependencies.xml from current project.");
                }
                else
                {
	                if (IsSdkDeveloper)
		                AndroidSupport.ModifyDependencies(configuration, configuration.nativeSdkDependencies.androidVersion);
	                else
		                AndroidSupport.ModifyDependencies(configuration, SdkVersion.AndroidSdkVersion);
                }

                if (!File.Exists(AndroidSupport.baseProjectTemplateGradlePath))
                {
                    GameLog.Error(TAG, $"ApplyConfiguration - Failed to load {AndroidSupport.baseProjectTemplateGradlePath} from current project.");
                }
                else
                {
                    if(!configuration.android.disableAutoGenerate)
                        AndroidSupport.ModifyBaseProjectTemplate();
                }

                if (!File.Exists(AndroidSupport.launcherTemplateGradlePath))
                {
                    GameLog.Error(TAG, $"ApplyConfiguration - Failed to load {AndroidSupport.launcherTemplateGradlePath} from current project.");
                }
                else
                {
	                if (!configuration.android.disableAutoGenerate)
	                {
		                AndroidSupport.ModifyLauncherTemplate();
	                }
                }

                if (!File.Exists(AndroidSupport.mainTemplateGradlePath))
                {
                    GameLog.Error(TAG, $"ApplyConfiguration - Failed to load {AndroidSupport.mainTemplateGradlePath} from current project.");
                }

                if (!File.Exists(AndroidSupport.gradleTemplatePropertiesPath))
                {
                    GameLog.Error(TAG, $"ApplyConfiguration - Failed to load {AndroidSupport.gradleTemplatePropertiesPath} from current project.");
                }

                if (SdkRuntimePlatform.CompareUnityVersion("2022.2") >= 0)
                {
                    if (!File.Exists(AndroidSupport.settingTemplateGradlePath))
                    {
                        GameLog.Error(TAG, $"ApplyConfiguration - Failed to load {AndroidSupport.settingTemplateGradlePath} from current project.");
                    }
                }
            }
            else if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.iOS)
            {
                if (!File.Exists(MidaVexDependenciesAbsolutePath))
                {
                    GameLog.Error(TAG, $"ApplyConfiguration - Failed to load MidaVexDependencies.xml from current project.");
                }
                else
                {
	                if (IsSdkDeveloper)
		                IOSSupport.ModifyDependencies(configuration, configuration.nativeSdkDependencies.iOSVersion);
	                else
		                IOSSupport.ModifyDependencies(configuration, SdkVersion.IOSSdkVersion);
                }
            }
            else if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.StandaloneWindows || EditorUserBuildSettings.activeBuildTarget == BuildTarget.StandaloneWindows64)
            {
	            // Nothing to do
            }

            ShowCrashlyticsInfo();

            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh();
		}

		/// <summary>
        /// Modifies the compatibility of the plugin for a particular platform in the Unity Editor.
        /// </summary>
        /// <param name="target">The target BuildTarget for which the plugin compatibility needs to be modified.</param>
        /// <param name="paths">An array of file paths to the plugins.</param>
        /// <param name="enable">Determines whether to enable or disable the plugin compatibility.</param>
		private static void SetPluginCompatibleTargetPlatform(BuildTarget target, string[] paths, bool enable)
		{
			foreach (string path in paths)
			{
				SetPluginCompatibleTargetPlatform(target, path, enable);
			}
		}

		/// <summary>
        /// Sets the compatibility of a plugin for a specified build target platform.
        /// </summary>
        /// <param name="target">The build target platform.</param>
        /// <param name="path">The path to the plugin.</param>
        /// <param name="enable">Indicates whether to enable or disable the compatibility.</param>
		private static void SetPluginCompatibleTargetPlatform(BuildTarget target, string path, bool enable)
		{
			GameLog.Verbose(TAG, "SetPluginCompatibleTargetPlatform");

			if (File.Exists(path) || Directory.Exists(path))
			{
				PluginImporter importer = AssetImporter.GetAtPath(path) as PluginImporter;
				if (importer != null)
				{
					importer.SetCompatibleWithAnyPlatform(false);
					if (!importer.GetCompatibleWithPlatform(target).Equals(enable))
					{
						importer.SetCompatibleWithPlatform(target, enable);
					}

					if (importer.GetCompatibleWithEditor())
						importer.SetCompatibleWithEditor(false);

					importer.SaveAndReimport();
				}
			}
		}

		/// <summary>
        /// Sets the compatibility of the plugin for a specific editor.
        /// </summary>
        /// <param name="path">The path of the plugin.</param>
        /// <param name="enable">Value indicating whether to enable or disable the compatibility.</param>
		private static void SetPluginCompatibleEditor(string path, bool enable)
		{
			GameLog.Verbose(TAG, "SetPluginCompatibleEditor");

			if (File.Exists(path) || Directory.Exists(path))
			{
				PluginImporter importer = AssetImporter.GetAtPath(path) as PluginImporter;
				if (importer != null)
				{
					importer.SetCompatibleWithAnyPlatform(false);
					if (!importer.GetCompatibleWithEditor().Equals(enable))
					{
						importer.SetCompatibleWithEditor(enable);
						importer.SaveAndReimport();
					}
				}
			}
		}

		/// <summary>
        /// Sets the compatibility of plugins with any platform.
        /// </summary>
        /// <param name="paths">An array of plugin paths.</param>
        /// <param name="enable">Specifies whether to enable or disable compatibility with any platform for the plugins.</param>
		private static void SetPluginCompatibleAnyPlatform(string[] paths, bool enable)
		{
			foreach (string path in paths)
			{
				SetPluginCompatibleAnyPlatform(path, enable);
			}
		}

		/// <summary>
        /// Sets the compatibility of a Unity plugin with any platform.
        /// </summary>
        /// <param name="path">The path to the plugin.</param>
        /// <param name="enable">Specifies whether to enable or disable the compatibility.</param>
		private static void SetPluginCompatibleAnyPlatform(string path, bool enable)
		{
			GameLog.Verbose(TAG, "SetPluginCompatibleAnyPlatform");

			if (File.Exists(path) || Directory.Exists(path))
			{
				PluginImporter importer = AssetImporter.GetAtPath(path) as PluginImporter;
				if (importer != null)
				{
					if (!importer.GetCompatibleWithAnyPlatform().Equals(enable))
					{
						importer.SetCompatibleWithAnyPlatform(enable);
						importer.SaveAndReimport();
					}
				}
			}
		}

		/// <summary>
        /// Updates the market based on the current target platform.
        /// </summary>
        public static void UpdateMarketForTargetPlatform()
        {
            var market = GetConfiguration().core.market;

            if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.Android)
            {
                configuration.core.market = configuration.core.androidMarket;
            }
            else if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.iOS)
            {
                configuration.core.market = configuration.core.iOSMarket;
            }
            else if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.StandaloneWindows || EditorUserBuildSettings.activeBuildTarget == BuildTarget.StandaloneWindows64)
            {
                configuration.core.market = configuration.core.windowsMarket;
            }

            if (!market.Equals(configuration.core.market))
            {
                GameLog.Verbose(TAG, $"UpdateMarketForTargetPlatform - {configuration.core.market}");
                EditorUtility.SetDirty(configuration);
            }
        }
	}
}
