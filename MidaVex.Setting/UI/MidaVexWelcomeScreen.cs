/*
 * Builds the editor welcome window in three stacked panels. The top panel shows a downloaded logo,
 * the SDK version and a language dropdown. The guide panel shows a tree of guide entries on the
 * left and the selected entry's content on the right. The bottom panel has a show-on-startup
 * toggle and a Close button. OnEnable creates the markdown parser and renderer before its first
 * await, so they already exist when CreateGUI builds the guide panel. The style sheet, the panel
 * references and the selected index are static, so every instance of the window shares them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Core.Unity;
using UnityEditor;
using UnityEditor.PackageManager;
using UnityEditor.PackageManager.Requests;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class MidaVexWelcomeScreen : EditorWindow
    {
        static readonly string TAG = nameof(MidaVexWelcomeScreen);
        static readonly string logoPath = "Images/CI_melvavio_primary.png";
        /// <summary>
        /// Starts as "ko" and is overwritten by the language dropdown; it selects the guide list
        /// file, e.g. "en" gives "guide-list_en.md".
        /// </summary>
        static string _language = "ko";
        private string GuideListFileName => "guide-list_" + _language + ".md";
        /// <summary>
        /// Returns rich text with the version underlined when SettingManager reports an installed
        /// Crashlytics version, otherwise the text "None".
        /// </summary>
        private string InstalledFirebaseCrashlyticsVersion
        {
            get
            {
                string version;
                if (SettingManager.TryGetCrashlyticsVersion(out version))
                {
                    return "Crashlyics Version : <u>" + version + "</u> (installed)";
                }
                return "Crashlyics Version : None";
            }
        }

        /// <summary>
        /// Requests the FirebaseCrashlytics component at SettingManager's recommended version and
        /// hands the request to the download dialog.
        /// </summary>
        private void ImportFirebaseUnitypackage()
        {
            var builder = UnityPackageUrlBuilder.FirebaseBuilder()
                .SetComponentName("FirebaseCrashlytics")
                .SetVersion(SettingManager.RecommendedFirebaseCrashlyticsVersion);
            UnityPackageDownloadWindow.OpenDialog(builder);
        }

        /// <summary>
        /// USS class names attached to the panels and their children so the loaded style sheet can
        /// style them.
        /// </summary>
        static readonly string s_TopPanelClassName = "top-panel";
        static readonly string s_LogoContainerClassName = "logo-container";
        static readonly string s_InformationContainerClassName = "information-container";
        static readonly string s_LanguageClassName = "language";
        static readonly string s_VersionClassName = "version";
        static readonly string s_GuidePanelClassName = "guide-panel";
        static readonly string s_GuideLeftContainerClassName = "guide-left-container";
        static readonly string s_GuideRightContainerClassName = "guide-right-container";
        static readonly string s_BottomPanelClassName = "bottom-panel";
        static readonly string s_CloseButtonClassName = "close-button";

        /// <summary>
        /// Static, so these refer to whichever panels the most recent CreateGUI call created.
        /// </summary>
        static VisualElement topPanel;
        static VisualElement guidePanel;
        /// <summary>
        /// Replaced with a new list each time the guide panel is rebuilt.
        /// </summary>
        List<TreeViewItemData<SdkGuideTreeView.GuideDocument>> treeViewItemDatas;
        static VisualElement bottomPanel;

        SdkMarkdownParser parser;
        SdkMarkdownRenderer renderer;

        /// <summary>
        /// Static, so the chosen guide entry carries over when the language changes or the window
        /// is reopened, and SetSelection re-applies it after each rebuild.
        /// </summary>
        static int selectedIndex = 0;

        static readonly string s_AssetsFolderName = "Assets";
        static readonly string s_ResourceFolderName = "MidaVex/Resources";
        static readonly string s_StyleSheetFileName = "SdkStyle.uss";
        static StyleSheet styleSheet;
        /// <summary>
        /// Joins Assets, MidaVex/Resources, a folder named after the SDK version and SdkStyle.uss;
        /// with version "1.2.3" the file sits in the "1.2.3" folder, and a null version drops that
        /// folder because Path.Combine skips empty parts.
        /// </summary>
        static string StyleSheetPath => Path.Combine(s_AssetsFolderName, s_ResourceFolderName, SdkVersion.Version ?? "", s_StyleSheetFileName);
        /// <summary>
        /// Returns the cached sheet if it exists; otherwise ensures the version folder exists,
        /// downloads the file only when it is not already on disk, and loads it through
        /// AssetDatabase. If loading yields null, nothing is cached and the next call tries again.
        /// </summary>
        public static async Task<StyleSheet> GetStyleSheetAsync()
        {
            if (styleSheet == null)
            {
                // The folder must exist before the download writes the file into it.
                Directory.CreateDirectory(Path.GetDirectoryName(StyleSheetPath));

                if (!File.Exists(StyleSheetPath))
                    await S3DownloadManager.Instance.DownloadStyleSheetFile(s_StyleSheetFileName, StyleSheetPath);

                styleSheet = AssetDatabase.LoadAssetAtPath(StyleSheetPath, typeof(StyleSheet)) as StyleSheet;
            }
            return styleSheet;
        }

        async void OnEnable()
        {
            // Records in SessionState that the window has been shown during this editor session.
            SessionState.SetBool(SettingManager.ShownKey, true);
            rootVisualElement.style.flexGrow = 1;
            parser = new SdkMarkdownParser(this);
            renderer = new SdkMarkdownRenderer();
            // The sheet is attached only after the download finishes, so the panels may appear
            // briefly without styling.
            rootVisualElement.styleSheets.Add(await GetStyleSheetAsync());
        }

        /// <summary>
        /// Clears the root and creates fresh panels, then fills them in order: top, guide, bottom.
        /// The panels are added to the root only after the downloads for the logo and the guide
        /// list have finished.
        /// </summary>
        public async void CreateGUI()
        {
            rootVisualElement.Clear();
            topPanel = new VisualElement();
            guidePanel = new VisualElement();
            bottomPanel = new VisualElement();

            await UpdateTopPanelAsync();
            await UpdateGuidePanelAsync();
            UpdateBottomPanel();

            rootVisualElement.Add(topPanel);
            rootVisualElement.Add(guidePanel);
            rootVisualElement.Add(bottomPanel);
        }

        private async Task UpdateTopPanelAsync()
        {
            topPanel.AddToClassList(s_TopPanelClassName);

            var logo = new VisualElement();
            logo.AddToClassList(s_LogoContainerClassName);
            // The logo texture is fetched from remote storage each time the top panel is built.
            logo.style.backgroundImage = await S3DownloadManager.Instance.DownloadTexture2D(logoPath);

            var informationContainer = new VisualElement();
            informationContainer.AddToClassList(s_InformationContainerClassName);

            var version = new Label { text = "Version : " + SdkVersion.Version };
            version.AddToClassList(s_VersionClassName);

            // Index 0 selects "ko"; changing the value stores the new language and rebuilds only
            // the guide panel.
            var language = new DropdownField(new List<string> { "ko", "en" }, 0) { viewDataKey = "Language" };
            language.AddToClassList(s_LanguageClassName);
            language.RegisterValueChangedCallback(async (evt) =>
            {
                _language = evt.newValue;
                await UpdateGuidePanelAsync();
            });

            informationContainer.Add(version);
            informationContainer.Add(language);

            topPanel.Add(logo);
            topPanel.Add(informationContainer);
        }

        /// <summary>
        /// Downloads the guide list for the current language, parses it and builds the tree. A
        /// fixed "Configuration" entry comes first, followed by the entries the renderer creates
        /// from the list. A selection handler fills the right-hand side, and the saved index is
        /// re-selected at the end.
        /// </summary>
        private async Task UpdateGuidePanelAsync()
        {
            var markdown = await S3DownloadManager.Instance.DownloadDocument(GuideListFileName);
            // On a null or empty download the method logs an error and returns before clearing, so
            // the existing guide panel is left unchanged.
            if (string.IsNullOrEmpty(markdown))
            {
                GameLog.Error(TAG, "Failed to load guide list: " + GuideListFileName);
                return;
            }
            guidePanel.Clear();
            guidePanel.AddToClassList(s_GuidePanelClassName);

            var guideLeftContainer = new VisualElement();
            guideLeftContainer.AddToClassList(s_GuideLeftContainerClassName);

            var guideRightContainer = new VisualElement();
            guideRightContainer.AddToClassList(s_GuideRightContainerClassName);

            var guideTreeView = new SdkGuideTreeView();
            // Configuration uses id 0 and is first, so selectedIndex 0 opens the configuration
            // inspector.
            treeViewItemDatas = new List<TreeViewItemData<SdkGuideTreeView.GuideDocument>>()
            {
                new(0,
                    new SdkGuideTreeView.GuideDocument("Configuration", ShowConfigurationSetting))
            };

            var doc = parser.Parse(markdown);
            treeViewItemDatas.AddRange(renderer.CreateGuideTree(doc));
            guideTreeView.Initialize(treeViewItemDatas);

            // Entries are handled in priority order: a non-empty DocumentPath is downloaded as
            // "<path>.md", parsed and rendered; otherwise ShowDetail is called; otherwise
            // ShowDetailAsync is awaited.
            guideTreeView.selectedIndicesChanged += async (selectedIndices) =>
            {
                // An empty selection is ignored and leaves the right-hand content in place.
                if (!selectedIndices.Any()) return;
                selectedIndex = selectedIndices.First();

                SdkGuideTreeView.GuideDocument selected = guideTreeView.GetItemDataForIndex<SdkGuideTreeView.GuideDocument>(selectedIndex);

                if (!string.IsNullOrEmpty(selected.DocumentPath))
                {
                    guideRightContainer.Clear();
                    // The loading circle stays in the right container until the rendered document
                    // replaces it.
                    guideRightContainer.Add(new SdkLoadingCircle());

                    var markdown = await S3DownloadManager.Instance.DownloadDocument(selected.DocumentPath + ".md");
                    if (string.IsNullOrEmpty(markdown))
                    {
                        GameLog.Error(TAG, "Failed to load document: " + selected.DocumentPath + ".md");
                        return;
                    }

                    MarkdownDocument doc = parser.Parse(markdown);
                    // The right container is only replaced when parsing produced at least one
                    // element.
                    if (doc.Elements.Count > 0)
                    {
                        var docResult = await renderer.ShowDocumentAsync(doc);
                        guideRightContainer.Clear();
                        guideRightContainer.Add(docResult);
                    }
                    return;
                }

                if (selected.ShowDetail != null)
                {
                    guideRightContainer.Clear();
                    guideRightContainer.Add(selected.ShowDetail());
                }
                else if (selected.ShowDetailAsync != null)
                {
                    guideRightContainer.Clear();
                    guideRightContainer.Add(await selected.ShowDetailAsync());
                }
            };
            // SetSelection raises selectedIndicesChanged, so the handler has to be registered
            // first for the right-hand content to appear on rebuild.
            guideTreeView.SetSelection(selectedIndex);

            guideLeftContainer.Add(guideTreeView);

            guidePanel.Add(guideLeftContainer);
            guidePanel.Add(guideRightContainer);
        }

        /// <summary>
        /// The toggle reads the show-on-startup preference, defaulting to true, and writes every
        /// change straight back to EditorPrefs.
        /// </summary>
        void UpdateBottomPanel()
        {
            bottomPanel.AddToClassList(s_BottomPanelClassName);

            var showOnStartToggle = new Toggle
            {
                text = " Show this window on startup",
                value = EditorPrefs.GetBool(SettingManager.ShowOnStartKey, true),
            };
            showOnStartToggle.RegisterValueChangedCallback(evt =>
            {
                EditorPrefs.SetBool(SettingManager.ShowOnStartKey, evt.newValue);
            });

            var button = new Button { text = "Close" };
            button.clicked += () =>
            {
                Close();
            };

            button.AddToClassList(s_CloseButtonClassName);

            bottomPanel.Add(showOnStartToggle);
            bottomPanel.Add(button);
        }

        /// <summary>
        /// Creates a ConfigurationEditor for the object returned by GetConfiguration and uses its
        /// inspector UI. It binds the UI to the editor's serializedObject so field edits are
        /// written to that object. The UI sits in a scroll view with the horizontal scroller
        /// hidden.
        /// </summary>
        VisualElement ShowConfigurationSetting()
        {
            var scrollView = new ScrollView { horizontalScrollerVisibility = ScrollerVisibility.Hidden };
            var container = new VisualElement();
            scrollView.Add(container);

            var editor = (ConfigurationEditor)ConfigurationEditor.CreateEditor(SettingManager.GetConfiguration());
            var root = editor.CreateInspectorGUI();
            root.Bind(editor.serializedObject);
            container.Add(root);
            return scrollView;
        }


        void MovePlayerSetting()
        {
            SettingsService.OpenProjectSettings("Project/Player");
        }

        void MoveLocalization()
        {
            SettingsService.OpenProjectSettings("Project/Localization");
        }

        /// <summary>
        /// Opens the Android manifest at its fixed Plugins/Android path with the editor's default
        /// handler.
        /// </summary>
        void OpenAndroidManifest()
        {
            AssetDatabase.OpenAsset(AssetDatabase.LoadAssetAtPath<TextAsset>("Assets/Plugins/Android/AndroidManifest.xml"));
        }

        async Task InstallLocalizationAsync()
        {
            await InstallPackage("com.unity.localization");
        }

        /// <summary>
        /// Starts a Package Manager add request and yields back to the editor until IsCompleted
        /// becomes true. After that it shows a dialog naming the identifier.
        /// </summary>
        async Task InstallPackage(string identifier)
        {
            AddRequest Request = Client.Add(identifier);
            while (!Request.IsCompleted)
            {
                await Task.Yield();
            }

            EditorUtility.DisplayDialog("InstallPackage", "Complete Add Request : " + identifier, "OK");
        }

        /// <summary>
        /// Deletes the per-version style sheet folders under Assets/MidaVex/Resources except the
        /// current version's. Only folder names of three dot-separated digit groups are removed.
        /// For example, with version "1.4.0", "1.3.2" is deleted, while "1.4.0", "1.4" and "latest"
        /// are kept. The asset database is refreshed afterwards.
        /// </summary>
        public static void DeleteStyleSheets()
        {
            var version = SdkVersion.Version;
            var root = Path.Combine(s_AssetsFolderName, s_ResourceFolderName);
            if (!Directory.Exists(root)) return;

            var pattern = new System.Text.RegularExpressions.Regex(@"^\d+\.\d+\.\d+$");
            foreach (var dir in Directory.GetDirectories(root))
            {
                var name = Path.GetFileName(dir);

                // The comparison ignores case.
                if (string.Equals(name, version, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!pattern.IsMatch(name))
                {
                    continue;
                }

                if (!string.Equals(name, version, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // AssetDatabase takes project paths with forward slashes, so Windows
                        // separators are converted.
                        var assetPath = dir.Replace("\\", "/");
                        AssetDatabase.DeleteAsset(assetPath);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one folder is logged, and the loop moves on to the
                        // remaining folders.
                        GameLog.Error(TAG, $"Failed to delete style sheet folder: {dir}\n{ex}");
                    }
                }
            }

            AssetDatabase.Refresh();
        }
    }
}
