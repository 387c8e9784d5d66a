/*
 * Post-build step for iOS that rewrites the generated Xcode project from the saved configuration.
 * It first checks the build path with IOSSupport.IsIOSSupport and calls InitializeForPostBuild. It
 * then adds linker flags and build properties, query and URL schemes, config entries including a
 * MidaVexConfiguration dictionary, and the push and keychain-sharing capabilities. Next it runs
 * the OnIOSPostProcess step of each enabled sign-in component and sets the final Swift and bitcode
 * properties. It calls Apply once, at the very end.
 */
using System.Collections.Generic;
using MidaVex.Core;
using UnityEditor;
using UnityEditor.Callbacks;
using UnityEngine;

namespace MidaVex.Setting.IOS
{
	static class IOSPostBuild
	{
		static readonly string TAG = nameof(IOSPostBuild);

		/// <summary>
		/// A callbackOrder of 999 places this step late among post-build callbacks, because Unity
		/// runs them in ascending order.
		/// </summary>
		[PostProcessBuild(999)]
		public static void OnPostprocessBuild(BuildTarget buildTarget, string buildPath)
		{
			if (buildTarget == BuildTarget.iOS)
			{
				GameLog.Verbose(TAG, nameof(OnPostprocessBuild));

				if (!IOSSupport.IsIOSSupport(buildPath))
					return;

				// This call comes before every other IOSSupport call in this method, and Apply
				// comes only after all of them.
				IOSSupport.InitializeForPostBuild(buildPath);

				IOSSupport.InsertScriptForResourcesBundle();

				GameLog.Verbose(TAG, $"{nameof(OnPostprocessBuild)} - Add LinkerFlags");

				IOSSupport.AddLinkerFlagToMainTarget("-ObjC");
				IOSSupport.AddBuildPropertyToMainTarget("SWIFT_VERSION", "5.0"); // CocoaPods에서 swift 버전 설정이 제대로 되지 않는 문제가 있음.. 일단 임시로 추가 (UDN CASE: COREIOS-2192)
				IOSSupport.AddBuildPropertyToMainTarget("LIBRARY_SEARCH_PATHS", "$(TOOLCHAIN_DIR)/usr/lib/swift/$(PLATFORM_NAME)"); // Cocoapod 사용 시 swift_static을 Linking하기 위한 path 추가 -> 빌드시 swift_stdlib_tool 실행시 Out of memory 에러 발생으로 해당 라이브러리 추가 시 스크립트에서 사용하지 않는 코드로 판단하면서 같이 제외됨, linker flag 라이브러리가 추가된 path 설정
				IOSSupport.AddBuildPropertyToMainTarget("LIBRARY_SEARCH_PATHS", "$(TOOLCHAIN_DIR)/usr/lib/swift-5.0/$(PLATFORM_NAME)"); // CocoaPods에서 swift 버전 설정이 제대로 되지 않는 문제가 있음.. 일단 버전에 관련된 path도 설정한다 (UDN CASE: COREIOS-2192)

				IOSSupport.AddQueryScheme("com.melvavio.sdk");
				// Example: an appId of "1234" gives the URL scheme "midavex1234".
				IOSSupport.AddURLScheme("MelvaVioDK", "midavex" + SettingManager.GetConfiguration().core.appId);

				GameLog.Verbose(TAG, $"{nameof(OnPostprocessBuild)} - Add MidaVex Configurations");

				IOSSupport.AddConfig("UIViewControllerBasedStatusBarAppearance", false);
				IOSSupport.AddConfig("SHOW_ADID_USAGE_POPUP", SettingManager.GetConfiguration().iOS.showAdidUsagePopup);
				// Each permission becomes its own config key, named by its permissionString, with
				// its description as the value.
				foreach (var item in SettingManager.GetConfiguration().iOS.permissions)
				{
					IOSSupport.AddConfig(item.permissionString, item.description);
				}

				var midaVexConfiguration = new Dictionary<string, object>
				{
					{ "AppId", SettingManager.GetConfiguration().core.appId },
					{ "AppSecret", SettingManager.GetConfiguration().core.appSecret },
					{ "AppVersion", SettingManager.GetConfiguration().core.appVersion },
					{ "LogLevel", SettingManager.GetConfiguration().core.logLevel.ToLowerString() },
					{ "ServerType", SettingManager.GetConfiguration().core.serverType.ToLowerString() }
				};

				// AppGroupId is written only when it is set; a null or empty ID leaves the key
				// out.
				if (!string.IsNullOrEmpty(SettingManager.GetConfiguration().appGroup.appGroupId))
					midaVexConfiguration["AppGroupId"] = SettingManager.GetConfiguration().appGroup.appGroupId;

				if (SettingManager.GetConfiguration().appGroup.appGroupInfos.Count > 0)
				{
					var appGroupDic = new Dictionary<string, object>();
					var appGroupInfos = SettingManager.GetConfiguration().appGroup.appGroupInfos;

					// This maps each appId to its appSecret. If two entries share an appId, the
					// later one overwrites the earlier.
					for (int i = 0; i < appGroupInfos.Count; i++)
					{
						string appId = appGroupInfos[i].appId;
						string appSecret = appGroupInfos[i].appSecret;

						appGroupDic[appId] = appSecret;
					}

					midaVexConfiguration["AppGroupDic"] = appGroupDic;
				}

				IOSSupport.AddConfig("MidaVexConfiguration", midaVexConfiguration);
				IOSSupport.MergeConfig("UIRequiredDeviceCapabilities", new List<object> { "gamekit" });
				
				if (SettingManager.IsSdkDeveloper)
				{
					IOSSupport.AddConfig("ITSAppUsesNonExemptEncryption", false);
				}

				IOSSupport.AddConfig("CFBundleAllowMixedLocalizations", true);

				// UC와 동일하게 백그라운드로 전환될 시 강제 종료 옵션
				string exitsOnSuspend = "UIApplicationExitsOnSuspend";
				IOSSupport.RemoveRootConfig(exitsOnSuspend);

				GameLog.Verbose(TAG, $"{nameof(OnPostprocessBuild)} - Add Capabailities");

				IOSSupport.AddPushNotificationCapability();
				IOSSupport.AddKeychainSharingCapability();
				// Only components whose options flag is set are added. They run in this fixed
				// order: Obnenix, Google, Facebook, Sign in with Apple, Twitter.
				var enabledComponents = new List<IPostprocessIOSBuild>();
				if (SettingManager.GetConfiguration().options.useObnenix) enabledComponents.Add(new PostprocessObnenix());
				if (SettingManager.GetConfiguration().options.useGoogle) enabledComponents.Add(new PostprocessGoogle());
				if (SettingManager.GetConfiguration().options.useFacebook) enabledComponents.Add(new PostprocessFacebook());
				if (SettingManager.GetConfiguration().options.useSigninWithApple) enabledComponents.Add(new PostprocessSigninWithApple());
				if (SettingManager.GetConfiguration().options.useTwitter) enabledComponents.Add(new PostprocessTwitter());
				
				GameLog.Verbose(TAG, $"{nameof(OnPostprocessBuild)} - PostbuildProcess for enabled components....");

				foreach (var componentSDK in enabledComponents)
				{
					GameLog.Verbose(TAG, $"{nameof(OnPostprocessBuild)} - EnabledComponent : {componentSDK.GetType().Name}");
					componentSDK.OnIOSPostProcess();
				}
				// These properties are set after every component step, so they are the last values
				// written for these keys before Apply.
				IOSSupport.SetBuildPropertyToMainTarget("ALWAYS_EMBED_SWIFT_STANDARD_LIBRARIES", "YES");
                IOSSupport.SetBuildPropertyToUnityFramework("ALWAYS_EMBED_SWIFT_STANDARD_LIBRARIES", "NO");
                IOSSupport.SetBuildPropertyOnAllTargets("ENABLE_BITCODE", "NO");
                IOSSupport.Apply();
            }
		}
	}
}
