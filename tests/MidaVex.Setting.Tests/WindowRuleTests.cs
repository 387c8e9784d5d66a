/*
 * Checks the parts the setting windows are built from. These are SdkMarkdownParser's block and
 * inline elements, buttons and text taken from an owner window, and the guide tree
 * SdkMarkdownRenderer builds from headings. They also include the Inspector drawers' validation
 * and linked fields, the delayed auto update, and the welcome screen when its style sheet arrives
 * late. The two Show helpers turn parsed elements into short strings, so a whole parse compares
 * against one array; the drawer tests go through WindowProject and EditorPanels like the job
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MidaVex.Core.Unity;
using MidaVex.Setting.UI;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace MidaVex.Setting.Tests
{
    // The rules the setting windows rest on: guide markdown, the guide tree, and the inspector's drawers.
    public class WindowRuleTests
    {
        /// <summary>
        /// Serves as the parser's owner: its private Press method and Status property are picked by
        /// name from button:Press links and {{Status}} placeholders.
        /// </summary>
        internal class GuideOwner : EditorWindow
        {
            /// <summary>
            /// Counts the calls to Press so a test can see that a button action reached the owner.
            /// </summary>
            public int presses;
            void Press() => presses++;
            string Status => "installed";
        }

        /// <summary>
        /// Headings show as H plus their level, text blocks as their inline children joined by |,
        /// list items as L plus their content, and code blocks as C: plus the code; any other kind,
        /// such as Padding, shows its type name.
        /// </summary>
        static string Show(MarkdownElement e) => e switch
        {
            Heading h => $"H{h.Level}:{h.Text}",
            TextBlock t => "P[" + string.Join("|", t.Children.Select(Show)) + "]",
            ListItem l => "L" + Show(l.Content),
            CodeBlock c => "C:" + c.Code,
            _ => e.GetType().Name,
        };

        /// <summary>
        /// Links and images show text&gt;url; any other inline shows its lowercased type name and
        /// text with newlines escaped, for example buttonelement:Press.
        /// </summary>
        static string Show(InlineElement i) => i switch
        {
            LinkElement l => $"link:{l.Text}>{l.Url}",
            ImageElement m => $"image:{m.Text}>{m.Url}",
            _ => i.GetType().Name.ToLowerInvariant() + ":" + i.Text.Replace("\n", "\\n"),
        };

        [Fact]
        public void Markdown_ParsesEachBlockAndInlineKind()
        {
            // The input mixes \r\n and \n endings. A blank run between blocks gives one Padding
            // even when it holds two empty lines, a single newline inside a paragraph becomes a
            // linebreak inline, and both - and 2. start list items.
            var doc = new SdkMarkdownParser(null).Parse(
                "# Title\r\n## Sub\n\n\nFirst **bold** and *italic*\nthen [link](https://x.example) ![pic](Images/pic)\n- one\n2. two\n\n```\ncode a\n  code b\n```");

            Assert.Equal(new[]
            {
                "H1:Title", "H2:Sub", "Padding",
                "P[plaintext:First |bold:bold|plaintext: and |italic:italic|linebreak:\\n|plaintext:then |link:link>https://x.example|plaintext: |image:pic>Images/pic]",
                "LP[plaintext:one]", "LP[plaintext:two]", "Padding", "C:code a\n  code b",
            }, doc.Elements.Select(Show));
        }

        [Fact]
        public void Markdown_ButtonsAndTextComeFromTheOwnerWindow()
        {
            var owner = ScriptableObject.CreateInstance<GuideOwner>();

            // {{Status}} is replaced by the owner's value. A button: link whose method exists
            // becomes a ButtonElement, while one naming a missing method stays an ordinary link,
            // and an unknown placeholder stays literal text.
            var block = (TextBlock)new SdkMarkdownParser(owner).Parse("{{Status}} [Press](button:Press) [Gone](button:Missing) {{Unknown}}").Elements.Single();

            Assert.Equal(new[] { "plaintext:installed ", "buttonelement:Press", "plaintext: ", "link:Gone>button:Missing", "plaintext: {{Unknown}}" }, block.Children.Select(Show));
            ((ButtonElement)block.Children[1]).ButtonAction();
            Assert.Equal(1, owner.presses);
        }

        [Fact]
        public void GuideTree_NestsHeadingsByLevelAndReadsTitleAndPageFromTheLink()
        {
            var doc = new SdkMarkdownParser(null).Parse("# [A](a)\n## [B](pages/b)\n## C\ntext\n# [D](d)");

            // Ids count up from 1 in document order. A level-two heading becomes a child of the
            // level-one heading before it. A linked heading takes its name from the link text and
            // its page from the URL, while a plain heading such as C has an empty page.
            var roots = new SdkMarkdownRenderer().CreateGuideTree(doc);

            Assert.Equal(new[] { "1 A>a", "4 D>d" }, roots.Select(r => $"{r.id} {r.data.Name}>{r.data.DocumentPath}"));
            Assert.Equal(new[] { "2 B>pages/b", "3 C>" }, roots[0].children.Select(r => $"{r.id} {r.data.Name}>{r.data.DocumentPath}"));

            string Tree(string markdown) => string.Join(" ", new SdkMarkdownRenderer().CreateGuideTree(new SdkMarkdownParser(null).Parse(markdown))
                .Select(r => r.data.Name + "{" + string.Join(",", r.children.Select(c => c.data.Name)) + "}"));
            Assert.Equal("X{} Y{}", Tree("## X\n## Y"));                       // no level-one heading
            // B, three levels deep, and the later C both end up under A, so a heading nests under
            // the last shallower one rather than by exact level.
            Assert.Equal("A{B,C}", Tree("# A\n### B\n## C"));                  // a level skipped
        }

        [Fact]
        public void CoreDrawer_ValidatesAppIdSecretAndVersion()
        {
            using var w = new WindowProject();
            var core = EditorPanels.Group(w.Inspector(), "Core");
            // Sets one field and returns the line after it in the described group: the HelpBox if
            // one appeared, otherwise ok.
            string Box(string field, string value)
            {
                EditorPanels.Set(core, field, value);
                var lines = EditorPanels.Describe(core).Split('\n').ToList();
                var next = lines[lines.FindIndex(l => l.Contains(field + ":")) + 1].Trim();
                return next.StartsWith("HelpBox") ? next : "ok";
            }

            // As the cases show, an empty value only warns. The app id takes digits, including a
            // leading zero; the secret takes letters, digits and underscore but not a hyphen; the
            // version takes digits and dots.
            Assert.Equal("HelpBox Warning: Missing Value", Box("App Id", ""));
            Assert.Equal("HelpBox Error: Invalid Value", Box("App Id", "12a"));
            Assert.Equal("ok", Box("App Id", "0123"));
            Assert.Equal("HelpBox Error: Invalid Value", Box("App Secret", "a-b"));
            Assert.Equal("ok", Box("App Secret", "a_B9"));
            Assert.Equal("HelpBox Error: Invalid Value", Box("App Version*", "1.0a"));
            Assert.Equal("ok", Box("App Version*", "2.0.1"));
            // A valid version is also written through to PlayerSettings.bundleVersion.
            Assert.Equal("2.0.1", PlayerSettings.bundleVersion);
        }

        [Fact]
        public void CoreDrawer_SandboxAndLocalServersForceTheDebugLogLevel()
        {
            using var w = new WindowProject();
            var root = w.Inspector();
            // Starting from Runtime with Error makes the forced change visible: moving to Sandbox
            // resets the log level to Debug in both the configuration and the field.
            EditorPanels.Set(root, "Server Type", "Runtime");
            EditorPanels.Set(root, "Log Level", "Error");

            EditorPanels.Set(root, "Server Type", "Sandbox");

            Assert.Equal(Configuration.LogLevel.Debug, w.Project.Config.core.logLevel);
            Assert.True(WindowProject.Shows(root, "Enum Log Level: Debug"));
        }

        [Fact]
        public void IOSDrawer_WarnsWhenTheAdidPopupHasNoTrackingUsageDescription()
        {
            using var w = new WindowProject();
            var root = w.Inspector();
            const string warning = "HelpBox Warning: Missing NSUserTrackingUsageDescription";

            EditorPanels.Set(root, "Show Adid Usage Popup", "true");
            Assert.True(WindowProject.Shows(root, warning));

            // The permission is added to the configuration directly, so the toggle is switched off
            // and on again to make the drawer check once more.
            w.Project.Config.iOS.permissions.Add(new Configuration.IOSSettings.RuntimePermission { permissionString = "NSUserTrackingUsageDescription", description = "ads" });
            EditorPanels.Set(root, "Show Adid Usage Popup", "false");
            EditorPanels.Set(root, "Show Adid Usage Popup", "true");
            Assert.False(WindowProject.Shows(root, warning));
        }

        [Fact]
        public void AutoUpdate_SavesAndAppliesASecondAfterAChange()
        {
            using var w = new WindowProject();
            var root = w.Inspector();
            EditorPanels.Set(root, "Auto Update", "true");
            Assert.True(WindowProject.Shows(root, "Button [Manual Update] (disabled)"));
            // Running 1.2 s first lets the delay started by the toggle change run out before the
            // change under test.
            StandInHost.Run(1.2f);

            EditorPanels.Set(root, "Android", "oneStore");
            // At 0.5 s the asset still lacks the new market; 0.7 s later, 1.2 s in total and past
            // one second, it has been saved.
            StandInHost.Run(0.5f);
            Assert.DoesNotContain("oneStore", w.Project.Read("Assets/MidaVex/Resources/Configuration.asset"));
            StandInHost.Run(0.7f);

            Assert.Contains("\"androidMarket\": \"oneStore\"", w.Project.Read("Assets/MidaVex/Resources/Configuration.asset"));
        }

        [Fact]
        public void WelcomeScreen_ShowsItsGuide_WhenTheStyleSheetArrivesLast()
        {
            using var w = new WindowProject();
            // Clearing the cached style sheet forces a fresh download from the listener below.
            typeof(MidaVexWelcomeScreen).GetField("styleSheet", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var downloads = new TcpListener(IPAddress.Loopback, 0);    // the download folder, with the style sheet 1.5 s late
            downloads.Start();
            // Each connection reads only the request line, serves the named file from the stub
            // downloads folder or an empty 404, and closes; once Stop is called, AcceptTcpClient
            // throws and the loop ends.
            Task.Run(() =>
            {
                while (true)
                {
                    var client = downloads.AcceptTcpClient();
                    Task.Run(() =>
                    {
                        using var stream = client.GetStream();
                        var request = new StreamReader(stream).ReadLine().Split(' ')[1];
                        if (request.EndsWith("SdkStyle.uss")) Thread.Sleep(1500);
                        var file = Path.Combine(TempProject.Root, "stubs", "PlatformServer", "downloads", Uri.UnescapeDataString(request.TrimStart('/')));
                        var body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                        stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {(File.Exists(file) ? "200 OK" : "404 Not Found")}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                        stream.Write(body);
                    });
                }
            });
            // Port 0 let the system pick a free port, which is read back here to point the
            // download base URL at the listener.
            EditorPrefs.SetString("MidaVex_DownloadBaseUrl", $"http://127.0.0.1:{((IPEndPoint)downloads.LocalEndpoint).Port}/");
            try
            {
                EditorApplication.ExecuteMenuItem("MidaVex/Welcome Screen");
                var root = EditorStandIn.OpenWindows.OfType<MidaVexWelcomeScreen>().Single().rootVisualElement;
                // The test waits for both the Close button and the late style sheet, then checks
                // that the guide tree was still built.
                Assert.True(WindowProject.Until(() => WindowProject.Shows(root, "Button [Close]") && root.styleSheets.count == 1));
                Assert.Contains("\nTree\n", EditorPanels.Describe(root));                  // the guide panel
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                downloads.Stop();
            }
        }
    }
}
