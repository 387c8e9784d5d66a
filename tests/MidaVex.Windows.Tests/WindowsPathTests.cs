/*
 * Drives the Windows SDK path end to end through its screens, using the WindowsHost helpers to
 * press buttons, type text and tap keypad panels. Register walks the 2nd-password registration
 * once per process: phone, a wrong and then a right verification code, email, its code, and the
 * keypad. It caches the result in a static field, so any test can call it first whatever the test
 * order. Later tests check password access with right, wrong and too many attempts, payment
 * processing popups, enum name mapping, keypad and timer details, and queries that the Windows SDK
 * answers directly. Screen state is read through ScreenNames, where "" means no screen is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaVex.API;
using MidaVex.Core;
using MidaVex.Core.Unity.InterfaceBroker;
using MidaVex.Security;
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using MidaVex.Security.UI;
using MidaVex.Security.Util;
using UnityEngine;
using Xunit;
using static MidaVex.Windows.Tests.WindowsHost;

namespace MidaVex.Windows.Tests
{
    public class WindowsPathTests
    {
        /// <summary>
        /// Both are six digits, the length at which Keys moves from the first keypad to the second.
        /// </summary>
        const string Password = "135790", WrongPassword = "097531";
        static MILATRAResult registered;
        /// <summary>
        /// Filled with ScreenNames after each registration step and compared as a whole by the
        /// registration test.
        /// </summary>
        static readonly List<string> registerScreens = new List<string>();

        /// <summary>
        /// Start is empty; calling it runs WindowsHost's static constructor, which loads
        /// MidaVex.Windows and calls InitSDK before the test body.
        /// </summary>
        public WindowsPathTests() => Start();

        // The 2nd password is registered once per run; every test that needs it starts here.
        static MILATRAResult Register()
        {
            // A later call returns the cached result without showing any screen, and
            // registerScreens keeps the list from the first run.
            if (registered != null) return registered;
            MILATRAProtection.Register2ndPassword(r => registered = r);
            Frames();
            registerScreens.Add(ScreenNames());
            Press("MainLayout/ConfirmButton");
            registerScreens.Add(ScreenNames());
            var tel = Find("Tel Input/InputField").GetComponents<TMPro.TMP_InputField>().First();
            Type("Tel Input/InputField", "031-1234-5678");
            // The dashes are dropped, so 13 typed characters leave 11 digits.
            Assert.Equal("03112345678", tel.text);                             // more than an int holds
            // Cleared so that the number actually used is typed into an empty field.
            tel.text = "";
            Type("Tel Input/InputField", "010-1234-5678");
            Press("MainLayout/ConfirmButton");
            registerScreens.Add(ScreenNames());
            // VerificationCode takes the last "verification code is N" line seen in the Unity log.
            var code = VerificationCode();
            // Keeps the first five digits and replaces the sixth d with (d+1)%10, so a final 9
            // becomes 0 and the typed code always differs from the real one.
            Type("CodeInputField", code.Substring(0, 5) + (char)('0' + (code[5] - '0' + 1) % 10));
            Press("MainLayout/ConfirmButton");
            // The wrong code is expected to show an error popup over the code screen.
            registerScreens.Add(ScreenNames());
            Press("PopupLayout/Button");
            Press("CodeInputField/DelButton");
            Type("CodeInputField", code);
            Press("MainLayout/ConfirmButton");
            registerScreens.Add(ScreenNames());
            Type("Email Input/InputField", "player@example.com");
            Press("MainLayout/ConfirmButton");
            registerScreens.Add(ScreenNames());
            // The email step logs a new code, and VerificationCode picks this newer line.
            Type("CodeInputField", VerificationCode());
            Press("MainLayout/ConfirmButton");
            registerScreens.Add(ScreenNames());
            // Twelve digits: Keys taps the first six on keypad 0 and, once the password holds six,
            // the next six on keypad 1 as the confirmation.
            Keys(Password + Password);
            Press("MainLayout/ConfirmButton");
            registerScreens.Add(ScreenNames());
            Press("MainLayout/ConfirmButton");
            registerScreens.Add(ScreenNames());
            return registered;
        }

        /// <summary>
        /// Set by the IsAllowedAccess callback and reset to null each time the password screen is
        /// opened.
        /// </summary>
        static MILATRAResult<string> access;

        static void OpenPasswordScreen()
        {
            Register();
            access = null;
            MILATRAProtection.IsAllowedAccess(r => access = r);
            Frames();
            // Only InputPasswordUI may be open, so an earlier test must have closed its screens.
            Assert.Equal("InputPasswordUI", ScreenNames());
        }

        [Fact]
        public void Register2ndPassword_ThroughItsScreens_Succeeds()
        {
            Assert.Equal(MILATRAResultCode.Success, Register().Code);
            // The last entry is "", meaning the final confirm closed every screen.
            Assert.Equal(new[] { "GuideCenterUI", "InputPhoneUI", "InputCodeUI", "InputCodeUI+PopupUI", "InputEmailUI", "InputCodeUI", "SetPasswordUI", "GuideCenterUI", "" },
                registerScreens);
        }

        [Fact]
        public void Protection_Getters_AnswerFromTheWindowsSdk()
        {
            Register();
            Assert.True(MILATRAProtection.IsEnableDeviceSecurity);
            Assert.True(MILATRAProtection.IsEnable2ndPassword);
            var answers = new List<MILATRAResult<bool>>();
            MILATRAProtection.IsRegistered2ndPassword(r => answers.Add(r));
            MILATRAProtection.IsCertificatedDevice(r => answers.Add(r));
            Frames();
            Assert.All(answers, r => Assert.True(r.IsSuccess && r.Content));
            // The count check keeps Assert.All from passing on an empty list when no callback ran.
            Assert.Equal(2, answers.Count);
        }

        [Fact]
        public void ShowDeviceRegistrationView_RegistersTheCertificatedDevice()
        {
            Register();
            MILATRAResult shown = null;
            MILATRAResult<bool> isRegistered = null;
            MILATRAProtection.ShowDeviceRegistrationView(r => shown = r);
            MILATRAProtection.IsRegisteredDeviceSecurity(r => isRegistered = r);
            Frames();
            Assert.True(shown.IsSuccess);
            Assert.True(isRegistered.Content);
        }

        [Fact]
        public void IsAllowedAccess_RightPassword_GivesItsAccessKey()
        {
            OpenPasswordScreen();
            Keys(Password);
            Press("MainLayout/ConfirmButton");
            Assert.Equal(MILATRAResultCode.Success, access.Code);
            // The access key given for the right password is expected to have 32 characters.
            Assert.Equal(32, access.Content.Length);
            Assert.Equal("", ScreenNames());
        }

        [Fact]
        public void IsAllowedAccess_WrongPassword_ShowsPopupAndANewKeypad_ExitFails()
        {
            OpenPasswordScreen();
            Keys(WrongPassword);
            Press("MainLayout/ConfirmButton");
            Assert.Equal("InputPasswordUI+PopupUI", ScreenNames());
            Assert.Contains("The 2nd password is not correct.", Text("PopupLayout/ContentLayout/Content/Text"));
            Press("PopupLayout/Button"); // reset_digit_code: the popup goes, the keypad is new and empty
            Assert.Equal("InputPasswordUI", ScreenNames());
            // Field reads the private password string by reflection; empty means the keypad was
            // reset.
            Assert.Equal("", Field(Screens()[0], "password"));

            Press("TitleBar/CloseButton");
            // Closing the screen answers UserCanceled with empty content.
            Assert.Equal(MILATRAResultCode.UserCanceled, access.Code);
            Assert.Equal("", access.Content);
            Assert.Equal("", ScreenNames());
        }

        [Fact]
        public void RestrictPopup_CountsDown_ThenSendsItsAction()
        {
            OpenPasswordScreen();
            // Makes up to five wrong attempts and stops as soon as the restrict popup shows; from
            // the second attempt on, the previous error popup is closed first.
            for (var i = 0; i < 5 && !ScreenNames().Contains("PopupRestrictUI"); i++)
            {
                if (i > 0) Press("PopupLayout/Button");
                Keys(WrongPassword);
                Press("MainLayout/ConfirmButton");
            }
            Assert.Equal("InputPasswordUI+PopupRestrictUI", ScreenNames());
            var shown = Text("PopupRestrictLayout_EN/ContentLayout/TimeGuide/Text");
            // 29 or 30, since some time may pass between the popup opening and this read.
            Assert.Matches(@"^Try again in 00m (29|30)s$", shown);
            StandInHost.Run(2f);
            // "Try again in 00m " has 17 characters, so the substring is the seconds; 30 shown
            // means "28s" is expected after 2 s.
            Assert.Equal($"Try again in 00m {int.Parse(shown.Substring(17, 2)) - 2}s", Text("PopupRestrictLayout_EN/ContentLayout/TimeGuide/Text"));
            StandInHost.Run(30f); // at 0 the popup sends restrict_access: a new password screen
            Assert.Equal("InputPasswordUI", ScreenNames());

            Keys(Password);
            Press("MainLayout/ConfirmButton");
            // After the restriction ends, the right password is still accepted.
            Assert.Equal(MILATRAResultCode.Success, access.Code);
        }

        /// <summary>
        /// Starts a payment, checks that the processing popup with an "End payment" button is shown
        /// and the callback has not run yet, then presses the button and returns the result
        /// delivered by then.
        /// </summary>
        static MILATRAResult EndPaymentOnItsPopup(Action<MILATRAResultCallback> pay)
        {
            MILATRAResult paid = null;
            pay(r => paid = r);
            Frames();
            Assert.Equal("ProcessingPopupUI", ScreenNames());
            Assert.Equal("End payment", Text("PopupLayout/Button/Text"));
            Assert.Null(paid);
            Press("PopupLayout/Button");
            Assert.Equal("", ScreenNames());
            return paid;
        }

        [Fact]
        public void StartPayment_ProcessingPopupButtonEndsIt_Unpaid()
        {
            var paid = EndPaymentOnItsPopup(cb => MILATRAPayment.StartPayment("gem_100", new Dictionary<string, object> { { "order", "A1" } }, cb));
            Assert.False(paid.IsSuccess);
            Assert.Equal(MILATRAResultCode.UserCanceled, paid.Code);
        }

        [Fact]
        public void StartProductPayment_ProcessingPopupButtonEndsIt_Unpaid()
        {
            var product = new MILATRAMarketProduct(new Dictionary<string, object> { { "productId", "gem_100" } });
            Assert.False(EndPaymentOnItsPopup(cb => MILATRAPayment.StartProductPayment(product, null, cb)).IsSuccess);
        }

        [Fact]
        public void ShowRefundProducts_ProcessingPopupButtonEndsIt()
        {
            Assert.False(EndPaymentOnItsPopup(cb => MILATRAPayment.ShowRefundProducts(null, cb)).IsSuccess);
        }

        [Fact]
        public void PaymentQueries_OnWindows_AnswerThatBillingIsNotAvailable()
        {
            var codes = new List<int>();
            MILATRAPayment.Products(new List<string> { "gem_100" }, r => codes.Add(r.Code));
            MILATRAPayment.RequestIncompleteTransaction(null, r => codes.Add(r.Code));
            MILATRAPayment.RequestIncompleteTransactionAndRefreshPaymentTokenIfInvalid(null, r => codes.Add(r.Code));
            MILATRAPayment.RequestIncompleteTransactionAndIgnoreInvalidPaymentToken(null, r => codes.Add(r.Code));
            MILATRAPayment.ResetGooglePaymentToken(r => codes.Add(r.Code));
            Frames();
            // Each of the five queries answers MarketDisconnected; codes are appended in call
            // order.
            Assert.Equal(Enumerable.Repeat(MILATRAResultCode.MarketDisconnected, 5), codes);
        }

        [Fact]
        public void AddOnStartService_And_SetViewSize_ReachTheWindowsSdk()
        {
            MILATRAResult<MILATRAService> service = null;
            MILATRAAddOn.StartService("sub1", null, r => service = r);
            Frames();
            Assert.Equal(MILATRAResultCode.NotSupported, service.Code);
            // The NotSupported message names the AddOn.startService call.
            Assert.Contains("AddOn.startService", service.Message);
            Assert.False(MILATRAWeb.SetViewSize(1280, 720));
        }

        [Fact]
        public void ViewAndActionNames_MapBothWays_UnknownIsWrongType()
        {
            // Every value except WrongType converts to its string and back to itself.
            foreach (ViewType type in Enum.GetValues(typeof(ViewType)))
                if (type != ViewType.WrongType) Assert.Equal(type, type.ToCustomString().ToViewType());
            foreach (ActionType action in Enum.GetValues(typeof(ActionType)))
                if (action != ActionType.WrongType) Assert.Equal(action, action.ToCustomString().ToActionType());
            Assert.Equal("guide_2line", ViewType.Guide2Line.ToCustomString());
            Assert.Equal("reset_digit_code_1", ActionType.ResetDigitCode1.ToCustomString());
            Assert.Equal(ViewType.WrongType, "other_view".ToViewType());
            // An unknown string maps to WrongType, whose string form is "wrong_type".
            Assert.Equal("wrong_type", "other_action".ToActionType().ToCustomString());
        }

        [Fact]
        public void Views_UnknownTypeIsIgnored_ResetDigitCodeUnderALonePopupClosesIt()
        {
            var ok = new MILATRAResult(MILATRAResultCode.Success, "");
            // A view with an unknown type is ignored and no screen opens.
            SecurityUIManager.Instance.HandleResult(ok, "{\"type\":\"other_view\",\"lang\":\"en\"}");
            Frames();
            Assert.Equal("", ScreenNames());
            SecurityUIManager.Instance.HandleResult(ok, "{\"type\":\"popup\",\"lang\":\"en\",\"content\":{\"text\":[{\"text\":\"Hi\",\"style\":[\"bold\"]}]},"
                + "\"confirm\":{\"text\":[{\"text\":\"OK\",\"style\":[]}],\"action\":\"close_popup\"}}");
            Frames();
            // The bold style is rendered as a font-weight 500 tag around the text.
            Assert.Equal("<font-weight=500>Hi</font-weight>", Text("PopupLayout/ContentLayout/Content/Text"));
            // Log lines before this count are skipped, so only lines logged by the next call are
            // checked.
            var logStart = LogCount;
            // With only a popup open and no password screen under it, reset_digit_code closes the
            // popup without logging anything.
            SecurityUIManager.Instance.HandleResult(ok, "{\"type\":\"reset_digit_code\",\"lang\":\"en\",\"keypad\":[],\"keypad_limit\":{\"time\":3,\"action\":\"keypad_time_limit_1\"}}");
            Frames();
            Assert.Equal("", ScreenNames());
            Assert.Empty(LogFrom(logStart));
        }

        [Fact]
        public void Keypad_PanelsMapToTheirKeys_ZeroIsTheTenth_DeleteAndResetWork()
        {
            Register();
            // The password view comes synchronously from the internal URI and is turned into
            // InputPasswordData, so the screen is built outside the normal flow.
            var view = JsonUtil.ObjectToJson(BrokerManager.RequestSync("Tube://Internal.isAllowedAccessOnEngine").ResultValue);
            var data = JsonUtility.FromJson<InputPasswordData>(view);
            var ui = InputPasswordUI.InstantiateUI().AddComponent<InputPasswordUI>();
            var sent = new List<string>();
            ui.InitializeUI(data, (action, content) => sent.Add($"{action.ToCustomString()}:{content}"));
            var key = data.keypad[0].key;
            // Panel 10 enters key[9] and panel 11 removes it, so the entered digits are key[0],
            // key[1] and key[2].
            foreach (var panel in new[] { 0, 10, 11, 1, 2 }) Panel(ui, panel).onClick.Invoke(); // 11 deletes the key of 10
            ui.transform.Find("Canvas/MainLayout/ConfirmButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // After confirming, panel 9 is expected to send reset_digit_code_1 with empty content.
            Panel(ui, 9).onClick.Invoke();
            Assert.Equal(new[] { $"put_password:{key[0]}{key[1]}{key[2]}", "reset_digit_code_1:" }, sent);
            UnityEngine.Object.Destroy(ui.gameObject);
        }

        [Fact]
        public void KeypadTimeLimit_ShowsPopup_ThenANewKeypad()
        {
            OpenPasswordScreen();
            // Two digits are entered before the MonoTimer callback on the screen is invoked
            // directly, so the reset can be seen clearing them.
            Keys("12");
            ((MonoTimer)Screens()[0].GetComponent(typeof(MonoTimer))).Callback(); // the keypad_limit time ran out
            Frames();
            Assert.Equal("InputPasswordUI+PopupUI", ScreenNames());
            Press("PopupLayout/Button");
            Assert.Equal("InputPasswordUI", ScreenNames());
            Assert.Equal("", Field(Screens()[0], "password"));
            // Cancel answers UserCanceled, as closing the screen does.
            Press("MainLayout/CancelButton");
            Assert.Equal(MILATRAResultCode.UserCanceled, access.Code);
        }

        [Fact]
        public void MonoTimer_FiresOnceWhenDue_NotWhenStopped()
        {
            var timer = new GameObject("timer").AddComponent<MonoTimer>();
            var calls = 0;
            // A zero delay fires during the next frames exactly once, and the timer is then
            // inactive.
            timer.SetTimer(0, () => calls++);
            Frames();
            Assert.Equal(1, calls);
            Assert.False(timer.IsActive);
            timer.SetTimer(0, () => calls++);
            // Stopped before any frame, so the callback never runs.
            timer.StopTimer();
            Frames();
            Assert.Equal(1, calls);
            UnityEngine.Object.Destroy(timer.gameObject);
        }
    }
}
