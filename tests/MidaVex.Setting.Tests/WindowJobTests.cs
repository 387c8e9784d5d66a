/*
 * Drives the welcome screen and the configuration Inspector through EditorPanels the way a user
 * would, each test inside a WindowProject whose downloads and infodesk point at the local platform
 * server. Panels are checked by the text EditorPanels.Describe produces, one line per element with
 * two-space indents for children. WindowProject.Until steps the host until asynchronous downloads
 * and requests show up, giving up after ten seconds by default. The tests also check effects
 * outside the panels: EditorPrefs, the configuration, the open-window list, files in the project
 * folder and the Editor log.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MidaVex.Setting.UI;
using MidaVex.Setting.Windows;
using UnityEditor;
using Xunit;

namespace MidaVex.Setting.Tests
{
    // One test a job of the setting windows, clicked through as the user does, against the stand-in platform server.
    public class WindowJobTests
    {
        [Fact]
        public void WelcomeScreen_ShowsLogoVersionLanguageGuideTreeConfigurationAndCloses()
        {
            using var w = new WindowProject();
            var root = w.Welcome();
            // The chosen node is drawn with > and the others with -, and the guide pages nest
            // under Guide by indentation, which the next assertion reads.
            EditorPanels.Choose(root, "Configuration");

            var shown = EditorPanels.Describe(root);
            Assert.StartsWith("Image 240x80\nLabel \"Version : 1.0.0\"\nDropdown Language: en (ko, en)\nTree\n  > Configuration\n  - Guide\n    - Getting Started\n    - Firebase Crashlytics", shown);
            Assert.Contains("Button [Test Configuration]", shown);
            // A count of one means the style sheet was attached once and not again on later
            // refreshes.
            Assert.Equal(1, root.styleSheets.count);
            // Unchecking writes false under ShowOnStartKey; the read defaults to true, so the
            // assert fails if nothing was written.
            EditorPanels.Set(root, "Show this window on startup", "false");
            Assert.False(EditorPrefs.GetBool(SettingManager.ShowOnStartKey, true));
            EditorPanels.Click(root, "Close");
            // Close must take the window off the open list, not just hide it.
            Assert.Empty(EditorStandIn.OpenWindows);
        }

        [Fact]
        public void GuidePage_IsDownloadedAndRenderedElementByElement()
        {
            using var w = new WindowProject();
            var root = w.Welcome();

            EditorPanels.Choose(root, "Getting Started");

            // The page is downloaded asynchronously, so the test waits for its level-one heading
            // before describing the panel.
            Assert.True(WindowProject.Until(() => WindowProject.Shows(root, "# Getting Started")));
            var page = EditorPanels.Describe(root);
            // Bold and italic markdown become rich-text tags inside one Label, and a link becomes
            // an anchor tag in the same text.
            Assert.Contains("Label \"The <b>MidaVex SDK</b> keeps its settings in <i>Assets/MidaVex/Resources/Configuration.asset</i>.\n", page);
            Assert.Contains("# Getting Started\nLabel", page);
            Assert.Contains("\nImage 240x80\n## Steps\nList item\n  Label \"Enter the app id, app secret and app version given by the <a href=\"https://console.example/apps\">console</a>.\"", page);
            // The code block keeps its text, and the button written after it is rendered as its
            // own Button element.
            Assert.Contains("Code: MILATRAApplication.InitSDK();\nButton [Open Player Settings]", page);
        }

        [Fact]
        public void GuideButton_DownloadsAndImportsTheCrashlyticsPackage()
        {
            using var w = new WindowProject();
            var root = w.Welcome();
            EditorPanels.Choose(root, "Firebase Crashlytics");
            Assert.True(WindowProject.Until(() => WindowProject.Shows(root, "Button [Import Crashlytics]")));
            // Before the import no version is found, so the label reads None.
            Assert.Contains("Crashlyics Version : None", EditorPanels.Describe(root));

            EditorPanels.Click(root, "Import Crashlytics");

            // The download window opens at once on the click and must close by itself after the
            // package has been fetched and imported.
            Assert.Contains(EditorStandIn.OpenWindows, x => x is UnityPackageDownloadWindow);
            Assert.True(WindowProject.Until(() => !EditorStandIn.OpenWindows.Any(x => x is UnityPackageDownloadWindow)));
            Assert.True(SettingManager.TryGetCrashlyticsVersion(out var version));
            Assert.Equal("12.10.1", version);
            // The downloaded package file does not stay in the project folder after the import.
            Assert.False(File.Exists(Path.Combine(w.Project.Dir, "FirebaseCrashlytics_12.10.1.unitypackage")));
        }

        [Fact]
        public void Inspector_InvalidAppIdShowsAnErrorBoxUntilItIsValidAgain()
        {
            using var w = new WindowProject();
            var root = w.Inspector();
            var core = EditorPanels.Group(root, "Core");
            Assert.StartsWith("Foldout Core\n  Text App Id: \"900001\"\n  Text App Secret:", EditorPanels.Describe(core));

            // The invalid value is still stored in the configuration; validation only adds the
            // error box under the field, and a valid id removes it again.
            EditorPanels.Set(root, "App Id", "12ab");
            Assert.StartsWith("Foldout Core\n  Text App Id: \"12ab\"\n  HelpBox Error: Invalid Value\n", EditorPanels.Describe(core));
            Assert.Equal("12ab", w.Project.Config.core.appId);

            EditorPanels.Set(root, "App Id", "900001");
            Assert.StartsWith("Foldout Core\n  Text App Id: \"900001\"\n  Text App Secret:", EditorPanels.Describe(core));
        }

        [Fact]
        public void Inspector_TurningGoogleOnShowsItsSettingsWithTheDerivedUrlScheme()
        {
            using var w = new WindowProject();
            var root = w.Inspector();
            Assert.False(WindowProject.Shows(root, "Text Client Id(iOS): \"\""));

            EditorPanels.Set(root, "IDP Settings/Google", "true");
            EditorPanels.Set(root, "Client Id(iOS)", "1234-abc.apps.googleusercontent.com");

            Assert.True(w.Project.Config.options.useGoogle);
            // The Url Scheme field is derived and read-only: the client id's dot-separated parts
            // are reversed, so 1234-abc.apps.googleusercontent.com becomes
            // com.googleusercontent.apps.1234-abc.
            Assert.Contains("  Toggle [x] Google\n  Toggle [ ] Use PGS/GPG (background login)\n  Text Client Id(iOS): \"1234-abc.apps.googleusercontent.com\"\n" +
                "  Text Url Scheme: \"com.googleusercontent.apps.1234-abc\" (disabled)\n", EditorPanels.Describe(root));
        }

        [Fact]
        public void TestConfiguration_AsksTheInfodeskAndShowsTheVersionStatusOrTheError()
        {
            using var w = new WindowProject();
            var root = w.Inspector();

            EditorPanels.Click(root, "Test Configuration");
            // The result arrives asynchronously and is reported through the Editor log that
            // WindowProject collects.
            Assert.True(WindowProject.Until(() => w.Logged("Test OK.  VersionStatus : noNeedToUpdate")));

            // The server answers 404 for 424242, and the drawer shows that raw response as the
            // failure reason; the panel text is passed as the assertion message so a failure shows
            // what was rendered.
            EditorPanels.Set(root, "App Id", "424242");
            EditorPanels.Click(root, "Test Configuration");
            Assert.True(WindowProject.Until(() => EditorPanels.Describe(root).Contains("HelpBox Error: Test Failed\r\n  Reason : {\"status\":404,\"desc\":\"unknown app: 424242\"")), EditorPanels.Describe(root));
        }

        [Fact]
        public void WindowsSdk_DownloadedFromTheDrawerThenRemoved()
        {
            using var w = new WindowProject();
            Directory.Delete(WindowsSupport.SdkPath, true);
            var root = w.Inspector();
            var windows = EditorPanels.Group(root, "Windows");
            Assert.Equal("Foldout Windows\n  Text Installed Version: \"0.0.0.0\" (disabled)\n  Button [Download Windows SDK]", EditorPanels.Describe(windows));

            EditorPanels.Click(windows, "Download Windows SDK");
            // The download runs in its own window, so the job is finished once no window is open.
            Assert.True(WindowProject.Until(() => EditorStandIn.OpenWindows.Count == 0));
            // Bindings are refreshed explicitly so the drawer reads the installed version again
            // before it is described.
            EditorPanels.UpdateBindings();

            Assert.Equal("Foldout Windows\n  Text Installed Version: \"1.0.0.0\" (disabled)\n  Button [Remove Windows SDK]", EditorPanels.Describe(windows));
            Assert.True(File.Exists(WindowsSupport.SdkFilePath));
            // After installing, only the SDK file remains: the temporary download file and the
            // extract folder are gone.
            Assert.False(File.Exists(WindowsSupport.TemporaryFilePath));
            Assert.False(Directory.Exists(WindowsSupport.TemporaryDirectoryPath));

            // Removal takes effect at once: the drawer flips back without waiting, and the SDK
            // folder is deleted.
            EditorPanels.Click(windows, "Remove Windows SDK");
            Assert.Equal("Foldout Windows\n  Text Installed Version: \"0.0.0.0\" (disabled)\n  Button [Download Windows SDK]", EditorPanels.Describe(windows));
            Assert.False(Directory.Exists(WindowsSupport.SdkPath));
        }

        [Fact]
        public async Task DownloadWindowsSdkDependencies_UnpacksTheSdkIntoMidaVexWin()
        {
            using var w = new WindowProject();

            // The download is called directly, with no window, and then checked through the
            // installed version and an unpacked file under the project's MidaVexWin.
            await SettingManager.DownloadWindowsSdkDependenciesAsync();

            Assert.Equal("1.0.0.0", WindowsSupport.GetInstalledVersion());
            Assert.True(File.Exists(Path.Combine(w.Project.Dir, "MidaVexWin/README.txt")));
        }
    }
}
