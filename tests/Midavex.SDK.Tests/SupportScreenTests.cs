/*
 * Exercises the SDK's support and dialog UI through SdkTestHost. Each test triggers a call and
 * pumps frames with SdkTestHost.Frames until a predicate holds. It then presses a control, either
 * by its label through StandInGUI or by finding a Unity Button under a cloned prefab's "Layer"
 * child. Finally it checks the KGResult code passed to the callback. The COPPA test changes app
 * options in the host's shared server data and restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Midavex.Base;
using Midavex.SDK.Facebook;
using Midavex.SDK.Internal;
using Midavex.SDK.Obnenix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>The support views, the COPPA popup and the message boxes on the desktop; the calls the desktop doesn't serve.</summary>
    public class SupportScreenTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so SdkTestHost.Init runs before every test in
        /// this class.
        /// </summary>
        public SupportScreenTests() { SdkTestHost.Init(); }

        /// <summary>
        /// Matches the exact text of any control StandInGUI currently lists, so it serves both as a
        /// frame-wait condition and as a check that a view rendered a given address or button.
        /// </summary>
        static bool Shows(string text) => StandInGUI.Controls.Any(c => c.text == text);

        [Fact]
        public void InAppWebView_ShowsTheAddress_AndAnswersWhenClosed()
        {
            KGResult result = null;
            KGSupport.ShowInAppWebView("https://help.example/faq", (r, deepLink) => result = r);
            // The result is asserted null only after the view shows the address, which proves the
            // callback is held until the user closes the view rather than fired on open.
            Assert.True(SdkTestHost.Frames(() => Shows("https://help.example/faq")));
            Assert.Null(result);
            StandInGUI.Press("Close");
            Assert.True(SdkTestHost.Frames(() => result != null));
            Assert.Equal(200, result.code);
        }

        [Fact]
        public void OtherSupportViews_OpenTheWebView_AndAnswerWhenClosed()
        {
            // Each entry adapts a view call's two-argument callback to a single Action<KGResult>
            // and discards the second argument, so one loop can drive every view, including the
            // overloads taking a notice id, event id, board name and a long id.
            var views = new List<Action<Action<KGResult>>>
            {
                done => KGSupport.ShowCSView((r, d) => done(r)),
                done => KGSupport.ShowNoticeView((r, d) => done(r)),
                done => KGSupport.ShowNoticeView("n1", (r, d) => done(r)),
                done => KGSupport.ShowNoticeViewForOneDay((r, d) => done(r)),
                done => KGSupport.ShowEventView("e1", (r, d) => done(r)),
                done => KGSupport.ShowCommunityView((r, d) => done(r)),
                done => KGSupport.ShowCommunityView("board", (r, d) => done(r)),
                done => KGSupport.ShowCommunityView(42L, (r, d) => done(r)),
                done => KGSupport.ShowGachaOddsView((r, d) => done(r)),
            };
            foreach (var view in views)
            {
                // Declared inside the loop so each closure captures its own variable, and an
                // answer from one view can never satisfy the wait for the next.
                KGResult result = null;
                view(r => result = r);
                // Close is pressed only after it is shown, because pressing before the view opens
                // would find no control to act on.
                Assert.True(SdkTestHost.Frames(() => Shows("Close")));
                StandInGUI.Press("Close");
                Assert.True(SdkTestHost.Frames(() => result != null));
                Assert.Equal(200, result.code);
            }
        }

        /// <summary>
        /// Walks root, then "Layer", then the named button, and invokes onClick directly; callers
        /// first wait for the root to exist, since Find would otherwise yield null and the chain
        /// would throw.
        /// </summary>
        static void Press(string root, string button) =>
            GameObject.Find(root).transform.Find("Layer").Find(button).GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void Start_ShowsTheCoppaPopup_WhenTheInfodeskAsksForAnAgeCheck()
        {
            // Setting userAgeCheck to 13 on app "900001" makes the start flow ask for an age
            // check, and the popup text below quotes that same 13.
            var option = (JsonObject)SdkTestHost.Server.Data.App("900001")["appOption"];
            option["userAgeCheck"] = 13;
            try
            {
                KGResult result = null;
                SdkTestHost.CloseLeftoverNotices();
                KGSession.Start((r, authorized) => result = r);
                // Start first shows a dialog with an OK button, and the COPPA popup appears only
                // after OK is pressed.
                Assert.True(SdkTestHost.Frames(() => Shows("OK")));
                StandInGUI.Press("OK");
                Assert.True(SdkTestHost.Frames(() => GameObject.Find("KGCoppaUI(Clone)") != null));
                var text = GameObject.Find("KGCoppaUI(Clone)").transform.Find("Layer").Find("Contents_sub").GetComponent<Text>().text;
                Assert.Equal("This game is suitable for ages 13 and up.", text);
                Assert.Null(result);
                Press("KGCoppaUI(Clone)", "ConfirmButton");                      // born 20 years ago: old enough
                Assert.True(SdkTestHost.Frames(() => result != null));
                Assert.Equal(200, result.code);
                Assert.Null(GameObject.Find("KGMessageBoxWithOneButtonUI(Clone)"));

                var answered = false;
                // The popup is opened directly, and its pickers are set to exactly 13 years before
                // today, the boundary case that must pass without any one-button message box.
                Impl.Unity.KGCoppa.ShowCoppaPopup(13, r => answered = true);      // born 13 years ago today: old enough
                Assert.True(SdkTestHost.Frames(() => GameObject.Find("KGCoppaUI(Clone)") != null));
                var ui = GameObject.Find("KGCoppaUI(Clone)").GetComponent<Impl.Unity.KGCoppa.KGCoppaUI>();
                (ui.yearValue, ui.monthValue, ui.dayValue) = (DateTime.Now.Year - 13, DateTime.Now.Month, DateTime.Now.Day);
                Press("KGCoppaUI(Clone)", "ConfirmButton");
                Assert.True(SdkTestHost.Frames(() => answered));
                // Pumps 10 frames with a predicate that is never true, giving a message box time
                // to appear if the flow were going to show one.
                SdkTestHost.Frames(() => false, 10);
                Assert.Null(GameObject.Find("KGMessageBoxWithOneButtonUI(Clone)"));

                result = null;                                                     // a year too young: the start ends with 7203
                KGSession.Start((r, authorized) => result = r);
                Assert.True(SdkTestHost.Frames(() => Shows("OK")));
                StandInGUI.Press("OK");
                Assert.True(SdkTestHost.Frames(() => GameObject.Find("KGCoppaUI(Clone)") != null));
                ui = GameObject.Find("KGCoppaUI(Clone)").GetComponent<Impl.Unity.KGCoppa.KGCoppaUI>();
                (ui.yearValue, ui.monthValue, ui.dayValue) = (DateTime.Now.Year - 12, DateTime.Now.Month, DateTime.Now.Day);
                Press("KGCoppaUI(Clone)", "ConfirmButton");
                Assert.True(SdkTestHost.Frames(() => result != null));
                Assert.Equal(7203, result.code);
                // The failing path also opens a one-button message box, which is destroyed here so
                // it cannot linger into later tests.
                Assert.True(SdkTestHost.Frames(() => GameObject.Find("KGMessageBoxWithOneButtonUI(Clone)") != null));
                GameObject.Destroy(GameObject.Find("KGMessageBoxWithOneButtonUI(Clone)"));
            }
            finally
            {
                option.Remove("userAgeCheck");
            }
        }

        [Fact]
        public void MessageBoxes_AnswerTheButtonPressed()
        {
            var closed = false;
            Impl.Unity.KGCommonUI.ShowMessageBoxWithOneButton("Saved.", "Confirm", 12, () => closed = true);
            Assert.True(SdkTestHost.Frames(() => GameObject.Find("KGMessageBoxWithOneButtonUI(Clone)") != null));
            Assert.Equal("Saved.", GameObject.Find("KGMessageBoxWithOneButtonUI(Clone)").transform.Find("Layer").Find("Contents").GetComponent<Text>().text);
            Press("KGMessageBoxWithOneButtonUI(Clone)", "CloseButton");
            // Asserted with no frame wait, so the close callback must run synchronously inside
            // onClick.
            Assert.True(closed);

            bool? confirmed = null;
            Impl.Unity.KGCommonUI.ShowMessageBoxWithTwoButton("Leave?", "Yes", 12, "No", 12, c => confirmed = c);
            Assert.True(SdkTestHost.Frames(() => GameObject.Find("KGMessageBoxWithTwoButtonUI(Clone)") != null));
            Press("KGMessageBoxWithTwoButtonUI(Clone)", "CancelButton");
            // Cancel must report false, not leave the value null, so a nullable bool distinguishes
            // "no answer" from "declined".
            Assert.False(confirmed);
            SdkTestHost.Frames(() => GameObject.Find("KGMessageBoxWithTwoButtonUI(Clone)") == null);
        }

        [Fact]
        public void CallsTheDesktopDoesNotServe_AnswerNotSupportedAtOnce()
        {
            var codes = new List<int>();
            KGObnenixTalkMessage.ShowAllowMessageSettingView((r, allowed) => codes.Add(r.code));
            KGObnenixGuildChat.OpenObnenixTalkGuildChat(1, 2, r => codes.Add(r.code));
            KGFacebook.ExecuteGraphRequest("me", null, KGFacebookHTTPMethod.Get, (r, data) => codes.Add(r.code));
            KGFacebook.ShowGameRequestDialog(null, "play", null, KGFacebookActionType.None, null, "title", (r, ids) => codes.Add(r.code));
            // Allows up to 1000 frames for all four callbacks, and each must answer with code 5001
            // rather than open any view.
            Assert.True(SdkTestHost.Frames(() => codes.Count == 4, 1000));
            Assert.All(codes, c => Assert.Equal(5001, c));
        }
    }
}
