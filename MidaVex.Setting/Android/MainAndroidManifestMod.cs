/*
 * Prepares the project's AndroidManifest.xml for a build, copying a Unity template into place if
 * none exists and then rewriting manifest, application and main-activity settings in the XML.
 * UpdateAndroidManifest runs the steps in a set order: create the file, inject the changes, then
 * save. Every edit goes through one lazily loaded XmlDocument held in a static field. Saving
 * writes that document to disk and clears the field, so the next access reads the file again.
 * SetHardwareAcceleratedForPostBuild works apart from the cache, loading, editing and saving a
 * manifest under a given build folder in one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using MidaVex.Core;
using static MidaVex.Core.Unity.Configuration;
using MidaVex.Setting;
using UnityEditor;
using UnityEngine;

#nullable enable
namespace MidaVex.Setting.Android 
{
    /// <summary>
    /// AndroidManifest.xml 파일을 수정합니다.
    /// </summary>
    internal static class MainAndroidManifestMod
    {
        /// <summary>
        /// TAG
        /// </summary>
        static readonly string TAG = "MainAndroidManifestMod";

        /// <summary>
        /// Prefix for the deep-link schemes this class adds, for example "midavex" + appId "1234"
        /// gives "midavex1234"; CleanIntentFilter also uses it to spot filters it added on an
        /// earlier run.
        /// </summary>
        static readonly string schemePrefix = "midavex";

        /// <summary>
        /// Cached manifest; null until Document is first read, and set back to null by
        /// SaveAndroidManifestXML.
        /// </summary>
        private static XmlDocument? document;
        /// <summary>
        /// Android 메니페스트 파일에 대한 XMLDocument 을 반환
        /// single ton
        /// </summary>
        public static XmlDocument Document
        {
            get
            {
                // The first access loads the file at ManifestAbsolutePath, so the file must
                // already exist; later accesses return the same object until a save clears the
                // cache.
                if (document == null) return document = LoadAndroidManifestXML(AndroidSupport.ManifestAbsolutePath);
                else return document;
            }
        }

        /// <summary>
        /// AndroidManifest.xml 파일을 로드합니다.
        /// </summary>
        /// <param name="manifestPath"></param>
        /// <returns></returns>
        private static XmlDocument LoadAndroidManifestXML(string manifestPath)
        {
            var xmlDocument = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while the manifest
            // loads.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(manifestPath);
            return xmlDocument;
        }

        /// <summary>
        /// AndroidManifest.xml 파일을 수정합니다
        /// </summary>
        public static void UpdateAndroidManifest()
        {        
            // The order matters: Document loads from disk on first use, so the file must be
            // created before injection reads it, and the save must come last to keep the edits.
            CreateAndroidManifest();
            InjectAndroidManifest();
            SaveAndroidManifestXML();
        }

        /// <summary>
        /// AndroidManifest.xml 파일이 없을경우 유니티에 기본 경로에서 복사생성
        /// </summary>
        public static void CreateAndroidManifest()
        {
            GameLog.Verbose(TAG, nameof(CreateAndroidManifest));

            // Makes sure the manifest's folder exists so the File.Copy below has a place to write.
            Directory.CreateDirectory(Path.GetDirectoryName(AndroidSupport.ManifestAbsolutePath) ?? string.Empty);

            // An existing manifest is never replaced; only a missing one is seeded from the
            // editor's template.
            if (!File.Exists(AndroidSupport.ManifestAbsolutePath)) {
                string manifestPath = string.Empty;
                // Looks first for UnityManifest.xml in the editor's Android playback engine; on
                // editors other than macOS and Windows the path stays empty, so the File.Exists
                // checks fail.
                if(Application.platform == RuntimePlatform.OSXEditor)
                {
                    //UnityManifest
                    manifestPath = Path.Combine(EditorApplication.applicationContentsPath , "PlaybackEngines/androidplayer/Apk/UnityManifest.xml");
                }
                else if(Application.platform == RuntimePlatform.WindowsEditor)
                {
                    manifestPath = Path.Combine(EditorApplication.applicationContentsPath , "PlaybackEngines/androidplayer/Apk/UnityManifest.xml");
                }
              
                // Falls back to the older AndroidManifest.xml template when UnityManifest.xml is
                // not found.
                if(!File.Exists(manifestPath))
                {
                    //AndroidManifest
                    if(Application.platform == RuntimePlatform.OSXEditor)
                    {
                        manifestPath = Path.Combine(EditorApplication.applicationContentsPath, "PlaybackEngines/androidplayer/Apk/AndroidManifest.xml");
                    }
                    else if(Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        manifestPath = Path.Combine(EditorApplication.applicationContentsPath , "PlaybackEngines/AndroidPlayer/Apk/AndroidManifest.xml");
                    }
                }

                // If neither template exists, only an error is logged and no file is created, so
                // the later Document load has nothing to read.
                if (!File.Exists(manifestPath))
                {
                    GameLog.Error(TAG, $"{nameof(CreateAndroidManifest)} - AndroidManifest.xml deesn't exist");
                }
                else File.Copy(manifestPath, AndroidSupport.ManifestAbsolutePath);
            }
        }

        /// <summary>
        /// 메니페스트 파일 주입.
        /// </summary>
        static void InjectAndroidManifest()
        {
            GameLog.Verbose(TAG, nameof(InjectAndroidManifest));        

            // ModifyManifest has to run before ModifyApplication because it declares the tools
            // prefix that ModifyApplication looks up.
            ModifyManifest();
            ModifyApplication();
            ModifyMainActivity();

        }


        /// <summary>
        /// manifest 태그를 수정합니다
        /// </summary>
        static void ModifyManifest()
        {
            GameLog.Verbose(TAG, nameof(ModifyManifest));

            var manifestNode = Document.FindChildNode("manifest");
            // GetAttribute returns an empty string when the attribute is missing, so a manifest
            // without the tools declaration gets one added here.
            if (!(manifestNode as XmlElement)!.GetAttribute("xmlns:tools").Equals("http://schemas.android.com/tools"))
            {
                (manifestNode as XmlElement)!.SetAttribute("xmlns:tools", "http://schemas.android.com/tools");
            }
        }


        /// <summary>
        /// 어플리케이션 속성을 수정합니다.
        /// </summary>
        static void ModifyApplication()
        {
            GameLog.Verbose(TAG, nameof(ModifyApplication));

            var manifestNode = Document.FindChildNode("manifest");
            var applicationNode = manifestNode.FindChildNode("application");         

            // GetNamespaceOfPrefix returns the URI declared for the prefix on this node or its
            // ancestors, and an empty string if there is none.
            var androidNamespace = manifestNode.GetNamespaceOfPrefix("android");
            var toolsNamespace = manifestNode.GetNamespaceOfPrefix("tools");

            // hardwareAccelerated
            var hardwareAccelerated = Document.CreateNode(XmlNodeType.Attribute, "hardwareAccelerated",
                androidNamespace);
            hardwareAccelerated.Value = "true";
            // SetNamedItem replaces an attribute that has the same local name and namespace, so
            // running this again overwrites the value rather than adding a second attribute.
            applicationNode.Attributes!.SetNamedItem(hardwareAccelerated);

            

            // theme
            if (applicationNode.Attributes!["android:theme"] != null)
            {
                // This runs only when the application already has android:theme, and then it
                // overwrites the value; a manifest without a theme is left without one.
                var theme = Document.CreateNode(XmlNodeType.Attribute, "theme", androidNamespace);
                theme.Value = "@style/UnityThemeSelector";
                applicationNode.Attributes!.SetNamedItem(theme);
            }

             // tools:replace
             var toolsReplace = Document.CreateNode(XmlNodeType.Attribute, "replace", toolsNamespace);
             // In the Android manifest merger, tools:replace makes this manifest's allowBackup
             // value win over the values in library manifests.
             toolsReplace.Value = "android:allowBackup";
             applicationNode.Attributes!.SetNamedItem(toolsReplace);

            // allowBackup
            var allowBackup = Document.CreateNode(XmlNodeType.Attribute, "allowBackup", androidNamespace);
            allowBackup.Value = "false";
            applicationNode.Attributes!.SetNamedItem(allowBackup);

            // allowNativeHeapPointerTagging (MTE)
            var allowNativeHeapPointerTagging = Document.CreateNode(XmlNodeType.Attribute, "allowNativeHeapPointerTagging", androidNamespace);
            // Turns off native heap pointer tagging for the app.
            allowNativeHeapPointerTagging.Value = "false";
            applicationNode.Attributes!.SetNamedItem(allowNativeHeapPointerTagging);

            // unityplayer.SkipPermissionsDialog
            var metaDataElement = Document.CreateElement("meta-data");
            metaDataElement.SetAttribute("name", androidNamespace, "unityplayer.SkipPermissionsDialog");
            metaDataElement.SetAttribute("value", androidNamespace, "true");
            // The meta-data entry is added through the extension with the android prefix; the flag
            // is true here and false for the ad entry below.
            applicationNode.AppendOrReplaceChildWithPrefix("android", metaDataElement, true);

             // com.google.android.gms.ads.APPLICATION_ID
             var adMetaDataElement = Document.CreateElement("meta-data");
             adMetaDataElement.SetAttribute("name", androidNamespace, "com.google.android.gms.ads.APPLICATION_ID");
             adMetaDataElement.SetAttribute("value", androidNamespace, "ca-app-pub-XXXXXXXXXXXXXXXX~XXXXXXXXXX");
             applicationNode.AppendOrReplaceChildWithPrefix("android", adMetaDataElement, false);

            // add MILATRAPush tag
            if (SettingManager.GetConfiguration().android.usePush) 
            {
                // The Firebase messaging service entry is added only when the configuration turns
                // push on; with push off, no service element is written here.
                var serviceElement = Document.CreateElement("service");

                serviceElement.SetAttribute("name", androidNamespace, "com.midavex.push.MILATRAFirebaseMsgService");
                serviceElement.SetAttribute("exported", androidNamespace, "false");
                var intentFilter = Document.CreateElement("intent-filter");
                var action = Document.CreateElement("action");
                action.SetAttribute("name", androidNamespace, "com.google.firebase.MESSAGING_EVENT");

                intentFilter.AppendChild(action);
                serviceElement.AppendChild(intentFilter);

                applicationNode.AppendOrReplaceChildWithPrefix("android", serviceElement, true);
            }
        }

        /// <summary>
        /// 메인액티비티 관련부분을 수정합니다.
        /// </summary>
        static void ModifyMainActivity()
        {
            GameLog.Verbose(TAG, nameof(ModifyMainActivity));

            // The main activity is the first activity whose intent-filter has the MAIN action; if
            // none is found, the activity edits are skipped after an error is logged.
            var mainActivity = FindMainActivity();
            if (mainActivity == null)
            {
                GameLog.Error(TAG, $"{nameof(ModifyMainActivity)} - Main activity deesn't exist in AndroidManifest.xml.");
                return;
            }

            var androidNamespace = mainActivity.GetNamespaceOfPrefix("android");

            // hardwareAccelerated
            var hardwareAccelerated = Document.CreateNode(XmlNodeType.Attribute, "hardwareAccelerated",
                androidNamespace);
            hardwareAccelerated.Value = "true";
            mainActivity.Attributes!.SetNamedItem(hardwareAccelerated);

            // exported
            var exported = Document.CreateNode(XmlNodeType.Attribute, "exported",
                androidNamespace);
            exported.Value = "true";
            mainActivity.Attributes!.SetNamedItem(exported);

            // Old filters are removed before new ones are added, so running this again regenerates
            // the deep-link filters instead of stacking copies.
            CleanIntentFilter(mainActivity);
            // Adds a scheme-only filter for the app's own id, for example appId "1234" gives the
            // scheme "midavex1234" with no host.
            CreateIntentFilter(mainActivity, androidNamespace, schemePrefix + SettingManager.GetConfiguration().core.appId, null);
            foreach (var appGroupInfo in SettingManager.GetConfiguration().appGroup.appGroupInfos)
            {
                // The app group entry that matches the core appId is skipped because its filter
                // was already added above; repeats among the other entries are not filtered out.
                if (string.Equals(appGroupInfo.appId, SettingManager.GetConfiguration().core.appId))
                {
                    continue;
                }
                
                CreateIntentFilter(mainActivity, androidNamespace, schemePrefix + appGroupInfo.appId, null);
            }
            // These two filters use string resources for scheme and host, and CleanIntentFilter
            // removes them on the next run because their scheme starts with
            // "@string/obnenix_scheme".
            CreateIntentFilter(mainActivity, androidNamespace, "@string/obnenix_scheme", "@string/kakaolink_host");
            CreateIntentFilter(mainActivity, androidNamespace, "@string/obnenix_scheme", "@string/kakaostory_host");
        }

        /// <summary>
        /// intent-filter 를 생성합니다.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="androidNamespaceURI"></param>
        /// <param name="scheme"></param>
        /// <param name="host"></param>
        static void CreateIntentFilter(XmlNode parent, string androidNamespaceURI, string scheme, string? host)
        {
            GameLog.Verbose(TAG, nameof(CreateIntentFilter));

            // Builds one VIEW filter with the DEFAULT and BROWSABLE categories and a single data
            // element.
            XmlElement intentFilter = Document.CreateElement("intent-filter");
            XmlElement action = Document.CreateElement("action");
            XmlElement category = Document.CreateElement("category");
            XmlElement category2 = Document.CreateElement("category");
            XmlElement data = Document.CreateElement("data");

            action.SetAttribute("name", androidNamespaceURI, "android.intent.action.VIEW");
            category.SetAttribute("name", androidNamespaceURI, "android.intent.category.DEFAULT");
            category2.SetAttribute("name", androidNamespaceURI, "android.intent.category.BROWSABLE");
            data.SetAttribute("scheme", androidNamespaceURI, scheme);

            // A null or empty host leaves the data element with only a scheme, so it matches any
            // host for that scheme.
            if (!string.IsNullOrEmpty(host))
                data.SetAttribute("host", androidNamespaceURI, host);

            intentFilter.AppendChild(action);
            intentFilter.AppendChild(category);
            intentFilter.AppendChild(category2);
            intentFilter.AppendChild(data);
            // The filter is appended after the activity's existing children, so it ends up after
            // any filters kept by CleanIntentFilter.
            parent.AppendChild(intentFilter);
        }

        /// <summary>
        /// 클린업 하고싶은 intent-filter 노드 삭제
        /// </summary>
        /// <param name="parent"></param>
        static void CleanIntentFilter(XmlNode parent)
        {
            GameLog.Verbose(TAG, nameof(CleanIntentFilter));

            // Matches are collected first and removed after the loop, so the node list being
            // enumerated is not changed during the iteration.
            List<XmlNode> nodesToRemove = new List<XmlNode>();
            var intentFilterList = parent.SelectNodes("intent-filter");

            foreach (XmlNode intentFilter in intentFilterList)
            {
                // Only the first data child of each filter is checked; filters without one are
                // kept.
                var dataNode = intentFilter.SelectNodes("data")[0];
                
                //remove existing scheme... "midavex{appId}"
                try {
                    if(dataNode != null)
                    {
                        // A data element without android:scheme causes an exception here, which
                        // the catch logs, and that filter is kept.
                        if(dataNode.Attributes!["android:scheme"].Value.StartsWith(schemePrefix))
                        {
                            nodesToRemove.Add(intentFilter);
                        }
                        //remove old format... "@string/obnenix_scheme()"
                        else if(dataNode.Attributes["android:scheme"].Value.StartsWith("@string/obnenix_scheme"))
                        {
                            nodesToRemove.Add(intentFilter);
                        }
                    }
                }
                catch( Exception e ) {
                    // The exception is logged and the loop moves on to the next filter, so one bad
                    // filter does not stop the cleanup.
                    GameLog.Exception(e);            
                }
            }

            // Removes the filters whose scheme starts with "midavex" or "@string/obnenix_scheme";
            // all other filters, including the launcher MAIN filter, stay.
            foreach ( var child in nodesToRemove) {
                parent.RemoveChild(child);             
            }
          
        }

        /// <summary>
        /// Main activity를 찾는 함수
        /// </summary>
        /// <param name="targetDocument"> Android Manifest 파일에 대한 Xml document </param>
        /// <returns></returns>
        static XmlNode? FindMainActivity(XmlDocument? targetDocument = null)
        {
            try
            {
                GameLog.Verbose(TAG, nameof(FindMainActivity));

                // With no argument it searches the cached Document; the post-build path passes its
                // own freshly loaded document instead.
                var xmlDocument = targetDocument == null ? Document : targetDocument;
                // GetElementsByTagName finds activity elements at any depth, in document order, so
                // the first match wins.
                var activityElementList = xmlDocument.GetElementsByTagName("activity");

                foreach (XmlNode activityElement in activityElementList)
                {
                    var intentElementList = activityElement.SelectNodes("intent-filter");

                    foreach (XmlNode intentElement in intentElementList)
                    {
                        var actionElementList = intentElement.SelectNodes("action");

                        foreach (XmlNode actionElement in actionElementList)
                        {
                            // android:name is compared against the exact MAIN action string;
                            // actions without that attribute are skipped.
                            if (actionElement.Attributes!["android:name"] != null && actionElement.Attributes["android:name"].Value == "android.intent.action.MAIN")
                            {
                                return activityElement;
                            }
                        }
                    }
                }

                // Returns null when no activity declares MAIN; callers then log an error and
                // return.
                return null;
            }
            catch (Exception e)
            {
                // Any exception during the search is logged and treated the same as having no main
                // activity.
                GameLog.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// AndroidManifest.xml 파일을 저장합니다.
        /// </summary>
        static void SaveAndroidManifestXML()
        {
            GameLog.Verbose(TAG, nameof(SaveAndroidManifestXML));
            
            // Writes the cached document back to the absolute manifest path.
            Document.Save(AndroidSupport.ManifestAbsolutePath);
            // Clearing the cache makes the next Document access reload the file, so later edits
            // start from what is on disk.
            document = null;
            // Has Unity reimport the manifest through its project path so the asset database sees
            // the new content.
            AssetDatabase.ImportAsset(AndroidSupport.androidManifestPath);
        }

        /// <summary>
        /// PostProcess 시기에 Android Manifest 파일에 유니티 버전에 대응 하기 위해 HardwareAccelerated를 처리합니다.
        /// </summary>
        /// <param name="buildPath"> 앱 빌드 경로 (app/build/src/main/AndroidManifest.xml) </param>
        /// <param name="value"> HardwareAccelerated 옵션에 대한 값 </param>
        public static void SetHardwareAcceleratedForPostBuild(string buildPath, bool value)
        {
            GameLog.Verbose(TAG, nameof(SetHardwareAcceleratedForPostBuild));

            // Builds buildPath + "/src/main/AndroidManifest.xml" with the platform separator, for
            // example "out/unityLibrary" gives "out/unityLibrary/src/main/AndroidManifest.xml".
            var parentPath = new StringBuilder(buildPath);
            parentPath.Append(Path.DirectorySeparatorChar)
                .Append("src").Append(Path.DirectorySeparatorChar)
                .Append("main").Append(Path.DirectorySeparatorChar)
                .Append("AndroidManifest.xml");

            string resultPath = parentPath.ToString();

            // The local variable hides the static cache, so this edit neither reads nor changes
            // the cached Document.
            var document = LoadAndroidManifestXML(resultPath);
            var mainActivity = FindMainActivity(document);
            if (mainActivity == null)
            {
                GameLog.Error(TAG, $"{nameof(SetHardwareAcceleratedForPostBuild)} - Main activity deesn't exist in AndroidManifest.xml.");
                return;
            }

            var androidNamespace = mainActivity.GetNamespaceOfPrefix("android");

            // hardwareAccelerated
            var hardwareAccelerated = document.CreateNode(XmlNodeType.Attribute, "hardwareAccelerated",
                androidNamespace);
            // Convert.ToString gives "True" or "False", and lowering it gives the "true" or
            // "false" form the manifest uses.
            hardwareAccelerated.Value = Convert.ToString(value).ToLower();
            mainActivity.Attributes!.SetNamedItem(hardwareAccelerated);
            
            // Saves straight back to the build's manifest; unlike SaveAndroidManifestXML, no asset
            // reimport follows.
            document.Save(resultPath);
        }
    }
} // MidaVex.Setting.Android
